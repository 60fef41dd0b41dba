using System;
using System.Collections.Generic;
using System.Globalization;

namespace Welremex
{
	public static class Extensions
	{
		/// <summary>
		/// Returns obj as T: as is when it already is one, enums from their name (ignoring case) or number,
		/// anything else through Convert with the invariant culture (e.g. "true", "1.5").
		/// </summary>
		public static T ChangeType<T>(this object obj)
		{
			if (obj is T)
			{
				return (T)obj;
			}
			Type type = typeof(T);
			if (type.IsEnum)
			{
				string text = obj as string;
				if (text != null)
				{
					return (T)Enum.Parse(type, text, true);
				}
				return (T)Enum.ToObject(type, obj);
			}
			return (T)Convert.ChangeType(obj, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Empties the list and keeps its capacity.
		/// </summary>
		public static void DirtyClear<T>(this List<T> list)
		{
			list.Clear();
		}
	}
}
