/*
 * Excludes a field from settings when its class is marked AutoVariable.
 */
using System;

namespace General.Settings
{
	[AttributeUsage(AttributeTargets.Field)]
	public class NonAutoVariable : Attribute
	{
		public NonAutoVariable()
		{
		}
	}
}
