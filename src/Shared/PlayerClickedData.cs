/*
 * Captures one player click, with eye position, aim, ray hit and item types, and serializes it for
 * the PlayerClicked message. ClickToBytes writes the message type first, but FromByte starts at
 * the click type, so the reader must consume that ushort before calling it. Every later field must
 * be read in the same order and with the same widths as written.
 */
using General.Networking;
using Welremex;
using UnityEngine;
using Vector3Int = Welremex.Vector3Int;

namespace Shared
{
	public struct PlayerClickedData
	{
		public bool IsConsumed
		{
			get
			{
				// Any ConsumedType other than Not counts as consumed.
				return this.consumedType != PlayerClickedData.ConsumedType.Not;
			}
		}

		public Vector3Int VoxelHit
		{
			get
			{
				return this.rayCastHit.voxelHit;
			}
		}

		public Vector3Int VoxelBuild
		{
			get
			{
				return this.rayCastHit.VoxelBuild;
			}
		}

		public VoxelSide VoxelSideHit
		{
			get
			{
				return this.rayCastHit.voxelSideHit;
			}
		}

		/// <summary>
		/// The click type comes from the parameter; the clickType field itself is not written.
		/// </summary>
		public void ClickToBytes(ByteBuilder b, PlayerClickedData.ClickType clickType)
		{
			b.Write((ushort)ServerMessageType.PlayerClicked);
			b.Write((byte)clickType);
			b.Write(this.PlayerEyePosition);
			b.Write(this.PlayerAimDirection);
			b.Write((byte)this.consumedType);
			b.Write((byte)this.rayCastHit.rayHitType);
			// Only Block and NPC hits carry extra fields; any other hit type writes nothing
			// between the hit type and typeSelected.
			switch (this.rayCastHit.rayHitType)
			{
			case RayHitType.Block:
				b.Write(this.typeHit);
				b.Write(this.rayCastHit.distanceToHit);
				b.Write(this.rayCastHit.voxelHit);
				b.Write((byte)this.rayCastHit.voxelSideHit);
				break;
			case RayHitType.NPC:
				b.Write(this.rayCastHit.distanceToHit);
				b.Write(this.rayCastHit.hitNPCID);
				break;
			}
			b.Write(this.typeSelected);
			b.Write(this.typeToBuild);
			b.Write(this.onBuildCooldown);
		}

		public static PlayerClickedData FromByte(ByteReader b)
		{
			PlayerClickedData result = default(PlayerClickedData);
			result.clickType = (PlayerClickedData.ClickType)b.ReadU8();
			result.PlayerEyePosition = b.ReadVector3Single();
			result.PlayerAimDirection = b.ReadVector3Single();
			result.consumedType = (PlayerClickedData.ConsumedType)b.ReadU8();
			result.rayCastHit.rayHitType = (RayHitType)b.ReadU8();
			// Mirrors the writer's switch; other hit types leave the distance, voxel and NPC
			// fields at zero.
			switch (result.rayCastHit.rayHitType)
			{
			case RayHitType.Block:
				result.typeHit = b.ReadU16();
				result.rayCastHit.distanceToHit = b.ReadF32();
				result.rayCastHit.voxelHit = b.ReadVector3Int();
				result.rayCastHit.voxelSideHit = (VoxelSide)b.ReadU8();
				break;
			case RayHitType.NPC:
				result.rayCastHit.distanceToHit = b.ReadF32();
				result.rayCastHit.hitNPCID = b.ReadS32();
				break;
			}
			result.typeSelected = b.ReadU16();
			result.typeToBuild = b.ReadU16();
			result.onBuildCooldown = b.ReadBool();
			return result;
		}

		public Vector3 PlayerEyePosition;

		public Vector3 PlayerAimDirection;

		public ushort typeHit;

		public ushort typeSelected;

		public ushort typeToBuild;

		public bool onBuildCooldown;

		/// <summary>
		/// Never serialized, so it is always false on the receiving side.
		/// </summary>
		public bool isHolding;

		public PlayerClickedData.ConsumedType consumedType;

		public VoxelRayCastHit rayCastHit;

		public PlayerClickedData.ClickType clickType;

		public enum ClickType : byte
		{
			Left,
			Right
		}

		public enum ConsumedType : byte
		{
			Not,
			TriggeredUI,
			UsedAsTool,
			ChangedBlock,
			InvalidBuild,
			UsedByMod
		}
	}
}
