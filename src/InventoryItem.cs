/*
 * Holds an item type index and a stack amount as a read-only value. It can be built from a name,
 * raw values, a byte stream or JSON, and writes itself back to bytes or JSON. Equality treats all
 * air and all empty stacks as equal, and the hash code agrees by returning 0 for both.
 */
using Welremex;
using Welremex.JSON;
using System;

// Since InventoryItem will always be small, use struct.
public struct InventoryItem
{
  public readonly ushort Type;
  public readonly int Amount;

  public InventoryItem(string type, int amount = 1) : this(ItemTypes.IndexLookup.GetIndex(type), amount) { }
  public InventoryItem(ushort type, int amount = 1)
  {
    this.Type = type;
    this.Amount = amount;
  }
  /// <summary>
  /// Reads in the order ToBytes writes: a ushort type, then an int amount.
  /// </summary>
  public InventoryItem(ByteReader r) : this(r.ReadU16(), r.ReadS32()) { }
  public InventoryItem(JSONNode node)
  {
    // A missing amount defaults to 1.
    node.TryGetAsOrDefault<int>("amount", out Amount, 1);
    Type = 0;
    string typeName;
    // A missing or unknown type name leaves Type at 0 and sets Amount to 0, which gives an empty
    // stack.
    if (!node.TryGetAs<string>("type", out typeName) || !ItemTypes.IndexLookup.TryGetIndex(typeName, out Type))
    {
      this.Amount = 0;
    }
  }

  public void ToBytes(ByteBuilder builder)
  {
    builder.Write(Type);
    builder.Write(Amount);
  }

  public static readonly InventoryItem Empty = new InventoryItem(0, 0);

  public JSONNode GetJSON()
  {
    return new JSONNode(NodeType.Object)
        .SetAs<string>("type", ItemTypes.IndexLookup.GetName(Type))
        .SetAs<int>("amount", Amount);
  }

  public override string ToString()
  {
    return string.Format("[{0}x{1}]", this.Amount, ItemTypes.IndexLookup.GetName(Type));
  }

  // Override the Object.Equals(object o) method:
  public override bool Equals(Object obj)
  {
    return obj is InventoryItem && Equals((InventoryItem)obj);
  }

  public bool Equals(InventoryItem other)
  {
    return this == other;
  }

  public override int GetHashCode()
  {
    unchecked
    {
      // Air and empty stacks equal each other, so they all hash as 0.
      if (Type == 0 || Amount <= 0) return 0;
      return ((805306457 * Amount) ^ (201326611 * Type));
    }
  }

  public static InventoryItem operator *(InventoryItem a, int b)
  {
    // Amounts are not clamped, and a result at or below 0 compares equal to any empty stack.
    return new InventoryItem(a.Type, a.Amount * b);
  }

  public static InventoryItem operator -(InventoryItem a, int b)
  {
    return new InventoryItem(a.Type, a.Amount - b);
  }

  public static InventoryItem operator +(InventoryItem a, int b)
  {
    return new InventoryItem(a.Type, a.Amount + b);
  }

  public static bool operator ==(InventoryItem a, InventoryItem b)
  {
    if (a.Type == b.Type)
    {
      if (a.Type == ushort.MinValue) return true; //air is always equal
      if (a.Amount <= 0 && b.Amount <= 0) return true; //an empty stack is always equal
      return a.Amount == b.Amount;
    }
    // Different types are equal only when both stacks are empty, so type 5 with amount 0 equals
    // type 9 with amount -2.
    return a.Amount <= 0 && b.Amount <= 0;
  }

  public static bool operator !=(InventoryItem a, InventoryItem b)
  {
    return !(a == b);
  }
}
