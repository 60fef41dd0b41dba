// Stand-in of the UnityHeapDump asset (a third-party Unity tool that writes the managed heap to files); the stand-in writes none.
public static class UnityHeapDump
{
	public static void Create()
	{
		UnityEngine.Debug.Log("UnityHeapDump: heap dumps are not made by this build.");
	}
}
