using UnityEngine;

namespace Welremex.Selecting
{
	/// <summary>
	/// A coloured box over a range of voxels, shown while a tool selects an area. The bounds are in
	/// real coordinates from voxel centre to voxel centre; the box covers the whole voxels.
	/// </summary>
	public class Selection
	{
		private readonly GameObject gameObject;
		private readonly Material material;
		private Bounds bounds;

		/// <summary>
		/// Starts hidden; SelectionTracker keeps it in place when the origin shifts.
		/// </summary>
		public static Selection New(SelectionType type)
		{
			Selection selection = new Selection();
			SelectionTracker.Add(type, selection);
			return selection;
		}

		private Selection()
		{
			gameObject = new GameObject("Selection", typeof(MeshFilter), typeof(MeshRenderer));
			gameObject.GetComponent<MeshFilter>().sharedMesh = GameManager.Instance.UnityCube;
			material = new Material(Shader.Find("Custom/PBSSimple"));
			gameObject.GetComponent<MeshRenderer>().sharedMaterial = material;
			gameObject.SetActive(false);
		}

		/// <summary>
		/// True while the bounds are one voxel layer high.
		/// </summary>
		public bool Is2D
		{
			get { return bounds.size.y == 0f; }
		}

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		public void SetColor(Color color)
		{
			material.SetColor("_SelectionAlbedo", color.gamma);
		}

		/// <summary>
		/// Returns false, changing nothing, when the bounds are the ones already shown.
		/// </summary>
		public bool SetBounds(Bounds newBounds)
		{
			if (newBounds.center == bounds.center && newBounds.size == bounds.size)
			{
				return false;
			}
			bounds = newBounds;
			UpdatePosition();
			return true;
		}

		public void UpdatePosition()
		{
			gameObject.transform.position = FloatingOrigin.RealToFake(bounds.center);
			gameObject.transform.localScale = bounds.size + Vector3.one;
		}

		public void OnDestroy()
		{
			Object.Destroy(gameObject);
			Object.Destroy(material);
		}
	}
}
