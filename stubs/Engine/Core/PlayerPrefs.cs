// Stand-in: UnityEngine.PlayerPrefs, in einer JSON-Datei gehalten (Pfad: Umgebungsvariable UNITY_PLAYERPREFS_FILE,
// sonst persistentDataPath/playerprefs.json; EngineHost.Reset nimmt eine leere Datei im Temp-Ordner).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string _file;

        /// <summary>Datei, in der die Werte liegen; beim Setzen werden sie aus ihr gelesen.</summary>
        public static string FilePath
        {
            get => _file;
            set
            {
                _file = value;
                _values = File.Exists(value)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(value)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }
        }

        internal static void ResetAll()
        {
            var env = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_FILE");
            if (_file == null && !string.IsNullOrEmpty(env)) { FilePath = env; return; }
            _file = Path.Combine(Path.GetTempPath(), $"playerprefs-{Environment.ProcessId}.json");
            _values = new Dictionary<string, string>();
            File.Delete(_file);
        }

        /// <summary>
        /// Values are stored untyped, so GetInt on a key written by SetFloat(2f) yields 2, and
        /// GetString returns numbers as text; Unity returns the default when the stored type
        /// differs.
        /// </summary>
        public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => _values.TryGetValue(key, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
        public static void SetString(string key, string value) => _values[key] = value ?? "";
        public static void SetInt(string key, int value) => _values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => _values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
            File.WriteAllText(_file, JsonSerializer.Serialize(_values));
        }
    }
}
