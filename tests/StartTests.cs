using System.Linq;
using System.Reflection;
using CupheadArsenal;
using HarmonyLib;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartAppliesEveryPatchAndAddsTheModWeapons()
    {
        Host.Start();
        Assert.True(Host.DriverAtStart);

        // Every [HarmonyPatch] class's target carries the plug-in's patch.
        foreach (System.Type t in typeof(Plugin).Assembly.GetTypes().Where(t => t.IsDefined(typeof(HarmonyPatch), false)))
        {
            var info = HarmonyMethod.Merge(HarmonyMethodExtensions.GetFromType(t));
            if (info.declaringType == null) continue; // TargetMethods: the transpiler, checked below
            MethodBase target = info.methodType == MethodType.Getter
                ? AccessTools.PropertyGetter(info.declaringType, info.methodName)
                : AccessTools.Method(info.declaringType, info.methodName, info.argumentTypes);
            Assert.True(Harmony.GetPatchInfo(target)?.Owners.Contains("CupheadArsenal") == true, t.Name);
        }
        Assert.True(EquipArraysTranspiler.Patched);
        foreach (System.Type w in new[] { typeof(WeaponPeashot), typeof(WeaponSpread), typeof(WeaponHoming), typeof(WeaponBouncer),
                     typeof(WeaponCharge), typeof(WeaponBoomerang), typeof(WeaponCrackshot), typeof(WeaponWideShot), typeof(WeaponUpshot) })
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(w, "fireEx")));

        var player = Host.Level();
        foreach (Weapon id in Ids.Weapons)
            Assert.IsType(WeaponPrefabsInitPatch.Types[id], player.weaponManager.GetWeapon(id));
    }
}
