// Plain stand-in for the game's periodic save: while a level or a map is open, every save slot
// is written once a second (PlayerData.SaveAll).
using UnityEngine;

public class AutoSave : MonoBehaviour
{
	public const float Interval = 1f;
	private float next = Interval;

	private void Update()
	{
		if (Level.Current == null && Map.Current == null)
			return;
		if (Time.unscaledTime < next)
			return;
		next = Time.unscaledTime + Interval;
		PlayerData.SaveAll();
	}
}
