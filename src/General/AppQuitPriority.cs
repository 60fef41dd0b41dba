namespace General
{
	/// <summary>
	/// The order of the quit actions of General.Application.OnQuit: lower runs first.
	/// </summary>
	public static class AppQuitPriority
	{
		public const int EarlyModCallbacks = -200;

		public const int Default = 0;

		public const int LocalPlayer = 10;

		public const int LateModCallbacks = 100;

		public const int Late = 400;
	}
}
