// Stand-in of Unity's engine API: UnityEngine.Light and RenderSettings, which keep their settings; nothing is lit.
namespace UnityEngine
{
	/// <summary>
	/// Light and RenderSettings only keep the values set on them; unlike Unity, setting them lights
	/// or fogs nothing here.
	/// </summary>
	public sealed class Light : Behaviour
	{
		public float range { get; set; } = 10f;
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public LightShadows shadows { get; set; } = LightShadows.None;
		public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
		public float shadowBias { get; set; } = 0.05f;
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2
	}

	public enum LightShadowResolution
	{
		FromQualitySettings = -1,
		Low = 0,
		Medium = 1,
		High = 2,
		VeryHigh = 3
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float ambientIntensity { get; set; } = 1f;
	}

	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3
	}
}
