/*
 * Assertion helpers that log a warning through Welremex.Log when a check fails, instead of
 * throwing, so execution continues.
 */
using Welremex;
using System.Diagnostics;

namespace Welremex.Assertions
{
	/*
	Unity's Assert is not alloc-free if the condition fails and the debugger is attached.
	 */
	public static class Assert
	{
		private const string DevelopmentBuildDefine = "DEVELOPMENT_BUILD";
		private const string UnityEditorDefine = "UNITY_EDITOR";

		/// <summary>
		/// A call, including the evaluation of its arguments, is compiled in only if
		/// DEVELOPMENT_BUILD or UNITY_EDITOR is defined where it is called.
		/// </summary>
		[Conditional(DevelopmentBuildDefine), Conditional(UnityEditorDefine)]
		public static void IsNotNull<T>(T val, string warning) where T : class
		{
			if (val == null)
			{
				Welremex.Log.WriteWarning("Assert.IsNotNull failed: {0}", warning);
			}
		}

		[Conditional(DevelopmentBuildDefine), Conditional(UnityEditorDefine)]
		public static void IsTrue(bool val, string warning)
		{
			if (!val) {
				Welremex.Log.WriteWarning("Assert.IsTrue failed: {0}", warning);
			}
		}
	}
}
