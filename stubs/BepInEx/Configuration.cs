// Plain stand-in for the mod loader's configuration: an INI-style .cfg file of
// "[Section]" / "Key = Value" lines with "#" comments, read on Bind and written on change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public string ConfigFilePath { get; }

        // Entries in bind order, and raw values read from the file for keys not bound yet.
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly Dictionary<(string, string), string> raw = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            Reload();
            if (saveOnInit && !File.Exists(configPath)) Save();
        }

        public void Reload()
        {
            raw.Clear();
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (var l in File.ReadAllLines(ConfigFilePath))
            {
                var line = l.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                raw[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            foreach (var e in entries)
                if (raw.TryGetValue((e.Section, e.Key), out var v)) e.SetSerialized(v);
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            foreach (var e in entries)
                if (e.Section == section && e.Key == key) return (ConfigEntry<T>)e;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            entries.Add(entry);
            bool had = raw.TryGetValue((section, key), out var v);
            if (had) entry.SetSerialized(v);
            // In this stub, only a key missing from the file causes a write here; BepInEx's Bind
            // saves after every new binding while saving on set is enabled.
            if (!had) Save();
            return entry;
        }

        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var sb = new StringBuilder();
            var bySection = new List<string>();
            foreach (var e in entries) if (!bySection.Contains(e.Section)) bySection.Add(e.Section);
            foreach (var k in raw.Keys) if (!bySection.Contains(k.Item1)) bySection.Add(k.Item1);
            foreach (var s in bySection)
            {
                sb.Append('[').Append(s).Append("]\n\n");
                foreach (var e in entries)
                {
                    if (e.Section != s) continue;
                    if (!string.IsNullOrEmpty(e.Description))
                        foreach (var d in e.Description.Split('\n')) sb.Append("## ").Append(d.TrimEnd('\r')).Append('\n');
                    sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                    sb.Append("# Default value: ").Append(e.DefaultSerialized).Append('\n');
                    sb.Append(e.Key).Append(" = ").Append(e.Serialized).Append("\n\n");
                }
                // Keys in the file that nothing has bound yet are kept.
                foreach (var kv in raw)
                    if (kv.Key.Item1 == s && !entries.Exists(e => e.Section == s && e.Key == kv.Key.Item2))
                        sb.Append(kv.Key.Item2).Append(" = ").Append(kv.Value).Append("\n\n");
            }
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public abstract Type SettingType { get; }
        internal abstract string Serialized { get; }
        internal abstract string DefaultSerialized { get; }
        internal abstract void SetSerialized(string value);

        protected ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            ConfigFile = file; Section = section; Key = key; Description = description;
        }

        internal static string ToText(object v) => v switch
        {
            null => "",
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString()
        };

        internal static object FromText(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        public T DefaultValue { get; }

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, description)
        {
            DefaultValue = defaultValue;
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                ConfigFile.Save();
            }
        }

        public override Type SettingType => typeof(T);
        internal override string Serialized => ToText(value);
        internal override string DefaultSerialized => ToText(DefaultValue);
        internal override void SetSerialized(string s)
        {
            // In this stub, an unparsable value resets the entry to its default; BepInEx logs a
            // warning and keeps the entry's current value.
            try { value = (T)FromText(s, typeof(T)); }
            catch (Exception) { value = DefaultValue; } // an unreadable value falls back to the default
        }
    }
}
