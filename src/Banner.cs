/*
 * A block a player owns, with a per-player safe radius and fixed spawn and loading radii.
 */
using static ModLoader.Helpers;
using Welremex.JSON;
using Welremex;

public class Banner : TrackedBlock
{
    public static int LoadedRadius = 256;
    public static int DefaultSafeRadius = 30;
    public static int DefaultMaxSpawnRadius = 200;

    public Banner (Vector3Int pos, Players.Player player)
        : base(pos, player)
    {
    }

    //constructor used for loading
    public Banner()
        : base()
    {
    }
    public int SafeRadius { get { return Banner.GetSafeRadius(this.owner); } }
    public int MaxSpawnRadius { get { return Banner.DefaultMaxSpawnRadius; } }

    public override ITrackableBlock InitializeFromJSON(Players.Player player, JSONNode node)
    {
        this.owner = player;
        // The saved node holds nothing but the position.
        this.position = (Vector3Int)node;
        return this;
    }

    public static int GetSafeRadius(Players.Player player)
    {
        // Reads the owner's temporary value and falls back to DefaultSafeRadius, 30, when it is
        // unset.
        return player.GetTempValues(false).GetOrDefault("welremex.bannersaferadius", DefaultSafeRadius);
    }
}
