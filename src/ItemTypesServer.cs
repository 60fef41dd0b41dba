/*
 * Builds the server's item type registry from JSON, keeps per-type block event handlers, and
 * caches the byte packages that describe types, textures, audio and settings to each player.
 * ReadTypesServer loads the saved name-to-index table and gamedata/types.json into ItemTypeRaw
 * entries, which resolve properties by walking "parentType" chains through rawByName. It fills in
 * placeholders for indices with no definition and then registers each resolved ItemType. Block
 * handlers live in itemActions as ItemAction structs. OnChange picks add, remove or change
 * handlers and then notifies the six neighbours through UpdateNear. Package fields stay null until
 * WriteTo first needs them, and are cleared when their source data changes.
 */
using Welremex;
using Welremex.JSON;
using Server.FileTable;
using Shared;
using Welremex.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

//Server only script referencing ItemTypesServer
[ModLoader.ModManager]
public static class ItemTypesServer
{
	/// <summary>
	/// Four texture file paths that make up one block material; the albedo is registered as a gamma
	/// texture and the other three as linear.
	/// </summary>
	public struct TextureMapping
	{
		public string AlbedoPath;
		public string NormalPath;
		public string EmissivePath;
		public string HeightPath;

		/// <summary>
		/// Takes full paths as given, with no redirect; any null argument falls back to the
		/// matching error or neutral texture under gamedata/textures/materials/blocks.
		/// </summary>
		public TextureMapping(string fullAlbedoPath = null, string fullNormalPath = null, string fullEmissivePath = null, string fullHeightPath = null)
		{
			this.AlbedoPath = fullAlbedoPath != null ? fullAlbedoPath : "gamedata/textures/materials/blocks/albedo/error.png";
			this.NormalPath = fullNormalPath != null ? fullNormalPath : "gamedata/textures/materials/blocks/normal/neutral.png";
			this.EmissivePath = fullEmissivePath != null ? fullEmissivePath : "gamedata/textures/materials/blocks/emissiveMaskAlpha/neutral.png";
			this.HeightPath = fullHeightPath != null ? fullHeightPath : "gamedata/textures/materials/blocks/heightSmoothnessSpecularity/neutral.png";
		}

		/// <summary>
		/// Takes bare file names from the node, e.g. {"albedo":"planks"} gives
		/// gamedata/textures/materials/blocks/albedo/planks.png before redirection; a missing key
		/// uses "error" for albedo and "neutral" for the other three.
		/// </summary>
		public TextureMapping(JSONNode node)
		{
			this.AlbedoPath = ModLoader.RedirectFile(string.Format("gamedata/textures/materials/blocks/albedo/{0}.png", node.GetAsOrDefault<string>("albedo", "error")));
			this.NormalPath = ModLoader.RedirectFile(string.Format("gamedata/textures/materials/blocks/normal/{0}.png", node.GetAsOrDefault<string>("normal", "neutral")));
			this.EmissivePath = ModLoader.RedirectFile(string.Format("gamedata/textures/materials/blocks/emissiveMaskAlpha/{0}.png", node.GetAsOrDefault<string>("emissive", "neutral")));
			this.HeightPath = ModLoader.RedirectFile(string.Format("gamedata/textures/materials/blocks/heightSmoothnessSpecularity/{0}.png", node.GetAsOrDefault<string>("height", "neutral")));
		}

		/// <summary>
		/// Registers whatever paths the struct currently holds, so it has to run after any
		/// redirection of those paths.
		/// </summary>
		public void Register()
		{
			FileTable.Register(AlbedoPath, ECachedFileType.BlockTextureGamma);
			FileTable.Register(EmissivePath, ECachedFileType.BlockTextureLinear);
			FileTable.Register(HeightPath, ECachedFileType.BlockTextureLinear);
			FileTable.Register(NormalPath, ECachedFileType.BlockTextureLinear);
		}
	}

	/// <summary>
	/// Keyed by item index with the sort value as the entry; initial capacity 20, keys compared as
	/// plain ushorts.
	/// </summary>
	public static Welremex.Collections.SortedList<ushort, ushort> ItemSortOrder = new Welremex.Collections.SortedList<ushort, ushort>(20, (a, b) => a.CompareTo(b));
	/// <summary>
	/// Block event handlers keyed by item index. ItemAction is a struct, so every change has to be
	/// written back into this dictionary.
	/// </summary>
	private static Dictionary<ushort, ItemAction> itemActions = new Dictionary<ushort, ItemAction>();

	/// <summary>
	/// Material name to texture set; any change should go through SetTextureMapping so the cached
	/// package is dropped.
	/// </summary>
	public static Dictionary<string, TextureMapping> TextureMappings = new Dictionary<string, TextureMapping>();
	/// <summary>
	/// Raw definitions by type name. These exist only while ReadTypesServer runs: it starts with a
	/// new dictionary and sets the field to null at the end, so ItemTypeRaw parent lookups work
	/// only during that load.
	/// </summary>
	private static Dictionary<string, ItemTypeRaw> rawByName = new Dictionary<string, ItemTypeRaw>();

	/// <summary>
	/// Prebuilt network messages. A null value means WriteTo builds that message again the next
	/// time it is needed.
	/// </summary>
	private static byte[] ItemTypesPackage = null;
	private static byte[] ItemTypesMappingPackage = null;
	private static byte[] PerClientSettingsPackage = null;
	private static byte[] TextureMappingPackage = null;
	private static byte[] AudioFilesPackage = null;
	/// <summary>
	/// Parsed audio mapping; LoadAudioFiles rewrites its "path" entries in place with the
	/// redirected paths.
	/// </summary>
	public static JSONNode AudioFilesJSON;

	/// <summary>
	/// Start as relative game paths; RegisterWaterTextures replaces them with redirected paths,
	/// which MakeTextureMappingPackage then writes out.
	/// </summary>
	public static string Texture_Water_Albedo = "gamedata/textures/materials/water/albedo.png";
	public static string Texture_Water_Normal = "gamedata/textures/materials/water/normal.png";
	public static string Texture_Water_Special1 = "gamedata/textures/materials/water/HeightSmoothnessSpecularity.png";

	/// <summary>
	/// Handlers for one item index. A type inherits all handlers of one kind from the nearest
	/// ancestor that defines any, following typeMain through itemActions.
	/// </summary>
	public struct ItemAction
	{
		public Action<Vector3Int, ushort, Players.Player>[] onAdd;
		public Action<Vector3Int, ushort, Players.Player>[] onRemove;
		public Action<Vector3Int, ushort, ushort, Players.Player>[] onChange;
		public Action<OnUpdateData>[] onUpdateAdjacent;
		/// <summary>
		/// Item indices this type can turn into through onChange instead of a remove followed by an
		/// add.
		/// </summary>
		public ushort[] changeTypes;

		/// <summary>
		/// Index of the parent type; 0 means no parent.
		/// </summary>
		public ushort typeMain;
		
		/// <summary>
		/// Checks the parent chain only, not this type itself: with A.typeMain = B and B.typeMain =
		/// C, testing C first sees B, then moves to B's entry, sees C and returns true.
		/// </summary>
		public bool TypeHasParentOfType(ushort type)
		{
    		ItemAction action = this;
    		do
    		{
        		if (action.typeMain == type)
        		{
            		return true;
        		}
        		// typeMain 0 ends the chain, so a chain that reaches air never looks up an entry
        		// for index 0.
        		if (action.typeMain == 0)
        		{
            		break; // air
        		}
    		}
    		while (action.TryGetParent(out action));
    		return false;
		}
		
		/// <summary>
		/// Walks up until a level has a non-null onAdd array, runs all of that level's handlers and
		/// stops, so a child's handlers replace its ancestors' rather than adding to them.
		/// </summary>
		public void InvokeOnAdd(Vector3Int position, ushort type, Players.Player player)
		{
			ItemAction action = this;
			do
			{
				if (action.onAdd != null)
				{
					for (int i = 0; i < action.onAdd.Length; i++)
					{
						try
						{
							// Each handler has its own try block, so one that throws is logged and
							// the rest still run.
							action.onAdd[i].Invoke(position, type, player);
						}
						catch (Exception exception)
						{
							Log.WriteException(exception);
						}
					}
					// Stops after the first level that has handlers, even if that level's array is
					// empty.
					break;
				}
			} while (action.TryGetParent(out action));
		}

		/// <summary>
		/// Same nearest-level rule as InvokeOnAdd, applied to the remove handlers.
		/// </summary>
		public void InvokeOnRemove(Vector3Int position, ushort typeOld, Players.Player player)
		{
			ItemAction action = this;
			do
			{
				if (action.onRemove != null)
				{
					for (int i = 0; i < action.onRemove.Length; i++)
					{
						try
						{
							action.onRemove[i].Invoke(position, typeOld, player);
						}
						catch (Exception exception)
						{
							Log.WriteException(exception);
						}
					}
					break;
				}
			} while (action.TryGetParent(out action));
		}

		/// <summary>
		/// Walks up to the first level whose changeTypes contains typeNew, runs that level's
		/// onChange handlers (if any) and returns true. Levels whose list lacks typeNew pass the
		/// search on to their parent. A false result tells OnChange to fall back to remove then
		/// add.
		/// </summary>
		public bool InvokeOnChange(Vector3Int position, ushort typeOld, ushort typeNew, Players.Player player)
		{
			ItemAction action = this;
			do
			{
				if (action.changeTypes != null)
				{
					for (int i = 0; i < action.changeTypes.Length; i++)
					{
						if (action.changeTypes[i] == typeNew)
						{
							if (action.onChange != null)
							{
								for (int j = 0; j < action.onChange.Length; j++)
								{
									try
									{
										action.onChange[j].Invoke(position, typeOld, typeNew, player);
									}
									catch (Exception exception)
									{
										Log.WriteException(exception);
									}
								}
							}
							// Returns true even when the matching level has no onChange handlers,
							// so listing a type in changeTypes alone suppresses the remove and add
							// handlers.
							return true;
						}
					}
				}
			} while (action.TryGetParent(out action));
			return false;
		}
		
		/// <summary>
		/// Uses the nearest level that has adjacent-update handlers. When the chain has none, the
		/// needs-base rule in OnUpdateAdjacentDefault applies instead.
		/// </summary>
		public void InvokeOnUpdateAdjacent(OnUpdateData data)
		{
			ItemAction action = this;
			do
			{
				if (action.onUpdateAdjacent != null)
				{
					for (int i = 0; i < action.onUpdateAdjacent.Length; i++)
					{
						try
						{
							action.onUpdateAdjacent[i].Invoke(data);
						}
						catch (Exception exception)
						{
							Log.WriteException(exception);
						}
					}
					return;
				}
			} while (action.TryGetParent(out action));
			OnUpdateAdjacentDefault(data);
		}

		/// <summary>
		/// On failure the out value is this struct or the dictionary's default, and the false
		/// result ends the caller's do-while loop.
		/// </summary>
		private bool TryGetParent(out ItemAction action)
		{
			action = this;
			return typeMain != 0 && itemActions.TryGetValue(typeMain, out action);
		}
	}

	/// <summary>
	/// Carries one neighbour notification: the block that changed, with its old and new type, plus
	/// the offset and type of the neighbour being told.
	/// </summary>
	public struct OnUpdateData
	{
		public Vector3Int changedPosition;
		public Vector3Int updateOffset;
		public ushort updateType;
		public ushort changedOldType;
		public ushort changedNewType;
		/// <summary>
		/// Neighbour's position, e.g. changedPosition (4,10,7) with updateOffset (0,1,0) gives
		/// (4,11,7).
		/// </summary>
		public Vector3Int updatePosition
		{
			get
			{
				return changedPosition + updateOffset;
			}
		}
	}

	/// <summary>
	/// Unresolved type definition: a name plus its JSON description, whose properties may come from
	/// the parent named in "parentType".
	/// </summary>
	public class ItemTypeRaw
	{
		public string name;
		public JSONNode description;

		public ItemTypeRaw(string itemName, JSONNode description)
		{
			name = itemName;
			this.description = description;
		}

		/// <summary>
		/// The description holds only "parentType", so every inherited property comes from the
		/// parent.
		/// </summary>
		public ItemTypeRaw(string itemName, ItemTypeRaw parent)
		{
			name = itemName;
			this.description = new JSONNode(NodeType.Object).SetAs("parentType", parent.name);
		}
		
		/// <summary>
		/// The third argument of PropertyOrDefault picks inheritance: true searches the parent
		/// chain, false reads only this type's own description. Defaults apply when no searched
		/// level has the key, e.g. maxStackSize 50, destructionTime -1.
		/// </summary>
		public bool IsDestructible { get { return this.PropertyOrDefault("isDestructible", true, true); } }
		/// <summary>
		/// Not inherited: a child of a rotatable type is not rotatable unless it sets "isRotatable"
		/// itself.
		/// </summary>
		public bool IsRotatable { get { return this.PropertyOrDefault("isRotatable", false, false); } }
		public string Mesh { get { return this.PropertyOrDefault<string>("mesh", null, true); } }
		public string Icon { get { return this.PropertyOrDefault<string>("icon", null, true); } }
		public bool IsSolid { get { return this.PropertyOrDefault("isSolid", true, true); } }
		public bool IsFertile { get { return this.PropertyOrDefault("isFertile", false, true); } }
		public bool IsPlaceable { get { return this.PropertyOrDefault("isPlaceable", true, true); } }
		public bool NeedsBase { get { return this.PropertyOrDefault("needsBase", false, true); } }
		public ushort MaxStackSize { get { return this.PropertyOrDefault("maxStackSize", (ushort)50, true); } }
		public float NutritionalValue { get { return this.PropertyOrDefault("nutritionalValue", 0f, true); } }
		public string ParentType { get { return this.PropertyOrDefault<string>("parentType", null, false); } }
		public string OnRemoveAudio { get { return this.PropertyOrDefault<string>("onRemoveAudio", null, true); } }
		public string OnPlaceAudio { get { return this.PropertyOrDefault<string>("onPlaceAudio", null, true); } }
		public int DestructionTime { get { return this.PropertyOrDefault("destructionTime", -1, true); } }
		/// <summary>
		/// The inherited "color" string is parsed as an HTML color and returned in linear space. A
		/// missing key uses "#FFFFFF", and text that fails to parse gives linear white. Unity's
		/// implicit conversion then turns the Color into a Color32.
		/// </summary>
		public UnityEngine.Color32 Color
		{
			get
			{
				UnityEngine.Color color;
				if (UnityEngine.ColorUtility.TryParseHtmlString(this.PropertyOrDefault("color", "#FFFFFF", true), out color))
				{
					return color.linear;
				}
				return UnityEngine.Color.white.linear;
			}
		}

		/// <summary>
		/// "air" is fixed at 0. Any other name goes through GetOrGenerate, so reading this for a
		/// name not yet in the table gives it a new index.
		/// </summary>
		public ushort ItemIndex
		{
			get
			{
				return name == "air" ? (ushort)0 : ItemTypes.IndexLookup.GetOrGenerate(name);
			}
		}

		/// <summary>
		/// Returns the whole "customData" node of the nearest level that has one; nodes from
		/// different levels are not merged.
		/// </summary>
		public JSONNode CustomDataNode
		{
			get
			{
				ItemTypeRaw itemTypeRaw = this;
				do
				{
					if (itemTypeRaw.description.HasChild("customData"))
					{
						return itemTypeRaw.description["customData"];
					}
				}
				while (itemTypeRaw.TryGetParent(out itemTypeRaw));
				return null;
			}
		}

		/// <summary>
		/// The four rotation variants are read without inheritance and can be set on this
		/// description.
		/// </summary>
		public string RotatedXPlus
		{
			get
			{
				return this.PropertyOrDefault<string>("rotatablex+", null, false);
			}
			set
			{
				description.SetAs("rotatablex+", value);
			}
		}

		public string RotatedXMinus
		{
			get
			{
				return this.PropertyOrDefault<string>("rotatablex-", null, false);
			}
			set
			{
				description.SetAs("rotatablex-", value);
			}
		}

		public string RotatedZPlus
		{
			get
			{
				return this.PropertyOrDefault<string>("rotatablez+", null, false);
			}
			set
			{
				description.SetAs("rotatablez+", value);
			}
		}

		public string RotatedZMinus
		{
			get
			{
				return this.PropertyOrDefault<string>("rotatablez-", null, false);
			}
			set
			{
				description.SetAs("rotatablez-", value);
			}
		}

		/// <summary>
		/// Resolves "sideall" on the nearest level that defines it. "SELF" becomes that level's
		/// name, not this type's name: if "planks" sets "SELF" and a child without sideall inherits
		/// from it, the child gets "planks".
		/// </summary>
		public string SideAll
		{
			get
			{
				int depth;
				if (TryGetPropertyDepth("sideall", out depth))
				{
					ItemTypeRaw Block = this;
					while (depth > 0)
					{
						depth--;
						Block = rawByName[Block.description.GetAs<string>("parentType")];
					}
					string res = Block.description.GetAs<string>("sideall");
					// The comparison is case-sensitive; only the exact text "SELF" is replaced.
					if (res == "SELF") res = Block.name;
					return res;
				}
				return null;
			}
		}

		/// <summary>
		/// Drops come from the nearest level that defines any of onRemoveType, onRemoveAmount,
		/// onRemoveChance or onRemove. All values are then read from that level alone. Example:
		/// child C sets onRemoveAmount and its parent P sets onRemoveType; depth 0 wins, so C's own
		/// name is dropped with C's amount.
		/// </summary>
		public List<ItemTypes.ItemTypeDrops> OnRemoveItems
		{
			get
			{
				// int.MaxValue stays as the marker for "no drop key anywhere in the chain".
				int depth = int.MaxValue;
				int check;
				if (TryGetPropertyDepth("onRemoveType", out check))
				{
					depth = Welremex.Math.Min(depth, check);
				}
				if (TryGetPropertyDepth("onRemoveAmount", out check))
				{
					depth = Welremex.Math.Min(depth, check);
				}
				if (TryGetPropertyDepth("onRemoveChance", out check))
				{
					depth = Welremex.Math.Min(depth, check);
				}
				if (TryGetPropertyDepth("onRemove", out check))
				{
					depth = Welremex.Math.Min(depth, check);
				}
				/* Common case, nothing defined, self destruct */
				ItemTypeRaw Block = this;
				// With no drop keys anywhere, the drop is one of the topmost ancestor: for a chain
				// C to P to R it is one R at amount 1, chance 1.
				if (depth == int.MaxValue)
				{
					while (Block.TryGetParent(out ItemTypeRaw next)) Block = next;
					return new List<ItemTypes.ItemTypeDrops>
					{
						new ItemTypes.ItemTypeDrops(Block.ItemIndex, 1, 1)
					};
				}
				// Walks from this type up to the level that won the depth search.
				while (depth > 0)
				{
					depth--;
					Block = rawByName[Block.description.GetAs<string>("parentType")];
				}
				// An "onRemove" array takes precedence over the single-drop keys on the same
				// level; each entry gives type, amount and chance, and each type name gets an
				// index through GetOrGenerate.
				if (Block.description.HasChild("onRemove"))
				{
					JSONNode onRemove = Block.description["onRemove"];
					List<ItemTypes.ItemTypeDrops> results = new List<ItemTypes.ItemTypeDrops>(onRemove.ChildCount);
					foreach (JSONNode child in onRemove.LoopArray())
					{
						results.Add(new ItemTypes.ItemTypeDrops(
							ItemTypes.IndexLookup.GetOrGenerate(child.GetAs<string>("type")),
							child.GetAs<int>("amount"),
							child.GetAs<double>("chance")
						));
					}
					return results;
				}
				// Single drop with uninherited values from the winning level; onRemoveType
				// defaults to that level's name and has to be a key in rawByName, or the indexer
				// throws KeyNotFoundException.
				return new List<ItemTypes.ItemTypeDrops>
				{
					new ItemTypes.ItemTypeDrops(
						rawByName[Block.PropertyOrDefault("onRemoveType", Block.name, false)].ItemIndex,
						Block.PropertyOrDefault<int>("onRemoveAmount", 1, false),
						Block.PropertyOrDefault("onRemoveChance", 1.0, false)
					)
				};
			}
		}

		/// <summary>
		/// Returns a face texture only when its key is defined no further up the chain than
		/// "sideall". Example: the child sets sideall and the parent sets sidex+; depth 1 &gt; 0
		/// gives null, so the child's sideall covers that face. On the same level, the side key
		/// wins.
		/// </summary>
		public string GetUVSide(string key)
		{
			int sideall;
			if (!TryGetPropertyDepth("sideall", out sideall)) sideall = int.MaxValue;
			int depth;
			// The inherited lookup below finds the same nearest level that the depth search found.
			if (TryGetPropertyDepth(key, out depth) && depth <= sideall)
			{
				return this.PropertyOrDefault<string>(key, null, true);
			}
			return null;
		}

		/// <summary>
		/// Returns the found node converted to T, or the given default when no searched level has
		/// the key.
		/// </summary>
		private T PropertyOrDefault<T>(string name, T defaultProperty, bool recursion = true)
		{
			JSONNode property;
			if (TryGetProperty(name, out property, recursion))
			{
				return property.GetAs<T>();
			}
			else
			{
				return defaultProperty;
			}
		}

		/// <summary>
		/// Counts parent steps to the nearest level that has the key: 0 means this type's own
		/// description. Returns false when the chain ends without it.
		/// </summary>
		private bool TryGetPropertyDepth(string name, out int depth)
		{
			ItemTypeRaw Block = this;
			depth = 0;
			while (!Block.description.HasChild(name))
			{
				if (Block.TryGetParent(out ItemTypeRaw parent))
				{
					depth++;
					Block = parent;
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// With recursion false only the own description is checked. Otherwise the search climbs
		/// parents until the key turns up or the chain ends.
		/// </summary>
		private bool TryGetProperty(string name, out JSONNode property, bool recursion = true)
		{
			ItemTypeRaw Block = this;
			while (!Block.description.TryGetChild(name, out property))
			{
				// TryGetParent overwrites Block, with null on failure, but false is returned
				// before it is used again.
				if (!recursion || !Block.TryGetParent(out Block))
				{
					property = null;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads "parentType" only from this description and looks the name up in rawByName. A name
		/// with no entry throws KeyNotFoundException, and after loading the field is null.
		/// </summary>
		public bool TryGetParent(out ItemTypeRaw parent)
		{
			if (description.TryGetAs<string>("parentType", out string parentName))
			{
				parent = rawByName[parentName];
				return true;
			}
			parent = null;
			return false;
		}

		/// <summary>
		/// Resolves every property into a new ItemType, each walking the parent chain separately.
		/// It therefore has to run while rawByName is filled, and reading ItemIndex or drops can
		/// generate new indices.
		/// </summary>
		public ItemTypes.ItemType ToType
		{
			get
			{
				ItemTypes.ItemType itemTypeFinal = new ItemTypes.ItemType();
				itemTypeFinal.ItemIndex			= ItemIndex;
				itemTypeFinal.Name				= name;
				itemTypeFinal.TypeFlags			= ItemTypes.ItemTypeFlags.None;
				// Each boolean adds its flag bit to the None set in the line above; a false
				// property leaves its bit clear.
				itemTypeFinal.TypeFlags 		|= (IsDestructible	? ItemTypes.ItemTypeFlags.isDestructible	: ItemTypes.ItemTypeFlags.None);
				itemTypeFinal.TypeFlags 		|= (IsRotatable		? ItemTypes.ItemTypeFlags.isRotatable		: ItemTypes.ItemTypeFlags.None);
				itemTypeFinal.TypeFlags 		|= (IsSolid			? ItemTypes.ItemTypeFlags.isSolid			: ItemTypes.ItemTypeFlags.None);
				itemTypeFinal.TypeFlags 		|= (IsFertile		? ItemTypes.ItemTypeFlags.isFertile			: ItemTypes.ItemTypeFlags.None);
				itemTypeFinal.TypeFlags 		|= (IsPlaceable		? ItemTypes.ItemTypeFlags.isPlaceable		: ItemTypes.ItemTypeFlags.None);
				itemTypeFinal.TypeFlags 		|= (NeedsBase		? ItemTypes.ItemTypeFlags.needsBase			: ItemTypes.ItemTypeFlags.None);
				itemTypeFinal.MaxStackSize		= MaxStackSize;
				itemTypeFinal.NutritionalValue	= NutritionalValue;
				itemTypeFinal.Mesh				= Mesh;
				itemTypeFinal.Icon				= Icon;
				itemTypeFinal.OnRemoveAudio		= OnRemoveAudio;
				itemTypeFinal.OnPlaceAudio		= OnPlaceAudio;
				itemTypeFinal.DestructionTime	= DestructionTime;
				itemTypeFinal.CustomDataNode	= CustomDataNode;
				itemTypeFinal.ParentType		= ParentType;
				itemTypeFinal.RotatedXPlus		= RotatedXPlus;
				itemTypeFinal.RotatedXMinus		= RotatedXMinus;
				itemTypeFinal.RotatedZPlus		= RotatedZPlus;
				itemTypeFinal.RotatedZMinus		= RotatedZMinus;
				itemTypeFinal.SideAll			= SideAll;
				itemTypeFinal.SideXPlus			= GetUVSide("sidex+");
				itemTypeFinal.SideXMinus		= GetUVSide("sidex-");
				itemTypeFinal.SideYPlus			= GetUVSide("sidey+");
				itemTypeFinal.SideYMinus		= GetUVSide("sidey-");
				itemTypeFinal.SideZPlus			= GetUVSide("sidez+");
				itemTypeFinal.SideZMinus		= GetUVSide("sidez-");
				itemTypeFinal.Color				= Color;
				itemTypeFinal.OnRemoveItems		= OnRemoveItems;
				return itemTypeFinal;
			}
		}
	}

	/// <summary>
	/// Gives the built-in items fixed sort values by group. Each "++" is a post-increment, so the
	/// first item in a group gets the group's base value.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.loadsortorder")]
	[ModLoader.ModCallbackProvidesFor("welremex.server.loadplayers")]
	private static void LoadSortOrder()
	{
		// 14 essential items take 64000 to 64013, leaving ORDER_ESSENTIAL at 64014 afterwards.
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Bed, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Crate, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Torch, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BronzePickaxe, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BronzeAxe, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Sling, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.SlingBullet, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Bow, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BronzeArrow, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Crossbow, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CrossbowBolt, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.MatchlockGun, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LeadBullet, ORDER_ESSENTIAL++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GunpowderPouch, ORDER_ESSENTIAL++);
		
		// Food numbering starts at 62000, so this group and each one below have room up to the
		// next group's base.
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Berry, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Wheat, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Flour, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Bread, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Sapling, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BerryBush, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CherrySapling, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.WheatStage1, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.FlaxStage1, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.AlkanetStage1, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.HollyhockStage1, ORDER_FOOD++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.WolfsbaneStage1, ORDER_FOOD++);
		
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.WorkBench, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.ScienceLab, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Grindstone, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Oven, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Furnace, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BronzeAnvil, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Bloomery, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.SplittingStump, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.FineryForge, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Kiln, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.TechnologistTable, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.TailorShop, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Mint, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Shop, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GunsmithShop, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.StoneMasonWorkbench, ORDER_JOBBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.DyerTable, ORDER_JOBBLOCK++);
		
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.DarkStone, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.StoneBlock, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LogTemperate, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LogTaiga, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Planks, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CoatedPlanks, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.StoneBricks, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Bricks, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Dirt, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GrassRainForest, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GrassSavanna, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GrassTaiga, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GrassTemperate, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GrassTundra, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LeavesTemperate, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LeavesTaiga, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Clay, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Straw, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Adobe, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.PlasterBlock, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Snow, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Sand, ORDER_BUILDBLOCK++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CherryBlossom, ORDER_BUILDBLOCK++);
		
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Copper, ORDER_METALS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Tin, ORDER_METALS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.IronOre, ORDER_METALS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Gypsum, ORDER_METALS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GoldOre, ORDER_METALS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Coalore, ORDER_METALS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GalenaLead, ORDER_METALS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GalenaSilver, ORDER_METALS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Salpeter, ORDER_METALS++);
		
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Firewood, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Charcoal, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Cokes, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CopperNails, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CopperParts, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CopperTools, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BronzePlate, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.IronRivet, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.IronWrought, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.IronSword, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.IronBlock, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.SteelParts, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BronzeIngot, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.IronIngot, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.SteelIngot, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GoldIngot, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.SilverIngot, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BronzeCoin, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.GoldCoin, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BowString, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Gunpowder, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Lead, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LinseedOil, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Crystal, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Flax, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Alkanet, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Hollyhock, ORDER_INGREDIENTS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Wolfsbane, ORDER_INGREDIENTS++);
		
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Linen, ORDER_TAILOR++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.Clothing, ORDER_TAILOR++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LinenBag, ORDER_TAILOR++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LinenPouch, ORDER_TAILOR++);
		
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.ScienceBagBasic, ORDER_SCIENCE_BAGS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.ScienceBagLife, ORDER_SCIENCE_BAGS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.ScienceBagMilitary, ORDER_SCIENCE_BAGS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.ScienceBagAdvanced, ORDER_SCIENCE_BAGS++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.ScienceBagColony, ORDER_SCIENCE_BAGS++);
		
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.PlanksBlue, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.PlanksCyan, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.PlanksGreen, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.PlanksGrey, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.PlanksPink, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.PlanksRed, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.PlanksYellow, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BlackPlanks, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.RedPlanks, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CarpetWhite, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CarpetRed, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CarpetBlue, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CarpetYellow, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LanternBlue, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LanternCyan, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LanternGreen, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LanternOrange, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LanternPink, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LanternRed, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LanternWhite, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.LanternYellow, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BricksBlack, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BricksDarkRed, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BricksDarkYellow, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.BricksRed, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CobbleStoneBlack, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CobbleStoneBlue, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CobbleStoneBrown, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CobbleStoneGrey, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.CobbleStoneRed, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.StoneBricksBlack, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.StoneBricksBrown, ORDER_DECORATIVE++);
		ItemSortOrder.AddIfUnique(BlockTypes.Builtin.BuiltinBlocks.StoneBricksWhite, ORDER_DECORATIVE++);
	}

	/// <summary>
	/// Only names that already have an index are added; TryGetIndex does not generate one, so an
	/// unknown name is skipped without any message.
	/// </summary>
	public static void LoadSortOrder(string type, ushort order)
	{
		if (ItemTypes.IndexLookup.TryGetIndex(type, out ushort index))
		{
			ItemSortOrder.AddIfUnique(index, order);
		}
	}
	
	/// <summary>
	/// Group bases, from highest to lowest. These are static and mutable and keep the values
	/// incremented by LoadSortOrder, so a later "ORDER_FOOD++" continues after the last built-in
	/// food entry.
	/// </summary>
	public static ushort ORDER_ESSENTIAL = 64000;
	public static ushort ORDER_FOOD = 62000;
	public static ushort ORDER_JOBBLOCK = 60000;
	public static ushort ORDER_BUILDBLOCK = 58000; //all blocks like stone, wood and earth
	public static ushort ORDER_METALS = 56000; //all ores
	public static ushort ORDER_INGREDIENTS = 53000;
	public static ushort ORDER_TAILOR = 52000;
	public static ushort ORDER_SCIENCE_BAGS = 51000;
	public static ushort ORDER_DECORATIVE = 50000;

	/// <summary>
	/// Runs once types are defined, because the string overloads resolve names through
	/// IndexLookup.GetIndex.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.registercallbacks")]
	private static void RegisterCallbacks()
	{
		// Several handlers can be added for one type; they run in the order they were registered
		// here.
		RegisterOnAdd("banner", BannerTracker.Add);
		RegisterOnRemove("banner", BannerTracker.Remove);
		RegisterOnAdd("water", Water.OnAdd);
		RegisterOnUpdateAdjacent("water", Water.OnUpdateAdjacent);
		RegisterOnUpdateAdjacent("torch", Torch.OnUpdateAdjacent);
		RegisterOnAdd("crate", StockpileBlockTracker.Add);
		RegisterOnRemove("crate", StockpileBlockTracker.Remove);
		RegisterOnAdd("bed", BedBlockTracker.OnAdd);
		RegisterOnRemove("bed", BedBlockTracker.OnRemove);
		RegisterOnRemove("log", BlockTypes.Log.OnRemove);
	}

	/// <summary>
	/// Each top-level key of texturemapping.json becomes one material. An exception is logged and
	/// ends the loop, and mappings set before it stay in place.
	/// </summary>
	[ModLoader.ModCallback (ModLoader.EModCallbackType.AfterSelectedWorld, "welremex.server.loadtexturemappingfile")]
	private static void LoadTextureMappingFile()
	{
		try
		{
			JSONNode mappingsNode = JSON.Deserialize("gamedata/texturemapping.json");
			foreach (KeyValuePair<string, JSONNode> KVP in mappingsNode.LoopObject())
			{
				SetTextureMapping(KVP.Key, new TextureMapping(KVP.Value));
			}
		}
		catch (Exception exception)
		{
			Log.WriteException(exception);
		}
	}
	
	/// <summary>
	/// The dependency makes this run after the mapping file has been read, so the loaded materials
	/// are the ones registered.
	/// </summary>
	[ModLoader.ModCallback (ModLoader.EModCallbackType.AfterSelectedWorld, "welremex.server.registertexturemappingtextures")]
	[ModLoader.ModCallbackDependsOn ("welremex.server.loadtexturemappingfile")]
	private static void RegisterTextures()
	{
		foreach (TextureMapping mapping in TextureMappings.Values) {
			mapping.Register();
		}
	}

	/// <summary>
	/// Each path is redirected first so the file table gets the path the mod loader resolves to.
	/// </summary>
	[ModLoader.ModCallback (ModLoader.EModCallbackType.AfterSelectedWorld, "welremex.server.registernpctextures")]
	private static void RegisterNPCTextures()
	{
		// Redirects
		Server.NPCs.NPCTypeStandardSettings.AlbedoTexture = ModLoader.RedirectFile(Server.NPCs.NPCTypeStandardSettings.AlbedoTexture);
		Server.NPCs.NPCTypeStandardSettings.NormalTexture = ModLoader.RedirectFile(Server.NPCs.NPCTypeStandardSettings.NormalTexture);
		Server.NPCs.NPCTypeStandardSettings.SpecialTexture1 = ModLoader.RedirectFile(Server.NPCs.NPCTypeStandardSettings.SpecialTexture1);

		// Albedo is registered as gamma; normal and the special texture as linear.
		Server.FileTable.FileTable.Register(Server.NPCs.NPCTypeStandardSettings.AlbedoTexture, Shared.ECachedFileType.NPCTextureGamma);
		Server.FileTable.FileTable.Register(Server.NPCs.NPCTypeStandardSettings.NormalTexture, Shared.ECachedFileType.NPCTextureLinear);
		Server.FileTable.FileTable.Register(Server.NPCs.NPCTypeStandardSettings.SpecialTexture1, Shared.ECachedFileType.NPCTextureLinear);
	}

	/// <summary>
	/// Redirected values are written back into the static fields. Those fields are what the texture
	/// mapping package sends, so it has to be built after this runs.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.AfterSelectedWorld, "welremex.server.registerwatertextures")]
	private static void RegisterWaterTextures()
	{
		Texture_Water_Albedo = ModLoader.RedirectFile(Texture_Water_Albedo);
		Texture_Water_Normal = ModLoader.RedirectFile(Texture_Water_Normal);
		Texture_Water_Special1 = ModLoader.RedirectFile(Texture_Water_Special1);

		Server.FileTable.FileTable.Register(Texture_Water_Albedo, Shared.ECachedFileType.BlockTextureGamma);
		Server.FileTable.FileTable.Register(Texture_Water_Normal, Shared.ECachedFileType.BlockTextureLinear);
		Server.FileTable.FileTable.Register(Texture_Water_Special1, Shared.ECachedFileType.BlockTextureLinear);
	}

	/// <summary>
	/// Only parses the file; the later callback that depends on this one does the redirects and
	/// registration.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.AfterSelectedWorld, "welremex.server.registeraudiofiles")]
	private static void RegisterAudioFiles()
	{
		AudioFilesJSON = JSON.Deserialize("gamedata/audio/audioFiles.json");
	}

	/// <summary>
	/// Each "fileList" entry's path is redirected, written back into the JSON and registered as
	/// audio. The whole JSON, with the changed paths, is then packed once.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.AfterSelectedWorld, "welremex.server.loadaudiofiles")]
	[ModLoader.ModCallbackDependsOn("welremex.server.registeraudiofiles")]
	private static void LoadAudioFiles()
	{
		foreach (JSONNode audiofilenode in AudioFilesJSON.LoopArray())
		{
			foreach (JSONNode filenode in audiofilenode["fileList"].LoopArray())
			{
				string path = filenode.GetAs<string>("path");
				path = ModLoader.RedirectFile(path);
				filenode.SetAs("path", path);
				FileTable.Register(path, ECachedFileType.Audio);
			}
		}

		using (ByteBuilder bytebuilder = ByteBuilder.Get())
		{
			// Every package starts with a ushort message type, followed by its payload.
			bytebuilder.Write((ushort)General.Networking.ClientMessageType.ReceiveAudioMapping);
			bytebuilder.Write(AudioFilesJSON);
			AudioFilesPackage = bytebuilder.ToArray();
		}
	}

	/// <summary>
	/// Sends the package built in LoadAudioFiles as it is; the package is never rebuilt for each
	/// player.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnPlayerConnectedLate, "welremex.server.sendaudiomapping")]
	private static void SendAudioMapping(Players.Player player)
	{
		NetworkWrapper.Send(AudioFilesPackage, player, NetworkMessageReliability.ReliableWithBuffering);
	}

	/// <summary>
	/// Loads all item types for a world: the saved index table, the types.json definitions, mod
	/// additions, placeholders for gaps, then registration and saving. Saved worlds keep their
	/// indices because the table is registered before any name gets a new one.
	/// </summary>
	public static void ReadTypesServer(string worldName, bool isNewWorld)
	{
		ItemTypes.IndexLookup.Reset();
		// A second load in one process starts again from empty tables and packages.
		rawByName = new Dictionary<string, ItemTypeRaw>();
		ItemTypes._TypeByUShort.Clear();
		itemActions.Clear();
		ItemTypesPackage = ItemTypesMappingPackage = null;
		// Reading tries this per-world table first, but the table is always written back here, so
		// a table loaded from the shared fallback is saved into the world folder.
		String itemTableFile = $"gamedata/savegames/{worldName}/itemTypeTable.json";
		if (!isNewWorld)
		{
			JSONNode itemTableNode = null;
			bool loadTable = false;
			// The third argument of JSON.Deserialize is false, so failure is reported through the
			// return value, and a missing or unreadable file falls through to the next source.
			if (File.Exists(itemTableFile) && JSON.Deserialize(itemTableFile, out itemTableNode, false))
			{
				loadTable = true;
			}
			else if (File.Exists("gamedata/savegames/itemTypeTable.json") && JSON.Deserialize("gamedata/savegames/itemTypeTable.json", out itemTableNode, false))
			{
				loadTable = true;
			}
			if (loadTable)
			{
				foreach (KeyValuePair<string, JSONNode> pair in itemTableNode.LoopObject())
				{
					// Each entry maps a type name to its saved index, e.g. "planks": 12 registers
					// planks at 12.
					ushort number = pair.Value.GetAs<ushort>();
					ItemTypes.IndexLookup.Register(pair.Key, number);
				}
			}
		}
		// Duplicate names would make Dictionary.Add throw, so each types.json key may appear only
		// once.
		JSONNode root = JSON.Deserialize("gamedata/types.json");
		foreach (KeyValuePair<string, JSONNode> pair in root.LoopObject())
		{
			rawByName.Add(pair.Key, new ItemTypeRaw(pair.Key, pair.Value));
		}
		// Mods get the raw dictionary here and can add or change definitions before any type is
		// resolved.
		ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.AfterAddingBaseTypes, rawByName);
		Log.Write("Mod: AfterAddingBaseTypes");
		// Covers every index up to the highest registered, so each one ends up with a definition.
		for (int index = 0; index <= ItemTypes.IndexLookup.MaxRegistered; index++)
		{
			// Index 0 is air and is skipped; ItemIndex maps "air" to 0 without a lookup.
			if (index == 0) continue;
			string name;
			if (ItemTypes.IndexLookup.TryGetName((ushort)index, out name))
			{
				if (!rawByName.ContainsKey(name))
				{
					// A name with a saved index but no definition becomes a child of
					// "missingerror", which therefore has to exist in rawByName.
					Log.WriteWarning("Missing item type definition {0}", name);
					JSONNode missingNode = new JSONNode(NodeType.Object).SetAs("parentType", rawByName["missingerror"].name);
					rawByName[name] = new ItemTypeRaw(name, missingNode);
				}
			}
			else
			{
				Log.WriteWarning("Missing item type table number {0}", index);
				// An unused index gets a placeholder name, e.g. index 7 becomes "_MISSING:7:", so
				// the numbering has no holes.
				name = string.Format("_MISSING:{0}:", index);
				ItemTypes.IndexLookup.Register(name, (ushort)index);
				JSONNode missingNode = new JSONNode(NodeType.Object).SetAs("parentType", rawByName["missingerror"].name);
				rawByName.Add(name, new ItemTypeRaw(name, missingNode));
			}
		}
		// Conversion can generate indices for names first seen here, such as new types or drop
		// types. That is why the table is saved only after this loop.
		foreach (ItemTypeRaw rawValue in rawByName.Values)
		{
			ItemTypes.RegisterType(rawValue.ToType);
		}
		// After this, ItemTypeRaw parent lookups no longer work until the next load.
		rawByName = null; // Deallocate typeraw
		BlockTypes.Builtin.BuiltinBlocks.ResolveIndices();
		JSON.Serialize(itemTableFile, ItemTypes.IndexLookup.ToJSON(), 2);
	}

	/// <summary>
	/// Adds or replaces the material and drops the cached package, so the next WriteTo sends the
	/// new set.
	/// </summary>
	public static void SetTextureMapping(string key, TextureMapping mapping)
	{
		TextureMappingPackage = null;
		TextureMappings[key] = mapping;
	}

	/// <summary>
	/// Layout: message type, three water paths, material count, then for each material its key and
	/// the albedo, emissive, height and normal paths. This order differs from the struct's field
	/// order, and the reader has to follow the written order.
	/// </summary>
	private static void MakeTextureMappingPackage()
	{
		using (ByteBuilder bytebuilder = ByteBuilder.Get())
		{
			bytebuilder.Write((ushort)General.Networking.ClientMessageType.ReceiveTextureMapping);
			bytebuilder.Write(Texture_Water_Albedo);
			bytebuilder.Write(Texture_Water_Normal);
			bytebuilder.Write(Texture_Water_Special1);
			bytebuilder.Write(TextureMappings.Count);
			foreach (KeyValuePair<string, TextureMapping> mapping in TextureMappings)
			{
				bytebuilder.Write(mapping.Key);
				bytebuilder.Write(mapping.Value.AlbedoPath);
				bytebuilder.Write(mapping.Value.EmissivePath);
				bytebuilder.Write(mapping.Value.HeightPath); // Referred to as height because its previous revisions were just height and not specularity
				bytebuilder.Write(mapping.Value.NormalPath);
			}
			TextureMappingPackage = bytebuilder.ToArray();
		}
	}

	/// <summary>
	/// Sends the raw text of serverperclient.json. The field is private and set only here, so the
	/// file is read once per process.
	/// </summary>
	private static void MakePerClientSettingsPackage()
	{
		using (ByteBuilder bytebuilder = ByteBuilder.Get())
		{
			bytebuilder.Write((ushort)General.Networking.ClientMessageType.ReceiveServerPerClientSettings);
			bytebuilder.Write(File.ReadAllText("gamedata/settings/serverperclient.json"));
			PerClientSettingsPackage = bytebuilder.ToArray();
		}
	}

	/// <summary>
	/// Serializes the current name-to-index table as JSON text under the invariant culture, so
	/// formatting does not depend on the server locale.
	/// </summary>
	private static void MakeItemTypesMappingPackage()
	{
		using (ByteBuilder bytebuilder = ByteBuilder.Get())
		{
			bytebuilder.Write((ushort)General.Networking.ClientMessageType.ReceiveTypeMapping);
			using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
			{
				JSON.SerializeToWriter(ItemTypes.IndexLookup.ToJSON(), stringWriter, 2);
				stringWriter.Flush();
				bytebuilder.Write(stringWriter.GetStringBuilder().ToString());
				ItemTypesMappingPackage = bytebuilder.ToArray();
			}
		}
	}

	private static void MakeItemTypesPackage()
	{
		using (ByteBuilder bytebuilder = ByteBuilder.Get())
		{
			bytebuilder.Write((ushort)General.Networking.ClientMessageType.ReceiveTypes);
			ItemTypes.GetBytes(bytebuilder);
			ItemTypesPackage = bytebuilder.ToArray();
		}
	}


	/// <summary>
	/// Sends four messages in a fixed order: texture mapping, per-client settings, type mapping,
	/// then the types themselves. Each is built on first need and reused for later players until
	/// its field is cleared.
	/// </summary>
	public static void WriteTo(Players.Player player)
	{
		if (TextureMappingPackage == null)
		{
			MakeTextureMappingPackage();
		}
		NetworkWrapper.Send(TextureMappingPackage, player, NetworkMessageReliability.ReliableWithBuffering);
		if (PerClientSettingsPackage == null)
		{
			MakePerClientSettingsPackage();
		}
		NetworkWrapper.Send(PerClientSettingsPackage, player, NetworkMessageReliability.ReliableWithBuffering);
		if (ItemTypesMappingPackage == null)
		{
			MakeItemTypesMappingPackage();
		}
		NetworkWrapper.Send(ItemTypesMappingPackage, player, NetworkMessageReliability.ReliableWithBuffering);
		if (ItemTypesPackage == null)
		{
			MakeItemTypesPackage();
		}
		NetworkWrapper.Send(ItemTypesPackage, player, NetworkMessageReliability.ReliableWithBuffering);
	}

	/// <summary>
	/// For each registered type, links it to its parent in itemActions and redirects and registers
	/// its icon and mesh files.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnItemTypeRegistered, "welremex.server.itemtypesserver")]
	private static void OnRegisteredItemType(ItemTypes.ItemType type)
	{
		if (type.ParentType != null)
		{
			// Makes sure the parent name has an index, since RegisterParent resolves it with
			// GetIndex.
			ItemTypes.IndexLookup.GetOrGenerate(type.ParentType);
			RegisterParent(type.Name, type.ParentType);
		}
		if (type.Icon != null)
		{
			type.Icon = ModLoader.RedirectFile(type.Icon);
			FileTable.Register(type.Icon, ECachedFileType.Icon);
		}
		if (type.Mesh != null)
		{
			type.Mesh = ModLoader.RedirectFile(type.Mesh);
			FileTable.Register(type.Mesh, ECachedFileType.Mesh);
		}
	}

	/// <summary>
	/// Replaces the type's whole entry, discarding any handlers, change types or parent registered
	/// earlier.
	/// </summary>
	public static void RegisterType(string itemName, ItemAction action)
	{
		itemActions[ItemTypes.IndexLookup.GetIndex(itemName)] = action;
	}

	public static void RegisterType(ushort itemType, ItemAction action)
	{
		itemActions[itemType] = action;
	}

	public static bool TryGetType(string itemName, out ItemAction action)
	{
		return itemActions.TryGetValue(ItemTypes.IndexLookup.GetIndex(itemName), out action);
	}

	public static bool TryGetType(ushort itemType, out ItemAction action)
	{
		return itemActions.TryGetValue(itemType, out action);
	}

	public static void RegisterOnAdd(string itemName, Action<Vector3Int, ushort, Players.Player> onAdd)
	{
		RegisterOnAdd(ItemTypes.IndexLookup.GetIndex(itemName), onAdd);
	}

	/// <summary>
	/// TryGetValue gives a default struct when no entry exists, so the first registration creates
	/// it. The new handler is appended into a new array, and the changed struct copy has to be
	/// stored back, or the change is lost.
	/// </summary>
	public static void RegisterOnAdd(ushort itemType, Action<Vector3Int, ushort, Players.Player> onAdd)
	{
		itemActions.TryGetValue(itemType, out ItemAction action);
		action.onAdd = action.onAdd == null ? new Action<Vector3Int, ushort, Players.Player>[] { onAdd } : action.onAdd.Concat(Enumerable.Repeat(onAdd, 1)).ToArray();
		itemActions[itemType] = action;
	}

	public static void RegisterOnRemove(string itemName, Action<Vector3Int, ushort, Players.Player> onRemove)
	{
		RegisterOnRemove(ItemTypes.IndexLookup.GetIndex(itemName), onRemove);
	}

	public static void RegisterOnRemove(ushort itemType, Action<Vector3Int, ushort, Players.Player> onRemove)
	{
		itemActions.TryGetValue(itemType, out ItemAction action);
		action.onRemove = action.onRemove == null ? new Action<Vector3Int, ushort, Players.Player>[] { onRemove } : action.onRemove.Concat(Enumerable.Repeat(onRemove, 1)).ToArray();
		itemActions[itemType] = action;
	}

	public static void RegisterOnChange(string itemName, Action<Vector3Int, ushort, ushort, Players.Player> onChange)
	{
		RegisterOnChange(ItemTypes.IndexLookup.GetIndex(itemName), onChange);
	}

	public static void RegisterOnChange(ushort itemType, Action<Vector3Int, ushort, ushort, Players.Player> onChange)
	{
		itemActions.TryGetValue(itemType, out ItemAction action);
		action.onChange = action.onChange == null ? new Action<Vector3Int, ushort, ushort, Players.Player>[] { onChange } : action.onChange.Concat(Enumerable.Repeat(onChange, 1)).ToArray();
		itemActions[itemType] = action;
	}

	public static void RegisterOnUpdateAdjacent(string itemName, Action<OnUpdateData> onUpdateAdjacent)
	{
		RegisterOnUpdateAdjacent(ItemTypes.IndexLookup.GetIndex(itemName), onUpdateAdjacent);
	}

	public static void RegisterOnUpdateAdjacent(ushort itemType, Action<OnUpdateData> onUpdateAdjacent)
	{
		itemActions.TryGetValue(itemType, out ItemAction action);
		action.onUpdateAdjacent = action.onUpdateAdjacent == null ? new Action<OnUpdateData>[] { onUpdateAdjacent } : action.onUpdateAdjacent.Concat(Enumerable.Repeat(onUpdateAdjacent, 1)).ToArray();
		itemActions[itemType] = action;
	}

	public static void RegisterChangeTypes(string itemName, List<string> changeTypes)
	{
		RegisterChangeTypes(ItemTypes.IndexLookup.GetIndex(itemName), changeTypes);
	}

	/// <summary>
	/// Names are turned into indices and appended to any existing list, so repeated calls build up
	/// the set of allowed targets.
	/// </summary>
	public static void RegisterChangeTypes(ushort itemType, List<string> changeTypes)
	{
		itemActions.TryGetValue(itemType, out ItemAction action);
		action.changeTypes = action.changeTypes == null ? changeTypes.Select<string, ushort>(ItemTypes.IndexLookup.GetIndex).ToArray() : action.changeTypes.Concat(changeTypes.Select<string, ushort>(ItemTypes.IndexLookup.GetIndex)).ToArray();
		itemActions[itemType] = action;
	}

	public static void RegisterParent(string itemName, string itemMain)
	{
		RegisterParent(ItemTypes.IndexLookup.GetIndex(itemName), itemMain);
	}

	/// <summary>
	/// Sets only typeMain and keeps any handlers already registered for the type.
	/// </summary>
	public static void RegisterParent(ushort itemType, string itemMain)
	{
		itemActions.TryGetValue(itemType, out ItemAction action);
		action.typeMain = ItemTypes.IndexLookup.GetIndex(itemMain);
		itemActions[itemType] = action;
	}
	
	/// <summary>
	/// A type counts as its own parent. A type with no itemActions entry matches nothing else, even
	/// if its definition names a parent.
	/// </summary>
	public static bool TypeHasParentOfType(ushort typeTest, ushort typeParent)
	{
		if (typeTest == typeParent) return true;
		if (itemActions.TryGetValue(typeTest, out ItemAction action))
		{
			return action.TypeHasParentOfType(typeParent);
		}
		return false;
	}
	
	/// <summary>
	/// Notifies the six face neighbours, in the order -x, +x, -y, +y, -z, +z. The struct is passed
	/// by value, so each call sets its own offset on a copy.
	/// </summary>
	public static void UpdateNear(Vector3Int position, ushort oldType, ushort newType)
	{
		OnUpdateData data = new OnUpdateData();
		data.changedNewType = newType;
		data.changedOldType = oldType;
		data.changedPosition = position;
		OnUpdateAdjacent(data, new Vector3Int(-1, 0, 0));
		OnUpdateAdjacent(data, new Vector3Int(1, 0, 0));
		OnUpdateAdjacent(data, new Vector3Int(0, -1, 0));
		OnUpdateAdjacent(data, new Vector3Int(0, 1, 0));
		OnUpdateAdjacent(data, new Vector3Int(0, 0, -1));
		OnUpdateAdjacent(data, new Vector3Int(0, 0, 1));
	}

	/// <summary>
	/// Example: the block at (5,10,5) becomes air; its neighbour at (5,11,5) has needsBase, air is
	/// not solid, so that neighbour is set to type 0.
	/// </summary>
	private static void OnUpdateAdjacentDefault(OnUpdateData data)
	{
		if (data.updateOffset == new Vector3Int(0, 1, 0) // block on top
		&& ItemTypes.GetType(data.updateType).NeedsBase // block needs base block
		&& !ItemTypes.Solids[data.changedNewType]) // there is no base block anymore
		{
			ServerManager.TryChangeBlock(data.changedPosition + data.updateOffset, 0, ServerManager.SetBlockFlags.Default);
		}
	}
	
	/// <summary>
	/// If the neighbour's type can't be read, or it has no itemActions entry, the default
	/// needs-base rule runs.
	/// </summary>
	private static void OnUpdateAdjacent(OnUpdateData data, Vector3Int offset)
	{
		data.updateOffset = offset;
		Vector3Int position = data.changedPosition + offset;
		ItemAction item;
		if (World.TryGetTypeAt(position, out data.updateType) && itemActions.TryGetValue(data.updateType, out item))
		{
			item.InvokeOnUpdateAdjacent(data);
		}
		else
		{
			OnUpdateAdjacentDefault(data);
		}
	}

	/// <summary>
	/// Air to non-air is an add. Anything to air is a remove. Non-air to non-air is a change,
	/// falling back to remove-old then add-new when no change handler claims typeNew. An old type
	/// without an entry in itemActions runs no remove or change; the new type's add still runs.
	/// The six neighbours are then updated.
	/// </summary>
	public static void OnChange(Vector3Int position, ushort typeOld, ushort typeNew, Players.Player player)
	{
		// Taken for removals and for non-air to non-air changes; the else branch below handles
		// placing on air.
		if (typeNew == 0 || typeOld != 0)
		{
			// The old type's handler entry decides between remove and change; the new type's add
			// handlers are reached only on the fallback.
			if (itemActions.TryGetValue(typeOld, out ItemAction actionOld))
			{
				if (typeNew == 0)
				{
					actionOld.InvokeOnRemove(position, typeOld, player);
				}
				else if (!actionOld.InvokeOnChange(position, typeOld, typeNew, player))
				{
					actionOld.InvokeOnRemove(position, typeOld, player);
					if (itemActions.TryGetValue(typeNew, out ItemAction actionNew))
					{
						actionNew.InvokeOnAdd(position, typeNew, player);
					}
				}
			}
			else if (typeNew != 0 && itemActions.TryGetValue(typeNew, out ItemAction actionAdd))
			{
				actionAdd.InvokeOnAdd(position, typeNew, player);
			}
		}
		else
		{
			if (itemActions.TryGetValue(typeNew, out ItemAction action))
			{
				action.InvokeOnAdd(position, typeNew, player);
			}
		}
		// Neighbours are notified after all handlers, whether or not any handler ran.
		UpdateNear(position, typeOld, typeNew);
	}
}
