/*
 * Holds the player's client settings as a lazily created singleton of Variables, saved to and
 * loaded from a JSON file. Plain settings are fields marked AutoVariable, each carrying its
 * default as text, and they go through the helper's LoadAutoVariables and ToJSON; fields marked
 * NonAutoVariable are handled here by hand. Key bindings are kept apart from the other settings:
 * defaults are built in the constructor, the "controls" object of the file overrides them on each
 * reload, and Serialize writes them back under that name. Set is the single path for a change: it
 * updates a field or a binding, writes the file and reloads, so derived values are worked out
 * again.
 */
using System;
using System.Collections.Generic;
using General.Settings;
using Welremex;
using Welremex.JSON;
using Welremex.UI.SettingsMenu;
using UnityEngine;

public static class SavedVariables
{
	private static Variables _Instance;

	/// <summary>
	/// Created on first access; since the constructor loads the file, that first access also reads
	/// from disk.
	/// </summary>
	public static Variables Get
	{
		get
		{
			if (_Instance == null)
			{
				_Instance = new Variables();
			}
			return _Instance;
		}
	}

	public class Variables : VariablesHelper
	{
		/// <summary>
		/// The text in each AutoVariable is the field's default value, written as text.
		/// </summary>
		[AutoVariable("True")]
		public bool AnisotropicFiltering;

		[AutoVariable("True")]
		public bool FullScreen;

		/// <summary>
		/// -1 means no resolution was chosen; ReloadSettings swaps both axes for the display's
		/// system size and turns FullScreen on.
		/// </summary>
		[AutoVariable("-1")]
		public int ResolutionX;

		[AutoVariable("-1")]
		public int ResolutionY;

		[AutoVariable("240")]
		public int RefreshRate;

		[AutoVariable("0")]
		public int ShaderQuality;

		[AutoVariable("0")]
		public int SunShadowDistance;

		[AutoVariable("0")]
		public int SunShadowQuality;

		[AutoVariable("1")]
		public int VSync;

		[AutoVariable("60")]
		public int FieldOfView;

		[AutoVariable("True")]
		public bool LightScattering;

		[AutoVariable("True")]
		public bool AmbientOcclusion;

		[AutoVariable("True")]
		public bool EyeAdaptation;

		[AutoVariable("True")]
		public bool Bloom;

		[AutoVariable("True")]
		public bool DepthOfField;

		[AutoVariable("TerrainFrequent")]
		public SettingsVideo.AmbientReflectionType AmbientReflections;

		[AutoVariable("None")]
		public SettingsVideo.AntiAliasingType AntiAliasing;

		[AutoVariable("0.5")]
		public float MouseSensitivityX;

		[AutoVariable("0.5")]
		public float MouseSensitivityY;

		[AutoVariable("0.03")]
		public float MouseSmoothingX;

		[AutoVariable("0.03")]
		public float MouseSmoothingY;

		[AutoVariable("True")]
		public bool MouseSmoothingOn;

		[AutoVariable("True")]
		public bool MouseSmoothingLockAxes;

		[AutoVariable("True")]
		public bool MouseSensitivityLockAxes;

		[AutoVariable("0")]
		public float MasterVolume;

		[AutoVariable("0")]
		public float EffectsVolume;

		[AutoVariable("0")]
		public float AmbientVolume;

		[AutoVariable("0")]
		public float TorchVolume;

		[AutoVariable("0")]
		public float MenuVolume;

		/// <summary>
		/// Not read from the file; ReloadSettings increments it on every reload.
		/// </summary>
		[NonAutoVariable]
		public int VolumeVersion;

		[AutoVariable("en-US")]
		public string Localization;

		[NonAutoVariable]
		public int LocaleVersion;

		[AutoVariable("5")]
		public float NPCUpdateTimeout;

		[AutoVariable("2.0")]
		public double VoxelSelectionShowTime;

		[AutoVariable("32")]
		public int TorchClosePassOptimizationCount;

		/// <summary>
		/// Rebuilt on every reload as a copy of DefaultKeyBindings with the file's "controls"
		/// entries laid over it.
		/// </summary>
		[NonAutoVariable]
		public Dictionary<InputManager.KeyEntries, KeyCode> KeyBindings;

		[NonAutoVariable]
		public Dictionary<InputManager.KeyEntries, KeyCode> DefaultKeyBindings;

		public Variables()
		{
			// Keyed by action, so several actions may share one key; Sprint, StackCrafting and
			// FlyFast are all LeftShift.
			DefaultKeyBindings = new Dictionary<InputManager.KeyEntries, KeyCode>(default(InputManager.KeyEntriesComparer))
			{
				{
					InputManager.KeyEntries.PrimaryAction,
					KeyCode.Mouse0
				},
				{
					InputManager.KeyEntries.SecondaryAction,
					KeyCode.Mouse1
				},
				{
					InputManager.KeyEntries.RotateObject,
					KeyCode.R
				},
				{
					InputManager.KeyEntries.Escape,
					KeyCode.Escape
				},
				{
					InputManager.KeyEntries.ToggleInventory,
					KeyCode.I
				},
				{
					InputManager.KeyEntries.ToggleChat,
					KeyCode.T
				},
				{
					InputManager.KeyEntries.ToggleLight,
					KeyCode.G
				},
				{
					InputManager.KeyEntries.MoveForward,
					KeyCode.W
				},
				{
					InputManager.KeyEntries.MoveLeft,
					KeyCode.A
				},
				{
					InputManager.KeyEntries.MoveBack,
					KeyCode.S
				},
				{
					InputManager.KeyEntries.MoveRight,
					KeyCode.D
				},
				{
					InputManager.KeyEntries.Jump,
					KeyCode.Space
				},
				{
					InputManager.KeyEntries.Sprint,
					KeyCode.LeftShift
				},
				{
					InputManager.KeyEntries.Inventory1,
					KeyCode.Alpha1
				},
				{
					InputManager.KeyEntries.Inventory2,
					KeyCode.Alpha2
				},
				{
					InputManager.KeyEntries.Inventory3,
					KeyCode.Alpha3
				},
				{
					InputManager.KeyEntries.Inventory4,
					KeyCode.Alpha4
				},
				{
					InputManager.KeyEntries.Inventory5,
					KeyCode.Alpha5
				},
				{
					InputManager.KeyEntries.Inventory6,
					KeyCode.Alpha6
				},
				{
					InputManager.KeyEntries.Inventory7,
					KeyCode.Alpha7
				},
				{
					InputManager.KeyEntries.Inventory8,
					KeyCode.Alpha8
				},
				{
					InputManager.KeyEntries.Inventory9,
					KeyCode.Alpha9
				},
				{
					InputManager.KeyEntries.Inventory0,
					KeyCode.Alpha0
				},
				{
					InputManager.KeyEntries.StackCrafting,
					KeyCode.LeftShift
				},
				{
					InputManager.KeyEntries.ToggleQuickStartPopup,
					KeyCode.F1
				},
				{
					InputManager.KeyEntries.TakeScreenshot,
					KeyCode.F11
				},
				{
					InputManager.KeyEntries.ToggleFlight,
					KeyCode.F
				},
				{
					InputManager.KeyEntries.FlyFast,
					KeyCode.LeftShift
				},
				{
					InputManager.KeyEntries.FlySlow,
					KeyCode.LeftControl
				},
				{
					InputManager.KeyEntries.FlyUp,
					KeyCode.Q
				},
				{
					InputManager.KeyEntries.FlyDown,
					KeyCode.Z
				},
				{
					InputManager.KeyEntries.ToggleInterface,
					KeyCode.F4
				},
				{
					InputManager.KeyEntries.ToggleStats,
					KeyCode.F5
				},
				{
					InputManager.KeyEntries.ToggleDevMenu,
					KeyCode.F6
				},
				{
					InputManager.KeyEntries.IncreaseFieldOfView,
					KeyCode.KeypadPlus
				},
				{
					InputManager.KeyEntries.DecreaseFieldOfView,
					KeyCode.KeypadMinus
				},
				{
					InputManager.KeyEntries.ResetFieldOfView,
					KeyCode.KeypadMultiply
				},
				{
					InputManager.KeyEntries.DumpHeapMemory,
					KeyCode.F10
				},
				{
					InputManager.KeyEntries.ToggleAutoFocus,
					KeyCode.F7
				},
				{
					InputManager.KeyEntries.ToggleExtraSmoothMouse,
					KeyCode.F8
				},
				{
					InputManager.KeyEntries.ToggleFocusPoint,
					KeyCode.F9
				}
			};
			// Must be set before ReloadSettings, which deserializes from this path.
			file = "gamedata/savegames/client.json";
			ReloadSettings();
			VariablesTracker.Add(this);
		}

		public override void ReloadSettings()
		{
			// With errorIfMissing false a missing file leaves rootSettingsNode null, and the null
			// check below then keeps the default bindings.
			JSON.Deserialize(file, out rootSettingsNode, errorIfMissing: false);
			// shouldSave is true when LoadAutoVariables reports that the file should be rewritten. It is
			// acted on only after resolution and key bindings are settled, so the saved file holds
			// the final values.
			bool shouldSave = LoadAutoVariables(this, true);
			// A copy, so overrides from the file never change DefaultKeyBindings, and any action
			// missing from the file keeps its default key.
			KeyBindings = new Dictionary<InputManager.KeyEntries, KeyCode>(DefaultKeyBindings, default(InputManager.KeyEntriesComparer));
			if (rootSettingsNode != null && rootSettingsNode.TryGetChild("controls", out var node))
			{
				foreach (KeyValuePair<string, JSONNode> item in node.LoopObject())
				{
					// An entry whose name or key does not parse is logged and skipped; the entries
					// around it are still applied.
					try
					{
						KeyBindings[item.Key.ChangeType<InputManager.KeyEntries>()] = item.Value.GetAs<KeyCode>();
					}
					catch (Exception)
					{
						Log.WriteError("Failed to parse key binding: {0} -> {1}", item.Key, item.Value.GetAs<string>());
					}
				}
			}
			// Either axis at -1 replaces both, so a file holding 1920 and -1 ends up with the full
			// system width and height.
			if (ResolutionX == -1 || ResolutionY == -1)
			{
				ResolutionX = Display.main.systemWidth;
				ResolutionY = Display.main.systemHeight;
				Log.Write("Set resolution to {0} x {1} (was -1, this is \"SystemWidth/Height\"", ResolutionX, ResolutionY);
				FullScreen = true;
			}
			if (shouldSave)
			{
				Serialize();
			}
			// The audio manager applies the volumes again when this changes.
			VolumeVersion++;
		}

		/// <summary>
		/// A change made in the settings menu: the AutoVariable field or the key binding of that
		/// name takes the text, read as a default value is read; the file is written and loaded
		/// again, as a reload does.
		/// </summary>
		public void Set(string name, string text)
		{
			// A name that parses as an action changes a binding; for example Set("Jump", "J")
			// binds Jump to J.
			InputManager.KeyEntries key;
			if (Enum.TryParse(name, out key))
			{
				KeyBindings[key] = text.ChangeType<KeyCode>();
			}
			else
			{
				// Any other name must match a public field of this class; Set("FieldOfView", "75")
				// stores the int 75.
				System.Reflection.FieldInfo field = GetType().GetField(name);
				// ChangeType is generic, so it is closed over the field's own type through
				// reflection and the text is converted to match that field.
				field.SetValue(this, typeof(Extensions).GetMethod("ChangeType").MakeGenericMethod(field.FieldType).Invoke(null, new object[] { text }));
			}
			// The file is written before reloading, so the reload reads back the new value and
			// redoes the resolution check and the VolumeVersion bump.
			Serialize();
			ReloadSettings();
		}

		public void Serialize()
		{
			JSONNode root = ToJSON();
			JSONNode controls = new JSONNode(NodeType.Object);
			// The "controls" node is attached to the root first and filled afterwards, so the
			// written file holds every binding.
			root.SetAs("controls", controls);
			foreach (KeyValuePair<InputManager.KeyEntries, KeyCode> keyBinding in KeyBindings)
			{
				// Actions and keys are written by name, the same form ReloadSettings parses back.
				controls.SetAs(keyBinding.Key.ToString(), keyBinding.Value.ToString());
			}
			// The last argument is passed as 2 so the file is written with that indentation
			// setting.
			JSON.Serialize(file, root, 2);
		}
	}
}
