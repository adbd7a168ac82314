using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CupheadArsenal;

// A copy of the stock icon grid with one icon per entry, laid out in rows 100 units
// apart, with up/down/left/right neighbours wired for navigation.
public class EquipGrid
{
	public GameObject root;
	public MapEquipUICardBackSelectIcon[] icons;
	public Image back;

	// Row lengths keyed by count; an unlisted count gets two rows, at most five in the first.
	private static readonly Dictionary<int, int[]> Layouts = new Dictionary<int, int[]>
	{
		{ 14, new[] { 5, 4, 5 } }, { 13, new[] { 4, 5, 4 } }, { 11, new[] { 4, 3, 4 } },
		{ 12, new[] { 5, 4, 3 } }, { 10, new[] { 3, 4, 3 } }, { 9, new[] { 5, 4 } }, { 6, new[] { 3, 3 } },
	};

	public static List<Vector2> Positions(int count)
	{
		// Fallback puts min(5, count) in row one and the rest in row two; e.g. 7 gives rows of 5
		// and 2.
		int[] shape = Layouts.TryGetValue(count, out int[] layout) ? layout : new[] { System.Math.Min(5, count), System.Math.Max(0, count - 5) };
		var list = new List<Vector2>();
		for (int r = 0; r < shape.Length; r++)
		{
			// Three rows sit tighter than two.
			float y = shape.Length > 2 ? 118 - r * 86 : 100 - r * 93;
			for (int c = 0; c < shape[r]; c++)
				list.Add(new Vector2((c - (shape[r] - 1) / 2f) * 100, y));
		}
		return list;
	}

	public static EquipGrid Build(Transform template, int count, string name)
	{
		GameObject go = Object.Instantiate(template.gameObject, template.parent, false);
		go.name = "Arsenal_" + name;
		Transform parent = go.transform;
		parent.SetSiblingIndex(template.GetSiblingIndex() + 1);

		MapEquipUICardBackSelectIcon proto = null;
		// Copied to a list first because destroying children while enumerating the transform would
		// change it mid-loop.
		foreach (Transform child in parent.Cast<Transform>().ToList())
		{
			var icon = child.GetComponent<MapEquipUICardBackSelectIcon>();
			if (icon == null) continue;
			// The first icon is kept as the prototype and reused as slot 0; the other stock icons
			// are removed.
			if (proto == null) proto = icon;
			else Object.DestroyImmediate(child.gameObject);
		}

		var grid = new EquipGrid { root = go, icons = new MapEquipUICardBackSelectIcon[count] };

		// Nearest in the direction of travel: at least 20 units ahead, within the
		// allowed angle, distance ahead weighted far above sideways offset.
		MapEquipUICardBackSelectIcon Nearest(List<Vector2> pos, int from, Vector2 dir)
		{
			int best = -1;
			float score = float.MaxValue;
			for (int i = 0; i < pos.Count; i++)
			{
				if (i == from) continue;
				Vector2 d = pos[i] - pos[from];
				float along = Vector2.Dot(d, dir);
				if (along < 20) continue;                  // dead ahead, not beside
				float across = Mathf.Abs(Vector2.Dot(d, new Vector2(-dir.y, dir.x)));
				// Sideways offset may be up to 1.2 times the distance ahead, roughly 50 degrees
				// off the axis.
				if (across > along * 1.2f) continue;       // corners within ~50 degrees
				// Weighting ahead by 10 prefers the next row or column over a far diagonal.
				float s = along * 10 + across;
				if (s < score) { score = s; best = i; }
			}
			// Null when nothing lies in that direction, so navigation stops at the grid edge.
			return best < 0 ? null : grid.icons[best];
		}

		Transform findBack = parent.Find("Icons_Back");
		grid.back = findBack != null ? findBack.GetComponent<Image>() : null;

		// The stock plate stays unless art for this count exists.
		Sprite panel = Art.Frame("sockets_" + count, 0);
		if (grid.back != null && panel != null) grid.back.sprite = panel;

		List<Vector2> positions = Positions(count);
		for (int i = 0; i < count; i++)
		{
			MapEquipUICardBackSelectIcon icon = i == 0 ? proto
				: Object.Instantiate(proto.gameObject, parent, false).GetComponent<MapEquipUICardBackSelectIcon>();
			icon.name = (i + 1).ToString();
			((RectTransform)icon.transform).anchoredPosition = positions[i];
			grid.icons[i] = icon;
		}

		// Neighbour slots used for navigating between icons.
		for (int i = 0; i < count; i++)
		{
			Traverse t = Traverse.Create(grid.icons[i]);
			t.Field("up").SetValue(Nearest(positions, i, Vector2.up));
			t.Field("down").SetValue(Nearest(positions, i, Vector2.down));
			t.Field("left").SetValue(Nearest(positions, i, Vector2.left));
			t.Field("right").SetValue(Nearest(positions, i, Vector2.right));
		}

		return grid;
	}
}
