using NPC;
using Welremex;
using Welremex.JSON;
using Server.NPCs;

/// <summary>
/// Use this instead of <see cref="IJob"/> when your block is tied to a certain position in the world, and you don't need any other data. ex; stockpiles
/// </summary>
public interface ITrackableBlock
{
    Vector3Int KeyLocation { get; }
    Players.Player Owner { get; }

    void OnRemove();
    /// <summary>
    /// Returns the instance to track; the method is called on an existing instance.
    /// </summary>
    ITrackableBlock InitializeFromJSON(Players.Player player, JSONNode node);
    JSONNode GetJSON();
}
