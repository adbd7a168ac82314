// Plain stand-in for the game's shop (ShopScene, ShopScenePlayer, ShopSceneItem): the shop
// player spawns its item prefabs on the table, moves a selection along them and buys with the
// save's coins; after each purchase the shop checks the buy-every-item achievement.
using System.Collections.Generic;
using UnityEngine;

public class ShopScene : MonoBehaviour
{
	public static ShopScene Current { get; private set; }

	// Unlocked once every item on the table reports itself bought.
	public static bool BuyAllItemsAchievement { get; private set; }

	private void Awake()
	{
		Current = this;
	}

	private void OnDestroy()
	{
		if (Current == this) Current = null;
	}

	public void CheckBuyAllItemsAchievement()
	{
		foreach (ShopSceneItem item in FindObjectsOfType<ShopSceneItem>())
			if (!item.isPurchasedForBuyAllItemsAchievement())
				return;
		BuyAllItemsAchievement = true;
	}

	public static void ResetStatics()
	{
		Current = null;
		BuyAllItemsAchievement = false;
	}
}

public class ShopSceneItem : MonoBehaviour
{
	public ItemType itemType;
	public Weapon weapon = Weapon.None;
	public Charm charm = Charm.None;
	public Super super = Super.None;
	public SpriteRenderer spriteInactive;
	public SpriteRenderer spriteSelected;
	public SpriteRenderer spritePurchased;

	[SerializeField]
	private bool isDLCItem;

	public bool IsDLCItem => isDLCItem;

	public int Value
	{
		get { return itemType == ItemType.Weapon ? WeaponProperties.GetValue(weapon) : WeaponProperties.GetValue(charm); }
	}

	public bool Purchased(PlayerId player)
	{
		return itemType == ItemType.Weapon ? PlayerData.Data.IsUnlocked(player, weapon) : PlayerData.Data.IsUnlocked(player, charm);
	}

	// Spends the price and unlocks the item for that player; false when owned or unaffordable.
	public bool Purchase(PlayerId player)
	{
		bool bought = itemType == ItemType.Weapon ? PlayerData.Data.Buy(player, weapon) : PlayerData.Data.Buy(player, charm);
		if (bought)
		{
			UpdateSprites(player, true);
			if (ShopScene.Current != null) ShopScene.Current.CheckBuyAllItemsAchievement();
		}
		return bought;
	}

	// The base game's achievement: every non-DLC item bought by either player.
	public bool isPurchasedForBuyAllItemsAchievement()
	{
		if (isDLCItem) return true;
		return Purchased(PlayerId.Any);
	}

	public void UpdateSprites(PlayerId player, bool selected)
	{
		bool sold = Purchased(player);
		if (spritePurchased != null) spritePurchased.enabled = sold;
		if (spriteSelected != null) spriteSelected.enabled = !sold && selected;
		if (spriteInactive != null) spriteInactive.enabled = !sold && !selected;
	}

	// A prefab: the three sprite states as children, the glow driven by an Animator.
	public static ShopSceneItem MakePrefab(Transform parent, ItemType type, int id, bool dlc)
	{
		var go = new GameObject("ShopItem_" + id);
		go.transform.SetParent(parent, false);
		var item = go.AddComponent<ShopSceneItem>();
		item.itemType = type;
		if (type == ItemType.Weapon) item.weapon = (Weapon)id;
		else item.charm = (Charm)id;
		item.isDLCItem = dlc;
		item.spriteInactive = Part(go, "Inactive", new Color32(120, 110, 100, 255));
		item.spriteSelected = Part(go, "Selected", new Color32(250, 230, 150, 255));
		item.spriteSelected.gameObject.AddComponent<Animator>();
		item.spritePurchased = Part(go, "Purchased", new Color32(60, 60, 60, 255));
		return item;
	}

	private static SpriteRenderer Part(GameObject parent, string name, Color32 c)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		var r = go.AddComponent<SpriteRenderer>();
		r.sprite = MetaArt.Solid("shop_" + name, 8, 8, c);
		return r;
	}
}

public class ShopScenePlayer : MonoBehaviour
{
	public PlayerId player = PlayerId.PlayerOne;
	public ShopSceneItem[] weaponItemPrefabs = new ShopSceneItem[0];
	public ShopSceneItem[] charmItemPrefabs = new ShopSceneItem[0];
	public Transform table;

	private const float Spacing = 1.2f;
	private readonly List<ShopSceneItem> items = new List<ShopSceneItem>();
	private readonly MenuInput input = new MenuInput();
	private int index;

	public List<ShopSceneItem> Items => items;

	// Lays the weapons, then the charms, out on the table; DLC items only with the DLC.
	private void Awake()
	{
		bool dlc = DLCManager.DLCEnabled();
		Transform parent = table != null ? table : transform;
		var prefabs = new List<ShopSceneItem>();
		prefabs.AddRange(weaponItemPrefabs);
		prefabs.AddRange(charmItemPrefabs);
		foreach (ShopSceneItem prefab in prefabs)
		{
			if (prefab == null || (prefab.IsDLCItem && !dlc)) continue;
			ShopSceneItem item = Instantiate(prefab, parent);
			item.name = prefab.name;
			item.transform.localPosition = new Vector3(items.Count * Spacing, 0f, 0f);
			item.gameObject.SetActive(true);
			items.Add(item);
		}
		Refresh();
	}

	private void Update()
	{
		if (items.Count == 0) return;
		if (input.Down(player, MenuAction.Left)) Select(index - 1);
		else if (input.Down(player, MenuAction.Right)) Select(index + 1);
		else if (input.Down(player, MenuAction.Accept)) Buy();
	}

	public void Select(int i)
	{
		if (items.Count == 0) return;
		index = Mathf.Clamp(i, 0, items.Count - 1);
		Refresh();
	}

	public bool Buy()
	{
		if (items.Count == 0) return false;
		bool bought = items[index].Purchase(player);
		Refresh();
		return bought;
	}

	private void Refresh()
	{
		for (int i = 0; i < items.Count; i++)
			if (items[i] != null) items[i].UpdateSprites(player, i == index);
	}
}
