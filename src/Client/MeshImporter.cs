/*
 * Turns the text of an ASCII PLY file into a Unity mesh in one pass. It scans the header up to
 * end_header for the vertex and face counts and for the order of the vertex property names. Those
 * positions then pick each value out of the vertex lines. Faces become triangle fans around their
 * first index, and normals and bounds are computed from the result, not read from the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads the block and object meshes the server serves: ASCII PLY files with vertex properties x,
/// y, z, optional s, t (or u, v) and red, green, blue (, alpha), and faces as vertex index lists
/// (made into triangle fans).
/// </summary>
public static class MeshImporter
{
	/// <summary>
	/// compressedUVs is the texture layer (Rendering.CompressUV); it becomes every vertex's third
	/// uv component.
	/// </summary>
	public static Mesh ImportFile(string path, byte[] file, float compressedUVs)
	{
		List<string> properties = new List<string>();
		int vertexCount = 0;
		int faceCount = 0;
		string element = null;
		using (StringReader reader = new StringReader(Encoding.UTF8.GetString(file)))
		{
			// An empty text also fails here, since ReadLine then returns null and so never equals
			// "ply".
			if (reader.ReadLine()?.Trim() != "ply")
			{
				throw new InvalidDataException(string.Format("Mesh {0} is not a PLY file", path));
			}
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 0)
				{
					continue;
				}
				if (parts[0] == "end_header")
				{
					break;
				}
				if (parts[0] == "format" && parts[1] != "ascii")
				{
					throw new InvalidDataException(string.Format("Mesh {0}: only ASCII PLY is read", path));
				}
				if (parts[0] == "element")
				{
					element = parts[1];
					if (element == "vertex")
					{
						vertexCount = int.Parse(parts[2], CultureInfo.InvariantCulture);
					}
					else if (element == "face")
					{
						faceCount = int.Parse(parts[2], CultureInfo.InvariantCulture);
					}
				}
				else if (parts[0] == "property" && element == "vertex")
				{
					// Only the last word is kept, so "property float x" records "x". The list's
					// order matches the columns of each vertex line.
					properties.Add(parts[parts.Length - 1]);
				}
			}

			int ix = properties.IndexOf("x"), iy = properties.IndexOf("y"), iz = properties.IndexOf("z");
			// IndexOf gives -1 for an absent name, so Max takes whichever of the two names exists
			// and stays -1 when neither does.
			int iu = Math.Max(properties.IndexOf("s"), properties.IndexOf("u"));
			int iv = Math.Max(properties.IndexOf("t"), properties.IndexOf("v"));
			int ir = properties.IndexOf("red"), ig = properties.IndexOf("green"), ib = properties.IndexOf("blue"), ia = properties.IndexOf("alpha");

			List<Vector3> vertices = new List<Vector3>(vertexCount);
			List<Vector3> uvs = new List<Vector3>(vertexCount);
			List<Color32> colors = new List<Color32>(vertexCount);
			for (int i = 0; i < vertexCount; i++)
			{
				string[] values = reader.ReadLine().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				vertices.Add(new Vector3(Float(values, ix), Float(values, iy), Float(values, iz)));
				uvs.Add(new Vector3(iu < 0 ? 0f : Float(values, iu), iv < 0 ? 0f : Float(values, iv), compressedUVs));
				colors.Add(new Color32(Byte(values, ir), Byte(values, ig), Byte(values, ib), Byte(values, ia)));
			}

			List<int> triangles = new List<int>(faceCount * 3);
			for (int i = 0; i < faceCount; i++)
			{
				string[] values = reader.ReadLine().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				int count = int.Parse(values[0], CultureInfo.InvariantCulture);
				int first = int.Parse(values[1], CultureInfo.InvariantCulture);
				// A face line "4 0 1 2 3" has count 4 and first 0, giving triangles (0,1,2) at j=2
				// and (0,2,3) at j=3, so count - 2 triangles. Faces with fewer than three indices
				// add none.
				for (int j = 2; j < count; j++)
				{
					triangles.Add(first);
					triangles.Add(int.Parse(values[j], CultureInfo.InvariantCulture));
					triangles.Add(int.Parse(values[j + 1], CultureInfo.InvariantCulture));
				}
			}

			Mesh mesh = new Mesh();
			mesh.name = path;
			mesh.SetVertices(vertices);
			mesh.SetUVs(0, uvs);
			mesh.SetColors(colors);
			mesh.SetTriangles(triangles, 0);
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			return mesh;
		}
	}

	static float Float(string[] values, int index)
	{
		// The invariant culture keeps "." as the decimal separator whatever the system locale.
		return float.Parse(values[index], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A missing colour channel is full (255).
	/// </summary>
	static byte Byte(string[] values, int index)
	{
		return index < 0 ? byte.MaxValue : byte.Parse(values[index], CultureInfo.InvariantCulture);
	}
}
