// Plain stand-in for the dialogue system's global variables (Dialoguer): floats kept by id.
using System.Collections.Generic;

public static class Dialoguer
{
	private static readonly Dictionary<int, float> floats = new Dictionary<int, float>();

	// Every write in order, so a host can see what the game wrote.
	public static readonly List<KeyValuePair<int, float>> Writes = new List<KeyValuePair<int, float>>();

	public static void SetGlobalFloat(int floatId, float value)
	{
		floats[floatId] = value;
		Writes.Add(new KeyValuePair<int, float>(floatId, value));
	}

	public static float GetGlobalFloat(int floatId)
	{
		float v;
		return floats.TryGetValue(floatId, out v) ? v : 0f;
	}

	public static void Reset()
	{
		floats.Clear();
		Writes.Clear();
	}
}
