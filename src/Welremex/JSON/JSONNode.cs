/*
 * Builds and reads a mutable JSON tree. Parsed text enters through FromElement from
 * System.Text.Json elements, and WriteTo writes a tree back through Utf8JsonWriter. The node's
 * kind decides which fields are live: children for objects, items for arrays, and valueKind with
 * valueText for values. The accessors throw InvalidOperationException when used on the wrong kind.
 * C# values enter through FromValue, which turns them into text. They leave through ConvertTo,
 * which parses that text back with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Welremex.JSON;

/// <summary>
/// One node of a JSON tree: an object (keys kept in insertion order), an array, or a single value.
/// A value is kept as its text: numbers as their JSON number text, so they are written back unchanged.
/// </summary>
public class JSONNode
{
	/// <summary>
	/// Null, booleans and numbers are kept apart from strings, so WriteTo knows whether to write
	/// valueText raw, quoted or as null.
	/// </summary>
	private enum ValueKind
	{
		Null,
		Bool,
		Number,
		String
	}

	private NodeType nodeType;
	/// <summary>
	/// Non-null only while nodeType is Object, as items is only for Array; SetType keeps the other
	/// null.
	/// </summary>
	private OrderedDictionary<string, JSONNode> children;
	private List<JSONNode> items;
	private ValueKind valueKind;
	private string valueText;

	public JSONNode(NodeType type = NodeType.Object)
	{
		SetType(type);
	}

	public NodeType NodeType
	{
		get { return nodeType; }
	}

	public int ChildCount
	{
		get
		{
			if (nodeType == NodeType.Object)
			{
				return children.Count;
			}
			if (nodeType == NodeType.Array)
			{
				return items.Count;
			}
			return 0;
		}
	}

	public JSONNode this[string key]
	{
		get
		{
			JSONNode child;
			// GetObject throws first when this node is not an object; a missing key then throws
			// KeyNotFoundException naming the key.
			if (!GetObject().TryGetValue(key, out child))
			{
				throw new KeyNotFoundException(string.Format("JSON object has no child named [{0}]", key));
			}
			return child;
		}
		set
		{
			GetObject()[key] = value;
		}
	}

	public JSONNode this[int index]
	{
		get { return GetArray()[index]; }
	}

	public bool HasChild(string key)
	{
		// Unlike the indexer, this and TryGetChild return false instead of throwing on a node that
		// is not an object.
		return nodeType == NodeType.Object && children.ContainsKey(key);
	}

	public bool TryGetChild(string key, out JSONNode node)
	{
		if (nodeType == NodeType.Object)
		{
			return children.TryGetValue(key, out node);
		}
		node = null;
		return false;
	}

	public bool RemoveChild(string key)
	{
		return GetObject().Remove(key);
	}

	public void AddToArray(JSONNode node)
	{
		GetArray().Add(node);
	}

	public IEnumerable<KeyValuePair<string, JSONNode>> LoopObject()
	{
		return GetObject();
	}

	public IEnumerable<JSONNode> LoopArray()
	{
		return GetArray();
	}

	public T GetAs<T>()
	{
		return (T)ConvertTo(typeof(T));
	}

	public T GetAs<T>(string key)
	{
		// Throws when the key is missing or the value does not convert.
		return this[key].GetAs<T>();
	}

	public T GetAsOrDefault<T>(string key, T def)
	{
		JSONNode child;
		// Only a missing key falls back to def; a value that does not convert still throws.
		if (TryGetChild(key, out child))
		{
			return child.GetAs<T>();
		}
		return def;
	}

	/// <summary>
	/// False when the key is missing or its value does not convert to T.
	/// </summary>
	public bool TryGetAs<T>(string key, out T result)
	{
		JSONNode child;
		if (TryGetChild(key, out child))
		{
			// Any conversion exception, such as a format, overflow or cast error, becomes a false
			// result.
			try
			{
				result = child.GetAs<T>();
				return true;
			}
			catch (Exception)
			{
			}
		}
		result = default(T);
		return false;
	}

	/// <summary>
	/// Returns false also when def is used, so the caller can tell a stored value from the
	/// fallback.
	/// </summary>
	public bool TryGetAsOrDefault<T>(string key, out T result, T def)
	{
		if (TryGetAs<T>(key, out result))
		{
			return true;
		}
		result = def;
		return false;
	}

	/// <summary>
	/// Sets the child named key (this must be an object). A JSONNode value is stored as is; any other value as a value node.
	/// </summary>
	public JSONNode SetAs<T>(string key, T value)
	{
		GetObject()[key] = FromValue(value);
		return this;
	}

	/// <summary>
	/// Turns this node into the given value (or into a copy of the given node's content).
	/// </summary>
	public JSONNode SetAs<T>(T value)
	{
		// The fields are taken over, not copied. When value is a JSONNode, this node and value
		// then share the same children or items, so later changes to one show in the other.
		JSONNode source = FromValue(value);
		nodeType = source.nodeType;
		children = source.children;
		items = source.items;
		valueKind = source.valueKind;
		valueText = source.valueText;
		return this;
	}

	public UnityEngine.Vector3 ToVector3()
	{
		// Needs an object with x, y and z children; any missing child or unconvertible value
		// throws.
		return new UnityEngine.Vector3(GetAs<float>("x"), GetAs<float>("y"), GetAs<float>("z"));
	}

	/// <summary>
	/// Compact JSON text of this node.
	/// </summary>
	public override string ToString()
	{
		// The invariant culture keeps any formatting through the writer independent of the
		// machine's locale.
		StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
		JSON.SerializeToWriter(this, writer, 0);
		return writer.ToString();
	}

	internal static JSONNode FromElement(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				JSONNode obj = new JSONNode(NodeType.Object);
				foreach (JsonProperty property in element.EnumerateObject())
				{
					// A repeated property name keeps its last value, because the indexer
					// overwrites.
					obj.children[property.Name] = FromElement(property.Value);
				}
				return obj;
			case JsonValueKind.Array:
				JSONNode array = new JSONNode(NodeType.Array);
				foreach (JsonElement item in element.EnumerateArray())
				{
					array.items.Add(FromElement(item));
				}
				return array;
			case JsonValueKind.String:
				return NewValue(ValueKind.String, element.GetString());
			case JsonValueKind.Number:
				// GetRawText keeps the number exactly as written; e.g. 1.50 stays 1.50 instead of
				// becoming 1.5.
				return NewValue(ValueKind.Number, element.GetRawText());
			case JsonValueKind.True:
				return NewValue(ValueKind.Bool, "true");
			case JsonValueKind.False:
				return NewValue(ValueKind.Bool, "false");
			default:
				// Null, and any kind not matched above, becomes a Null value.
				return NewValue(ValueKind.Null, null);
		}
	}

	internal void WriteTo(Utf8JsonWriter writer)
	{
		switch (nodeType)
		{
			case NodeType.Object:
				writer.WriteStartObject();
				foreach (KeyValuePair<string, JSONNode> pair in children)
				{
					writer.WritePropertyName(pair.Key);
					pair.Value.WriteTo(writer);
				}
				writer.WriteEndObject();
				break;
			case NodeType.Array:
				writer.WriteStartArray();
				foreach (JSONNode item in items)
				{
					item.WriteTo(writer);
				}
				writer.WriteEndArray();
				break;
			case NodeType.Value:
				switch (valueKind)
				{
					case ValueKind.Bool:
					case ValueKind.Number:
						// Written raw with input validation skipped, so valueText must already be
						// a valid JSON literal.
						writer.WriteRawValue(valueText, true);
						break;
					case ValueKind.String:
						writer.WriteStringValue(valueText);
						break;
					default:
						writer.WriteNullValue();
						break;
				}
				break;
			default:
				throw new InvalidOperationException("Cannot write a JSON node of type " + nodeType);
		}
	}

	private static JSONNode NewValue(ValueKind kind, string text)
	{
		JSONNode node = new JSONNode(NodeType.Value);
		node.valueKind = kind;
		node.valueText = text;
		return node;
	}

	private void SetType(NodeType type)
	{
		nodeType = type;
		// Changing the type drops all content and resets the value to Null.
		children = type == NodeType.Object ? new OrderedDictionary<string, JSONNode>() : null;
		items = type == NodeType.Array ? new List<JSONNode>() : null;
		valueKind = ValueKind.Null;
		valueText = null;
	}

	private OrderedDictionary<string, JSONNode> GetObject()
	{
		if (nodeType != NodeType.Object)
		{
			throw new InvalidOperationException(string.Format("JSON node is {0}, not Object", nodeType));
		}
		return children;
	}

	private List<JSONNode> GetArray()
	{
		if (nodeType != NodeType.Array)
		{
			throw new InvalidOperationException(string.Format("JSON node is {0}, not Array", nodeType));
		}
		return items;
	}

	private static JSONNode FromValue(object value)
	{
		// A JSONNode is returned as it is, not copied, so the caller and the tree share it.
		JSONNode node = value as JSONNode;
		if (node != null)
		{
			return node;
		}
		if (value == null)
		{
			return NewValue(ValueKind.Null, null);
		}
		if (value is string)
		{
			return NewValue(ValueKind.String, (string)value);
		}
		if (value is bool)
		{
			return NewValue(ValueKind.Bool, (bool)value ? "true" : "false");
		}
		if (value is Enum)
		{
			// Enums are stored by name, e.g. as a String value. A value with no name gives its
			// number as text, which ConvertTo's Enum.Parse also accepts.
			return NewValue(ValueKind.String, value.ToString());
		}
		if (value is DateTime)
		{
			// The round-trip "o" format keeps the DateTimeKind for DateTime.Parse with
			// RoundtripKind in ConvertTo.
			return NewValue(ValueKind.String, ((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
		}
		if (value is float || value is double)
		{
			// The shortest text that reads back to the same number. NaN and infinities are no JSON numbers: they are kept as text.
			double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			string text = ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture);
			if (double.IsNaN(d) || double.IsInfinity(d))
			{
				// e.g. float.NaN is stored as the String "NaN", so it is written quoted and reads
				// back through float.Parse.
				return NewValue(ValueKind.String, text);
			}
			return NewValue(ValueKind.Number, text);
		}
		if (IsNumberType(Type.GetTypeCode(value.GetType())))
		{
			// Integers and decimal use their invariant text; e.g. 12.5m gives "12.5".
			return NewValue(ValueKind.Number, Convert.ToString(value, CultureInfo.InvariantCulture));
		}
		// char, other structs and collections all reach this throw, since Char is outside the
		// number type codes.
		throw new NotSupportedException("Cannot store a value of type " + value.GetType() + " in a JSON node");
	}

	private object ConvertTo(Type type)
	{
		if (type == typeof(JSONNode))
		{
			// Asking for JSONNode returns the node itself, whatever its kind.
			return this;
		}
		if (nodeType != NodeType.Value)
		{
			throw new InvalidCastException(string.Format("Cannot read a JSON {0} node as {1}", nodeType, type));
		}
		if (valueKind == ValueKind.Null)
		{
			// A JSON null reads as null only for reference types. Nullable<T> is a value type, so
			// int? throws here like int does.
			if (!type.IsValueType)
			{
				return null;
			}
			throw new InvalidCastException("Cannot read a JSON null as " + type);
		}
		if (type == typeof(string))
		{
			// Any value kind reads as its text; e.g. the number 5 reads as "5" and true as "true".
			return valueText;
		}
		if (type.IsEnum)
		{
			// Names (any case) and numbers.
			return Enum.Parse(type, valueText, true);
		}
		if (type == typeof(bool))
		{
			// bool.Parse ignores case and surrounding whitespace; number text throws
			// FormatException.
			return bool.Parse(valueText);
		}
		if (type == typeof(float))
		{
			return float.Parse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		if (type == typeof(double))
		{
			return double.Parse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		if (type == typeof(DateTime))
		{
			return DateTime.Parse(valueText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}
		if (IsNumberType(Type.GetTypeCode(type)))
		{
			// Integers parse through decimal, so "1e3" read as int gives 1000. Convert rounds to
			// even, so "2.7" gives 3 and "2.5" gives 2. A value out of range throws
			// OverflowException.
			return Convert.ChangeType(decimal.Parse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
		}
		throw new InvalidCastException("Cannot read a JSON value as " + type);
	}

	private static bool IsNumberType(TypeCode code)
	{
		// SByte through UInt64 are the eight integer type codes; Char, Single and Double fall
		// outside the range.
		return (code >= TypeCode.SByte && code <= TypeCode.UInt64) || code == TypeCode.Decimal;
	}
}
