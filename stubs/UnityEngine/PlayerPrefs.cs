// Stand-in for Unity's PlayerPrefs: typed int/string values saved to PlayerPrefs.txt in Engine.DataFolder on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // value: "i:" or "s:" then the text
        static Dictionary<string, string> values;
        static string file;

        static Dictionary<string, string> Values { get { if (values == null) Load(); return values; } }

        public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s:" + (value ?? "")); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Get(key, "i:", out string s) ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, "s:", out string s) ? s : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            Dictionary<string, string> all = Values;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in all)
                sb.Append(Escape(pair.Key, true)).Append('=').Append(Escape(pair.Value, false)).Append('\n');
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string temp = file + ".tmp";
            File.WriteAllText(temp, sb.ToString());
            File.Move(temp, file, true);
        }

        // Reads Engine.DataFolder/PlayerPrefs.txt (on first use and on Engine.Reset).
        internal static void Load()
        {
            values = new Dictionary<string, string>();
            file = Path.GetFullPath(Path.Combine(Engine.DataFolder, "PlayerPrefs.txt"));
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[Unescape(line.Substring(0, eq))] = Unescape(line.Substring(eq + 1));
            }
        }

        /// <summary>
        /// In this stub every set rewrites the whole file at once, unlike Unity, which keeps
        /// changes in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, string typed) { Values[key] = typed; Save(); }

        static bool Get(string key, string type, out string value)
        {
            value = null;
            if (!Values.TryGetValue(key, out string typed) || !typed.StartsWith(type, StringComparison.Ordinal)) return false;
            value = typed.Substring(2);
            return true;
        }

        static string Escape(string s, bool key)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '\\') sb.Append("\\\\");
                else if (c == '\n') sb.Append("\\n");
                else if (c == '\r') sb.Append("\\r");
                else if (c == '=' && key) sb.Append("\\e");
                else sb.Append(c);
            }
            return sb.ToString();
        }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'e' ? '=' : c);
            }
            return sb.ToString();
        }
    }
}
