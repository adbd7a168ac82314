// Plain stand-in for the game's DLCManager: whether the DLC is available, asked of the store.
public static class DLCManager
{
	// What the store reports: a store stand-in answers unpaid; only a test's own call sets it.
	public static bool Owned;

	public static bool DLCEnabled()
	{
		return steamDLCStatus();
	}

	private static bool steamDLCStatus()
	{
		return Owned;
	}
}
