// Plain stand-in for the game's menu input: the menu actions of a player's pad (Rewired action
// ids), each press taken once.
using System.Collections.Generic;
using UnityEngine;

public static class MenuAction
{
	public const int Accept = 13, Cancel = 14, Left = 18, Right = 20;
}

public class MenuInput
{
	private readonly Dictionary<int, int> taken = new Dictionary<int, int>();

	// True on the frame a fresh press is first seen here (a press reads as "down" for two frames).
	public bool Down(PlayerId player, int action)
	{
		Rewired.Player input = PlayerManager.GetPlayerInput(player);
		if (input == null || !input.GetButtonDown(action)) return false;
		int frame;
		if (taken.TryGetValue(action, out frame) && Time.frameCount <= frame + 1) return false;
		taken[action] = Time.frameCount;
		return true;
	}
}
