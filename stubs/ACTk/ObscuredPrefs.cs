// Stand-in for Anti-Cheat Toolkit's ObscuredPrefs: the saved preferences, kept as they are in UnityEngine.PlayerPrefs
// (which the engine keeps in a file of the ZBM_DATA folder). A bool is kept as the int 1 or 0.

using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public static void SetInt(string key, int value)
        {
            // Stored as plain PlayerPrefs here, unlike ACTk, which encrypts key and value.
            PlayerPrefs.SetInt(key, value);
        }

        public static int GetInt(string key)
        {
            return PlayerPrefs.GetInt(key);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static string GetString(string key)
        {
            return PlayerPrefs.GetString(key);
        }

        public static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        public static bool GetBool(string key)
        {
            return PlayerPrefs.GetInt(key) != 0;
        }

        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }
    }
}
