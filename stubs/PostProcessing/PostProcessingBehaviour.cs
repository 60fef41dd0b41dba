// Stand-in of the post-processing stack (v1): PostProcessingBehaviour with its profile's depth of field; the settings are kept, no effect is drawn.
using System;

namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}

	public class PostProcessingProfile : Object
	{
		public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
	}

	[Serializable]
	public abstract class PostProcessingModel
	{
		[SerializeField]
		bool m_Enabled;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
	}

	[Serializable]
	public class DepthOfFieldModel : PostProcessingModel
	{
		[Serializable]
		public struct Settings
		{
			public float focusDistance;
		}

		[SerializeField]
		Settings m_Settings;

		public Settings settings
		{
			get { return m_Settings; }
			set { m_Settings = value; }
		}
	}
}
