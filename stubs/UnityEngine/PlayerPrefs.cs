// Stand-in for UnityEngine.PlayerPrefs: kept in a file, PlayerPrefs.txt, in Application.persistentDataPath,
// one "type key value" line each (value escaped), read on first use and written on Save and on quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Keeps every value in one dictionary, read from the file on first access and dropped by
    /// Reload so that the next access reads it again; Save rewrites the whole file as tab-separated
    /// lines. Unlike Unity, this stub has no HasKey, DeleteKey or DeleteAll.
    /// </summary>
    public static class PlayerPrefs {
        static Dictionary<string, object> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values {
            get {
                if (values == null) values = Read();
                return values;
            }
        }

        internal static void Reload() { values = null; }

        static Dictionary<string, object> Read() {
            var d = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return d;
            foreach (string line in File.ReadAllLines(FilePath)) {
                string[] p = line.Split(new[] { '\t' }, 3);
                if (p.Length < 3) continue;
                string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                if (p[0] == "int") d[key] = int.Parse(v, CultureInfo.InvariantCulture);
                else if (p[0] == "float") d[key] = float.Parse(v, CultureInfo.InvariantCulture);
                else d[key] = v;
            }
            return d;
        }

        public static void Save() {
            var lines = Values.Select(kv => (kv.Value is int ? "int" : kv.Value is float ? "float" : "string") + "\t" +
                Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
            File.WriteAllLines(FilePath, lines);
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }

        public static int GetInt(string key, int defaultValue = 0) {
            object v;
            return Values.TryGetValue(key, out v) && v is int i ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f) {
            object v;
            return Values.TryGetValue(key, out v) && v is float f ? f : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "") {
            object v;
            return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
        }
    }
}
