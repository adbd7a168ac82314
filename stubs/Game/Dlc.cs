// Plain stand-in for the game's DLCManager: whether the DLC is available, asked of the store.
public static class DLCManager
{
	// What the store reports; owned unless a host says otherwise.
	public static bool Owned = true;

	public static bool DLCEnabled()
	{
		return steamDLCStatus();
	}

	private static bool steamDLCStatus()
	{
		return Owned;
	}
}
