using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CupheadArsenal;

/// <summary>
/// The plug-in the mod loader starts: registers the mod's weapon and super classes, applies every
/// patch and, in the test profile, starts the command driver.
/// </summary>
[BepInPlugin("CupheadArsenal", "CupheadArsenal", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
	public static ManualLogSource Log;
	public static bool TestCommands;
	/// <summary>Set once the side saves are merged into the loaded slots.</summary>
	public static bool SavesMerged;

	private void Awake()
	{
		Log = Logger;
		TestCommands = Config.Bind("Test", "TestCommands", false,
			"Test profile: run commands from CupheadArsenal/cmd.txt and keep the side saves in lab/").Value;

		WeaponPrefabsInitPatch.Types[ArsenalIds.Boomerang] = typeof(BoomerangWeapon);
		WeaponPrefabsInitPatch.Types[ArsenalIds.Flame] = typeof(FlamethrowerWeapon);
		WeaponPrefabsInitPatch.Types[ArsenalIds.Ink] = typeof(InkRayWeapon);
		WeaponPrefabsInitPatch.Types[ArsenalIds.Cork] = typeof(CorkWeapon);
		WeaponPrefabsInitPatch.Types[ArsenalIds.Orb] = typeof(TrackerOrbWeapon);
		ModSuper.Types[ArsenalIds.Quake] = typeof(EarthquakeSuper);
		ModSuper.Types[ArsenalIds.Storm] = typeof(InkStormSuper);
		ModSuper.Types[ArsenalIds.Summon] = typeof(SummonSuper);

		Helper.Init();

		// The equip-array transpiler goes first: EquipSetupPatch applies only once it has patched.
		var harmony = new Harmony("CupheadArsenal");
		harmony.CreateClassProcessor(typeof(EquipArraysTranspiler)).Patch();
		// Only [HarmonyPatch] classes: AltEx's prefix is applied by AltEx.Apply below.
		foreach (System.Type type in AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly))
			if (type != typeof(EquipArraysTranspiler) && type.IsDefined(typeof(HarmonyPatch), false))
				harmony.CreateClassProcessor(type).Patch();
		AltEx.Apply(harmony);

		if (TestCommands)
		{
			var driver = new GameObject("CupheadArsenal.TestDriver");
			DontDestroyOnLoad(driver);
			driver.AddComponent<TestDriver>();
		}
		Log.LogInfo("CupheadArsenal loaded" + (TestCommands ? " (test profile)" : ""));
	}
}
