using System.Collections.Generic;
using General.Networking;
using Welremex;
using Welremex.JSON;

/// <summary>
/// Server side of a player's colony stockpile (src/Stockpile.cs is the client's mirror). Entries
/// keep the order in which their type first arrived; the client grabs by index in that order.
/// Changes mark the stockpile dirty, and SendDirtyStockpiles sends it to its owner once a frame.
/// </summary>
public class Stockpile
{
	static readonly Dictionary<Players.Player, Stockpile> stockpiles = new Dictionary<Players.Player, Stockpile>();
	static readonly List<Stockpile> dirtyStockpiles = new List<Stockpile>();
	/// <summary>
	/// The world's InitialStockpile, given to every player that has no saved stockpile.
	/// </summary>
	static List<InventoryItem> initialItems = new List<InventoryItem>();

	readonly Players.Player owner;
	readonly List<InventoryItem> items;
	bool isDirty;

	Stockpile(Players.Player owner, List<InventoryItem> items)
	{
		this.owner = owner;
		this.items = items;
	}

	public Players.Player Owner
	{
		get { return owner; }
	}

	/// <summary>
	/// Sum of amount times nutritional value over all entries.
	/// </summary>
	public float TotalFood
	{
		get
		{
			float total = 0f;
			for (int i = 0; i < items.Count; i++)
			{
				total += ItemTypes.GetType(items[i].Type).NutritionalValue * items[i].Amount;
			}
			return total;
		}
	}

	public static Stockpile GetStockPile(Players.Player player)
	{
		Stockpile stockpile;
		if (!stockpiles.TryGetValue(player, out stockpile))
		{
			stockpile = new Stockpile(player, new List<InventoryItem>(initialItems));
			stockpiles[player] = stockpile;
		}
		return stockpile;
	}

	/// <summary>
	/// Runs after the players were loaded; players without a saved stockpile get these items when
	/// their stockpile is first asked for.
	/// </summary>
	public static void LoadInitial(bool isNew, string initialSettingsType)
	{
		initialItems = new List<InventoryItem>(ServerManager.WorldSettings.InitialStockpile);
		Log.Write("Initial stockpile of {0} world ({1}): {2} entries", isNew ? "new" : "existing", initialSettingsType, initialItems.Count);
	}

	/// <summary>
	/// Back to the world's initial stockpile, as when its colony starts over.
	/// </summary>
	public void Reset()
	{
		items.Clear();
		items.AddRange(initialItems);
		SetDirty();
	}

	/// <summary>
	/// Reads the "stockpile" array of a player file ([{type, amount}]); unknown types are dropped.
	/// </summary>
	public static void Load(Players.Player player, JSONNode node)
	{
		List<InventoryItem> list = new List<InventoryItem>(node.ChildCount);
		foreach (JSONNode child in node.LoopArray())
		{
			InventoryItem item = new InventoryItem(child);
			if (item.Amount > 0)
			{
				list.Add(item);
			}
		}
		stockpiles[player] = new Stockpile(player, list);
	}

	/// <summary>
	/// Written by the player save as the "stockpile" key; Load reads it back.
	/// </summary>
	public JSONNode GetJSON()
	{
		JSONNode node = new JSONNode(NodeType.Array);
		for (int i = 0; i < items.Count; i++)
		{
			node.AddToArray(items[i].GetJSON());
		}
		return node;
	}

	public static void SendDirtyStockpiles()
	{
		for (int i = 0; i < dirtyStockpiles.Count; i++)
		{
			Stockpile stockpile = dirtyStockpiles[i];
			stockpile.isDirty = false;
			stockpile.SendUpdate();
		}
		dirtyStockpiles.Clear();
	}

	void SetDirty()
	{
		owner.ShouldSave = true;
		if (!isDirty)
		{
			isDirty = true;
			dirtyStockpiles.Add(this);
		}
	}

	public int AmountContained(ushort type)
	{
		int amount = 0;
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].Type == type)
			{
				amount += items[i].Amount;
			}
		}
		return amount;
	}

	public bool Contains(ushort type, int amount)
	{
		return AmountContained(type) >= amount;
	}

	public bool Contains(InventoryItem item)
	{
		return Contains(item.Type, item.Amount);
	}

	public void Add(ushort type, int amount)
	{
		if (type == 0 || amount <= 0)
		{
			return;
		}
		SetDirty();
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].Type == type)
			{
				items[i] += amount;
				return;
			}
		}
		items.Add(new InventoryItem(type, amount));
	}

	public void Add(InventoryItem item)
	{
		Add(item.Type, item.Amount);
	}

	/// <summary>
	/// Removes nothing unless the whole amount is there.
	/// </summary>
	public bool TryRemove(ushort type, int amount)
	{
		if (!Contains(type, amount))
		{
			return false;
		}
		for (int i = items.Count - 1; i >= 0 && amount > 0; i--)
		{
			if (items[i].Type == type)
			{
				int taken = Math.Min(amount, items[i].Amount);
				amount -= taken;
				RemoveAt(i, taken);
			}
		}
		return true;
	}

	public bool TryRemove(InventoryItem item)
	{
		return TryRemove(item.Type, item.Amount);
	}

	void RemoveAt(int index, int amount)
	{
		SetDirty();
		if (items[index].Amount <= amount)
		{
			items.RemoveAt(index);
		}
		else
		{
			items[index] -= amount;
		}
	}

	/// <summary>
	/// Takes food entries in list order until currentFood reaches desiredFood, adding the nutrition
	/// taken to currentFood (whole items, so it can overshoot). What was taken stays taken when the
	/// food runs out first; returns whether desiredFood was reached.
	/// </summary>
	public bool TryRemoveFood(ref float currentFood, float desiredFood)
	{
		for (int i = 0; i < items.Count && currentFood < desiredFood; i++)
		{
			InventoryItem item = items[i];
			float nutrition = ItemTypes.GetType(item.Type).NutritionalValue;
			if (nutrition <= 0f)
			{
				continue;
			}
			int needed = (int)System.Math.Ceiling((desiredFood - currentFood) / nutrition);
			int taken = Math.Min(needed, item.Amount);
			currentFood += taken * nutrition;
			RemoveAt(i, taken);
			if (taken == item.Amount)
			{
				i--;
			}
		}
		return currentFood >= desiredFood;
	}

	/// <summary>
	/// Nearest crate of the owner, or Vector3Int.invalidPos when the owner has none.
	/// </summary>
	public Vector3Int ClosestCrate(Vector3Int position)
	{
		return StockpileBlockTracker.GetClosest(owner, position);
	}

	/// <summary>
	/// S->C StockpileUpdate: s32 count, InventoryItem x count (read by the client's
	/// Stockpile.LoadFromBytes).
	/// </summary>
	public void SendUpdate()
	{
		if (!owner.ShouldSendData)
		{
			return;
		}
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)ClientMessageType.StockpileUpdate);
			builder.Write(items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				items[i].ToBytes(builder);
			}
			NetworkWrapper.Send(builder.ToArray(), owner, NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	/// <summary>
	/// S->C SetGrabbingItems: one InventoryItem, the client's new dragged item (read by the
	/// client's Stockpile.SetGrabbingItems). Every C->S add or grab gets one, as the client waits
	/// for it.
	/// </summary>
	void SendGrabbingItems(InventoryItem dragged)
	{
		if (!owner.ShouldSendData)
		{
			return;
		}
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)ClientMessageType.SetGrabbingItems);
			dragged.ToBytes(builder);
			NetworkWrapper.Send(builder.ToArray(), owner, NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	/// <summary>
	/// C->S StockpileAddItems: u16 type, s32 amount. The client's hand is empty afterwards.
	/// </summary>
	public void ClientAdd(ByteReader data)
	{
		Add(new InventoryItem(data));
		SendGrabbingItems(InventoryItem.Empty);
	}

	/// <summary>
	/// C->S StockpileAddItemsWithCallback: u16 type, s32 amount, then the item (u16, s32) the client
	/// holds once the add is done.
	/// </summary>
	public void ClientAddWithCallback(ByteReader data)
	{
		Add(new InventoryItem(data));
		SendGrabbingItems(new InventoryItem(data));
	}

	/// <summary>
	/// C->S StockpileGrabIndex: s32 index, s32 amount. Takes at most what the entry holds and
	/// replies with what was taken (empty for a wrong index).
	/// </summary>
	public void ClientGrab(ByteReader data)
	{
		int index = data.ReadS32();
		int amount = data.ReadS32();
		InventoryItem grabbed = InventoryItem.Empty;
		if (index >= 0 && index < items.Count && amount > 0)
		{
			grabbed = new InventoryItem(items[index].Type, Math.Min(amount, items[index].Amount));
			RemoveAt(index, grabbed.Amount);
		}
		SendGrabbingItems(grabbed);
	}
}
