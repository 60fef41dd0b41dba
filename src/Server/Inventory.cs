using System.Collections.Generic;
using General.Networking;
using Welremex;
using Welremex.JSON;

/// <summary>
/// Server copy of a player's inventory slots (the client has its own Inventory). The client owns
/// the contents and sends the whole inventory (C->S SetInventory); the server keeps it for saving,
/// clears it on death and sends it back on request.
/// </summary>
public class Inventory
{
	static readonly Dictionary<Players.Player, Inventory> inventories = new Dictionary<Players.Player, Inventory>();
	/// <summary>
	/// The world's InitialInventory, given to every player that has no saved inventory.
	/// </summary>
	static List<InventoryItem> initialItems = new List<InventoryItem>();

	readonly Players.Player owner;
	List<InventoryItem> items;

	Inventory(Players.Player owner, List<InventoryItem> items)
	{
		this.owner = owner;
		this.items = items;
	}

	public static Inventory GetInventory(Players.Player player)
	{
		Inventory inventory;
		if (!inventories.TryGetValue(player, out inventory))
		{
			inventory = new Inventory(player, new List<InventoryItem>(initialItems));
			inventories[player] = inventory;
		}
		return inventory;
	}

	/// <summary>
	/// Runs after the players were loaded; players without a saved inventory get these items when
	/// their inventory is first asked for.
	/// </summary>
	public static void LoadInitial(bool isNew, string initialSettingsType)
	{
		initialItems = new List<InventoryItem>(ServerManager.WorldSettings.InitialInventory);
		Log.Write("Initial inventory of {0} world ({1}): {2} entries", isNew ? "new" : "existing", initialSettingsType, initialItems.Count);
	}

	/// <summary>
	/// Reads the "inventory" array of a player file ([{type, amount}], one entry per slot; empty
	/// slots and unknown types read as empty).
	/// </summary>
	public static void Load(Players.Player player, JSONNode node)
	{
		List<InventoryItem> list = new List<InventoryItem>(node.ChildCount);
		foreach (JSONNode child in node.LoopArray())
		{
			list.Add(new InventoryItem(child));
		}
		inventories[player] = new Inventory(player, list);
	}

	/// <summary>
	/// Written by the player save as the "inventory" key; Load reads it back.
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

	/// <summary>
	/// Empties every slot, keeping the slot count.
	/// </summary>
	public void Clear(bool sendUpdate)
	{
		for (int i = 0; i < items.Count; i++)
		{
			items[i] = InventoryItem.Empty;
		}
		owner.ShouldSave = true;
		if (sendUpdate)
		{
			SendUpdate();
		}
	}

	/// <summary>
	/// Back to the world's initial inventory, as when its colony starts over; sent to the player.
	/// </summary>
	public void Reset()
	{
		items = new List<InventoryItem>(initialItems);
		owner.ShouldSave = true;
		SendUpdate();
	}

	/// <summary>
	/// C->S SetInventory: s32 count, InventoryItem (u16 type, s32 amount) x count; replaces all
	/// slots.
	/// </summary>
	public void ReceiveUpdate(ByteReader data)
	{
		int count = data.ReadS32();
		List<InventoryItem> list = new List<InventoryItem>(count);
		for (int i = 0; i < count; i++)
		{
			list.Add(new InventoryItem(data));
		}
		items = list;
		owner.ShouldSave = true;
	}

	/// <summary>
	/// S->C InventoryUpdate: s32 count, InventoryItem (u16 type, s32 amount) x count, one per slot.
	/// No client reader exists yet; this is the same layout as C->S SetInventory.
	/// </summary>
	public void SendUpdate()
	{
		if (!owner.ShouldSendData)
		{
			return;
		}
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)ClientMessageType.InventoryUpdate);
			builder.Write(items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				items[i].ToBytes(builder);
			}
			NetworkWrapper.Send(builder.ToArray(), owner, NetworkMessageReliability.ReliableWithBuffering);
		}
	}
}
