// Stand-in of Unity's engine API: UnityEngine.Camera, which keeps its view settings; nothing is rendered.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float? aspectValue;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;

		// The screen's width over height unless set.
		public float aspect
		{
			get { return aspectValue ?? (float)Screen.width / Screen.height; }
			set { aspectValue = value; }
		}
	}
}
