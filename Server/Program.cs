using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The server program's start: what the Unity player does with the server scene. It builds the
/// scene's objects with their serialized fields and runs the player loop until the program quits.
/// </summary>
public static class Program
{
	public static void Main()
	{
		new GameObject("UnityWrapper").AddComponent<UnityWrapper>();
		GameObject logObject = new GameObject("ServerLog");
		ServerLog serverLog = logObject.AddComponent<ServerLog>();
		SetField(serverLog, "font", Font.CreateDynamicFontFromOSFont("Arial", 14));
		SetField(serverLog, "layoutGroup", logObject.AddComponent<VerticalLayoutGroup>());
		PlayerLoopHost.Run();
	}

	private static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}
}
