// Plain stand-in for the game's equip card (MapEquipUICard and its back, where a slot's item is
// picked): icon rows for weapons (base and with the DLC), charms and supers, a cursor moved
// along each icon's neighbours, and the selected item's name, subtext and description.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A card icon: its frames are looked up by name ("<icon name>_<frame>") in the card atlas.
public abstract class AbstractMapCardIcon : MonoBehaviour
{
	public Image image;
	public string iconPath;
	public Sprite[] icons = new Sprite[0];

	private const int MaxFrames = 16;

	public void SetIcons(string iconPath)
	{
		this.iconPath = iconPath;
		string name = WeaponProperties.IconName(iconPath);
		var frames = new List<Sprite>();
		for (int f = 1; f <= MaxFrames; f++)
		{
			Sprite s = getSprite(name + "_" + f);
			if (s == null) break;
			frames.Add(s);
		}
		icons = frames.ToArray();
		if (image != null) image.sprite = icons.Length > 0 ? icons[0] : null;
	}

	protected Sprite getSprite(string spriteName)
	{
		return MetaArt.AtlasSprite(spriteName);
	}

	protected virtual void Update()
	{
		if (image != null && icons.Length > 1)
			image.sprite = icons[(int)(Time.unscaledTime * 12f) % icons.Length];
	}
}

public class MapEquipUICardBackSelectIcon : AbstractMapCardIcon
{
	public int Index { get; set; }
	public MapEquipUICardBackSelectIcon up, down, left, right;

	public void SetItem(string iconPath, string title, bool locked)
	{
		SetIcons(iconPath);
		if (image != null) image.color = locked ? new Color(0.4f, 0.4f, 0.4f, 1f) : Color.white;
	}
}

public class MapEquipUICardBackSelect : MonoBehaviour
{
	private static readonly Weapon[] WEAPONS =
	{
		(Weapon)1456773641, (Weapon)1456773649, (Weapon)1460621839, (Weapon)1467024095, (Weapon)1466416941, (Weapon)1466518900,
		(Weapon)1614768724, (Weapon)1487081743, (Weapon)1568276855,
	};
	private static readonly Super[] SUPERS = { (Super)1456815409, (Super)1495012282, (Super)1467617939 };
	private static readonly Charm[] CHARMS =
	{
		(Charm)1460832742, (Charm)1460880866, (Charm)1461001046, (Charm)1487051212, (Charm)1500641115, (Charm)1500621999,
		(Charm)1522153206, (Charm)1569309672, (Charm)1568891766,
	};
	private static readonly Super[] CHALICESUPERS = { (Super)1550226058, (Super)1550562928, (Super)1529501404 };

	// Without the DLC only the base items have icons.
	private const int BaseCount = 6;
	private const float Spacing = 100f;

	public MapEquipUICardBackSelectIcon[] normalIcons;
	public MapEquipUICardBackSelectIcon[] DLCIcons;
	public MapEquipUICardBackSelectIcon[] superIcons;
	public Image iconsBack, superIconsBack, DLCIconsBack;
	public Text titleText, exText, descriptionText;
	public Image cursor;
	public PlayerId playerID = PlayerId.PlayerOne;

	private MapEquipUICardBackSelectIcon[] selectedIcons;
	private int index;
	private MapEquipUICard.Slot slot;
	// The localization key stem of each selected icon's item ("level_weapon_peashot").
	private string[] itemKeys = new string[0];
	public int Index => index;

	private void Awake()
	{
		if (normalIcons == null)
			Build();
	}

	private void Build()
	{
		normalIcons = Row("Normal", BaseCount, out iconsBack);
		DLCIcons = Row("DLC", 9, out DLCIconsBack);
		superIcons = Row("Super", 3, out superIconsBack);
		titleText = Label("Title", new Vector2(0f, -120f));
		exText = Label("Ex", new Vector2(0f, -150f));
		descriptionText = Label("Description", new Vector2(0f, -190f));
		var c = new GameObject("Cursor", typeof(RectTransform));
		c.transform.SetParent(transform, false);
		cursor = c.AddComponent<Image>();
	}

	// A row holder: its back plate "Icons_Back" and the icons in rows of three.
	private MapEquipUICardBackSelectIcon[] Row(string name, int count, out Image back)
	{
		var holder = new GameObject(name, typeof(RectTransform));
		holder.transform.SetParent(transform, false);
		var b = new GameObject("Icons_Back", typeof(RectTransform));
		b.transform.SetParent(holder.transform, false);
		back = b.AddComponent<Image>();
		var icons = new MapEquipUICardBackSelectIcon[count];
		int rows = (count + 2) / 3;
		for (int i = 0; i < count; i++)
		{
			var go = new GameObject((i + 1).ToString(), typeof(RectTransform));
			go.transform.SetParent(holder.transform, false);
			int r = i / 3, col = i % 3;
			((RectTransform)go.transform).anchoredPosition = new Vector2((col - 1) * Spacing, ((rows - 1) / 2f - r) * Spacing);
			var icon = go.AddComponent<MapEquipUICardBackSelectIcon>();
			icon.image = go.AddComponent<Image>();
			icon.Index = i;
			icons[i] = icon;
		}
		for (int i = 0; i < count; i++)
		{
			int r = i / 3, col = i % 3;
			icons[i].left = col > 0 ? icons[i - 1] : null;
			icons[i].right = col < 2 && i + 1 < count ? icons[i + 1] : null;
			icons[i].up = r > 0 ? icons[i - 3] : null;
			icons[i].down = i + 3 < count ? icons[i + 3] : null;
		}
		return icons;
	}

	private Text Label(string name, Vector2 at)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(transform, false);
		((RectTransform)go.transform).anchoredPosition = at;
		return go.AddComponent<Text>();
	}

	// Shows the icons of the slot's kind (the DLC row when the DLC is on) filled with the
	// game's item lists, the equipped item selected.
	public void Setup(MapEquipUICard.Slot slot)
	{
		this.slot = slot;
		bool dlc = DLCManager.DLCEnabled();
		bool supers = slot == MapEquipUICard.Slot.SUPER;
		ShowRow(normalIcons, iconsBack, !supers && !dlc);
		ShowRow(DLCIcons, DLCIconsBack, !supers && dlc);
		ShowRow(superIcons, superIconsBack, supers);
		selectedIcons = supers ? superIcons : (dlc ? DLCIcons : normalIcons);

		PlayerData.PlayerLoadouts.PlayerLoadout loadout = PlayerData.Data.Loadouts.GetPlayerLoadout(playerID);
		PlayerId owner = playerID;
		int count = selectedIcons.Length;
		itemKeys = new string[count];
		int equipped = -1;
		if (supers)
		{
			Super[] list = loadout.charm == Charm.charm_chalice ? CHALICESUPERS : SUPERS;
			for (int i = 0; i < count && i < list.Length; i++)
			{
				itemKeys[i] = list[i].ToString();
				selectedIcons[i].SetItem(WeaponProperties.GetIconPath(list[i]), WeaponProperties.GetDisplayName(list[i]), !PlayerData.Data.IsUnlocked(owner, list[i]));
				if (list[i] == loadout.super) equipped = i;
			}
			count = Math.Min(count, list.Length);
		}
		else if (slot == MapEquipUICard.Slot.CHARM)
		{
			Charm[] list = CHARMS;
			for (int i = 0; i < count && i < list.Length; i++)
			{
				itemKeys[i] = list[i].ToString();
				selectedIcons[i].SetItem(WeaponProperties.GetIconPath(list[i]), WeaponProperties.GetDisplayName(list[i]), !PlayerData.Data.IsUnlocked(owner, list[i]));
				if (list[i] == loadout.charm) equipped = i;
			}
			count = Math.Min(count, list.Length);
		}
		else
		{
			Weapon[] list = WEAPONS;
			Weapon current = slot == MapEquipUICard.Slot.SHOT_A ? loadout.primaryWeapon : loadout.secondaryWeapon;
			for (int i = 0; i < count && i < list.Length; i++)
			{
				itemKeys[i] = list[i].ToString();
				selectedIcons[i].SetItem(WeaponProperties.GetIconPath(list[i]), WeaponProperties.GetDisplayName(list[i]), !PlayerData.Data.IsUnlocked(owner, list[i]));
				if (list[i] == current) equipped = i;
			}
			count = Math.Min(count, list.Length);
		}
		// Icons past the end of the list have no item.
		for (int i = 0; i < selectedIcons.Length; i++)
		{
			selectedIcons[i].Index = i;
			selectedIcons[i].gameObject.SetActive(i < count);
		}
		index = equipped >= 0 ? equipped : 0;
		UpdateSelection();
	}

	private static void ShowRow(MapEquipUICardBackSelectIcon[] icons, Image back, bool show)
	{
		if (back != null) back.enabled = show;
		if (icons == null) return;
		foreach (MapEquipUICardBackSelectIcon icon in icons)
			if (icon != null) icon.gameObject.SetActive(show);
	}

	// Moves the cursor to the selected icon's neighbour in that direction, if it has one.
	public void ChangeSelection(Trilean2 direction)
	{
		if (selectedIcons == null || selectedIcons.Length == 0) return;
		MapEquipUICardBackSelectIcon current = selectedIcons[index];
		MapEquipUICardBackSelectIcon next =
			direction.x > 0 ? current.right :
			direction.x < 0 ? current.left :
			direction.y > 0 ? current.up :
			direction.y < 0 ? current.down : null;
		if (next == null || !next.gameObject.activeSelf) return;
		int i = Array.IndexOf(selectedIcons, next);
		if (i < 0) return;
		index = i;
		UpdateSelection();
	}

	private void UpdateSelection()
	{
		if (selectedIcons == null || index >= selectedIcons.Length) return;
		MapEquipUICardBackSelectIcon icon = selectedIcons[index];
		if (cursor != null)
			((RectTransform)cursor.transform).anchoredPosition = ((RectTransform)icon.transform).anchoredPosition;
		string key = index < itemKeys.Length ? itemKeys[index] : null;
		if (key == null) return;
		if (titleText != null) titleText.text = Localization.Translate(key + "_name").text;
		if (exText != null) exText.text = Localization.Translate(key + "_subtext").text;
		if (descriptionText != null) descriptionText.text = Localization.Translate(key + "_description").text;
	}
}

public class MapEquipUICard : MonoBehaviour
{
	public enum Slot { SHOT_A, SHOT_B, SUPER, CHARM }

	public PlayerId playerID = PlayerId.PlayerOne;
	public MapEquipUICardBackSelect backSelect;

	private void Awake()
	{
		if (backSelect != null) return;
		var back = new GameObject("CardBack", typeof(RectTransform));
		back.transform.SetParent(transform, false);
		backSelect = back.AddComponent<MapEquipUICardBackSelect>();
	}

	// Turns the card to its back for a slot.
	public MapEquipUICardBackSelect ShowBack(Slot slot)
	{
		backSelect.playerID = playerID;
		backSelect.gameObject.SetActive(true);
		backSelect.Setup(slot);
		return backSelect;
	}
}
