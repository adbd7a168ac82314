/*
 * Logs text descriptions of game objects, their components and loaded sprites, for inspecting
 * assets. Describe and Dump build an indented tree through the recursive DescribeInto. DumpOnce
 * allows one dump per label and only in the test profile. FindSprites searches sprites by name,
 * and EnemyReport returns a line about the current level's timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HarmonyLib;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CupheadArsenal;

/// <summary>
/// Introspection helpers for authoring the original assets. Not gameplay code.
/// </summary>
public static class Diagnostics
{
	/// <summary>
	/// Holds the labels already dumped; the set only grows, so each label is dumped at most once
	/// per run.
	/// </summary>
	private static readonly HashSet<string> dumped = new();

	/// <summary>Logs the object's hierarchy once per label, in the test profile only.</summary>
	public static void DumpOnce(GameObject go, string label)
	{
		// dumped.Add is checked last, so a call turned away for a null object or outside the test
		// profile does not use up its label.
		if (go == null || !Plugin.TestCommands || !dumped.Add(label))
			return;
		Plugin.Log.LogInfo($"[dump] {label}\n{Describe(go, 0, 3)}");
	}

	public static string Describe(GameObject go, int depth, int maxDepth)
	{
		var sb = new StringBuilder();
		DescribeInto(sb, go, depth, maxDepth);
		return sb.ToString();
	}

	private static void DescribeInto(StringBuilder sb, GameObject go, int depth, int maxDepth)
	{
		// Each level adds two spaces, and component lines get two more plus a dash under their
		// object.
		string indent = new string(' ', depth * 2);
		var t = go.transform;
		sb.Append(indent).Append(go.name).Append(go.activeSelf ? "" : " (inactive)")
			.Append(" tag=").Append(go.tag).Append(" layer=").Append(go.layer)
			.Append(" pos=").Append(t.localPosition).Append(" world=").Append(t.position)
			.Append(" scale=").Append(t.localScale).Append('\n');

		// Null entries in the component array are skipped.
		foreach (var c in go.GetComponents<Component>())
		{
			if (c == null) continue;
			sb.Append(indent).Append("  - ").Append(c.GetType().Name);
			if (c is Behaviour b && !b.enabled)
				sb.Append(" (disabled)");
			// Only the first matching case adds details; any other component type gets just its
			// type name and disabled mark.
			switch (c)
			{
				case SpriteRenderer r:
					sb.Append($" layer={r.sortingLayerName} order={r.sortingOrder} sprite={(r.sprite ? r.sprite.name + " ppu=" + r.sprite.pixelsPerUnit + " rect=" + r.sprite.rect + " bounds=" + r.sprite.bounds.size : "null")}");
					break;
				case CircleCollider2D cc:
					sb.Append($" r={cc.radius} trigger={cc.isTrigger} off={cc.offset}");
					break;
				case BoxCollider2D bc:
					sb.Append($" size={bc.size} trigger={bc.isTrigger} off={bc.offset}");
					break;
				case Rigidbody2D rb:
					sb.Append($" kinematic={rb.isKinematic} grav={rb.gravityScale}");
					break;
				case RectTransform rt:
					sb.Append($" anchored={rt.anchoredPosition} size={rt.sizeDelta}");
					break;
				case Image im:
					sb.Append(" sprite=" + (im.sprite ? im.sprite.name : "null"));
					break;
				case Animator an:
					sb.Append(" ctrl=" + (an.runtimeAnimatorController ? an.runtimeAnimatorController.name : "null"));
					break;
			}
			sb.Append('\n');
		}
		// Children are visited while depth is below maxDepth, so DumpOnce's call with 0 and 3
		// prints the object and three levels beneath it.
		if (depth < maxDepth)
			foreach (Transform child in t)
				DescribeInto(sb, child.gameObject, depth + 1, maxDepth);
	}

	public static void Dump(string filter, int depth)
	{
		// An empty filter picks scene roots; otherwise any transform whose name contains the
		// filter, ignoring case, counts as a root. Roots are capped at 30, and FindObjectsOfType
		// leaves out inactive objects.
		var roots = Object.FindObjectsOfType<Transform>()
			.Where(t => filter.Length == 0 ? t.parent == null : t.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
			.Take(30).ToList();
		var sb = new StringBuilder();
		foreach (var r in roots)
			sb.Append(Describe(r.gameObject, 0, depth));
		Plugin.Log.LogInfo($"[dump] {filter} ({roots.Count})\n{sb}");
	}

	public static void FindSprites(string filter, int max)
	{
		// Resources.FindObjectsOfTypeAll also returns loaded sprites that no scene uses; at most
		// max matches are listed.
		var hits = Resources.FindObjectsOfTypeAll<Sprite>()
			.Where(s => s.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).Take(max);
		var sb = new StringBuilder();
		foreach (var s in hits)
			sb.Append($"{s.name} rect={s.rect} ppu={s.pixelsPerUnit} pivot={s.pivot} tex={(s.texture ? s.texture.name : "null")}\n");
		Plugin.Log.LogInfo($"[sprites] {filter}\n{sb}");
	}

	/// <summary>Reports the current level's timeline health and damage.</summary>
	public static string EnemyReport()
	{
		var level = Level.Current;
		if (level == null) return "no level";
		var t = level.timeline;
		if (t != null)
			return $"level {level.CurrentLevel} timeline health {t.health} damage {t.damage}";
		return "no timeline";
	}
}
