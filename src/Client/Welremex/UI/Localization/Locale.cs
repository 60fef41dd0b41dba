using Welremex.JSON;

namespace Welremex.UI.Localization
{
	/// <summary>
	/// The client's translations: a JSON tree whose nested keys are joined by dots, e.g.
	/// {"popup":{"tooljob":{"notflat":...}}} holds "popup.tooljob.notflat".
	/// </summary>
	public static class Locale
	{
		private static JSONNode translation = new JSONNode(NodeType.Object);

		public static string CurrentLocale { get; private set; }

		/// <summary>
		/// Loads gamedata/localization/&lt;locale&gt;/translation.json of the locale in the client
		/// settings.
		/// </summary>
		public static void RefreshLocaleFromDisk()
		{
			CurrentLocale = SavedVariables.Get.Localization;
			translation = JSON.JSON.Deserialize(string.Format("gamedata/localization/{0}/translation.json", CurrentLocale));
		}

		/// <summary>
		/// S->C ReceiveLocalization: string locale, JSON translation.
		/// </summary>
		public static void ReceiveLocalization(ByteReader reader)
		{
			CurrentLocale = reader.ReadString();
			translation = reader.ReadJSON();
		}

		/// <summary>
		/// Returns the key itself when it has no translation.
		/// </summary>
		public static string GetTranslation(string key)
		{
			JSONNode node = translation;
			foreach (string part in key.Split('.'))
			{
				if (!node.TryGetChild(part, out node))
				{
					return key;
				}
			}
			return node.GetAs<string>();
		}
	}
}
