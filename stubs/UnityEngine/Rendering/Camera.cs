// Stand-in of Unity's engine API: UnityEngine.Camera, which keeps its view settings and command buffers; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderTexture targetTexture { get; set; }

		// The screen's width over height.
		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		// The first enabled camera of an active GameObject tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in cameras)
				{
					if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
						return c;
				}
				return null;
			}
		}

		internal readonly List<(Rendering.CameraEvent, Rendering.CommandBuffer)> commandBuffers = new List<(Rendering.CameraEvent, Rendering.CommandBuffer)>();

		public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer)
		{
			commandBuffers.Add((evt, buffer));
		}

		// Renders the view into targetTexture in Unity; there is nothing to draw here.
		public void Render()
		{
		}

		internal override void Attach(GameObject go)
		{
			base.Attach(go);
			if (!go.isAsset)
				cameras.Add(this);
		}

		internal override void DestroyNow()
		{
			cameras.Remove(this);
			base.DestroyNow();
		}
	}
}
