// Stand-in: Time, Debug, Application, Screen, Cursor, QualitySettings, SystemInfo, Resources, Gizmos, LayerMask und
// die Inspector-Attribute von Unity für den Headless-Betrieb.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        internal static void ResetAll() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; timeScale = 1f; }
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Log(Convert.ToString(message));
        public static void LogWarning(object message) => EngineHost.Log("[Warning] " + message);
        public static void LogError(object message) => EngineHost.Log("[Error] " + message);
        public static void LogException(Exception e) => EngineHost.Log("[Exception] " + e);
    }

    public static class Application
    {
        /// <summary>Datenordner des Players (neben der ausführbaren Datei); UNITY_DATA_PATH legt ihn woanders hin.</summary>
        public static string dataPath { get; set; } = Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "Game_Data");
        public static string version { get; set; } = "0.0.0";
        public static string unityVersion => "6000.3.10f1";
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => EngineHost.Quit();
    }

    public struct RefreshRate { public double value { get; set; } }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution[] resolutions { get; set; } = { Make(1280, 720), Make(1600, 900), Make(1920, 1080) };
        private static Resolution Make(int w, int h) => new Resolution { width = w, height = h, refreshRateRatio = new RefreshRate { value = 60 } };
    }

    public enum CursorLockMode { None, Locked }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static string[] names { get; } = { "Low", "Medium", "High", "Ultra" };
        private static int _level = 2;
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index) => _level = Mathf.Clamp(index, 0, names.Length - 1);
        public static int vSyncCount { get; set; } = 1;
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    /// <summary>Resources: es gibt keine Assets, Load findet nichts.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 c, float r) { }
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => Array.IndexOf(EngineHost.Layers, name) is int i && i >= 0 && name != "" ? i : -1;
        public static string LayerToName(int layer) => layer >= 0 && layer < EngineHost.Layers.Length ? EngineHost.Layers[layer] : "";
        public static int GetMask(params string[] names)
        {
            int m = 0;
            foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    // ─── Attribute ──────────────────────────────────────────────────────────
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }
}
