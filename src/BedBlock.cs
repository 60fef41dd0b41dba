/*
 * Tracks a placed bed's block type and whether it is occupied, computes where and how a sleeper
 * lies on it, and serializes it to JSON.
 */
using BlockTypes.Builtin;
using static ModLoader.Helpers;
using Welremex.JSON;
using Welremex;
using UnityEngine;
using Math = System.Math;
using Vector3Int = Welremex.Vector3Int;


public class BedBlock : TrackedBlock
{
    ushort type;
    bool isUsed;

    public BedBlock(Vector3Int position, Players.Player player, ushort type)
        : base(position, player)
    {
        this.type = type;
    }

    public BedBlock() : base()
    {
    }

    public override ITrackableBlock InitializeFromJSON(Players.Player player, JSONNode node)
    {
        this.position = (Vector3Int)node["position"];
        // The type is saved by name and resolved back to an index through IndexLookup when
        // loading.
        this.type = ItemTypes.IndexLookup.GetIndex(node.GetAs<string>("type"));
        this.owner = player;
        return this;
    }

    public bool IsUsed { get { return this.isUsed; } }

    public void GetSleepData(ref Vector3 position, out Quaternion rot)
    {
        // The sleeper drops 0.4 and shifts 0.55 along the bed's facing axis, toward the side where
        // BedBlockTracker places the bed end; for example, (10, 5, 3) on a BedXP becomes (10.55,
        // 4.6, 3).
        position.y -= .4f;
        if (this.type == BuiltinBlocks.BedXP)
        {
            rot = Quaternion.LookRotation(Vector3.up, Vector3.left);
            position.x += .55f;
        }
        else if (this.type == BuiltinBlocks.BedXN)
        {
            rot = Quaternion.LookRotation(Vector3.up, Vector3.right);
            position.x -= .55f;
        }
        else if (this.type == BuiltinBlocks.BedZP)
        {
            rot = Quaternion.LookRotation(Vector3.up, Vector3.back);
            position.z += .55f;
        }
        else if (this.type == BuiltinBlocks.BedZN)
        {
            rot = Quaternion.LookRotation(Vector3.up, Vector3.forward);
            position.z -= .55f;
        }
        else // This shouldn't happen, but it's better than having the NPC pop to the right position without any rotation
        {
            rot = Quaternion.LookRotation(Vector3.forward, Vector3.up);
        }
    }

    public void SetUnUsed()
    {
        // Releasing a bed that is already free is logged as an error, yet the flag is still
        // cleared.
        if (!isUsed)
        {
            Log.WriteError("Bed already unused");
        }
        this.isUsed = false;
    }

    public void SetUsed()
    {
        // Claiming a bed that is already taken is logged as an error, yet the flag is still set.
        if (isUsed)
        {
            Log.WriteError("Bed already used");
        }
        this.isUsed = true;
    }

    /// <summary>
    /// Used to serialize the bed: its position, type and whether it is used. Returns null for an invalid bed.
    /// </summary>
    /// <returns></returns>
    public override JSONNode GetJSON()
    {
        if (this.isValid)
        {
            return new JSONNode(NodeType.Object)
                .SetAs("position", (JSONNode)this.position)
                .SetAs("type", ItemTypes.IndexLookup.GetName(this.type))
                .SetAs("used", this.isUsed);
        }
        return null;
    }

    public override void OnRemove()
    {
        this.type = 0;
        base.OnRemove();
    }

}
