// Plain stand-in for the mod loader's logging: each line goes to the console and to LogWritten.
using System;

namespace BepInEx.Logging
{
    internal enum LogLevel { None = 0, Error = 2, Info = 16 }

    public class ManualLogSource
    {
        /// <summary>Stand-in-only hook: every formatted line, e.g. "[Info: Name] text".</summary>
        public static event Action<string> LogWritten;

        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        internal void Log(LogLevel level, object data)
        {
            var line = "[" + level + ": " + SourceName + "] " + data;
            Console.WriteLine(line);
            LogWritten?.Invoke(line);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}
