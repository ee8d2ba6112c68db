// Stand-in: UnityEngine.SceneManagement. Szenen werden nicht geschrieben: der Host legt per EngineHost.DefineScene fest,
// was eine Szene enthält; Laden baut diesen Inhalt, Entladen zerstört ihre Objekte.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        internal void Finish() { progress = 1f; isDone = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string Name;
        public bool Loaded;
    }

    public struct Scene
    {
        internal readonly SceneData Data;
        internal Scene(SceneData data) { Data = data; }
        public string name => Data?.Name;
        public bool isLoaded => Data != null && Data.Loaded;
        public bool IsValid() => Data != null && Data.Loaded;
        internal GameObject[] GetRootGameObjects()
        {
            var d = Data;
            return EngineHost.SceneObjects().Where(g => g.transform.parent == null && g._scene == d).ToArray();
        }
    }

    public static class SceneManager
    {
        private static readonly List<SceneData> _scenes = new List<SceneData>();
        private static readonly List<(AsyncOperation op, Action run)> _ops = new List<(AsyncOperation, Action)>();
        private static SceneData _active;
        private static SceneData _building;
        internal static SceneData DontDestroyScene;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Die Szene, in der neue GameObjects landen: die gerade aufgebaute, sonst die aktive.</summary>
        internal static SceneData CreationScene => _building ?? _active;
        /// <summary>Während eine Szene aufgebaut wird, warten Awake/OnEnable bis ihr Inhalt vollständig ist.</summary>
        internal static bool Building => _building != null;

        internal static void ResetAll()
        {
            _scenes.Clear(); _ops.Clear(); _building = null;
            sceneLoaded = null;
            DontDestroyScene = new SceneData { Name = "DontDestroyOnLoad", Loaded = true };
            _active = new SceneData { Name = "Boot", Loaded = true };
            _scenes.Add(_active);
        }

        public static int sceneCount => _scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(_scenes[index]);
        public static Scene GetActiveScene() => new Scene(_active);
        public static Scene GetSceneByName(string name)
        {
            if (name == DontDestroyScene.Name) return new Scene(DontDestroyScene);
            return new Scene(_scenes.FirstOrDefault(s => s.Name == name));
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || scene.Data == DontDestroyScene) return false;
            _active = scene.Data;
            return true;
        }

        /// <summary>
        /// In this stub the scene loads synchronously inside the call and the method is not public;
        /// Unity's public SceneManager.LoadScene completes the load in the next frame.
        /// </summary>
        internal static void LoadScene(string name, LoadSceneMode mode)
        {
            if (!EngineHost.SceneDefinitions.ContainsKey(name)) { NotInBuild(name); return; }
            DoLoad(name, mode);
        }

        public static AsyncOperation LoadSceneAsync(string name) => LoadSceneAsync(name, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            if (!EngineHost.SceneDefinitions.ContainsKey(name)) { NotInBuild(name); return null; }
            var op = new AsyncOperation();
            _ops.Add((op, () => { DoLoad(name, mode); op.Finish(); }));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string name)
        {
            var data = GetSceneByName(name).Data;
            if (data == null || !data.Loaded || !_scenes.Contains(data) || _scenes.Count(s => s.Loaded) <= 1)
            {
                Debug.LogWarning($"Unloading the last loaded scene {name} is not supported");
                return null;
            }
            var op = new AsyncOperation();
            _ops.Add((op, () => { Unload(data); op.Finish(); }));
            return op;
        }

        /// <summary>Wird einmal pro Frame vom Host aufgerufen: führt fällige Lade-/Entlade-Operationen aus.</summary>
        internal static void ProcessOperations()
        {
            foreach (var item in _ops.ToList())
            {
                if (!item.op.allowSceneActivation) { item.op.progress = 0.9f; continue; }
                _ops.Remove(item);
                item.run();
            }
        }

        private static void NotInBuild(string name) =>
            Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");

        private static void DoLoad(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in _scenes.ToList()) Unload(s);
            var data = new SceneData { Name = name, Loaded = true };
            _scenes.Add(data);
            if (mode == LoadSceneMode.Single || _active == null || !_active.Loaded) _active = data;
            var prev = _building;
            _building = data;
            try { EngineHost.Guard(EngineHost.SceneDefinitions[name]); }
            finally { _building = prev; }
            foreach (var root in new Scene(data).GetRootGameObjects()) EngineHost.Activate(root);
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        private static void Unload(SceneData data)
        {
            foreach (var root in new Scene(data).GetRootGameObjects()) EngineHost.DestroyNow(root);
            data.Loaded = false;
            _scenes.Remove(data);
            if (_active == data) _active = _scenes.FirstOrDefault();
        }
    }
}
