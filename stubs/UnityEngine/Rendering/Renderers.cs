// Stand-in of Unity's engine API: UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and MeshFilter, which keep their mesh, materials and settings; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		Mesh instanceMesh;

		public Mesh sharedMesh { get; set; }

		// The filter's own copy of the shared mesh, made on first read, as in Unity.
		public Mesh mesh
		{
			get
			{
				if (instanceMesh == null || instanceMesh != sharedMesh)
				{
					if (sharedMesh == null)
						return null;
					instanceMesh = Instantiate(sharedMesh);
					sharedMesh = instanceMesh;
				}
				return instanceMesh;
			}
			set
			{
				sharedMesh = value;
				instanceMesh = value;
			}
		}
	}

	public enum MotionVectorGenerationMode
	{
		Camera = 0,
		Object = 1,
		ForceNoMotion = 2
	}
}
