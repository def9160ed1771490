// Part of the plain engine stand-in: PlayerPrefs, kept in the file PlayerPrefs.txt in the stand-in's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static readonly object s_lock = new object();

        static string FilePath { get { return Path.Combine(Application.RootFolder, "PlayerPrefs.txt"); } }

        // one entry a line: type letter, tab, base64 key, tab, value (base64 for strings)
        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                var d = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        string key = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
                        switch (parts[0])
                        {
                            case "i": d[key] = int.Parse(parts[2], CultureInfo.InvariantCulture); break;
                            case "f": d[key] = float.Parse(parts[2], CultureInfo.InvariantCulture); break;
                            case "s": d[key] = Encoding.UTF8.GetString(Convert.FromBase64String(parts[2])); break;
                        }
                    }
                }
                return s_values = d;
            }
        }

        /// <summary>
        /// Every SetInt, SetFloat, SetString, DeleteKey and DeleteAll here rewrites the whole file
        /// at once. Unity keeps changes in memory and writes them to disk only on Save or when the
        /// application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            lock (s_lock) { Values[key] = value; Save(); }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_lock) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_lock) return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_lock) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static bool HasKey(string key) { lock (s_lock) return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { lock (s_lock) { if (Values.Remove(key)) Save(); } }

        public static void DeleteAll() { lock (s_lock) { Values.Clear(); Save(); } }

        public static void Save()
        {
            lock (s_lock)
            {
                if (s_values == null) return;
                var sb = new StringBuilder();
                foreach (var kv in s_values)
                {
                    string k = Convert.ToBase64String(Encoding.UTF8.GetBytes(kv.Key));
                    switch (kv.Value)
                    {
                        case int i: sb.Append("i\t").Append(k).Append('\t').Append(i.ToString(CultureInfo.InvariantCulture)).Append('\n'); break;
                        case float f: sb.Append("f\t").Append(k).Append('\t').Append(f.ToString("R", CultureInfo.InvariantCulture)).Append('\n'); break;
                        case string s: sb.Append("s\t").Append(k).Append('\t').Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(s))).Append('\n'); break;
                    }
                }
                File.WriteAllText(FilePath, sb.ToString());
            }
        }

        // the stand-in's Reset: read the file again on next use
        internal static void Unload() { lock (s_lock) s_values = null; }
    }
}
