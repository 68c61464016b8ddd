// Stand-in for UnityEngine.PlayerPrefs: the player's key/value settings, kept in
// <persistentDataPath>/PlayerPrefs.json (read on first use; Save writes it).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // key -> [kind ("int", "float", "string"), value]
        static Dictionary<string, string[]> values;
        static string loadedFrom;

        static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string[]> all
        {
            get
            {
                if (values == null || loadedFrom != file) {
                    loadedFrom = file;
                    values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) : new Dictionary<string, string[]>();
                }
                return values;
            }
        }

        static string Get(string key, string kind)
        {
            string[] entry;
            return all.TryGetValue(key, out entry) && entry[0] == kind ? entry[1] : null;
        }

        public static bool HasKey(string key) { return all.ContainsKey(key); }
        public static void DeleteKey(string key) { all.Remove(key); }
        public static void DeleteAll() { all.Clear(); }

        public static int GetInt(string key, int defaultValue = 0) { string v = Get(key, "int"); return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { string v = Get(key, "float"); return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Get(key, "string") ?? defaultValue; }

        public static void SetInt(string key, int value) { all[key] = new[] { "int", value.ToString(CultureInfo.InvariantCulture) }; }
        public static void SetFloat(string key, float value) { all[key] = new[] { "float", value.ToString("R", CultureInfo.InvariantCulture) }; }
        public static void SetString(string key, string value) { all[key] = new[] { "string", value ?? "" }; }

        /// <summary>
        /// Changes reach the file only when Save runs; Unity also writes them when the application
        /// quits.
        /// </summary>
        public static void Save() { File.WriteAllText(file, JsonSerializer.Serialize(all)); }
    }
}
