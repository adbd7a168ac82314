/*
 * Supplies the equip menu's item arrays and redirects the menu to use them. Weapons and Charms are
 * built on their first call and cached, so DLCManager is checked only then. The super arrays are
 * built when the type initializes and have no DLC split. Each list puts the stock entries first
 * and the mod's entries after them. The transpiler rewrites each concrete method of
 * MapEquipUICardBackSelect so that reads of its four static array fields become calls to the
 * matching methods here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace CupheadArsenal;

// The equip menu's item lists: the stock entries (DLC ones only when the DLC is
// enabled) followed by the mod's own.
public static class EquipLists
{
	private static Weapon[] weapons;
	private static Charm[] charms;

	private static bool Dlc => DLCManager.DLCEnabled();

	public static Weapon[] Weapons()
	{
		if (weapons == null)
		{
			IEnumerable<Weapon> stock = Dlc ? BaseWeapons.Concat(DlcWeapons) : BaseWeapons;
			weapons = stock.Concat(Ids.Weapons).ToArray();
		}
		return weapons;
	}

	public static Charm[] Charms()
	{
		if (charms == null)
		{
			IEnumerable<Charm> stock = Dlc ? BaseCharms.Concat(DlcCharms) : BaseCharms;
			charms = stock.Concat(Ids.Charms).ToArray();
		}
		return charms;
	}

	public static Super[] Supers()
	{
		return supers;
	}

	public static Super[] ChaliceSupers()
	{
		return chaliceSupers;
	}

	private static readonly Weapon[] BaseWeapons =
	{
		(Weapon)1456773641, (Weapon)1456773649, (Weapon)1460621839,
		(Weapon)1467024095, (Weapon)1466416941, (Weapon)1466518900,
	};

	private static readonly Weapon[] DlcWeapons = { (Weapon)1614768724, (Weapon)1487081743, (Weapon)1568276855 };

	private static readonly Charm[] BaseCharms =
	{
		(Charm)1460832742, (Charm)1460880866, (Charm)1461001046,
		(Charm)1487051212, (Charm)1500641115, (Charm)1500621999,
	};

	private static readonly Charm[] DlcCharms = { (Charm)1522153206, (Charm)1569309672, (Charm)1568891766 };

	private static readonly Super[] VanillaSupers = { (Super)1456815409, (Super)1495012282, (Super)1467617939 };

	private static readonly Super[] VanillaChaliceSupers = { (Super)1550226058, (Super)1550562928, (Super)1529501404 };

	/// <summary>
	/// Both super lists append the same mod supers after their own stock entries.
	/// </summary>
	private static readonly Super[] supers = VanillaSupers.Concat(Ids.Supers).ToArray();

	private static readonly Super[] chaliceSupers = VanillaChaliceSupers.Concat(Ids.Supers).ToArray();
}

// Every read of the menu's WEAPONS / SUPERS / CHARMS / CHALICESUPERS arrays becomes a
// call to the matching EquipLists method.
[HarmonyPatch]
internal static class EquipArraysTranspiler
{
	public static bool Patched;

	private static IEnumerable<MethodBase> TargetMethods()
	{
		System.Type t = typeof(MapEquipUICardBackSelect);
		MethodInfo[] all = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic
			| BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
		for (int i = 0; i < all.Length; i++)
		{
			MethodInfo m = all[i];
			// Abstract methods, open generic methods and methods without a body have no IL to
			// rewrite, so they are left out.
			if (m.IsAbstract || m.ContainsGenericParameters || m.GetMethodBody() == null) continue;
			yield return m;
		}
	}

	private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code)
	{
		System.Type src = typeof(MapEquipUICardBackSelect);
		Dictionary<FieldInfo, MethodInfo> replace = new Dictionary<FieldInfo, MethodInfo>();

		string[] names = { "WEAPONS", "SUPERS", "CHARMS", "CHALICESUPERS" };
		foreach (string name in names)
		{
			FieldInfo f = AccessTools.Field(src, name);
			// A field missing from the menu type simply gets no replacement.
			if (f == null) continue;
			// "WEAPONS" becomes "Weapons" and "CHARMS" becomes "Charms"; CHALICESUPERS is mapped
			// by hand, because the same rule would give "Chalicesupers".
			string suffix = name == "CHALICESUPERS" ? "ChaliceSupers" : name.Substring(0, 1) + name.Substring(1).ToLowerInvariant();
			replace[f] = AccessTools.Method(typeof(EquipLists), suffix);
		}

		foreach (CodeInstruction instruction in code)
		{
			// Loading a static field pushes one value, and a call with no arguments pushes one
			// value as well, so the stack stays balanced.
			if (instruction.opcode == OpCodes.Ldsfld
				&& instruction.operand is FieldInfo field
				&& replace.TryGetValue(field, out MethodInfo method))
			{
				Patched = true;
				var call = new CodeInstruction(OpCodes.Call, method);
				// Labels and exception blocks move onto the call, so branches and try regions that
				// pointed at the old load still point at the right instruction.
				call.labels.AddRange(instruction.labels);
				call.blocks.AddRange(instruction.blocks);
				yield return call;
				continue;
			}

			yield return instruction;
		}
	}
}
