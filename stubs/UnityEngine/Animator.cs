// Plain stand-in for the engine's Animator: it has every state and plays nothing; calls are
// recorded in public lists so the game or a test can read them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        // Records (stand-in only): triggers set and not reset, every trigger ever set, and the
        // states played (by name where known, else by hash as text).
        [System.NonSerialized] public List<string> Triggers = new List<string>();
        [System.NonSerialized] public List<string> TriggerHistory = new List<string>();
        [System.NonSerialized] public List<string> Played = new List<string>();

        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public int layerCount => 1;
        public bool HasState(int layerIndex, int stateID) => true;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            StringToHash(stateName);
            Played.Add(stateName);
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) =>
            Played.Add(names.TryGetValue(stateNameHash, out var n) ? n : stateNameHash.ToString());

        public void SetTrigger(string name)
        {
            if (!Triggers.Contains(name)) Triggers.Add(name);
            TriggerHistory.Add(name);
        }
        public void ResetTrigger(string name) => Triggers.Remove(name);

        // A stable hash (CRC-32 of the UTF-8 name), remembered so Play(hash) can record the name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            int h = (int)~crc;
            lock (names) names[h] = name;
            return h;
        }
    }
}
