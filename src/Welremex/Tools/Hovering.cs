using System;
using UnityEngine;
using Shared;
using Welremex.Selecting;
using Welremex.JSON;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
namespace Welremex.Tools
{
	public static class Hovering
	{
		public static void Update()
		{
			VoxelRayCastHit hit;
			if (PlayerBody.TryRaycast((VoxelPhysics.RayCastType)5, out hit))
			{
				OnHover(Inventory.GetSelectedType(), hit);
			}
		}

		private static void OnHover(ushort type, VoxelRayCastHit hit)
		{
			if (hit.rayHitType != RayHitType.Block)
			{
				return;
			}

			ushort block;
			// Both the aimed build voxel and the block below it must be in a loaded chunk; the
			// type read into block is not used, only whether the lookup succeeded.
			if (!Data.World.TryGetTypeAt(hit.VoxelBuild, out block) || !Data.World.TryGetTypeAt(hit.VoxelBuild.Add(0, -1, 0), out block))
			{
				//if a block doesn't exist at either position, don't even try
				return;
			}

			// The command and construction tools show their own hover and return early, so the
			// rotation marker is never drawn for them.
			if (type == BlockTypes.Builtin.BuiltinBlocks.CommandTool)
			{
				ToolJobs.OnHover(hit.VoxelBuild);
				return;
			}
			else if (type == BlockTypes.Builtin.BuiltinBlocks.ConstructionTool)
			{
				ToolConstruction.OnHover(hit.voxelHit, hit.VoxelBuild);
				return;
			}
			else
			{
				ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.SetVoxelSelection(hit.voxelHit);
				if (type == BlockTypes.Builtin.BuiltinBlocks.SaveTool)
				{
					SaveTool.SetHover(hit.VoxelBuild);
				}
			}

			Vector3Int position = hit.VoxelBuild;

			bool isSolid;
			// For blocks that need a base, the marker shows only when the block below is solid;
			// other rotatable blocks always show it.
			if (Data.World.TryIsSolid(position.Add(0, -1, 0), out isSolid) && ItemTypesClient.Rotatable[type])
			{
				if (!ItemTypes.GetType(type).NeedsBase || isSolid)
				{
					Rotating.OnHoverRotatable(hit.VoxelBuild, Color.green);
				}
			}
		}
	}

	public static class Rotating
	{
		private static RotationSide rotationSide = RotationSide.XPositive;
		private static Mesh markerMesh;
		private static Material markerMaterial;
		private static MaterialPropertyBlock markerProperties;

		private enum RotationSide
		{
			XPositive,
			ZPositive,
			XNegative,
			ZNegative
		}
		public static void Rotate()
		{
			// Steps the side through XPositive, ZPositive, XNegative, ZNegative, then back to the
			// start.
			rotationSide = (RotationSide)(((int)rotationSide + 1) % 4);
		}
		/// <summary>
		/// Precondition: the type must have a RotatableData entry.
		/// </summary>
		public static ushort GetRotatedType(ushort type)
		{
			ItemTypesClient.RotatableSubTypes rotationEquivalents = ItemTypesClient.RotatableData[type];
			switch (rotationSide)
			{
				case RotationSide.XNegative:
					return rotationEquivalents.typeXMinus;
				case RotationSide.XPositive:
					return rotationEquivalents.typeXPlus;
				case RotationSide.ZNegative:
					return rotationEquivalents.typeZMinus;
				case RotationSide.ZPositive:
					return rotationEquivalents.typeZPlus;
				default:
					return type;
			}
		}

		public static void OnHoverRotatable(Vector3Int voxel, Color color)
		{
			// Mesh, property block and material are made once, on the first hover.
			if (markerMesh == null)
			{
				markerMesh = GameManager.Instance.RotationMesh;
				markerProperties = new MaterialPropertyBlock();
				markerMaterial = new Material(Shader.Find("Custom/PBSSimple"));
			}
			markerProperties.Clear();
			markerProperties.SetColor("_SelectionAlbedo", color.gamma);
			Quaternion q;
			switch (rotationSide)
			{
				case RotationSide.XNegative:
					q = Quaternion.LookRotation(Vector3.left, Vector3.up);
					break;
				case RotationSide.XPositive:
					q = Quaternion.LookRotation(Vector3.right, Vector3.up);
					break;
				case RotationSide.ZNegative:
					q = Quaternion.LookRotation(Vector3.back, Vector3.up);
					break;
				default:
					q = Quaternion.LookRotation(Vector3.forward, Vector3.up);
					break;
			}

			// The marker is drawn for this frame only, on layer 9; it has to be drawn again every
			// frame while hovering.
			Graphics.DrawMesh(markerMesh, FloatingOrigin.RealToFake(voxel.Vector), q, markerMaterial, 9, null, 0, markerProperties);
		}
	}

	public static class SaveTool
	{
		private static Vector3Int savedPosition = Vector3Int.invalidPos;

		private static Mesh mesh;
		private static Material material;

		/// <summary>
		/// The first call stores a corner; the second saves the box and always resets in finally,
		/// even when a chunk is not loaded or saving throws.
		/// </summary>
		public static void SetPosition(Vector3Int position)
		{
			if (savedPosition.IsValid)
			{
				try
				{
					if (Data.World.GetChunk(position.ToChunk()) == null)
					{
						PrintText("Ignored savetool; position " + position + " isn't loaded");
						return;
					}
					if (Data.World.GetChunk(savedPosition.ToChunk()) == null)
					{
						PrintText("Ignored savetool; position " + savedPosition + " isn't loaded");
						return;
					}
					
					JSONNode storage = new JSONNode(NodeType.Array);
					
					GetBlocks(savedPosition, position, storage);

					if (storage.ChildCount > 0)
					{
						// The file is named after the local time to the second, so two saves in
						// the same second use the same name.
						Welremex.JSON.JSON.Serialize(string.Format("gamedata/structures/{0}.json", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")), storage, 2);
						PrintText("Saved structure with " + storage.ChildCount + " blocks");
					}
					else
					{
						PrintText("Saved 0 blocks");
					}
				}
				finally
				{
					Reset();
				}
			}
			else
			{
				savedPosition = position;
				PrintText("Selected first position: " + position);
			}
		}
		public static void SetHover(Vector3Int position)
		{
			if (savedPosition.IsValid)
			{
				if (mesh == null)
				{
					GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
					mesh = obj.GetComponent<MeshFilter>().mesh;
					material = new Material(Shader.Find("Custom/PBSSimple"));
					GameObject.Destroy(obj);
				}

				Vector3Int first = Vector3Int.Min(position, savedPosition);
				Vector3Int second = Vector3Int.Max(position, savedPosition);
				// The bounds are exclusive: the two clicked corners lie outside the box, so only
				// blocks strictly between them count. Corners that differ by 1 on any axis give an
				// empty box.
				for (int x = first.x + 1; x < second.x; x++)
				{
					for (int y = first.y + 1; y < second.y; y++)
					{
						for (int z = first.z + 1; z < second.z; z++)
						{
							ushort type;
							Vector3Int pos = new Vector3Int(x, y, z);
							if (Data.World.TryGetTypeAt(pos, out type))
							{
								if (type != 0)
								{
									// Each cube is scaled to 1.1 so the highlight sits just
									// outside the block faces.
									Matrix4x4 transform = Matrix4x4.TRS(FloatingOrigin.RealToFake(pos).Vector, Quaternion.identity, Vector3.one * 1.1f);
									Graphics.DrawMesh(mesh, transform, material, 0);
								}
							}
						}
					}
				}
			}
		}

		public static void Reset()
		{
			savedPosition = Vector3Int.invalidPos;
		}

		private static void PrintText(string text)
		{
			ColonySurvival.Client.UI.Ingame.ChatBox.AddText(text);
		}
		private static void GetBlocks(Vector3Int a, Vector3Int b, JSONNode storage)
		{
			Vector3Int first = Vector3Int.Min(a, b);
			Vector3Int second = Vector3Int.Max(a, b);
			// Saved coordinates are relative to the centre of X and Z and to one above the lower Y
			// corner. Example: x from 10 to 20 gives an offset x of 15, so x=11 is saved as -4.
			Vector3Int offset = new Vector3Int((first.x+second.x)>>1, first.y+1, (first.z+second.z)>>1);

			for (int x = first.x + 1; x < second.x; x++)
			{
				for (int y = first.y + 1; y < second.y; y++)
				{
					for (int z = first.z + 1; z < second.z; z++)
					{
						Vector3Int pos = new Vector3Int(x, y, z);
						ushort type;
						if (Data.World.TryGetTypeAt(pos, out type))
						{
							if (type != 0)
							{
								storage.AddToArray(GetNode(pos-offset, type));
							}
						}
					}
				}
			}
		}

		private static JSONNode GetNode(Vector3Int position, ushort type)
		{
			return new JSONNode(NodeType.Object)
				.SetAs("x", position.x)
				.SetAs("y", position.y)
				.SetAs("z", position.z)
				.SetAs("t", ItemTypes.IndexLookup.GetName(type));
		}
	}

	/// <summary>Shared construction tool variables and functions</summary>
	public static class ToolConstruction
	{
		/// <summary>set by SetAreaType</summary>
		private static AreaType currentAreaType = AreaType.None;

		private static Vector3Int selectionMinimum = Vector3Int.invalidPos;
		private static Vector3Int selectionMaximum = Vector3Int.invalidPos;

		/// <summary>self-explanatory.</summary>
		private static Selection selection;

		/// <summary>true when our current selection is allowed</summary>
		private static bool isValid = false;

		/// <summary>prevents closing of the area management screen right after a recent clearselection in OnLeftClick</summary>
		private static double lastClear = 0;

		public static void Reset()
		{
			currentAreaType = AreaType.None;
			selectionMinimum = Vector3Int.invalidPos;
			selectionMaximum = Vector3Int.invalidPos;
			selection = null;
			isValid = false;
		}

		/// <summary>triggered when the player left clicks while in command tool mode.</summary>
		public static void OnLeftClick(bool didHitVoxel, Vector3Int locationAim, Vector3Int locationBuild)
		{
			if (selectionMinimum.IsValid)
			{
				ClearSelection();
				return;
			}
			else if((Time.SecondsSinceStartDouble - lastClear) < 0.25)
			{
				return;
			}

			if (didHitVoxel)
			{
				//check to see if there's an area at the the location the player aimed at
				if (Welremex.AI.Areas.AreaTracker.TryHighlightArea(locationAim))
				{
					ColonySurvival.Client.UI.Ingame.PopupAreaSelection.SetPosition(locationAim);
					ManagementObject.ActivatePopup("AreaSelection");
					return;
				}
				//check if there's an area at the location above the location the player aimed at
				else if(Welremex.AI.Areas.AreaTracker.TryHighlightArea(locationAim.Add(0, 1, 0)))
				{
					ColonySurvival.Client.UI.Ingame.PopupAreaSelection.SetPosition(locationAim.Add(0, 1, 0));
					ManagementObject.ActivatePopup("AreaSelection");
					return;
				}
			}
			//otherwise open the construction tool popup
			ManagementObject.ActivatePopup("ToolConstruction");
		}

		/// <summary>Clears the selection, and does some stuff with the management object</summary>
		public static void ClearSelection()
		{
			lastClear = Time.SecondsSinceStartDouble;
			isValid = false;
			selectionMinimum = Vector3Int.invalidPos;
			selectionMaximum = Vector3Int.invalidPos;
			ManagementObject.ShowSelectionSize(false);
			if (selection != null)
			{
				selection.SetActive(false);
				selection.SetColor(Color.cyan);
			}
		}

		/// <summary>Creates a selection object if needed</summary>
		private static void CheckSelection()
		{
			if (selection == null)
			{
				selection = Selection.New(SelectionType.ThreeD);
			}
		}

		/// <summary>Set a color and a text for the selection</summary>
		private static void SetSelection(Color color, int x, int y, int z, string text)
		{
			string selectionText;
			switch (currentAreaType)
			{
				case AreaType.BuildArea:
					selectionText = "Build Area";
					break;
				case AreaType.DestroyArea:
					selectionText = "Destroy Area";
					break;
				case AreaType.None:
				default:
					selectionText = "None";
					break;
			}

			if (selection != null)
			{
				selection.SetColor(color);
			}

			// A zero size in any axis shows only the area type, with no size text.
			if (x * y * z == 0)
			{
				ManagementObject.SetSelectionText(selectionText);
			}
			else
			{
				ManagementObject.SetSelectionText(
					string.Format("{0}\n{1} x {2} x {3} ({4})\n{5}",
					selectionText,
					x,
					y,
					z,
					x * y * z,
					text));
			}
			ManagementObject.ShowSelectionSize(true);
		}

		/// <summary>
		/// Shows a selection on the block being hovered, visually informing the player of the selection area.
		/// </summary>
		public static void OnHover(Vector3Int locationHit, Vector3Int locationBuild)
		{
			if (!selectionMinimum.IsValid)
			{ //if the selection is not valid (ie: we have not hit a block for him to display the selection size to)
				SetSelection(Color.white, 0, 0, 0, string.Empty);
				return;
			}

			//if we're in an AreaMode and valid minimum selection
			if (currentAreaType != AreaType.None && selectionMinimum.IsValid)
			{
				//if we didn't find an area
				if (!locationHit.IsValid)
				{
					ManagementObject.ShowSelectionSize(false);
					return;
				}

				// selection is read here before CheckSelection runs; it is expected to exist
				// because right-click mode calls CheckSelection first.
				selection.SetActive(true);

				CheckSelection();

				// selectionMaximum takes the hover position before the bounds are built, so what
				// is shown follows the cursor. Sizes add 1 because both corners count as blocks.
				selectionMaximum = locationHit;

				BoundsInt bounds = new BoundsInt(Vector3Int.Min(selectionMinimum, selectionMaximum), Vector3Int.Max(selectionMinimum, selectionMaximum));

				int sizeX = bounds.Size.x + 1;
				int sizeY = bounds.Size.y + 1;
				int sizeZ = bounds.Size.z + 1;

				// The colour and validity are only checked again when the bounds really change.
				if (selection.SetBounds(bounds.ToUnityBounds))
				{//if our area's have changed

					//set a false valid flag because we're currently highlighting a new area.
					isValid = false;

					//if we're highlighting an area that Areas.TryCreateArea (server) would not accept - red
					if (Welremex.AI.Areas.AreaTracker.Intersects(bounds))
					{
						SetSelection(Color.red, sizeX, sizeY, sizeZ, "Covers existing area");
					}
					else
					{ //if its an area that Areas.TryCreateArea (server) WOULD accept - green
						SetSelection(Color.green, sizeX, sizeY, sizeZ, string.Empty);
						isValid = true;
					}
				}
			}
		}

		/// <summary>
		/// Once a player presses the right mouse button while hovering over a location, this is fired.
		/// If we are in area mode the control logic is performed here, otherwise a construction popup is triggered.
		/// </summary>
		public static void OnRightClick(Vector3Int locationHit, Vector3Int locationBuild)
		{
			switch (currentAreaType)
			{
				case AreaType.None:
				default:
					ManagementObject.ShowSelectionSize(false);
					ManagementObject.ActivatePopup("ToolConstruction");
					break;

				case AreaType.BuildArea:
					CheckSelection();
					//if the selection is not active yet then set its start
					if (!selectionMinimum.IsValid)
					{
						// A zero location and a block already inside an area cannot start a
						// selection.
						if (locationHit.IsValid && locationHit != Vector3Int.zero && !Welremex.AI.Areas.AreaTracker.IsArea(locationHit))
						{
							selectionMinimum = locationHit;
							return;
						}
					}
					else
					{ //otherwise we're confirming our choice, so do it when valid
						if (isValid)
						{
							Log.Write("Made build area");

							ClearSelection();
						}
						//otherwise, do nothing
						return;
					}
					// An invalid start location falls through here and leaves the selection unset.
					break;

				case AreaType.DestroyArea:
					CheckSelection();
					//if the selection is not active yet then set its start
					if (!selectionMinimum.IsValid)
					{
						if (locationHit.IsValid && locationHit != Vector3Int.zero && !Welremex.AI.Areas.AreaTracker.IsArea(locationHit))
						{
							selectionMinimum = locationHit;
							return;
						}
					}
					else
					{ //otherwise we're confirming our choice, so do it when valid
						if (isValid)
						{
							Log.Write("Made destroy area");

							ClearSelection();
						}
						//otherwise, do nothing
						return;
					}
					break;
			}
		}

		public static void SetAreaType(AreaType type)
		{
			currentAreaType = type;
		}
	}
}
