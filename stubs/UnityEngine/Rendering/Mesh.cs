// Stand-in of Unity's engine API: UnityEngine.Mesh, which keeps its vertices, triangles, UVs, colours and normals; nothing is uploaded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] vertexArray = new Vector3[0];
		Vector3[] normalArray = new Vector3[0];
		Color32[] colorArray = new Color32[0];
		Vector4[][] uvChannels = new Vector4[8][];
		int[] triangleArray = new int[0];
		bool readable = true;

		public Bounds bounds { get; set; }

		public bool isReadable
		{
			get { return readable; }
		}

		public int vertexCount
		{
			get { return vertexArray.Length; }
		}

		public Vector3[] vertices
		{
			get { return Read(vertexArray, "vertices"); }
			set
			{
				vertexArray = (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get { return Read(normalArray, "normals"); }
			set { normalArray = (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return Read(triangleArray, "triangles"); }
			set { triangleArray = (int[])value.Clone(); }
		}

		public Color32[] colors32
		{
			get { return Read(colorArray, "colors"); }
			set { colorArray = (Color32[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return Array.ConvertAll(Read(uvChannels[0] ?? new Vector4[0], "uv"), v => new Vector2(v.x, v.y)); }
			set { uvChannels[0] = Array.ConvertAll(value, v => new Vector4(v.x, v.y, 0f, 0f)); }
		}

		// Unity refuses to read a mesh whose CPU copy was dropped by UploadMeshData(true).
		T[] Read<T>(T[] array, string what)
		{
			if (readable)
				return (T[])array.Clone();
			Debug.LogError("Not allowed to access " + what + " on mesh '" + name + "' (isReadable is false; Read/Write must be enabled in import settings)");
			return new T[0];
		}

		public void SetVertices(List<Vector3> inVertices)
		{
			vertexArray = inVertices.ToArray();
			RecalculateBounds();
		}

		public void SetUVs(int channel, List<Vector3> uvs)
		{
			uvChannels[channel] = uvs.ConvertAll(v => new Vector4(v.x, v.y, v.z, 0f)).ToArray();
		}

		public void SetTriangles(List<int> triangles, int submesh)
		{
			triangleArray = triangles.ToArray();
		}

		public void SetColors(List<Color32> inColors)
		{
			colorArray = inColors.ToArray();
		}

		// With markNoLongerReadable the CPU copy is dropped, so the data can no longer be read back.
		public void UploadMeshData(bool markNoLongerReadable)
		{
			if (markNoLongerReadable)
				readable = false;
		}

		public void RecalculateBounds()
		{
			if (vertexArray.Length == 0)
			{
				bounds = default(Bounds);
				return;
			}
			Bounds b = new Bounds(vertexArray[0], Vector3.zero);
			foreach (Vector3 v in vertexArray)
				b.Encapsulate(v);
			bounds = b;
		}

		// Each vertex gets the normalized sum of the normals of the triangles that use it.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[vertexArray.Length];
			for (int i = 0; i + 2 < triangleArray.Length; i += 3)
			{
				Vector3 a = vertexArray[triangleArray[i]];
				Vector3 face = Vector3.Cross(vertexArray[triangleArray[i + 1]] - a, vertexArray[triangleArray[i + 2]] - a).normalized;
				n[triangleArray[i]] += face;
				n[triangleArray[i + 1]] += face;
				n[triangleArray[i + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			normalArray = n;
		}

		internal override Object CloneObject()
		{
			Mesh copy = (Mesh)base.CloneObject();
			copy.uvChannels = (Vector4[][])uvChannels.Clone();
			return copy;
		}

		// The unit cube of GameObject.CreatePrimitive: four vertices per face, so each face has its own normals and UVs.
		internal static Mesh Cube()
		{
			Vector3[] normalsOfFaces = { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.left, Vector3.right };
			List<Vector3> v = new List<Vector3>();
			List<Vector3> nrm = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();
			List<int> t = new List<int>();
			foreach (Vector3 n in normalsOfFaces)
			{
				Vector3 side = new Vector3(n.y, n.z, n.x);
				Vector3 up = Vector3.Cross(n, side);
				int first = v.Count;
				v.Add((n - side - up) * 0.5f);
				v.Add((n + side - up) * 0.5f);
				v.Add((n + side + up) * 0.5f);
				v.Add((n - side + up) * 0.5f);
				uv.Add(new Vector2(0f, 0f));
				uv.Add(new Vector2(1f, 0f));
				uv.Add(new Vector2(1f, 1f));
				uv.Add(new Vector2(0f, 1f));
				for (int i = 0; i < 4; i++)
					nrm.Add(n);
				// Clockwise seen from outside (Unity's front face): cross(b - a, c - a) points out.
				t.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
			}
			Mesh mesh = new Mesh();
			mesh.name = "Cube";
			mesh.SetVertices(v);
			mesh.normals = nrm.ToArray();
			mesh.uv = uv.ToArray();
			mesh.SetTriangles(t, 0);
			return mesh;
		}
	}
}
