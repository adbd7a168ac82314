using HarmonyLib;

namespace CupheadArsenal;

// The summon super is refused while the helper is already out, outside a level,
// on the blocked level, and for the helper's own player slot.
public static class SummonGate
{
	private const Levels ChaliceLevel = (Levels)1573044456;

	/// <summary>
	/// Returns true when the summon super must be refused; any other super is never blocked,
	/// whatever the level or slot.
	/// </summary>
	public static bool Blocked(LevelPlayerController p, Super super)
	{
		return super == ArsenalIds.Summon &&
			(Helper.Alive || Level.Current == null
				|| Level.Current.CurrentLevel == ChaliceLevel
				|| p.id == Helper.Id);
	}
}
