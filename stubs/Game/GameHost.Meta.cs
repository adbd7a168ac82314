// Plain stand-in-only entry points for the game's meta side (save data, world map, shop, equip
// card), and the reset of its statics that GameHost.Reset calls.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameHost
{
	// Where each world's mausoleum stands on its map.
	public static readonly Vector2[] MausoleumSpots = { new Vector2(2.8f, 3.4f), new Vector2(-2.1f, 5f), new Vector2(11f, 6.2f) };
	public static readonly Vector2 MapStart = new Vector2(0f, -1f);
	public static readonly Vector2 TestLevelNode = new Vector2(-2f, 0f);

	static partial void ResetMeta()
	{
		PlayerData.ResetInMemory();
		Localization.Reset();
		DLCManager.Owned = false;
		Dialoguer.Reset();
		MetaArt.Reset();
		ShopScene.ResetStatics();
		Map.ResetStatics();
		SceneLoader.SetCurrent("scene_title");
		var go = new GameObject("AutoSave");
		go.AddComponent<AutoSave>();
		Object.DontDestroyOnLoad(go);
	}

	// Reads every save slot back from its file, then reports the load done (PlayerData.OnLoaded).
	public static void LoadSaves()
	{
		PlayerData.Init();
	}

	public static void SetDlcOwned(bool owned)
	{
		DLCManager.Owned = owned;
	}

	// Leaves the scene (a level, the shop or another map) and builds a world map: scenery at two
	// sorting orders, the world's mausoleum (worlds 1-3), a test level node, the start card, the
	// event notification and the map players. Starts run on the next frame.
	public static Map OpenMap(Scenes map)
	{
		Level from = Level.Current;
		bool fromLevel = from != null;
		Levels fromLevelId = fromLevel ? from.CurrentLevel : Levels.Test;
		bool won = fromLevel && from.Won;

		LeaveScene();
		PlayerData.Data.CurrentMap = map;
		SceneLoader.SetCurrent(map.ToString());

		var root = new GameObject("Map");
		Map m = root.AddComponent<Map>();
		m.scene = map;
		m.cameFromLevel = fromLevel;
		m.cameFrom = fromLevelId;
		m.cameFromWin = won;

		MapLayerChanger.Create(root.transform, "Scenery_Back", 100, new Vector2(0f, 8f));
		MapLayerChanger.Create(root.transform, "Scenery_Front", 700, new Vector2(0f, -6f));

		int world = map == Scenes.scene_map_world_1 ? 1 : map == Scenes.scene_map_world_2 ? 2 : map == Scenes.scene_map_world_3 ? 3 : 0;
		if (world > 0)
			MapLevelMausoleumEntity.Create(root.transform, MausoleumSpots[world - 1], world, MausoleumLevel.StockSuper(map));

		var node = new GameObject("Level_Test");
		node.transform.SetParent(root.transform, false);
		node.transform.position = TestLevelNode;
		var loader = node.AddComponent<MapLevelLoader>();
		loader.level = Levels.Test;
		loader.levelTitle = Levels.Test.ToString();
		loader.returnPositions.singlePlayer = new Vector2(0f, -0.5f);
		loader.returnPositions.playerOne = new Vector2(-0.3f, -0.5f);
		loader.returnPositions.playerTwo = new Vector2(0.3f, -0.5f);

		new GameObject("MapBasicStartUI", typeof(RectTransform)).AddComponent<MapBasicStartUI>();
		new GameObject("MapEventNotification", typeof(RectTransform)).AddComponent<MapEventNotification>();

		var players = new List<MapPlayerController>();
		players.Add(MapPlayerController.Create(PlayerId.PlayerOne, root.transform, MapStart));
		if (PlayerManager.Multiplayer)
			players.Add(MapPlayerController.Create(PlayerId.PlayerTwo, root.transform, MapStart + new Vector2(0.4f, 0f)));
		m.players = players.ToArray();
		return m;
	}

	// Leaves the scene and builds the shop: the table's stock weapon and charm prefabs (the DLC
	// ones marked) handed to the shop player, which lays them out when it wakes.
	public static ShopScene OpenShop()
	{
		LeaveScene();
		SceneLoader.SetCurrent(Scenes.scene_shop.ToString());
		var root = new GameObject("Shop");
		ShopScene shop = root.AddComponent<ShopScene>();

		var prefabs = new GameObject("Prefabs");
		prefabs.transform.SetParent(root.transform, false);
		prefabs.SetActive(false);
		var weapons = new List<ShopSceneItem>();
		foreach (int id in new[] { 1456773649, 1460621839, 1467024095, 1466416941, 1466518900 })
			weapons.Add(ShopSceneItem.MakePrefab(prefabs.transform, ItemType.Weapon, id, false));
		foreach (int id in new[] { 1614768724, 1487081743, 1568276855 })
			weapons.Add(ShopSceneItem.MakePrefab(prefabs.transform, ItemType.Weapon, id, true));
		var charms = new List<ShopSceneItem>();
		foreach (int id in new[] { 1460832742, 1460880866, 1461001046, 1487051212, 1500641115, 1500621999 })
			charms.Add(ShopSceneItem.MakePrefab(prefabs.transform, ItemType.Charm, id, false));
		foreach (int id in new[] { 1522153206, 1569309672, 1568891766 })
			charms.Add(ShopSceneItem.MakePrefab(prefabs.transform, ItemType.Charm, id, true));

		var table = new GameObject("Table");
		table.transform.SetParent(root.transform, false);
		var p = new GameObject("ShopPlayer");
		p.SetActive(false);
		p.transform.SetParent(root.transform, false);
		ShopScenePlayer sp = p.AddComponent<ShopScenePlayer>();
		sp.weaponItemPrefabs = weapons.ToArray();
		sp.charmItemPrefabs = charms.ToArray();
		sp.table = table.transform;
		p.SetActive(true);
		return shop;
	}

	// Opens a player's equip card on the back for a slot (built on first use, kept until the
	// scene is left).
	public static MapEquipUICardBackSelect OpenEquipCard(MapEquipUICard.Slot slot, PlayerId player = PlayerId.PlayerOne)
	{
		MapEquipUICard card = null;
		foreach (MapEquipUICard c in Object.FindObjectsOfType<MapEquipUICard>())
			if (c.playerID == player) card = c;
		if (card == null)
		{
			var go = new GameObject("MapEquipUICard_" + player, typeof(RectTransform));
			go.SetActive(false);
			card = go.AddComponent<MapEquipUICard>();
			card.playerID = player;
			go.SetActive(true);
		}
		return card.ShowBack(slot);
	}

	// Destroys every root object that is not kept across scenes (DontDestroyOnLoad).
	private static void LeaveScene()
	{
		var roots = new List<GameObject>();
		foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
			if (go.transform.parent == null && go.scene.name != "DontDestroyOnLoad") roots.Add(go);
		foreach (GameObject go in roots)
			if (go != null) Object.DestroyImmediate(go);
		PlayerManager.ClearPlayers();
	}
}
