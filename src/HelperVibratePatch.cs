using HarmonyLib;

namespace CupheadArsenal;

// Rumble is skipped for the helper's player slot, which sits just past
// PlayerOne and PlayerTwo.
[HarmonyPatch(typeof(Vibrator), nameof(Vibrator.Vibrate))]
internal static class HelperVibratePatch
{
	private static bool Prefix(PlayerId player)
	{
		// Returning false skips the stock call, so the helper's slot never starts rumble.
		return player != Helper.Id;
	}
}

[HarmonyPatch(typeof(Vibrator), nameof(Vibrator.StopVibrating))]
internal static class HelperStopVibratePatch
{
	private static bool Prefix(PlayerId player)
	{
		// Stopping is skipped the same way so it stays symmetric with Vibrate.
		return player != Helper.Id;
	}
}
