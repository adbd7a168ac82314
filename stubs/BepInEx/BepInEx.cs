// Plain stand-in for the mod loader's plug-in base: the [BepInPlugin] attribute, the
// BaseUnityPlugin with its Logger and Config, and Paths.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public static class Paths
    {
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        [NonSerialized] ManualLogSource logger;
        [NonSerialized] ConfigFile config;

        BepInPlugin Info =>
            (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
            ?? new BepInPlugin(GetType().FullName, GetType().Name, "0.0");

        // Made on first use, so they are ready in Awake.
        protected ManualLogSource Logger => logger ??= new ManualLogSource(Info.Name);
        protected ConfigFile Config => config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"), true);
    }
}
