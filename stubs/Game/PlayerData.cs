// Plain stand-in for the game's save data (PlayerData): three save slots, each with the two
// players' inventories, loadouts and coins, written to and read from real JSON files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

public class PlayerData
{
	public class PlayerInventory
	{
		public int money;
		public List<Weapon> _weapons = new List<Weapon> { Weapon.level_weapon_peashot };
		public List<Super> _supers = new List<Super>();
		public List<Charm> _charms = new List<Charm>();
	}

	public class PlayerInventories
	{
		public PlayerInventory playerOne = new PlayerInventory();
		public PlayerInventory playerTwo = new PlayerInventory();
	}

	public class PlayerLoadouts
	{
		public class PlayerLoadout
		{
			public Weapon primaryWeapon { get; set; } = Weapon.level_weapon_peashot;
			public Weapon secondaryWeapon { get; set; } = Weapon.None;
			public Charm charm { get; set; } = Charm.None;
			public Super super { get; set; } = Super.None;
		}

		public PlayerLoadout playerOne = new PlayerLoadout();
		public PlayerLoadout playerTwo = new PlayerLoadout();

		public PlayerLoadout GetPlayerLoadout(PlayerId player)
		{
			return player == PlayerId.PlayerTwo ? playerTwo : playerOne;
		}
	}

	public const int SlotCount = 3;

	// Where the slots are written; a host may point it elsewhere before saving or loading.
	public static string SaveDirectory = Path.Combine(Directory.GetCurrentDirectory(), "saves");

	private static PlayerData[] _saveFiles;
	private static int _CurrentSaveFileIndex;

	public static PlayerData Data
	{
		get { return _saveFiles[_CurrentSaveFileIndex]; }
	}

	private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

	[JsonInclude]
	private PlayerInventories inventories = new PlayerInventories();

	[JsonInclude]
	private PlayerLoadouts loadouts = new PlayerLoadouts();

	[JsonIgnore]
	public PlayerLoadouts Loadouts
	{
		get { return loadouts; }
	}

	public Scenes CurrentMap { get; set; } = Scenes.scene_map_world_1;

	public static string SavePath(int slot)
	{
		return Path.Combine(SaveDirectory, "slot_" + slot + ".json");
	}

	// A fresh in-memory save: three empty slots, slot 0 current, nothing read from disk.
	public static void ResetInMemory()
	{
		_saveFiles = new PlayerData[SlotCount];
		for (int i = 0; i < SlotCount; i++)
			_saveFiles[i] = new PlayerData();
		_CurrentSaveFileIndex = 0;
	}

	// Reads every slot back (a missing or unreadable file gives an empty slot), then reports the
	// load as done.
	public static void Init()
	{
		PlayerData[] loaded = new PlayerData[SlotCount];
		for (int i = 0; i < SlotCount; i++)
			loaded[i] = Read(i);
		_saveFiles = loaded;
		OnLoaded();
	}

	private static PlayerData Read(int slot)
	{
		string path = SavePath(slot);
		if (!File.Exists(path))
			return new PlayerData();
		try
		{
			PlayerData d = JsonSerializer.Deserialize<PlayerData>(File.ReadAllText(path), Json);
			return d ?? new PlayerData();
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning("save slot " + slot + " unreadable: " + e.Message);
			return new PlayerData();
		}
	}

	private static void OnLoaded()
	{
	}

	public static void Save(int fileIndex)
	{
		Write(fileIndex);
	}

	// The game's periodic save: every slot, each written straight to its file.
	public static void SaveAll()
	{
		for (int i = 0; i < _saveFiles.Length; i++)
			Write(i);
	}

	private static void Write(int slot)
	{
		Directory.CreateDirectory(SaveDirectory);
		File.WriteAllText(SavePath(slot), JsonSerializer.Serialize(_saveFiles[slot], Json));
	}

	// Empties a slot in memory and removes its file.
	public static void ClearSlot(int slot)
	{
		_saveFiles[slot] = new PlayerData();
		string path = SavePath(slot);
		if (File.Exists(path))
			File.Delete(path);
	}

	private PlayerInventory Inventory(PlayerId player)
	{
		return player == PlayerId.PlayerTwo ? inventories.playerTwo : inventories.playerOne;
	}

	public bool IsUnlocked(PlayerId player, Weapon weapon)
	{
		if (player == PlayerId.Any)
			return inventories.playerOne._weapons.Contains(weapon) || inventories.playerTwo._weapons.Contains(weapon);
		return Inventory(player)._weapons.Contains(weapon);
	}

	public bool IsUnlocked(PlayerId player, Charm charm)
	{
		if (player == PlayerId.Any)
			return inventories.playerOne._charms.Contains(charm) || inventories.playerTwo._charms.Contains(charm);
		return Inventory(player)._charms.Contains(charm);
	}

	public bool IsUnlocked(PlayerId player, Super super)
	{
		if (player == PlayerId.Any)
			return inventories.playerOne._supers.Contains(super) || inventories.playerTwo._supers.Contains(super);
		return Inventory(player)._supers.Contains(super);
	}

	public int GetCurrency(PlayerId player)
	{
		return Inventory(player).money;
	}

	public void AddCurrency(PlayerId player, int amount)
	{
		Inventory(player).money += amount;
	}

	// A shop purchase: spends the price and adds the item; false when owned or unaffordable.
	public bool Buy(PlayerId player, Weapon weapon)
	{
		int price = WeaponProperties.GetValue(weapon);
		if (IsUnlocked(player, weapon) || GetCurrency(player) < price)
			return false;
		Inventory(player).money -= price;
		Inventory(player)._weapons.Add(weapon);
		return true;
	}

	public bool Buy(PlayerId player, Charm charm)
	{
		int price = WeaponProperties.GetValue(charm);
		if (IsUnlocked(player, charm) || GetCurrency(player) < price)
			return false;
		Inventory(player).money -= price;
		Inventory(player)._charms.Add(charm);
		return true;
	}

	// Gifts come from levels (a mausoleum's super): no cost.
	public void Gift(PlayerId player, Super super)
	{
		if (!IsUnlocked(player, super))
			Inventory(player)._supers.Add(super);
	}

	public void Gift(PlayerId player, Weapon weapon)
	{
		if (!IsUnlocked(player, weapon))
			Inventory(player)._weapons.Add(weapon);
	}

	public void Gift(PlayerId player, Charm charm)
	{
		if (!IsUnlocked(player, charm))
			Inventory(player)._charms.Add(charm);
	}
}
