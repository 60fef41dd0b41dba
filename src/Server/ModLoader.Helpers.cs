using System;
using System.Collections.Generic;
using Welremex;
using Welremex.JSON;

public static partial class ModLoader
{
	/// <summary>
	/// Passed to the OnTryChangeBlockUserRequest callbacks; a callback may change typeNew, or return
	/// false to refuse the change.
	/// </summary>
	public class OnTryChangeBlockUserRequestData
	{
		public Vector3Int position;
		public Players.Player requestedBy;
		public ushort typeNew;
		public ushort typeTillNow;
	}

	/// <summary>
	/// Passed to the OnTryChangeBlockUser callbacks. A primary action removes the block that was hit;
	/// otherwise typeToBuild is placed against the side that was hit.
	/// </summary>
	public class OnTryChangeBlockUserData
	{
		public bool isPrimaryAction;
		public Players.Player requestedBy;
		public Vector3Int voxelHit;
		public VoxelSide voxelHitSide;
		public ushort typeSelected;
		public ushort typeToBuild;
		public ushort typeTillNow;

		public ushort TypeNew
		{
			get { return isPrimaryAction ? (ushort)0 : typeToBuild; }
		}

		public Vector3Int VoxelToChange
		{
			get
			{
				if (isPrimaryAction)
				{
					return voxelHit;
				}
				Shared.VoxelRayCastHit hit = new Shared.VoxelRayCastHit();
				hit.voxelHit = voxelHit;
				hit.voxelSideHit = voxelHitSide;
				return hit.VoxelBuild;
			}
		}
	}

	public static class Helpers
	{
		/// <summary>
		/// A block tracked by its position and owner. It is valid from construction until OnRemove.
		/// </summary>
		public abstract class TrackedBlock : ITrackableBlock
		{
			protected Players.Player owner;
			protected Vector3Int position;
			protected bool isValid;

			protected TrackedBlock(Vector3Int position, Players.Player owner)
			{
				this.position = position;
				this.owner = owner;
				this.isValid = true;
			}

			/// <summary>
			/// Used for loading; InitializeFromJSON then sets the owner and position.
			/// </summary>
			protected TrackedBlock()
			{
				this.isValid = true;
			}

			public Players.Player Owner { get { return owner; } }

			public Vector3Int KeyLocation { get { return position; } }

			public bool IsValid { get { return isValid; } }

			/// <summary>
			/// Reads what GetJSON writes: the bare position.
			/// </summary>
			public virtual ITrackableBlock InitializeFromJSON(Players.Player player, JSONNode node)
			{
				owner = player;
				position = (Vector3Int)node;
				return this;
			}

			/// <summary>
			/// Null means the block is not saved.
			/// </summary>
			public virtual JSONNode GetJSON()
			{
				return (JSONNode)position;
			}

			public virtual void OnRemove()
			{
				isValid = false;
			}
		}

		/// <summary>
		/// Tracks blocks of one kind by position and by owner, and keeps them in
		/// gamedata/savegames/(world)/(name).json as {ownerID: [block JSON, ...]}, where ownerID is
		/// the name of the owner's player file. The file is loaded on construction.
		/// </summary>
		public class BlockTracker<T> where T : TrackedBlock, new()
		{
			readonly string name;
			readonly Dictionary<Vector3Int, T> byPosition = new Dictionary<Vector3Int, T>();
			readonly Welremex.Collections.SortedList<Vector3Int, T> listByPosition = new Welremex.Collections.SortedList<Vector3Int, T>(16, ComparePositions);
			readonly Dictionary<NetworkID, Welremex.Collections.SortedList<Vector3Int, T>> byOwner = new Dictionary<NetworkID, Welremex.Collections.SortedList<Vector3Int, T>>();

			public BlockTracker(string name)
			{
				this.name = name;
				Load();
			}

			string FilePath
			{
				get { return string.Format("gamedata/savegames/{0}/{1}.json", ServerManager.WorldName, name); }
			}

			/// <summary>
			/// All tracked blocks sorted by position; the caller must not change it.
			/// </summary>
			public Welremex.Collections.SortedList<Vector3Int, T> BorrowedListByPosition
			{
				get { return listByPosition; }
			}

			void Load()
			{
				JSONNode root;
				if (ServerManager.WorldName == null || !JSON.Deserialize(FilePath, out root, false))
				{
					return;
				}
				foreach (KeyValuePair<string, JSONNode> pair in root.LoopObject())
				{
					try
					{
						NetworkID id;
						if (!Players.TryGetIDFromFileName(pair.Key, out id))
						{
							throw new FormatException("Not a player file name: " + pair.Key);
						}
						Players.Player player = Players.GetPlayer(id);
						foreach (JSONNode node in pair.Value.LoopArray())
						{
							Add((T)new T().InitializeFromJSON(player, node));
						}
					}
					catch (Exception e)
					{
						Log.WriteException("Exception loading {0} of {1}:", e, name, pair.Key);
					}
				}
				Log.Write("Loaded {0} {1}", byPosition.Count, name);
			}

			public void Save()
			{
				if (ServerManager.WorldName == null)
				{
					return;
				}
				JSONNode root = new JSONNode(NodeType.Object);
				foreach (KeyValuePair<NetworkID, Welremex.Collections.SortedList<Vector3Int, T>> pair in byOwner)
				{
					JSONNode array = new JSONNode(NodeType.Array);
					for (int i = 0; i < pair.Value.Count; i++)
					{
						JSONNode node = pair.Value.GetValueAtIndex(i).GetJSON();
						if (node != null)
						{
							array.AddToArray(node);
						}
					}
					root[pair.Key.ToString()] = array;
				}
				JSON.Serialize(FilePath, root, 2);
			}

			public int GetCount(Players.Player player)
			{
				Welremex.Collections.SortedList<Vector3Int, T> list;
				return byOwner.TryGetValue(player.ID, out list) ? list.Count : 0;
			}

			/// <summary>
			/// The player's blocks sorted by position, or null if it has none.
			/// </summary>
			public Welremex.Collections.SortedList<Vector3Int, T> GetList(Players.Player player)
			{
				Welremex.Collections.SortedList<Vector3Int, T> list;
				byOwner.TryGetValue(player.ID, out list);
				return list;
			}

			/// <summary>
			/// A block already tracked at the same position is removed first.
			/// </summary>
			public void Add(T block)
			{
				Vector3Int position = block.KeyLocation;
				Remove(position);
				byPosition[position] = block;
				listByPosition.Add(position, block);
				if (block.Owner != null)
				{
					Welremex.Collections.SortedList<Vector3Int, T> list;
					if (!byOwner.TryGetValue(block.Owner.ID, out list))
					{
						list = new Welremex.Collections.SortedList<Vector3Int, T>(4, ComparePositions);
						byOwner[block.Owner.ID] = list;
					}
					list.Add(position, block);
				}
			}

			public void Remove(Vector3Int position)
			{
				T block;
				if (!byPosition.TryGetValue(position, out block))
				{
					return;
				}
				byPosition.Remove(position);
				RemoveFrom(listByPosition, position);
				Welremex.Collections.SortedList<Vector3Int, T> list;
				if (block.Owner != null && byOwner.TryGetValue(block.Owner.ID, out list))
				{
					RemoveFrom(list, position);
					if (list.Count == 0)
					{
						byOwner.Remove(block.Owner.ID);
					}
				}
				block.OnRemove();
			}

			public bool TryGetAt(Vector3Int position, out T block)
			{
				return byPosition.TryGetValue(position, out block);
			}

			public bool Contains(Vector3Int position)
			{
				return byPosition.ContainsKey(position);
			}

			public bool Contains(Players.Player player, Vector3Int position)
			{
				T block;
				return byPosition.TryGetValue(position, out block) && block.Owner == player;
			}

			/// <summary>
			/// The owner's first block by position, or null.
			/// </summary>
			public T GetByOwner(NetworkID owner)
			{
				Welremex.Collections.SortedList<Vector3Int, T> list;
				if (byOwner.TryGetValue(owner, out list) && list.Count > 0)
				{
					return list.GetValueAtIndex(0);
				}
				return null;
			}

			/// <summary>
			/// The owner's block with the lowest value below float.MaxValue, or null.
			/// </summary>
			public T GetByOwnerWhereMinimum(NetworkID owner, Func<T, float> getValue)
			{
				Welremex.Collections.SortedList<Vector3Int, T> list;
				T best = null;
				if (byOwner.TryGetValue(owner, out list))
				{
					float bestValue = float.MaxValue;
					for (int i = 0; i < list.Count; i++)
					{
						T block = list.GetValueAtIndex(i);
						float value = getValue(block);
						if (value < bestValue)
						{
							best = block;
							bestValue = value;
						}
					}
				}
				return best;
			}

			static void RemoveFrom(Welremex.Collections.SortedList<Vector3Int, T> list, Vector3Int position)
			{
				int low = 0;
				int high = list.Count - 1;
				while (low <= high)
				{
					int mid = (low + high) / 2;
					int compared = ComparePositions(list.GetKeyAtIndex(mid), position);
					if (compared == 0)
					{
						list.RemoveAt(mid);
						return;
					}
					if (compared < 0)
					{
						low = mid + 1;
					}
					else
					{
						high = mid - 1;
					}
				}
			}

			static int ComparePositions(Vector3Int a, Vector3Int b)
			{
				if (a.x != b.x)
				{
					return a.x.CompareTo(b.x);
				}
				if (a.y != b.y)
				{
					return a.y.CompareTo(b.y);
				}
				return a.z.CompareTo(b.z);
			}
		}
	}
}
