using System;
using System.Buffers;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Welremex.Helpers;

namespace Welremex.JSON;

/// <summary>
/// Reads and writes JSONNode trees as JSON text (files, readers, writers).
/// </summary>
public static class JSON
{
	private static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions
	{
		AllowTrailingCommas = true,
		CommentHandling = JsonCommentHandling.Skip
	};

	/// <summary>
	/// Throws when the file is missing or is no valid JSON.
	/// </summary>
	public static JSONNode Deserialize(string path)
	{
		return Parse(File.ReadAllText(path));
	}

	/// <summary>
	/// False when the file is missing or fails to parse (node is then null). With errorIfMissing,
	/// a missing file is logged as an error. A parse failure is always logged.
	/// </summary>
	public static bool Deserialize(string path, out JSONNode node, bool errorIfMissing)
	{
		node = null;
		if (!File.Exists(path))
		{
			if (errorIfMissing)
			{
				Log.WriteError("JSON file [{0}] does not exist", path);
			}
			return false;
		}
		try
		{
			node = Deserialize(path);
			return true;
		}
		catch (Exception e)
		{
			Log.WriteError("Failed to read JSON file [{0}]: {1}", path, e.Message);
			return false;
		}
	}

	public static JSONNode DeserializeFromReader(StreamReader reader)
	{
		return Parse(reader.ReadToEnd());
	}

	/// <summary>
	/// Writes the node to the file, creating its folder if missing. indent 0 writes compact text;
	/// otherwise every level is indented by indent spaces.
	/// </summary>
	public static void Serialize(string path, JSONNode node, int indent)
	{
		IOHelper.CreateDirectoryFromFile(path);
		File.WriteAllBytes(path, ToUtf8(node, indent));
	}

	public static void SerializeToWriter(JSONNode node, TextWriter writer, int indent)
	{
		writer.Write(Encoding.UTF8.GetString(ToUtf8(node, indent)));
	}

	private static JSONNode Parse(string text)
	{
		using (JsonDocument document = JsonDocument.Parse(text, readOptions))
		{
			return JSONNode.FromElement(document.RootElement);
		}
	}

	private static byte[] ToUtf8(JSONNode node, int indent)
	{
		JsonWriterOptions options = new JsonWriterOptions
		{
			// Keeps '+', '<', non-ASCII letters and the like as they are.
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			Indented = indent > 0
		};
		if (indent > 0)
		{
			options.IndentSize = indent;
		}
		ArrayBufferWriter<byte> buffer = new ArrayBufferWriter<byte>();
		using (Utf8JsonWriter writer = new Utf8JsonWriter(buffer, options))
		{
			node.WriteTo(writer);
		}
		return buffer.WrittenSpan.ToArray();
	}
}
