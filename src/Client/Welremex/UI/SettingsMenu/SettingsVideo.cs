namespace Welremex.UI.SettingsMenu
{
	/// <summary>
	/// Video settings; the values are stored in SavedVariables.
	/// </summary>
	public static class SettingsVideo
	{
		public enum AmbientReflectionType
		{
			Off,
			TerrainFrequent
		}

		public enum AntiAliasingType
		{
			None
		}

		public static AmbientReflectionType AmbientReflections
		{
			get { return SavedVariables.Get.AmbientReflections; }
		}
	}

	/// <summary>
	/// GameManager reads the reflection setting under this name.
	/// </summary>
	public static class AmbientReflectionsStatus
	{
		public const SettingsVideo.AmbientReflectionType Off = SettingsVideo.AmbientReflectionType.Off;
	}
}
