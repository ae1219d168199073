// Stand-in for UnityEngine.PlayerPrefs: string settings in memory, stored as a JSON dictionary in PlayerPrefs.json under the persistent data path.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object sLock = new object();
        static Dictionary<string, string> sValues;
        static string sLoadedFrom;

        static string FilePath { get { return Path.Combine(StandIn.PersistentDataPath, "PlayerPrefs.json"); } }

        // Loads the file on first use, and again when the persistent data path has changed.
        static Dictionary<string, string> Values
        {
            get
            {
                string file = FilePath;
                if (sValues == null || sLoadedFrom != file)
                {
                    sValues = File.Exists(file)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                    sLoadedFrom = file;
                }
                return sValues;
            }
        }

        public static bool HasKey(string key)
        {
            lock (sLock) return Values.ContainsKey(key);
        }

        public static string GetString(string key)
        {
            lock (sLock) return Values.TryGetValue(key, out string value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            lock (sLock)
            {
                Values[key] = value;
                Write();
            }
        }

        public static void DeleteKey(string key)
        {
            lock (sLock)
            {
                if (Values.Remove(key)) Write();
            }
        }

        public static void Save()
        {
            lock (sLock) Write();
        }

        static void Write()
        {
            var values = Values;
            Directory.CreateDirectory(StandIn.PersistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        /// <summary>Drops what is held in memory; the next use reads the file again.</summary>
        internal static void ForgetMemory()
        {
            lock (sLock)
            {
                sValues = null;
                sLoadedFrom = null;
            }
        }
    }
}
