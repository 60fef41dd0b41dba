/*
 * Copies the singleplayer menu's world name, seed and monster and starting options into static
 * fields, then starts singleplayer networking; GetWorldName and GetSeed expose the name and seed
 * only after OnButtonPlay has set them.
 */
using System.IO;
using Scenes.ConnectionScreen;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The singleplayer menu: the world the server loads, or creates with these settings when no save
/// of that name exists.
/// </summary>
public class WorldGenerationSettings : MonoBehaviour
{
	[SerializeField]
	private InputField worldName = null;

	[SerializeField]
	private InputField seed = null;

	public static bool IsNewWorld;

	public static bool MonstersEnabled = true;

	public static bool MonstersDayTime;

	public static bool MonstersDoubled;

	public static string InitialSettings = "normal";

	private static string selectedWorldName;

	private static int selectedSeed;

	public static string GetWorldName()
	{
		return selectedWorldName;
	}

	public static int GetSeed()
	{
		return selectedSeed;
	}

	public void SetMonstersEnabled(bool value)
	{
		MonstersEnabled = value;
	}

	public void SetMonstersDayTime(bool value)
	{
		MonstersDayTime = value;
	}

	public void SetMonstersDoubled(bool value)
	{
		MonstersDoubled = value;
	}

	public void SetInitialSettings(string value)
	{
		InitialSettings = value;
	}

	public void OnButtonPlay()
	{
		selectedWorldName = this.worldName.text;
		// A seed that is not a whole number, such as "abc" or an empty field, gets a random
		// non-negative seed instead.
		if (!int.TryParse(this.seed.text, out selectedSeed))
		{
			selectedSeed = Welremex.Random.Next(0, int.MaxValue);
		}
		// The world counts as new when no save folder of that name exists, e.g.
		// "gamedata/savegames/Colony1".
		IsNewWorld = !Directory.Exists(string.Format("gamedata/savegames/{0}", selectedWorldName));
		GameManager.StartNetworking(EConnectionType.Singleplayer);
	}
}
