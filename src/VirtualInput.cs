using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Rewired;
using UnityEngine;

namespace CupheadArsenal;

/// <summary>
/// Scoped, time-bounded virtual button and axis state, so scripted commands can hold inputs.
/// A held button is released when its time runs out and dropped shortly after.
/// </summary>
public static class VirtualInput
{
	private class Button
	{
		public float until;
		public float pressed;
		public bool seen;
		public float seenFixed;
		public int seenFrame;
		public float released = -1f;
	}
	private static readonly Dictionary<int, Button> buttons = new();
	private static Vector2 axis;
	private static float axisUntil;
	private static float anyUntil;

	/// <summary>
	/// Stays active while any button, even one already released, is still in the dictionary.
	/// </summary>
	public static bool Active => buttons.Count > 0 || Time.unscaledTime < axisUntil;
	public static bool AnyPressed => Time.unscaledTime < anyUntil;

	public static void PressAny() => anyUntil = Time.unscaledTime + 0.05f;

	/// <summary>
	/// Holding a button that is already held restarts it, so it reports a fresh press.
	/// </summary>
	public static void Hold(int b, float seconds) =>
		buttons[b] = new Button { pressed = Time.unscaledTime, until = Time.unscaledTime + seconds };

	public static void Release(int b)
	{
		// A negative button id releases every button.
		if (b < 0)
			buttons.Clear();
		else
			buttons.Remove(b);
	}

	public static void SetAxis(float x, float y, float seconds)
	{
		axis = new Vector2(x, y);
		axisUntil = Time.unscaledTime + seconds;
	}

	public static void Tick()
	{
		foreach (int b in buttons.Keys.ToList())
		{
			var st = buttons[b];
			if (st.released < 0f && Time.unscaledTime >= st.until)
				st.released = Time.unscaledTime;
			// A released button lingers for 0.05 s so GetButtonUp can still see the release.
			if (st.released >= 0f && Time.unscaledTime - st.released > 0.05f)
				buttons.Remove(b);
		}
	}

	/// <summary>
	/// Null means the button is not scripted and real input should be used.
	/// </summary>
	public static bool? GetButton(int b) => buttons.TryGetValue(b, out var st) ? st.released < 0f : (bool?)null;

	public static bool? GetButtonDown(int b)
	{
		if (!buttons.TryGetValue(b, out var st)) return null;
		if (st.released >= 0f) return false;
		// The press is seen by whichever read comes first, in a fixed step or a frame.
		if (!st.seen)
		{
			st.seen = true;
			st.seenFixed = Time.fixedTime;
			st.seenFrame = Time.frameCount;
			return true;
		}
		// Still down for the rest of the fixed step or frame in which it was first read.
		return Time.inFixedTimeStep ? Time.fixedTime == st.seenFixed : Time.frameCount == st.seenFrame && !Time.inFixedTimeStep;
	}

	/// <summary>
	/// The up state holds for 0.03 s of real time after release.
	/// </summary>
	public static bool? GetButtonUp(int b) =>
		buttons.TryGetValue(b, out var st) ? st.released >= 0f && Time.unscaledTime - st.released < 0.03f : (bool?)null;

	public static float? GetAxis(int a) =>
		Time.unscaledTime < axisUntil ? (a == Actions.MoveX ? axis.x : a == Actions.MoveY ? axis.y : 0f) : (float?)null;
}
