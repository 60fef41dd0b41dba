using System.Collections.Generic;
using UnityEngine;
using Welremex.Selecting;

namespace Welremex.AI.Areas
{
	/// <summary>
	/// A job area of this player, from corner to corner (both inclusive), with the box that
	/// highlights it.
	/// </summary>
	public class Area
	{
		public readonly BoundsInt bounds;

		private Selection highlight;

		public Area(BoundsInt bounds)
		{
			this.bounds = bounds;
		}

		public void SetHighlight(bool active)
		{
			if (highlight == null)
			{
				if (!active)
				{
					return;
				}
				highlight = Selection.New(HighlightType);
				highlight.SetColor(Color.cyan);
				highlight.SetBounds(bounds.ToUnityBounds);
			}
			highlight.SetActive(active);
		}

		public void RemoveHighlight()
		{
			if (highlight != null)
			{
				SelectionTracker.Remove(HighlightType, highlight);
				highlight.OnDestroy();
				highlight = null;
			}
		}

		private Selecting.SelectionType HighlightType
		{
			get { return bounds.Size.y == 0 ? Selecting.SelectionType.TwoD : Selecting.SelectionType.ThreeD; }
		}
	}

	/// <summary>
	/// The client's copy of the player's job areas: the server's list (S->C ReceiveAreaData, asked
	/// for with RequestUpdate) plus the areas made since. The tools use it to refuse overlapping
	/// areas and to open the area popup.
	/// </summary>
	public static class AreaTracker
	{
		private static List<Area> areas = new List<Area>();

		public static void Release()
		{
			for (int i = 0; i < areas.Count; i++)
			{
				areas[i].RemoveHighlight();
			}
			areas.Clear();
		}

		/// <summary>
		/// C->S RequestAreaData; the server answers only when the player has areas.
		/// </summary>
		public static void RequestUpdate()
		{
			using (ByteBuilder b = ByteBuilder.Get())
			{
				b.Write((ushort)General.Networking.ServerMessageType.RequestAreaData);
				ClientWrapper.Send(b.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}

		/// <summary>
		/// S->C ReceiveAreaData: (u8 1, Vector3Int min, Vector3Int max) per area, then u8 0. It is the
		/// whole list and replaces the one held.
		/// </summary>
		public static void ReceiveData(ByteReader reader)
		{
			Release();
			while (reader.ReadU8() == 1)
			{
				Vector3Int min = reader.ReadVector3Int();
				Vector3Int max = reader.ReadVector3Int();
				areas.Add(new Area(new BoundsInt(min, max)));
			}
		}

		public static void Add(Area area)
		{
			areas.Add(area);
		}

		public static bool IsArea(Vector3Int position)
		{
			return GetArea(position) != null;
		}

		public static bool Intersects(BoundsInt bounds)
		{
			for (int i = 0; i < areas.Count; i++)
			{
				if (BoundsInt.Intersects(areas[i].bounds, bounds))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Shows the area holding the position; false when there is none.
		/// </summary>
		public static bool TryHighlightArea(Vector3Int position)
		{
			Area area = GetArea(position);
			if (area == null)
			{
				return false;
			}
			area.SetHighlight(true);
			return true;
		}

		public static void ResetHighlightArea(Vector3Int position)
		{
			Area area = GetArea(position);
			if (area != null)
			{
				area.SetHighlight(false);
			}
		}

		/// <summary>
		/// Drops the area holding the position here and asks the server to remove its job there
		/// (C->S SelectionMade, AreaDeletion, position).
		/// </summary>
		public static void RemoveArea(Vector3Int position)
		{
			Area area = GetArea(position);
			if (area == null)
			{
				return;
			}
			area.RemoveHighlight();
			areas.Remove(area);
			using (ByteBuilder b = ByteBuilder.Get())
			{
				b.Write((ushort)General.Networking.ServerMessageType.SelectionMade);
				b.Write((ushort)1); // SelectionType.AreaDeletion
				b.Write(position);
				ClientWrapper.Send(b.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}

		private static Area GetArea(Vector3Int position)
		{
			for (int i = 0; i < areas.Count; i++)
			{
				if (areas[i].bounds.Contains(position))
				{
					return areas[i];
				}
			}
			return null;
		}
	}
}
