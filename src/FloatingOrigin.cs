using System.Linq;
using UnityEngine;
using Welremex;
using Vector3Int = Welremex.Vector3Int;

public static class FloatingOrigin
{
    /// <summary>
    /// The current location being used as a (0,0) type origin to take world points and bring them into Unity raw. The origin is aligned to steps of 16 blocks.
    /// </summary>
    public static Vector3Int Origin
    {
        get
        {
            return FloatingOrigin.origin;
        }
    }

    /// <summary>
    /// Takes raw points from Unity and brings them into the server's world space by adding the origin.
    /// </summary>
    /// <param name="floatingPoint"></param>
    /// <returns></returns>
	public static Vector3Int FakeToReal(Vector3Int floatingPoint)
	{
        floatingPoint.x += FloatingOrigin.origin.x;
        floatingPoint.y += FloatingOrigin.origin.y;
        floatingPoint.z += FloatingOrigin.origin.z;
        return floatingPoint;
	}

    /// <summary>
    /// Takes raw points from Unity and brings them into the server's world space by adding the origin.
    /// </summary>
    /// <param name="floatingPoint"></param>
    /// <returns></returns>
    public static Vector3 FakeToReal(Vector3 floatingPoint)
    {
        floatingPoint.x += FloatingOrigin.originFloats.x;
        floatingPoint.y += FloatingOrigin.originFloats.y;
        floatingPoint.z += FloatingOrigin.originFloats.z;
        return floatingPoint;
    }

    /// <summary>
    /// Takes world points and brings them into Unity space by subtracting the origin.
    /// </summary>
    /// <param name="worldPoint"></param>
    /// <returns></returns>
    public static Vector3Int RealToFake(Vector3Int worldPoint)
	{
		worldPoint.x -= FloatingOrigin.origin.x;
		worldPoint.y -= FloatingOrigin.origin.y;
		worldPoint.z -= FloatingOrigin.origin.z;
		return worldPoint;
    }

    /// <summary>
    /// Takes world points and brings them into Unity space by subtracting the origin.
    /// </summary>
    /// <param name="floatingPoint"></param>
    /// <returns></returns>
	public static Vector3 RealToFake(Vector3 floatingPoint)
	{
        floatingPoint.x -= FloatingOrigin.originFloats.x;
        floatingPoint.y -= FloatingOrigin.originFloats.y;
        floatingPoint.z -= FloatingOrigin.originFloats.z;
        return floatingPoint;
    }

    /// <summary>
    /// Set a new origin, stepped in units of 16 so that the given position ends up within (0, 16] on each axis relative to it.
    /// Use ShiftOrigin to move an existing origin.
    /// </summary>
    /// <param name="position"></param>
    public static void SetOriginTo(Vector3 position)
    {
        // Rebuilt from zero each call, so the result depends only on position and never on the
        // previous origin.
        origin = Vector3Int.zero;
        
        while (position.x >= 16f)
        {
            origin.x += 16;
            position.x -= 16f;
        }

        // Uses <= so an axis value of exactly 0 moves down a step and lands on 16; with 16 the
        // first loop gives 0, then this loop gives 16. Each axis ends in (0, 16], e.g. x = 40
        // gives origin.x = 32 and a remainder of 8.
        while (position.x <= 0f)
        {
            origin.x -= 16;
            position.x += 16f;
        }

        while (position.y >= 16f)
        {
            origin.y += 16;
            position.y -= 16f;
        }

        while (position.y <= 0f)
        {
            origin.y -= 16;
            position.y += 16f;
        }
        
        while (position.z >= 16f)
        {
            origin.z += 16;
            position.z -= 16f;
        }

        while (position.z <= 0f)
        {
            origin.z -= 16;
            position.z += 16f;
        }

        // Kept in sync with origin so the float overloads avoid converting the integer origin on
        // every call.
        originFloats = origin.Vector;
        Log.Write("[Floating Origin] Set origin to {0}", origin);
    }

    /// <summary>
    /// Moves the origin by the given shift, notifies mods and informs the world of the new origin.
    /// </summary>
    /// <param name="shift"></param>
	public static void ShiftOrigin(Vector3Int shift)
	{
        // The shift is added as is, so the 16-block alignment from SetOriginTo holds only if the
        // caller passes multiples of 16.
        origin += shift;
        originFloats = origin.Vector;

        // Mods get the shift itself, not the new origin, and run before the world is told.
        ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnOriginShift, shift);

        if (Data.World != null)
        {
            Data.World.OnNewOrigin();
        }
    }

    /// <summary>
    /// The integer origin is authoritative; originFloats always mirrors it and is only written next
    /// to it.
    /// </summary>
    static Vector3Int origin = Vector3Int.zero;
    static Vector3 originFloats = Vector3.zero;
}
