/*
 * Marks a field, or every field of a class, as a setting; defaultValue fills it when the file
 * lacks the key.
 */
using System;

namespace General.Settings
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public class AutoVariable : Attribute
	{
		public AutoVariable()
		{
		}

		public AutoVariable(string defaultValue)
		{
			this.defaultValue = defaultValue;
		}

		public string defaultValue;
	}
}
