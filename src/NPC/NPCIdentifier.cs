/*
 * Wraps an integer NPC ID with value equality, hashing and an implicit conversion from int, and
 * resolves the NPC, and its body's transform, through the manager's current collection.
 */
using System;
using Welremex;
using UnityEngine;

namespace NPC
{
	public struct NPCIdentifier : IEquatable<NPCIdentifier>
	{
		public readonly int ID;

		const int INVALID = 0;

		public NPCIdentifier(int ID)
		{
			this.ID = ID;
		}

		/// <summary>
		/// Valid means registered with the manager right now, not merely holding some particular ID
		/// value.
		/// </summary>
		public bool IsValid { get { return NPCManagerInternal.GetNPCBase(this) != null; } }

		public NPCBase GetNPC()
		{
			return NPCManagerInternal.GetNPCBase(this);
		}

		/// <summary>
		/// Returns false with a null transform when the NPC is gone or has no body.
		/// </summary>
		public bool TryGetTransform(out Transform f)
		{
			var foundNPC = NPCManagerInternal.GetNPCBase(this);
			if (foundNPC != null)
			{
				var foundBody = foundNPC.body;
				if (foundBody != null)
				{
					f = foundBody.GetTransform();
					return true;
				}
			}
			f = null;
			return false;
		}

		#region Object overrides and interfaces

		public override bool Equals(object obj)
		{
			return obj is NPCIdentifier && Equals((NPCIdentifier)obj);
		}

		public bool Equals(NPCIdentifier other)
		{
			return ID == other.ID;
		}

		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("[NPCID:{0}]", ID);
		}

		public static bool operator !=(NPCIdentifier a, NPCIdentifier b) { return a.ID != b.ID; }
		public static bool operator ==(NPCIdentifier a, NPCIdentifier b) { return a.ID == b.ID; }
		public static implicit operator NPCIdentifier(int i) { return new NPCIdentifier(i); }
		#endregion
	}
}
