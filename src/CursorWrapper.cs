/*
 * Keeps the cursor lock mode the game wants and, through CheckState, puts it back whenever Unity's
 * actual lock state has drifted from it.
 */
using UnityEngine;

public static class CursorWrapper
{
	public static bool IsLocked
	{
		get
		{
			return desiredState != CursorLockMode.None;
		}
	}

	static CursorLockMode desiredState;

	public static void SetLock(bool state)
	{
		if (state)
		{
			Lock();
		}
		else
		{
			Unlock();
		}
	}

	public static void Lock()
	{
		desiredState = Cursor.lockState = CursorLockMode.Locked;
	}

	public static void Unlock()
	{
		desiredState = Cursor.lockState = CursorLockMode.None;
		// Only unlocking forces the cursor visible; locking leaves visibility unchanged.
		Cursor.visible = true;
	}

	public static void CheckState()
	{
		if (Cursor.lockState != desiredState)
		{
			Cursor.lockState = desiredState;
		}
	}
}
