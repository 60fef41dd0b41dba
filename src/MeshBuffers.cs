/*
 * A pooled set of vertex, UV, triangle and colour lists for one mesh, copied into a Mesh by SetTo.
 * GetBuffer reuses a pooled instance after clearing it or creates one with capacity 65535, and
 * ReturnBuffer pushes it back; both lock the shared stack.
 */
using System.Collections.Generic;
using Welremex;
using UnityEngine;

public class MeshBuffers
{
    public readonly List<Vector3> Vertices;
    public readonly List<Vector3> UV1;
    public readonly List<int> Triangles;
    public readonly List<Color32> Colors;
    static readonly Stack<MeshBuffers> PooledBuffers = new Stack<MeshBuffers>();
    /// <summary>
    /// Counts only newly created instances and never decreases.
    /// </summary>
    static int CreatedBufferCount = 0;

    public MeshBuffers(int bufferSize)
    {
        this.Vertices = new List<Vector3>(bufferSize);
        this.UV1 = new List<Vector3>(bufferSize);
        this.Triangles = new List<int>(bufferSize);
        this.Colors = new List<Color32>(bufferSize);
    }

	public void SetTo(Mesh mesh)
	{
		mesh.SetVertices(Vertices);
		mesh.SetUVs(0, UV1);
		mesh.SetTriangles(Triangles, 0);
		mesh.SetColors(Colors);
	}

    /// <summary>
    /// After this call the instance must not be used, since the next GetBuffer can clear it and
    /// hand it out.
    /// </summary>
    public void ReturnBuffer()
    {
        lock (PooledBuffers)
        {
            PooledBuffers.Push(this);
        }
    }

    void Clear()
    {
        Vertices.DirtyClear();
        UV1.DirtyClear();
        Colors.DirtyClear();
        Triangles.DirtyClear();
    }

    public static MeshBuffers GetBuffer()
    {
        lock (PooledBuffers)
        {
            if (PooledBuffers.Count > 0)
            {
                var r = PooledBuffers.Pop();
                r.Clear();
                return r;
            }
            CreatedBufferCount++;
            return new MeshBuffers(65535);
        }
    }

    public static int SpareBuffers
    {
        // Read without the lock, so it is only a snapshot.
        get { return PooledBuffers.Count; }
    }

    public static int AliveBufferCount
    {
        get { return CreatedBufferCount; }
    }
}
