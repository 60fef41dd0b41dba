using BlockTypes.Builtin;
using ColonySurvival.Client.UI.Ingame;
using Welremex;

/// <summary>
/// The player's inventory: the eight hotbar slots. The client owns the contents: every change is
/// sent to the server (C->S SetInventory), which keeps them for saving and sends them back on
/// request (S->C InventoryUpdate). The selection is a slot index, or -1 / -2 for the two special
/// spots beside the hotbar, which hold the command tool and the construction tool.
/// </summary>
public static class Inventory
{
	public const int Size = 8;

	private static readonly InventoryItem[] items = new InventoryItem[Size];
	private static int selected;

	/// <summary>
	/// Cleared on every change; the hotbar redraws and sets it.
	/// </summary>
	public static bool IsInterfaceSynchronized;

	public static void Release()
	{
		for (int i = 0; i < Size; i++)
		{
			items[i] = InventoryItem.Empty;
		}
		selected = 0;
		IsInterfaceSynchronized = false;
	}

	/// <summary>
	/// C->S RequestInventory.
	/// </summary>
	public static void RequestServer()
	{
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)General.Networking.ServerMessageType.RequestInventory);
			ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	/// <summary>
	/// S->C InventoryUpdate: s32 n, (u16 type, s32 amount) x n, one per slot; slots past n are
	/// emptied, entries past Size are dropped.
	/// </summary>
	public static void ReceiveUpdate(ByteReader reader)
	{
		int count = reader.ReadS32();
		for (int i = 0; i < count || i < Size; i++)
		{
			InventoryItem item = i < count ? new InventoryItem(reader) : InventoryItem.Empty;
			if (i < Size)
			{
				items[i] = item.Amount > 0 ? item : InventoryItem.Empty;
			}
		}
		IsInterfaceSynchronized = false;
	}

	public static ushort GetSelectedType()
	{
		switch (selected)
		{
			case -1:
				return BuiltinBlocks.CommandTool;
			case -2:
				return BuiltinBlocks.ConstructionTool;
			default:
				return items[selected].Type;
		}
	}

	/// <summary>
	/// The special spots hold no items, so their amount is 0.
	/// </summary>
	public static int GetSelectedAmount()
	{
		return selected < 0 ? 0 : items[selected].Amount;
	}

	public static void Select(int index)
	{
		selected = index;
		if (InGameMenu.Instance != null)
		{
			InGameMenu.Instance.GetPopup<InventoryBar>().SetIndex(index);
		}
	}

	public static ushort GetTypeAt(int index)
	{
		return items[index].Type;
	}

	public static int GetAmountAt(int index)
	{
		return items[index].Amount;
	}

	public static InventoryItem GetAt(int index)
	{
		return items[index];
	}

	public static void SetAt(int index, InventoryItem item)
	{
		items[index] = item.Amount > 0 ? item : InventoryItem.Empty;
		OnChanged();
	}

	public static void SetAt(int index, ushort type, int amount)
	{
		SetAt(index, new InventoryItem(type, amount));
	}

	public static int GetAmount(ushort type)
	{
		int amount = 0;
		for (int i = 0; i < Size; i++)
		{
			if (items[i].Type == type)
			{
				amount += items[i].Amount;
			}
		}
		return amount;
	}

	/// <summary>
	/// Takes the amount from the slots holding the type, only when they hold enough in total.
	/// </summary>
	public static bool Subtract(ushort type, int amount)
	{
		if (GetAmount(type) < amount)
		{
			return false;
		}
		for (int i = 0; i < Size && amount > 0; i++)
		{
			if (items[i].Type == type && items[i].Amount > 0)
			{
				int taken = Math.Min(amount, items[i].Amount);
				amount -= taken;
				items[i] = items[i].Amount > taken ? items[i] - taken : InventoryItem.Empty;
			}
		}
		OnChanged();
		return true;
	}

	public static void SubtractSelected()
	{
		if (GetSelectedAmount() > 0)
		{
			SetAt(selected, items[selected] - 1);
		}
	}

	/// <summary>
	/// Fills stacks of the same type up to their maximum, then empty slots; item keeps what did
	/// not fit. Returns whether all of it fitted.
	/// </summary>
	public static bool Add(ref InventoryItem item)
	{
		int left = item.Amount;
		int max = ItemTypes.GetType(item.Type).MaxStackSize;
		for (int pass = 0; pass < 2 && left > 0; pass++)
		{
			for (int i = 0; i < Size && left > 0; i++)
			{
				if (pass == 0 ? (items[i].Type == item.Type && items[i].Amount > 0) : items[i].Amount <= 0)
				{
					int current = pass == 0 ? items[i].Amount : 0;
					int added = Math.Min(left, max - current);
					if (added > 0)
					{
						items[i] = new InventoryItem(item.Type, current + added);
						left -= added;
					}
				}
			}
		}
		if (left != item.Amount)
		{
			item = new InventoryItem(item.Type, left);
			OnChanged();
		}
		return left == 0;
	}

	/// <summary>
	/// C->S SetInventory: s32 n, (u16 type, s32 amount) x n.
	/// </summary>
	private static void OnChanged()
	{
		IsInterfaceSynchronized = false;
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)General.Networking.ServerMessageType.SetInventory);
			builder.Write(Size);
			for (int i = 0; i < Size; i++)
			{
				items[i].ToBytes(builder);
			}
			ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}
}
