using System.Collections.Generic;
using UnityEngine;
using Welremex;

namespace Client.Science
{
	/// <summary>
	/// The research topics the server offers and this player's progress in them. Lives in the
	/// first person scene and registers itself as GameManager.ScienceManager (the main menu clears
	/// that field).
	/// </summary>
	public class ScienceManager : MonoBehaviour
	{
		private const byte PlayerScienceStateInitial = 0;
		private const byte ActiveResearch = 3;
		private const byte EOF = 4;

		public readonly Dictionary<string, Researchable> Researchables = new Dictionary<string, Researchable>();

		public Researchable ActiveResearchable { get; private set; }

		/// <summary>
		/// Raised on every message received, so a view knows to show the topics again.
		/// </summary>
		public int Version { get; private set; }

		void Awake()
		{
			GameManager.Instance.ScienceManager = this;
		}

		/// <summary>
		/// The game scene is loaded: asks for this player's progress (C->S RequestPersonalScience).
		/// </summary>
		void Start()
		{
			Send(General.Networking.ServerMessageType.RequestPersonalScience, null);
		}

		/// <summary>
		/// C->S SetSelectedResearch: string key; the server answers with the player's state.
		/// </summary>
		public void Select(string key)
		{
			Send(General.Networking.ServerMessageType.SetSelectedResearch, key);
		}

		static void Send(General.Networking.ServerMessageType type, string key)
		{
			using (ByteBuilder builder = ByteBuilder.Get())
			{
				builder.Write((ushort)type);
				if (key != null)
				{
					builder.Write(key);
				}
				ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}

		/// <summary>
		/// S->C ReceiveResearchables: per topic bool true, string key, string icon, s32 iterations,
		/// s32 n + (u16 type, s32 amount) x n, s32 m + string dependency x m; then bool false.
		/// </summary>
		public void ReceiveResearchables(ByteReader reader)
		{
			Researchables.Clear();
			ActiveResearchable = null;
			Version++;
			while (reader.ReadBool())
			{
				Researchable researchable = new Researchable();
				researchable.Key = reader.ReadString();
				researchable.Icon = reader.ReadString();
				researchable.IterationCount = reader.ReadS32();
				for (int i = reader.ReadS32(); i > 0; i--)
				{
					researchable.Requirements.Add(new InventoryItem(reader));
				}
				for (int i = reader.ReadS32(); i > 0; i--)
				{
					researchable.Dependencies.Add(reader.ReadString());
				}
				Researchables[researchable.Key] = researchable;
			}
		}

		/// <summary>
		/// S->C ReceiveResearchablesPersonal: u8 initial (0) or delta (1), then records u8 tag
		/// Progress (2) / ActiveResearch (3) with string key, s32 progress, until EOF (4). The
		/// active topic is in every message that has one.
		/// </summary>
		public void ReceivePersonal(ByteReader reader)
		{
			Version++;
			if (reader.ReadU8() == PlayerScienceStateInitial)
			{
				foreach (Researchable researchable in Researchables.Values)
				{
					researchable.Progress = 0;
				}
			}
			ActiveResearchable = null;
			for (byte tag = reader.ReadU8(); tag != EOF; tag = reader.ReadU8())
			{
				Researchable researchable;
				string key = reader.ReadString();
				int progress = reader.ReadS32();
				if (Researchables.TryGetValue(key, out researchable))
				{
					researchable.Progress = progress;
					if (tag == ActiveResearch)
					{
						ActiveResearchable = researchable;
					}
				}
			}
		}
	}

	public class Researchable
	{
		public string Key;
		public string Icon;
		public int IterationCount;
		public List<InventoryItem> Requirements = new List<InventoryItem>();
		public List<string> Dependencies = new List<string>();
		public int Progress;
	}
}
