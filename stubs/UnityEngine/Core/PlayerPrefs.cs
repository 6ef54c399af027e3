// Stand-in for Unity's UnityEngine.PlayerPrefs (the engine is not rebuilt): values kept in memory, loaded from and
// saved (on Save) to a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static Dictionary<string, object> s_data;
        static readonly object s_lock = new object();
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, object> Data
        {
            get
            {
                if (s_data != null) return s_data;
                s_data = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var p in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)))
                            s_data[p.Key] = p.Value is long l ? (object)(int)l : p.Value is double d ? (object)(float)d : p.Value;
                }
                catch (System.Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
                return s_data;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (s_lock) return Data.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        }
        static void Set(string key, object value) { lock (s_lock) Data[key] = value; }

        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) { lock (s_lock) return Data.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_lock) Data.Remove(key); }
        public static void DeleteAll() { lock (s_lock) Data.Clear(); }
        public static void Save()
        {
            string json;
            lock (s_lock) json = JsonConvert.SerializeObject(Data, Formatting.Indented);
            File.WriteAllText(FilePath, json);
        }

        internal static void ResetMemory() { lock (s_lock) s_data = new Dictionary<string, object>(); }
    }
}
