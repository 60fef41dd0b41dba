using System.Collections.Generic;
using ColonySurvival.Client.Scenes;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;
using Shared;
using UnityEngine;
using Welremex.Tools;

/// <summary>
/// Reads the keys bound in SavedVariables ("controls") once a frame (GameManager.Update) and hands
/// them to the game while in game and not typing in the chat: menu keys always, movement, tools and
/// clicks only while the cursor is locked to the view.
/// </summary>
public static class InputManager
{
	public enum KeyEntries
	{
		PrimaryAction,
		SecondaryAction,
		RotateObject,
		Escape,
		ToggleInventory,
		ToggleChat,
		ToggleLight,
		MoveForward,
		MoveLeft,
		MoveBack,
		MoveRight,
		Jump,
		Sprint,
		Inventory0,
		Inventory1,
		Inventory2,
		Inventory3,
		Inventory4,
		Inventory5,
		Inventory6,
		Inventory7,
		Inventory8,
		Inventory9,
		StackCrafting,
		ToggleQuickStartPopup,
		TakeScreenshot,
		ToggleFlight,
		FlyFast,
		FlySlow,
		FlyUp,
		FlyDown,
		ToggleInterface,
		ToggleStats,
		ToggleDevMenu,
		IncreaseFieldOfView,
		DecreaseFieldOfView,
		ResetFieldOfView,
		DumpHeapMemory,
		ToggleAutoFocus,
		ToggleExtraSmoothMouse,
		ToggleFocusPoint
	}

	/// <summary>
	/// Compares the enum without boxing, for the key binding dictionaries.
	/// </summary>
	public struct KeyEntriesComparer : IEqualityComparer<KeyEntries>
	{
		public bool Equals(KeyEntries a, KeyEntries b)
		{
			return a == b;
		}

		public int GetHashCode(KeyEntries key)
		{
			return (int)key;
		}
	}

	/// <summary>
	/// Time.realtimeSinceStartup of the last frame the fly-fast / fly-slow key was held.
	/// </summary>
	public static float FlyingSpeedQuickLast = -1f;
	public static float FlyingSpeedSlowLast = -1f;

	private static float lastBuildTime;

	// Checked in this order every frame the cursor is locked: held keys, then newly pressed ones.
	private static readonly (KeyEntries key, System.Action action)[] heldKeyActions =
	{
		(KeyEntries.MoveForward, PlayerController.MoveForward),
		(KeyEntries.MoveLeft, PlayerController.MoveLeft),
		(KeyEntries.MoveBack, PlayerController.MoveBack),
		(KeyEntries.MoveRight, PlayerController.MoveRight),
		(KeyEntries.Jump, PlayerController.Jump),
		(KeyEntries.FlyUp, PlayerController.FlyUp),
		(KeyEntries.FlyDown, PlayerController.FlyDown),
		(KeyEntries.FlyFast, () => FlyingSpeedQuickLast = Time.realtimeSinceStartup),
		(KeyEntries.FlySlow, () => FlyingSpeedSlowLast = Time.realtimeSinceStartup),
	};
	private static readonly (KeyEntries key, System.Action action)[] downKeyActions =
	{
		(KeyEntries.ToggleFlight, PlayerController.ToggleFly),
		(KeyEntries.ToggleLight, PlayerController.ToggleTorch),
		(KeyEntries.ToggleAutoFocus, PlayerController.ToggleAutofocus),
		(KeyEntries.ToggleFocusPoint, SmoothMouseLook.ToggleFocusPoint),
		(KeyEntries.ToggleExtraSmoothMouse, SmoothMouseLook.ToggleSpecialSmoothing),
		(KeyEntries.RotateObject, Rotating.Rotate),
		(KeyEntries.IncreaseFieldOfView, () => SetFieldOfView(SavedVariables.Get.FieldOfView + 5)),
		(KeyEntries.DecreaseFieldOfView, () => SetFieldOfView(SavedVariables.Get.FieldOfView - 5)),
		(KeyEntries.ResetFieldOfView, () => SetFieldOfView(60)),
	};

	/// <summary>
	/// Saves the field of view (kept within the camera's 1 to 179 degrees) and gives it to the main
	/// camera.
	/// </summary>
	private static void SetFieldOfView(int degrees)
	{
		SavedVariables.Get.FieldOfView = Mathf.Clamp(degrees, 1, 179);
		SavedVariables.Get.Serialize();
		Camera.main.fieldOfView = SavedVariables.Get.FieldOfView;
	}

	public static bool GetKeyState(KeyEntries key)
	{
		KeyCode code;
		return SavedVariables.Get.KeyBindings.TryGetValue(key, out code) && Input.GetKey(code);
	}

	private static bool GetKeyDown(KeyEntries key)
	{
		KeyCode code;
		return SavedVariables.Get.KeyBindings.TryGetValue(key, out code) && Input.GetKeyDown(code);
	}

	public static void Update()
	{
		if (SceneManagerWrapper.GetStateGeneral() != SceneManagerWrapper.SceneStateGeneral.Ingame || ChatBox.IsTyping)
		{
			return;
		}
		// Escape first closes the open popups; with none open it opens or closes the escape menu.
		if (GetKeyDown(KeyEntries.Escape))
		{
			if ((SceneManagerWrapper.GetStateFirstPerson() & SceneStateIngame.EscapeMenu) != 0 || !InGameMenu.Instance.TryClosePopups())
			{
				SceneManagerWrapper.OnEscape();
			}
		}
		if (GetKeyDown(KeyEntries.TakeScreenshot))
		{
			GameManager.TakeScreenShot = true;
		}
		if (GetKeyDown(KeyEntries.DumpHeapMemory))
		{
			UnityHeapDump.Create();
		}
		if (GetKeyDown(KeyEntries.ToggleStats))
		{
			DebugStats.Toggle();
		}
		if (SceneManagerWrapper.GetStateFirstPerson() != SceneStateIngame.FirstPerson)
		{
			return;
		}
		if (GetKeyDown(KeyEntries.ToggleInventory))
		{
			InGameMenu.Instance.ToggleInventory();
		}
		if (GetKeyDown(KeyEntries.ToggleChat))
		{
			InGameMenu.Instance.ActivatePopup("ChatBox");
		}
		if (!CursorWrapper.IsLocked)
		{
			return;
		}

		foreach ((KeyEntries key, System.Action action) in heldKeyActions)
		{
			if (GetKeyState(key))
			{
				action();
			}
		}
		foreach ((KeyEntries key, System.Action action) in downKeyActions)
		{
			if (GetKeyDown(key))
			{
				action();
			}
		}
		// Keys 1 to 8 pick the hotbar slots 0 to 7; 9 and 0 the special spots -1 (command tool) and
		// -2 (construction tool).
		for (int i = 0; i < Inventory.Size; i++)
		{
			if (GetKeyDown(KeyEntries.Inventory1 + i))
			{
				Inventory.Select(i);
			}
		}
		if (GetKeyDown(KeyEntries.Inventory9))
		{
			Inventory.Select(-1);
		}
		if (GetKeyDown(KeyEntries.Inventory0))
		{
			Inventory.Select(-2);
		}

		if (!PlayerBody.IsLoaded)
		{
			return;
		}
		// Both buttons are handled every frame they are held: ToolActionManager tells a held click
		// from a new one by the frame count.
		if (GetKeyState(KeyEntries.PrimaryAction))
		{
			PlayerClickedData data = GetClickData(PlayerClickedData.ClickType.Left);
			ToolActionManager.ProcessBlockHit(ref data);
		}
		if (GetKeyState(KeyEntries.SecondaryAction))
		{
			PlayerClickedData data = GetClickData(PlayerClickedData.ClickType.Right);
			// Holding the button builds again every AutoBuildCooldown seconds, when the server allows
			// it; a fresh press always builds.
			ServerProvidedSettings settings = ServerProvidedSettings.Instance;
			data.onBuildCooldown = !GetKeyDown(KeyEntries.SecondaryAction) && (!settings.AutoBuildEnabled || Time.time - lastBuildTime < settings.AutoBuildCooldown);
			if (!data.onBuildCooldown)
			{
				lastBuildTime = Time.time;
			}
			ToolActionManager.ProcessBlockBuild(ref data);
		}
	}

	/// <summary>
	/// What the player points at, with the same ray the hover marker uses.
	/// </summary>
	private static PlayerClickedData GetClickData(PlayerClickedData.ClickType clickType)
	{
		PlayerClickedData data = default(PlayerClickedData);
		data.clickType = clickType;
		data.PlayerEyePosition = PlayerBody.PositionReal;
		data.PlayerAimDirection = PlayerBody.Forward;
		PlayerBody.TryRaycast((VoxelPhysics.RayCastType)5, out data.rayCastHit);
		if (data.rayCastHit.rayHitType == RayHitType.Block)
		{
			Data.World.TryGetTypeAt(data.VoxelHit, out data.typeHit);
		}
		data.typeSelected = Inventory.GetSelectedType();
		data.typeToBuild = data.typeSelected;
		return data;
	}
}
