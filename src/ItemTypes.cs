/*
 * Keeps the item type registry: a name-to-index map in IndexLookup, ItemType records keyed by
 * index, and one solidity bit per index. ReadTypesMapping fills IndexLookup from a JSON object.
 * ReadTypes then reads records from a byte stream and registers each one, and GetBytes writes them
 * back in the same layout. Reset clears the name map and marks every index solid again. ItemType
 * reads and writes its own fields in one fixed order, and its flag properties get and set bits of
 * TypeFlags.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Welremex;
using Welremex.JSON;
using UnityEngine;

public static class ItemTypes
{
  /// <summary>
  /// 1 / 50 = 0.02, so DefaultWeight equals the Weight that DefaultMaxStack gives.
  /// </summary>
  private const int DefaultMaxStack = 50;
  private const float DefaultWeight = 0.02f;
  public static void RegisterType(ItemType type)
  {
    // A type whose index is already present replaces the earlier one. Its Solids bit follows
    // IsSolid, so a non-solid type clears the default true bit.
    ItemTypes._TypeByUShort[type.ItemIndex] = type;
    Solids.Set(type.ItemIndex, type.IsSolid);
    // Mod callbacks run after the type is stored and its bit is set.
    ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnItemTypeRegistered, type);
  }

  public static ItemType GetType(ushort type)
  {
    ItemType retrievedType;

    if (TryGetType(type, out retrievedType))
    {
      return retrievedType;
    }
    // An unknown index falls back to the type registered as missingerror. GetIndex throws if that
    // name is not registered.
    return _TypeByUShort[ItemTypes.IndexLookup.GetIndex("missingerror")];
  }
  public static bool TryGetType(ushort type, out ItemType itemType)
  {
    return _TypeByUShort.TryGetValue(type, out itemType);
  }

  public static void Reset()
  {
    // Solids holds ushort.MaxValue + 1 bits, all true until a type clears its own. _TypeByUShort is
    // left as is, because ReadTypes replaces it.
    Solids = new BitArray(ushort.MaxValue + 1, true);
    ItemTypes.IndexLookup.Reset();
  }

  public static void ReadTypesMapping(ByteReader reader)
  {
    // The object maps names to indexes in the form IndexLookup.ToJSON writes. An air entry at 0 is
    // ignored by Register, while any other name or index already present makes Register throw.
    foreach (var pair in reader.ReadJSON().LoopObject())
    {
      ushort index = pair.Value.GetAs<ushort>();
      ItemTypes.IndexLookup.Register(pair.Key, index);
    }
  }

  public static void ReadTypes(ByteReader reader)
  {
    int count = reader.ReadS32();
    if (count < 0) throw new ArgumentOutOfRangeException("count");
    // Capacity is capped at 65536, the number of ushort indexes, so a large count cannot
    // preallocate more.
    _TypeByUShort = new Dictionary<ushort, ItemType>(System.Math.Min(count, ushort.MaxValue + 1));
    for (int i = 0; i < count; i++)
    {
      RegisterType(new ItemType(reader));
    }
    // Runs only after every type in the stream is registered.
    BlockTypes.Builtin.BuiltinBlocks.ResolveIndices();
  }

  public static void GetBytes(ByteBuilder b)
  {
    // Writes the count that ReadTypes reads first. Dictionary order does not matter, because each
    // record carries its own ItemIndex.
    b.Write(_TypeByUShort.Count);
    foreach (var value in _TypeByUShort.Values)
    {
      value.GetBytes(b);
    }
  }

  public static Dictionary<ushort, ItemType> _TypeByUShort = new Dictionary<ushort, ItemType>();
  /// <summary>
  /// Indexed by item index. Bits start true, so an index with no registered type counts as solid.
  /// </summary>
  public static BitArray Solids = new BitArray(ushort.MaxValue + 1, true);

  /// <summary>
  /// Each flag is one bit so flags combine, for example isSolid | isPlaceable is 0x14.
  /// </summary>
  [Flags]
  public enum ItemTypeFlags : byte
  {
    None = 0x0,
    isDestructible = 0x1,
    isRotatable = 0x2,
    isSolid = 0x4,
    isFertile = 0x8,
    isPlaceable = 0x10,
    needsBase = 0x20
  }

  /// <summary>
  /// The reading constructor and GetBytes must keep the same field order and types, or a stream
  /// written by one cannot be read by the other.
  /// </summary>
  public class ItemType
  {
    public ushort ItemIndex;
    public string Name;
    public ushort MaxStackSize;
    public float NutritionalValue;
    public int DestructionTime;
    public JSONNode CustomDataNode;
    public Color32 Color;
    public string Mesh;
    public string Icon;
    public string OnRemoveAudio;
    public string OnPlaceAudio;
    public string ParentType;
    public string RotatedXPlus;
    public string RotatedXMinus;
    public string RotatedZPlus;
    public string RotatedZMinus;
    public string SideAll; // Use this value for all sides that didn't provide their own texture
    public string SideXPlus;
    public string SideXMinus;
    public string SideYPlus;
    public string SideYMinus;
    public string SideZPlus;
    public string SideZMinus;
    public List<ItemTypeDrops> OnRemoveItems;
    public ItemTypes.ItemTypeFlags TypeFlags;

    public ItemType() { }
    public ItemType(ByteReader reader)
    {
      ItemIndex = reader.ReadU16();
      Name = reader.ReadString();
      MaxStackSize = reader.ReadU16();
      NutritionalValue = reader.ReadF32();
      DestructionTime = reader.ReadS32();
      // Flags travel as one byte, matching the byte-backed ItemTypeFlags.
      TypeFlags = (ItemTypeFlags)reader.ReadU8();

      // A bool comes before the custom JSON. When it is false, CustomDataNode stays null.
      if (reader.ReadBool())
      {
        CustomDataNode = reader.ReadJSON();
      }

      Mesh = reader.ReadOptionalString();
      Icon = reader.ReadOptionalString();
      OnRemoveAudio = reader.ReadOptionalString();
      OnPlaceAudio = reader.ReadOptionalString();
      ParentType = reader.ReadOptionalString();
      RotatedXPlus = reader.ReadOptionalString();
      RotatedXMinus = reader.ReadOptionalString();
      RotatedZPlus = reader.ReadOptionalString();
      RotatedZMinus = reader.ReadOptionalString();
      SideAll = reader.ReadOptionalString();
      SideXPlus = reader.ReadOptionalString();
      SideXMinus = reader.ReadOptionalString();
      SideYPlus = reader.ReadOptionalString();
      SideYMinus = reader.ReadOptionalString();
      SideZPlus = reader.ReadOptionalString();
      SideZMinus = reader.ReadOptionalString();

      // A false flag means GetBytes skipped an opaque white color.
      if (reader.ReadBool())
      {
        Color = new Color32(reader.ReadU8(), reader.ReadU8(), reader.ReadU8(), reader.ReadU8());
      }
      else
      {
        Color = UnityEngine.Color.white;
      }

      int itemCount = reader.ReadS32();
      // A negative count throws before any drop is read.
      if (itemCount < 0) throw new ArgumentOutOfRangeException("itemCount");
      OnRemoveItems = new List<ItemTypeDrops>();
      for (int i = 0; i < itemCount; i++)
      {
        // Each drop is a ushort type, an int amount and a double chance, in the order GetBytes
        // writes them.
        var type = reader.ReadU16();
        var amount = reader.ReadS32();
        var chance = reader.ReadF64();

        OnRemoveItems.Add(new ItemTypeDrops(type, amount, chance));
      }
    }

    public void GetBytes(ByteBuilder b)
    {
      b.Write(ItemIndex);
      b.Write(Name);
      b.Write(MaxStackSize);
      b.Write(NutritionalValue);
      b.Write(DestructionTime);
      b.Write((byte)TypeFlags);

      // The presence flag comes first, so the reader knows whether JSON follows.
      b.Write(CustomDataNode != null);
      if (CustomDataNode != null)
      {
        b.Write(CustomDataNode);
      }

      b.WriteOptionalString(Mesh);
      b.WriteOptionalString(Icon);
      b.WriteOptionalString(OnRemoveAudio);
      b.WriteOptionalString(OnPlaceAudio);
      b.WriteOptionalString(ParentType);
      b.WriteOptionalString(RotatedXPlus);
      b.WriteOptionalString(RotatedXMinus);
      b.WriteOptionalString(RotatedZPlus);
      b.WriteOptionalString(RotatedZMinus);
      b.WriteOptionalString(SideAll);
      b.WriteOptionalString(SideXPlus);
      b.WriteOptionalString(SideXMinus);
      b.WriteOptionalString(SideYPlus);
      b.WriteOptionalString(SideYMinus);
      b.WriteOptionalString(SideZPlus);
      b.WriteOptionalString(SideZMinus);

      // When r, g, b and a are all 255, no color is written and reading restores Color.white.
      if (Color.r != 255 ||
          Color.g != 255 ||
          Color.b != 255 ||
          Color.a != 255)
      {
        b.Write(true);
        b.Write(Color.r);
        b.Write(Color.g);
        b.Write(Color.b);
        b.Write(Color.a);
      }
      else
      {
        b.Write(false);
      }

      // Drops are written from their InventoryItem, so reading rebuilds the same type and amount.
      b.Write(OnRemoveItems.Count);
      for (int i = 0; i < OnRemoveItems.Count; i++)
      {
        b.Write(OnRemoveItems[i].item.Type);
        b.Write(OnRemoveItems[i].item.Amount);
        b.Write(OnRemoveItems[i].chance);
      }
    }

    /// <summary>
    /// Null when no parent name is set. A name missing from IndexLookup throws in GetIndex, and an
    /// index with no registered type resolves to the missingerror type.
    /// </summary>
    public ItemType ParentItemType
    {
      get
      {
        if (ParentType != null)
        {
          return ItemTypes.GetType(ItemTypes.IndexLookup.GetIndex(ParentType));
        }
        return null;
      }
    }

    /// <summary>
    /// Each flag setter ORs its bit in or masks it out, leaving the other flags untouched.
    /// </summary>
    public bool IsDestructible
    {
      get
      {
        return ((TypeFlags & ItemTypeFlags.isDestructible) != 0);
      }
      set
      {
        if (value)
        {
          TypeFlags = TypeFlags | ItemTypeFlags.isDestructible;
        }
        else
        {
          TypeFlags = TypeFlags & ~ItemTypeFlags.isDestructible;
        }
      }
    }

    public bool IsRotatable
    {
      get
      {
        return ((TypeFlags & ItemTypeFlags.isRotatable) != 0);
      }
      set
      {
        if (value)
        {
          TypeFlags = TypeFlags | ItemTypeFlags.isRotatable;
        }
        else
        {
          TypeFlags = TypeFlags & ~ItemTypeFlags.isRotatable;
        }
      }
    }

    public bool IsSolid
    {
      get
      {
        return ((TypeFlags & ItemTypeFlags.isSolid) != 0);
      }
      set
      {
        if (value)
        {
          TypeFlags = TypeFlags | ItemTypeFlags.isSolid;
        }
        else
        {
          TypeFlags = TypeFlags & ~ItemTypeFlags.isSolid;
        }
      }
    }

    public bool IsFertile
    {
      get
      {
        return ((TypeFlags & ItemTypeFlags.isFertile) != 0);
      }
      set
      {
        if (value)
        {
          TypeFlags = TypeFlags | ItemTypeFlags.isFertile;
        }
        else
        {
          TypeFlags = TypeFlags & ~ItemTypeFlags.isFertile;
        }
      }
    }

    public bool IsPlaceable
    {
      get
      {
        return ((TypeFlags & ItemTypeFlags.isPlaceable) != 0);
      }
      set
      {
        if (value)
        {
          TypeFlags = TypeFlags | ItemTypeFlags.isPlaceable;
        }
        else
        {
          TypeFlags = TypeFlags & ~ItemTypeFlags.isPlaceable;
        }
      }
    }

    public bool NeedsBase
    {
      get
      {
        return ((TypeFlags & ItemTypeFlags.needsBase) != 0);
      }
      set
      {
        if (value)
        {
          TypeFlags = TypeFlags | ItemTypeFlags.needsBase;
        }
        else
        {
          TypeFlags = TypeFlags & ~ItemTypeFlags.needsBase;
        }
      }
    }

    public float Weight
    {
      get
      {
        // A stack size of 50 gives 0.02. A MaxStackSize of 0 gives float infinity, not an
        // exception.
        return 1.0f / MaxStackSize;
      }
    }
  }

  public struct ItemTypeRawDrops
  {

    /// <summary>
    /// Reads the type, amount and chance keys. Chance is read as a float and widened to double.
    /// </summary>
    public ItemTypeRawDrops(JSONNode node)
    {
      this.type = node["type"].GetAs<string>();
      this.amount = node["amount"].GetAs<int>();
      this.chance = node["chance"].GetAs<float>();
    }
    public ItemTypeRawDrops(string type, int amount, double chance)
    {
      this.type = type;
      this.amount = amount;
      this.chance = chance;
    }
    public string type;
    public int amount;
    public double chance;
  }

  public struct ItemTypeDrops
  {
    public ItemTypeDrops(ushort type, int amount, double chance)
    {
      // Type and amount are stored as an InventoryItem, which GetBytes reads back out.
      this.item = new InventoryItem(type, amount);
      this.chance = chance;
    }
    public InventoryItem item;
    public double chance;
  }


  /// <summary>
  /// Keeps two dictionaries in step through RegisterUnchecked: StringLookupTable maps names to
  /// indexes and IndexLookupTable maps indexes back to names.
  /// </summary>
  public static class IndexLookup
  {
    public static Dictionary<string, ushort> StringLookupTable = new Dictionary<string, ushort>();
    public static Dictionary<ushort, string> IndexLookupTable = new Dictionary<ushort, string>();
    /// <summary>
    /// Only grows between Resets, and GetOrGenerate scans upward from here for a free index.
    /// </summary>
    private static ushort firstUnusedIndex = 0;

    private static ushort maxRegistered = 0;
    public static ushort MaxRegistered
    {
      get { return maxRegistered; }
    }

    public static void Reset()
    {
      StringLookupTable = new Dictionary<string, ushort>();
      IndexLookupTable = new Dictionary<ushort, string>();
      firstUnusedIndex = 0;
      maxRegistered = 0;
      // After Reset, index 0 is air. Register refuses index 0, so only this call sets it.
      RegisterUnchecked("air", 0);
    }

    public static JSONNode ToJSON()
    {
      JSONNode node = new JSONNode(NodeType.Object);
      foreach (var pair in StringLookupTable)
      {
        node.SetAs<ushort>(pair.Key, pair.Value);
      }
      return node;
    }

    public static ushort GetIndex(string name)
    {
      ushort index;
      if (StringLookupTable.TryGetValue(name, out index))
      {
        return index;
      }
      Welremex.Log.WriteError("Could not find index of type {0}", name);
      // Unlike TryGetIndex, an unknown name logs an error and throws.
      throw new ArgumentException();
    }

    public static bool TryGetIndex(string name, out ushort index)
    {
      return StringLookupTable.TryGetValue(name, out index);
    }

    public static string GetName(ushort index)
    {
      string name;
      if (!IndexLookupTable.TryGetValue(index, out name))
      {
        // An unregistered index prints as its number, so 42 gives "42".
        return index.ToString();
      }
      return name;
    }
    public static bool TryGetNamePrintable(ushort index, out string name)
    {
      if (TryGetName(index, out name))
      {
        char[] letters = name.ToCharArray();
        // Only the first letter is uppercased, so "air" becomes "Air".
        letters[0] = char.ToUpper(letters[0]);
        name = new string(letters);
        return true;
      }
      return false;
    }

    public static bool TryGetName(ushort index, out string name)
    {
      return IndexLookupTable.TryGetValue(index, out name);
    }

    public static ushort GetOrGenerate(string name)
    {
      ushort index;
      if (!StringLookupTable.TryGetValue(name, out index))
      {
        while (IndexLookupTable.ContainsKey(firstUnusedIndex)) firstUnusedIndex++;
        index = firstUnusedIndex++;
        RegisterUnchecked(name, index);
      }
      return index;
    }

    public static void Register(string name, ushort index)
    {
      // Index 0 belongs to air and is skipped without error.
      if (index == 0) return;
      // Throws if either the name or the index is already present, even for the same pair.
      if (!(StringLookupTable.ContainsKey(name) || IndexLookupTable.ContainsKey(index)))
      {
        RegisterUnchecked(name, index);
      }
      else
      {
        Welremex.Log.WriteError("Could not register index/name combo {0}:{1}, as one of them is already registered.", index, name);
        throw new ArgumentException("Already exists");
      }
    }
    private static void RegisterUnchecked(string name, ushort index)
    {
      StringLookupTable[name] = index;
      IndexLookupTable[index] = name;
      // Keeps the highest index seen, so registering 7 and then 3 leaves 7.
      maxRegistered = (ushort)Welremex.Math.Max(index, maxRegistered);
    }
  }
}
