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
}
