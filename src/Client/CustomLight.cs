using UnityEngine;
using Vector3Int = Welremex.Vector3Int;

/// <summary>
/// A block light drawn by CustomLightSystem. Its shadow texture is the 32x32x32 box of blocks
/// around its block (one texture layer of 1024x32: x * 32 + z across, y down), 255 where a block
/// is solid. Its transform holds its Unity-space position, which LightWrappers keeps up to date.
/// </summary>
public class CustomLight : MonoBehaviour
{
	const int BoxSize = 32;

	Vector3Int voxel;
	Color color;
	float intensity;
	int radius;
	bool needsUpdate = true;
	int lastLayer = -1;
	Texture2DArray lastArray;
	Color32[] shadowPixels;

	public static CustomLight Create(Vector3Int position, Color color, float intensity, int radius)
	{
		CustomLight light = new GameObject("CustomLight").AddComponent<CustomLight>();
		light.voxel = position;
		light.color = color;
		light.intensity = intensity;
		light.radius = radius;
		light.transform.position = FloatingOrigin.RealToFake(position.Vector);
		CustomLightSystem.Instance.Add(light);
		return light;
	}

	private void OnDestroy()
	{
		CustomLightSystem.Instance.Remove(this);
	}

	/// <summary>
	/// Colour (rgb) and intensity (a).
	/// </summary>
	public Vector4 prop_LightColor
	{
		get { return new Vector4(color.r, color.g, color.b, intensity); }
	}

	/// <summary>
	/// Unity-space position (xyz) and range (w).
	/// </summary>
	public Vector4 prop_LightPositionRange
	{
		get
		{
			Vector3 position = transform.position;
			return new Vector4(position.x, position.y, position.z, radius);
		}
	}

	/// <summary>
	/// Unity-space position of the shadow box's lowest corner block.
	/// </summary>
	public Vector4 prop_LightVoxelPosition
	{
		get
		{
			Vector3 corner = FloatingOrigin.RealToFake(BoxCorner.Vector);
			return new Vector4(corner.x, corner.y, corner.z, 0f);
		}
	}

	Vector3Int BoxCorner
	{
		get { return voxel.Add(-BoxSize / 2, -BoxSize / 2, -BoxSize / 2); }
	}

	public Bounds GetBounds()
	{
		return new Bounds(transform.position, Vector3.one * (radius * 2f));
	}

	public void GetMatrix(ref Matrix4x4 matrix)
	{
		matrix = Matrix4x4.TRS(transform.position, Quaternion.identity, Vector3.one * (radius * 2f));
	}

	/// <summary>
	/// Marks the shadow texture stale when the changed area overlaps the light.
	/// </summary>
	public void CheckUpdate(Bounds bounds)
	{
		if (bounds.Intersects(GetBounds()))
		{
			needsUpdate = true;
		}
	}

	/// <summary>
	/// Writes the shadow texture to the layer when it is stale or the light moved to another layer.
	/// </summary>
	public void UpdateIfNeeded(Texture2DArray array, int layer)
	{
		if (!needsUpdate && layer == lastLayer && array == lastArray)
		{
			return;
		}
		if (shadowPixels == null)
		{
			shadowPixels = new Color32[BoxSize * BoxSize * BoxSize];
		}
		Vector3Int corner = BoxCorner;
		for (int x = 0; x < BoxSize; x++)
		{
			for (int y = 0; y < BoxSize; y++)
			{
				for (int z = 0; z < BoxSize; z++)
				{
					bool solid;
					bool isSolid = Data.World != null && Data.World.TryIsSolid(corner.Add(x, y, z), out solid) && solid;
					shadowPixels[y * BoxSize * BoxSize + x * BoxSize + z] = new Color32(0, 0, 0, isSolid ? byte.MaxValue : (byte)0);
				}
			}
		}
		array.SetPixels32(shadowPixels, layer);
		array.Apply(false);
		needsUpdate = false;
		lastLayer = layer;
		lastArray = array;
	}
}
