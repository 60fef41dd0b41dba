/*
 * Client-side tool logic for placing single guard or miner job blocks and for marking out
 * rectangular farm and forestry areas. SetAreaType picks the job. OnHover then previews and checks
 * the target. OnRightClick either places a rotated job block or works through the area selection:
 * the first click sets a corner, and a later click commits the area only if OnHover has marked it
 * valid. All methods share static state: selectionMinimum shows whether a selection is in
 * progress, OnHover writes selectionMaximum and isValid, and OnRightClick reads them. OnLeftClick
 * cancels a selection or opens popups.
 */
using System.Collections.Generic;
using BlockTypes.Builtin;
using ColonySurvival.Client;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using ColonySurvival.Client.UI.Ingame;
using Welremex.Selecting;
using UnityEngine;
using Welremex.UI.Localization;
using Welremex.AI.Areas;


namespace Welremex.Tools
{
	public static class ToolJobs
	{
		/// <summary>
		/// Decides which branch each hover and click handler takes; only SetAreaType and Reset
		/// change it.
		/// </summary>
		private static AreaType currentAreaType;

		/// <summary>
		/// First corner set by right click, not necessarily the smaller coordinate; invalidPos
		/// means no area selection is in progress.
		/// </summary>
		private static Vector3Int selectionMinimum;

		/// <summary>
		/// Corner under the cursor, rewritten on every OnHover while a selection is in progress.
		/// </summary>
		private static Vector3Int selectionMaximum;

		/// <summary>
		/// Time of the last ClearSelection, used by OnLeftClick to ignore clicks for 0.25 s
		/// afterwards.
		/// </summary>
		private static double lastClear;

		/// <summary>
		/// Created once by CheckSelection and hidden on clear rather than replaced; only Reset
		/// drops it.
		/// </summary>
		private static Welremex.Selecting.Selection selection;

		/// <summary>
		/// Set true only when OnHover finishes every check on the current bounds; OnRightClick
		/// commits an area only while it is true.
		/// </summary>
		private static bool isValid;

		/// <summary>
		/// SetSelection returns without changing colour or text for any area type missing from this
		/// map.
		/// </summary>
		private static Dictionary<AreaType, string> TranslationKeys;

		/// <summary>
		/// Rendered frame of the previous right click, compared with the current frame to detect a
		/// held button.
		/// </summary>
		private static int LastHeldToolJobFrame;

		/// <summary>
		/// Starts in the same state Reset produces; selection and isValid keep their default null
		/// and false.
		/// </summary>
		static ToolJobs()
		{
			ToolJobs.currentAreaType = AreaType.None;
			ToolJobs.selectionMinimum = Vector3Int.invalidPos;
			ToolJobs.selectionMaximum = Vector3Int.invalidPos;
			ToolJobs.lastClear = 0.0;
			Dictionary<AreaType, string> dictionary = new Dictionary<AreaType, string>();
			dictionary.Add(AreaType.BerryFarm, "popup.tooljob.berryfarmertool");
			dictionary.Add(AreaType.FlaxFarm, "popup.tooljob.flaxfarmertool");
			dictionary.Add(AreaType.Forestry, "popup.tooljob.forestertool");
			dictionary.Add(AreaType.GuardDayBow, "popup.tooljob.jobbowday");
			dictionary.Add(AreaType.GuardDayCrossbow, "popup.tooljob.jobcrossbowday");
			dictionary.Add(AreaType.GuardDayMatchlock, "popup.tooljob.jobmatchlockday");
			dictionary.Add(AreaType.GuardDaySlinger, "popup.tooljob.jobslingerday");
			dictionary.Add(AreaType.GuardNightBow, "popup.tooljob.jobbownight");
			dictionary.Add(AreaType.GuardNightCrossbow, "popup.tooljob.jobcrossbownight");
			dictionary.Add(AreaType.GuardNightMatchlock, "popup.tooljob.jobmatchlocknight");
			dictionary.Add(AreaType.GuardNightSlinger, "popup.tooljob.jobslingernight");
			dictionary.Add(AreaType.Mine, "popup.tooljob.minertool");
			dictionary.Add(AreaType.None, "popup.tooljob.notool");
			dictionary.Add(AreaType.WheatFarm, "popup.tooljob.wheatfarmertool");
			dictionary.Add(AreaType.AlkanetFarm, "popup.tooljob.alkanetfarmertool");
			dictionary.Add(AreaType.HollyhockFarm, "popup.tooljob.hollyhockfarmertool");
			dictionary.Add(AreaType.WolfsbaneFarm, "popup.tooljob.wolfsbanefarmertool");
			ToolJobs.TranslationKeys = dictionary;
			ToolJobs.LastHeldToolJobFrame = -1;
		}

		/// <summary>
		/// Drops the selection object reference, so the next area selection builds a new one;
		/// lastClear and LastHeldToolJobFrame keep their values.
		/// </summary>
		public static void Reset()
		{
			ToolJobs.currentAreaType = AreaType.None;
			ToolJobs.selectionMinimum = Vector3Int.invalidPos;
			ToolJobs.selectionMaximum = Vector3Int.invalidPos;
			ToolJobs.selection = null;
			ToolJobs.isValid = false;
		}

		/// <summary>
		/// A left click during a selection only cancels it. Otherwise, after the debounce, it opens
		/// the area popup for an existing area at the aimed block or the block above it, or else
		/// the job tool popup.
		/// </summary>
		public static void OnLeftClick(bool didHitVoxel, Vector3Int locationAim, Vector3Int locationBuild)
		{
			if (ToolJobs.selectionMinimum.IsValid)
			{
				ToolJobs.ClearSelection();
				return;
			}
			// Example: a clear at 10.0 s followed by a click at 10.2 s gives 0.2, below 0.25, so
			// the click is ignored.
			if (Time.SecondsSinceStartDouble - ToolJobs.lastClear < 0.25)
			{
				return;
			}
			if (didHitVoxel)
			{
				if (AreaTracker.TryHighlightArea(locationAim))
				{
					PopupAreaSelection.SetPosition(locationAim);
					ManagementObject.ActivatePopup("AreaSelection");
					return;
				}
				// Aiming at the ground under an area hits the block below it, so the cell one
				// above is tried as well.
				if (AreaTracker.TryHighlightArea(locationAim.Add(0, 1, 0)))
				{
					PopupAreaSelection.SetPosition(locationAim.Add(0, 1, 0));
					ManagementObject.ActivatePopup("AreaSelection");
					return;
				}
			}
			ManagementObject.ActivatePopup("ToolJob");
		}

		/// <summary>
		/// Only the first corner is reset; selectionMaximum is stale but is rewritten by the next
		/// hover before any use.
		/// </summary>
		public static void ClearSelection()
		{
			ToolJobs.lastClear = Time.SecondsSinceStartDouble;
			ToolJobs.isValid = false;
			ToolJobs.selectionMinimum = Vector3Int.invalidPos;
			ManagementObject.ShowSelectionSize(false);
			if (ToolJobs.selection != null)
			{
				ToolJobs.selection.SetActive(false);
			}
		}

		private static void CheckSelection()
		{
			if (ToolJobs.selection == null)
			{
				ToolJobs.selection = Welremex.Selecting.Selection.New(SelectionType.TwoD);
			}
		}

		/// <summary>
		/// With x times z equal to zero only the tool name is shown. Otherwise the label has three
		/// lines, for example "name", "5 x 4 (20)" and the reason text.
		/// </summary>
		private static void SetSelection(UnityEngine.Color color, int x, int z, string text)
		{
			string translationKey;
			if (!ToolJobs.TranslationKeys.TryGetValue(ToolJobs.currentAreaType, out translationKey))
			{
				return;
			}
			string areaName = Locale.GetTranslation(translationKey);
			if (ToolJobs.selection != null)
			{
				ToolJobs.selection.SetColor(color);
			}
			if (x * z == 0)
			{
				ManagementObject.SetSelectionText(areaName);
			}
			else
			{

				ManagementObject.SetSelectionText(string.Format("{0}\n{1} x {2} ({3})\n{4}", new object[]
				{
					areaName,
					x,
					z,
					x * z,
					text
				}));
			}
			ManagementObject.ShowSelectionSize(true);
		}

		/// <summary>
		/// True only if an NPC can stand here and the block beneath has custom data whose
		/// minerIsMineable flag is true; unreadable blocks or missing data give false.
		/// </summary>
		private static bool IsMineable(Vector3Int location)
		{
			if (!NPCCanStandAt(location))
			{
				return false;
			}
			ushort typeID;
			if (!Data.World.TryGetTypeAt(location.Add(0, -1, 0), out typeID))
			{
				return false;
			}
			Welremex.JSON.JSONNode customDataNode = ItemTypes.GetType(typeID).CustomDataNode;
			if (customDataNode != null)
			{
				bool value;
				customDataNode.TryGetAsOrDefault<bool>("minerIsMineable", out value, false);
				return value;
			}
			return false;
		}

		private static bool IsGuardable(Vector3Int location)
		{
			return ToolJobs.NPCCanStandAt(location);
		}

		/// <summary>
		/// Requires a solid block below and non-solid blocks at and above the location; if any of
		/// the three cannot be read, the result is false.
		/// </summary>
		private static bool NPCCanStandAt(Vector3Int location)
		{
			ushort typeAbove;
			if (!Data.World.TryGetTypeAt(location.Add(0, 1, 0), out typeAbove))
			{
				return false;
			}
			ushort typeAt;
			if (!Data.World.TryGetTypeAt(location, out typeAt))
			{
				return false;
			}
			ushort typeBelow;
			if (!Data.World.TryGetTypeAt(location.Add(0, -1, 0), out typeBelow))
			{
				return false;
			}
			return ItemTypes.Solids[typeBelow] && !ItemTypes.Solids[typeAt] && !ItemTypes.Solids[typeAbove];
		}

		/// <summary>
		/// For mine and guard types it colours the rotatable block preview green or red. For area
		/// types it rebuilds the bounds from both corners and runs the checks in order: the first
		/// failing check paints the box red with its reason and returns, leaving isValid false.
		/// </summary>
		public static void OnHover(Vector3Int location)
		{
			switch (ToolJobs.currentAreaType)
			{
			case AreaType.Mine:
			{
				// Zero sizes make SetSelection show just the tool name.
				ToolJobs.SetSelection(UnityEngine.Color.white, 0, 0, string.Empty);
				UnityEngine.Color color = ToolJobs.IsMineable(location) ? UnityEngine.Color.green : UnityEngine.Color.red;
				Rotating.OnHoverRotatable(location, color);
				return;
			}
			case AreaType.GuardDaySlinger:
			case AreaType.GuardDayBow:
			case AreaType.GuardDayCrossbow:
			case AreaType.GuardDayMatchlock:
			case AreaType.GuardNightSlinger:
			case AreaType.GuardNightBow:
			case AreaType.GuardNightCrossbow:
			case AreaType.GuardNightMatchlock:
			{
				ToolJobs.SetSelection(UnityEngine.Color.white, 0, 0, string.Empty);
				UnityEngine.Color color2 = ToolJobs.IsGuardable(location) ? UnityEngine.Color.green : UnityEngine.Color.red;
				Rotating.OnHoverRotatable(location, color2);
				return;
			}
			default:
				// With no first corner there is nothing to size, so only the tool name is shown.
				if (!ToolJobs.selectionMinimum.IsValid)
				{
					ToolJobs.SetSelection(UnityEngine.Color.white, 0, 0, string.Empty);
					return;
				}
				if (!location.IsValid)
				{
					ManagementObject.ShowSelectionSize(false);
					return;
				}
				ToolJobs.CheckSelection();
				ToolJobs.selectionMaximum = location;
				// Min and Max sort the corners, so the bounds are the same whichever direction the
				// player drags.
				BoundsInt boundsInt = new BoundsInt(Vector3Int.Min(ToolJobs.selectionMinimum, ToolJobs.selectionMaximum), 
					Vector3Int.Max(ToolJobs.selectionMinimum, ToolJobs.selectionMaximum));
				// Adds one to count blocks on each axis, matching the inclusive loops below; for
				// example, a Size.x of 4 gives 5 blocks.
				int sizeX = boundsInt.Size.x + 1;
				int sizeZ = boundsInt.Size.z + 1;
				// Checks run only when SetBounds returns true; otherwise isValid and the label
				// keep their previous state.
				if (ToolJobs.selection.SetBounds(boundsInt.ToUnityBounds))
				{
					// Cleared first so that every early return below leaves the selection
					// uncommittable.
					ToolJobs.isValid = false;
					if (!ToolJobs.selection.Is2D)
					{
						ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.notflat"));
						return;
					}
					if (ToolJobs.currentAreaType == AreaType.BerryFarm)
					{
						// Integer division halves x rounding down and z rounding up. Example: 5 x
						// 7 gives 2 * 4 = 8, which passes, while 6 x 7 gives 12, which is too
						// large. The count must be between 8 and 10.
						int bushCount = sizeX / 2 * ((sizeZ + 1) / 2);
						if (bushCount < 8)
						{
							ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.toosmall"));
							return;
						}
						if (bushCount > 10)
						{
							ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.toolarge"));
							return;
						}
					}
					else
					{
						// Other area types need 20 to 100 blocks inclusive; for example 4 x 5 = 20
						// passes, and 3 x 6 = 18 is too small.
						if (sizeX * sizeZ < 20)
						{
							ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.toosmall"));
							return;
						}
						if (sizeX * sizeZ > 100)
						{
							ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.toolarge"));
							return;
						}
					}
					if (AreaTracker.Intersects(boundsInt))
					{
						ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.coversarea"));
						return;
					}
					// As grouped, an x width under 3 fails only for Forestry, while a z depth
					// under 3 fails for every area type.
					if ((ToolJobs.currentAreaType == AreaType.Forestry && sizeX < 3) || sizeZ < 3)
					{
						ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.toonarrow"));
						return;
					}
					// Each column needs a fertile block under the floor layer, an allowed block in
					// the floor layer and a non-solid block above it.
					for (int i = boundsInt.min.x; i <= boundsInt.max.x; i++)
					{
						for (int j = boundsInt.min.z; j <= boundsInt.max.z; j++)
						{
							ushort blockType;
							if (!Data.World.TryGetTypeAt(new Vector3Int(i, boundsInt.min.y - 1, j), out blockType) || !ItemTypes.GetType(blockType).IsFertile)
							{
								// Under the floor, type 0 is reported as not flat and any other
								// non-fertile type as not arable.
								if (blockType != 0)
								{
									ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.notarable"));
									return;
								}
								ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.notflat"));
								return;
							}
							else
							{
								// An unreadable block stops validation silently, with isValid
								// still false and the label unchanged.
								if (!Data.World.TryGetTypeAt(new Vector3Int(i, boundsInt.min.y, j), out blockType))
								{
									return;
								}
								// Wheat allows stages 1 to 3; flax, alkanet, hollyhock and
								// wolfsbane allow stages 1 and 2; forestry and berry farms allow
								// only type 0.
								switch (ToolJobs.currentAreaType)
								{
								case AreaType.WheatFarm:
									if (blockType != 0 && blockType != BuiltinBlocks.WheatStage1 && blockType != BuiltinBlocks.WheatStage2 && blockType != BuiltinBlocks.WheatStage3)
									{
										ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
										return;
									}
									break;
								case AreaType.Forestry:
								case AreaType.BerryFarm:
									if (blockType != 0)
									{
										ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
										return;
									}
									break;
								case AreaType.FlaxFarm:
									if (blockType != 0 && blockType != BuiltinBlocks.FlaxStage1 && blockType != BuiltinBlocks.FlaxStage2)
									{
										ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
										return;
									}
									break;
								case AreaType.AlkanetFarm:
									if (blockType != 0 && blockType != BuiltinBlocks.AlkanetStage1 && blockType != BuiltinBlocks.AlkanetStage2)
									{
										ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
										return;
									}
									break;
								case AreaType.HollyhockFarm:
									if (blockType != 0 && blockType != BuiltinBlocks.HollyhockStage1 && blockType != BuiltinBlocks.HollyhockStage2)
									{
										ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
										return;
									}
									break;
								case AreaType.WolfsbaneFarm:
									if (blockType != 0 && blockType != BuiltinBlocks.WolfsbaneStage1 && blockType != BuiltinBlocks.WolfsbaneStage2)
									{
										ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
										return;
									}
									break;
								// Any other area type ends validation here with isValid still
								// false.
								default:
									return;
								}
								if (!Data.World.TryGetTypeAt(new Vector3Int(i, boundsInt.min.y + 1, j), out blockType))
								{
									return;
								}
								// Blocks the area if the layer above the floor holds a solid
								// block.
								if (ItemTypes.GetType(blockType).IsSolid)
								{
									ToolJobs.SetSelection(UnityEngine.Color.red, sizeX, sizeZ, Locale.GetTranslation("popup.tooljob.occupiedblocks"));
									return;
								}
							}
						}
					}
					// Reached only after every column passes, so only here does the box turn green
					// and the area become committable.
					ToolJobs.SetSelection(UnityEngine.Color.green, sizeX, sizeZ, string.Empty);
					ToolJobs.isValid = true;
				}
				return;
			}
		}

		/// <summary>
		/// Mine and guard clicks place a job block, and farm and forestry clicks build or commit an
		/// area selection; any other type opens the tool popup.
		/// </summary>
		public static void OnRightClick(Vector3Int locationBuild)
		{
			// Example: calls on frames 100 and 101 make the second call held, so holding the
			// button acts only on the first frame.
			bool isHeld = ToolJobs.LastHeldToolJobFrame + 1 == UnityEngine.Time.renderedFrameCount;
			ToolJobs.LastHeldToolJobFrame = UnityEngine.Time.renderedFrameCount;
			switch (ToolJobs.currentAreaType)
			{
			case AreaType.None:
			default:
				ManagementObject.ShowSelectionSize(false);
				ManagementObject.ActivatePopup("ToolJob");
				return;
			case AreaType.Mine:
				if (isHeld)
				{
					return;
				}
				// Places the miner job block, rotated to the current rotation, at the build
				// position; an unsuitable spot opens the tool popup instead.
				if (ToolJobs.IsMineable(locationBuild))
				{
					GameAction.RequestBlockChange(locationBuild, Rotating.GetRotatedType(ItemTypes.IndexLookup.GetIndex("minerjob")));
					return;
				}
				ManagementObject.ShowSelectionSize(false);
				ManagementObject.ActivatePopup("ToolJob");
				return;
			case AreaType.GuardDaySlinger:
			case AreaType.GuardDayBow:
			case AreaType.GuardDayCrossbow:
			case AreaType.GuardDayMatchlock:
			case AreaType.GuardNightSlinger:
			case AreaType.GuardNightBow:
			case AreaType.GuardNightCrossbow:
			case AreaType.GuardNightMatchlock:
				// Each guard type maps to its own job block name; like the miner block, it is
				// placed only on a fresh click at a standable position.
				if (!isHeld && ToolJobs.IsGuardable(locationBuild))
				{
					string jobBlockName;
					switch (ToolJobs.currentAreaType)
					{
					case AreaType.GuardDayBow:
						jobBlockName = "guardbowdayjob";
						break;
					case AreaType.GuardDayCrossbow:
						jobBlockName = "guardcrossbowdayjob";
						break;
					case AreaType.GuardDayMatchlock:
						jobBlockName = "guardmatchlockdayjob";
						break;
					case AreaType.GuardDaySlinger:
						jobBlockName = "guardslingerdayjob";
						break;
					case AreaType.GuardNightBow:
						jobBlockName = "guardbownightjob";
						break;
					case AreaType.GuardNightCrossbow:
						jobBlockName = "guardcrossbownightjob";
						break;
					case AreaType.GuardNightMatchlock:
						jobBlockName = "guardmatchlocknightjob";
						break;
					case AreaType.GuardNightSlinger:
						jobBlockName = "guardslingernightjob";
						break;
					default:
						return;
					}
					GameAction.RequestBlockChange(locationBuild, Rotating.GetRotatedType(ItemTypes.IndexLookup.GetIndex(jobBlockName)));
					return;
				}
				return;
			case AreaType.Forestry:
			case AreaType.WheatFarm:
			case AreaType.FlaxFarm:
			case AreaType.BerryFarm:
			case AreaType.AlkanetFarm:
			case AreaType.HollyhockFarm:
			case AreaType.WolfsbaneFarm:
				// The first fresh click sets the first corner. A later click commits only if the
				// last hover marked the area valid, and an invalid second click does nothing.
				if (!isHeld)
				{
					ToolJobs.CheckSelection();
					if (!ToolJobs.selectionMinimum.IsValid)
					{
						// The first corner is not set for an invalid or zero position, or for one
						// already inside a tracked area.
						if (locationBuild.IsValid && locationBuild != Vector3Int.zero && !AreaTracker.IsArea(locationBuild))
						{
							ToolJobs.selectionMinimum = locationBuild;
						}
					}
					else if (ToolJobs.isValid)
					{
						// Rebuilt the same way as in OnHover, so the area sent matches the bounds
						// that were validated.
						BoundsInt boundsInt = new BoundsInt(Vector3Int.Min(ToolJobs.selectionMinimum, ToolJobs.selectionMaximum), 
							Vector3Int.Max(ToolJobs.selectionMinimum, ToolJobs.selectionMaximum));
						// Identifier of the area type included in the message.
						string text;
						switch (ToolJobs.currentAreaType)
						{
						case AreaType.FlaxFarm:
							text = "welremex.flaxfarm";
							break;
						case AreaType.Forestry:
							text = "welremex.temperateforest";
							break;
						case AreaType.WheatFarm:
							text = "welremex.wheatfarm";
							break;
						case AreaType.BerryFarm:
							text = "welremex.berryfarm";
							break;
						case AreaType.AlkanetFarm:
							text = "welremex.alkanetfarm";
							break;
						case AreaType.HollyhockFarm:
							text = "welremex.hollyhockfarm";
							break;
						case AreaType.WolfsbaneFarm:
							text = "welremex.wolfsbanefarm";
							break;
						default:
							return;
						}
						// Message fields in order: message type, the ushort 2, the area
						// identifier, the minimum corner, then the maximum corner.
						using (ByteBuilder byteBuilder = ByteBuilder.Get())
						{
							byteBuilder.Write((ushort)General.Networking.ServerMessageType.SelectionMade);
							byteBuilder.Write((ushort)2);
							byteBuilder.Write(text);
							byteBuilder.Write(boundsInt.min);
							byteBuilder.Write(boundsInt.max);
							ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
						}
						// Registered locally right away, so later Intersects and IsArea checks
						// include it.
						AreaTracker.Add(new Area(boundsInt));
						// This also sets lastClear, so left clicks in the next 0.25 s are ignored.
						ToolJobs.ClearSelection();
					}
				}
				return;
			}
		}

		/// <summary>
		/// Only the type changes; a first corner already set stays and is validated under the new
		/// type on the next hover.
		/// </summary>
		public static void SetAreaType(AreaType type)
		{
			ToolJobs.currentAreaType = type;
		}
	}
}
