// Plain stand-in for the game's menu and map art: small textures of flat colour made on demand,
// the stock icon atlas the card icons read, and the three super cup strips of the map's super
// notification (ivory cards with gold roman numerals I, II and III).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MetaArt
{
	private static readonly Dictionary<string, Sprite> atlas = new Dictionary<string, Sprite>();
	private static Sprite[][] superCups;

	public const int IconFrames = 3;

	public static void Reset()
	{
		atlas.Clear();
		superCups = null;
	}

	public static Sprite Solid(string name, int w, int h, Color32 c)
	{
		Color32[] px = new Color32[w * h];
		for (int i = 0; i < px.Length; i++) px[i] = c;
		return FromPixels(name, w, h, px, 100f);
	}

	public static Sprite FromPixels(string name, int w, int h, Color32[] px, float ppu)
	{
		Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = name };
		tex.SetPixels32(px);
		tex.Apply();
		Sprite s = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), ppu);
		s.name = name;
		return s;
	}

	// The stock atlas holds "<icon name>_<frame>" (frames 1..3) for every stock item's icon path.
	public static Sprite AtlasSprite(string spriteName)
	{
		if (atlas.Count == 0)
			BuildAtlas();
		Sprite s;
		return atlas.TryGetValue(spriteName, out s) ? s : null;
	}

	private static void BuildAtlas()
	{
		var names = new List<string>();
		foreach (Weapon w in Enum.GetValues(typeof(Weapon))) if (w != Weapon.None) names.Add("equip_icon_" + Strip(w.ToString()));
		foreach (Charm c in Enum.GetValues(typeof(Charm))) if (c != Charm.None) names.Add("equip_icon_" + Strip(c.ToString()));
		foreach (Super s in Enum.GetValues(typeof(Super))) if (s != Super.None) names.Add("equip_icon_" + Strip(s.ToString()));
		foreach (string n in names)
		{
			int h = n.GetHashCode() & 0x7fffffff;
			for (int f = 1; f <= IconFrames; f++)
			{
				var c = new Color32((byte)(80 + h % 150), (byte)(80 + (h / 7) % 150), (byte)(80 + (h / 49) % 150 + f * 5), 255);
				atlas[n + "_" + f] = Solid(n + "_" + f, 16, 16, c);
			}
		}
	}

	private static string Strip(string name)
	{
		return name.StartsWith("level_") ? name.Substring(6) : name;
	}

	public const int CupWidth = 40, CupHeight = 56, CupFrames = 4;
	public static readonly Color32 Ivory = new Color32(235, 225, 200, 255);
	public static readonly Color32 Ink = new Color32(60, 50, 40, 255);
	public static readonly Color32 Gold = new Color32(235, 185, 50, 255);

	// Strip k (0..2) shows numeral k+1 as that many gold bars on an ivory card with a dark border;
	// the frames differ in a shine line that sweeps down the card.
	public static Sprite[] SuperCupStrip(int k)
	{
		if (superCups == null)
		{
			superCups = new Sprite[3][];
			for (int s = 0; s < 3; s++)
			{
				superCups[s] = new Sprite[CupFrames];
				for (int f = 0; f < CupFrames; f++)
					superCups[s][f] = FromPixels("super_cup_" + (s + 1) + "_" + f, CupWidth, CupHeight, CupPixels(s + 1, f), 100f);
			}
		}
		return superCups[k];
	}

	private static Color32[] CupPixels(int numeral, int frame)
	{
		int w = CupWidth, h = CupHeight;
		var px = new Color32[w * h];
		int shine = h - 8 - frame * 10;
		int barsWidth = numeral * 4 + (numeral - 1) * 3;
		int x0 = (w - barsWidth) / 2;
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
			{
				Color32 c = Ivory;
				if (x < 2 || y < 2 || x >= w - 2 || y >= h - 2) c = Ink;
				else if (y == shine) c = new Color32(250, 245, 230, 255);
				int bx = x - x0;
				if (y >= 18 && y < 38 && bx >= 0 && bx < barsWidth && bx % 7 < 4) c = Gold;
				px[y * w + x] = c;
			}
		return px;
	}
}
