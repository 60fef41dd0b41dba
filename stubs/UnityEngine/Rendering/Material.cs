// Stand-in of Unity's engine API: UnityEngine.Shader, Material and MaterialPropertyBlock, which keep their shader name, keywords and property values.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

		// The shader of that name; one object per name.
		public static Shader Find(string name)
		{
			lock (shaders)
			{
				// Unlike Unity, whose Shader.Find gives null for a name it has no shader for, this
				// stub makes, keeps and returns a new Shader for any name it is given.
				if (!shaders.TryGetValue(name, out Shader shader) || shader == null)
				{
					shader = new Shader();
					shader.name = name;
					shaders[name] = shader;
				}
				return shader;
			}
		}

		// One id per property name, the same for the whole run.
		public static int PropertyToID(string name)
		{
			lock (propertyIds)
			{
				if (!propertyIds.TryGetValue(name, out int id))
				{
					id = propertyIds.Count + 1;
					propertyIds[name] = id;
				}
				return id;
			}
		}
	}

	public class Material : Object
	{
		Dictionary<int, object> properties = new Dictionary<int, object>();
		HashSet<string> keywords = new HashSet<string>();

		public Shader shader { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader == null ? "" : shader.name;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			properties = new Dictionary<int, object>(source.properties);
			keywords = new HashSet<string>(source.keywords);
		}

		public void SetTexture(string name, Texture value) { properties[Shader.PropertyToID(name)] = value; }
		public void SetColor(string name, Color value) { properties[Shader.PropertyToID(name)] = value; }

		public Texture GetTexture(string name)
		{
			return properties.TryGetValue(Shader.PropertyToID(name), out object v) ? v as Texture : null;
		}

		public void EnableKeyword(string keyword)
		{
			keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword)
		{
			keywords.Remove(keyword);
		}

		internal override Object CloneObject()
		{
			Material copy = (Material)base.CloneObject();
			copy.properties = new Dictionary<int, object>(properties);
			copy.keywords = new HashSet<string>(keywords);
			return copy;
		}
	}

	// Per-draw property values; they are kept by id, as the draw calls would read them.
	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<int, object> properties = new Dictionary<int, object>();

		public void Clear()
		{
			properties.Clear();
		}

		public void SetColor(string name, Color value) { properties[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int nameID, float value) { properties[nameID] = value; }
		public void SetTexture(int nameID, Texture value) { properties[nameID] = value; }
		public void SetFloatArray(int nameID, float[] values) { properties[nameID] = (float[])values.Clone(); }
		public void SetVectorArray(int nameID, Vector4[] values) { properties[nameID] = (Vector4[])values.Clone(); }
	}
}
