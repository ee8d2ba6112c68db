using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using BrasaVia.Interstellar;
using BrasaVia.Managers;

namespace BrasaVia.Core
{
    /// <summary>
    /// Zentraler Szenenlader — koordiniert Spielszenen-Transitions mit Loading-Bildschirm.
    ///
    /// Architektur:
    ///   PersistentUI.unity (Boot, additiv geladen)
    ///   ├── PersistentCamera  → DontDestroyOnLoad
    ///   ├── EventSystem       → DontDestroyOnLoad  
    ///   └── LoadingScreenUI   → Canvas (nur während Load sichtbar)
    ///
    /// Spielszenen (additiv geladen/entladen):
    ///   Login.unity, Hangar.unity, Game.unity, AlphaPrime.unity, ...
    ///
    /// UnityEvents: "SceneName" als String (ASCII, kein umlaut!)
    ///   Login | Hangar | Game | TutorialSektor | AlphaPrime
    /// </summary>
    public static class SceneLoader
    {
        // ─── Szenennamen ──────────────────────────────────────────────────────
        public const string Boot      = "Boot";
        /// <summary>
        /// These strings must match scene names in the build settings exactly, since they are
        /// passed straight to SceneManager.
        /// </summary>
        public const string Login     = "Login";
        public const string Tutorial  = "TutorialSektor";
        public const string Hangar    = "Hangar";
        public const string Game      = "Game";
        // AlphaPrime wird über SceneLoader.LoadSector("alpha-prime") erreicht

        // ─── Sektor → Szenen-Mapping ──────────────────────────────────────────
        // Sektoren mit eigener Unity-Szene: Sektorkey → Szenenname
        // Sektoren ohne eigene Szene: GameScene + SectorOrchestrator (prozedural)
        private static readonly Dictionary<string, string> _sectorSceneMap =
            new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            { "tutorial",      Tutorial },       // TutorialSektor.unity
            { "alpha-prime",   "AlphaPrime" },   // AlphaPrime.unity
        };

        // ─── Persistent Scenes (nie entladen) ─────────────────────────────────
        internal static readonly HashSet<string> PersistentScenes =
            new HashSet<string>(System.StringComparer.OrdinalIgnoreCase) { "PersistentUI" };

        // ─── Szenen-spezifische UI-Szenen ────────────────────────────────────
        // Welche UI-Szene gehört zu welcher Spielszene?
        internal static readonly Dictionary<string, string> GameplayUIMap = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            { Tutorial, "TutorialUI" },
            { "MainMenu", "MainMenuUI" },
        };

        /// <summary>
        /// Shared by Load and LoadAsync; while true, both return at once, so a second request
        /// during a load is dropped, not queued.
        /// </summary>
        private static bool _isLoading = false;

        /// <summary>True wenn gerade eine Szene geladen wird.</summary>
        public static bool IsLoading => _isLoading;

        // ──────────────────────────────────────────────────────────────────────
        // SEKTOR-LADE-API
        // ──────────────────────────────────────────────────────────────────────

        /// <summary>
        /// Lädt einen Sektor-Szene nach Sektorkey.
        /// Wenn der Sektor eine eigene Unity-Szene hat → dorthin laden.
        /// Sonst → GameScene laden (macht SectorLoader → SectorOrchestrator).
        /// </summary>
        public static void LoadSector(string sectorKey)
        {
            // Null, empty and unknown keys all fall through to the procedural Game scene.
            if (!string.IsNullOrEmpty(sectorKey) &&
                _sectorSceneMap.TryGetValue(sectorKey, out string sceneName))
            {
                Debug.Log($"[SceneLoader] Sektor '{sectorKey}' → Custom-Szene '{sceneName}'");
                Load(sceneName);
            }
            else
            {
                Debug.Log($"[SceneLoader] Sektor '{sectorKey}' → Game (prozedural)");
                Load(Game);
            }
        }

        /// <summary>Registriert einen neuen Sektor-Szenenmap-Eintrag zur Laufzeit.</summary>
        public static void RegisterSectorScene(string sectorKey, string sceneName)
        {
            // The indexer overwrites an existing key, so re-registering a sector replaces its
            // scene; keys compare case-insensitively.
            _sectorSceneMap[sectorKey] = sceneName;
        }

        /// <summary>
        /// Lädt eine neue Spielszene mit Loading-Bildschirm.
        /// Wird synchron gestartet — tatsächliches Laden per Coroutine.
        /// </summary>
        public static void Load(string sceneName)
        {
            if (_isLoading)
            {
                return;
            }
            // The flag is set before the helper exists and is reset by the helper once the new
            // scene is active.
            _isLoading = true;

            // Kein Coroutine auf statischer Klasse möglich —
            // stattdessen einen versteckten MonoBehaviour erstellen
            var helper = new GameObject("_SceneLoadHelper");
            var loader = helper.AddComponent<SceneLoadHelper>();
            loader.StartLoad(sceneName);
        }

        /// <summary>Lädt eine Szene asynchron (für Coroutine).</summary>
        public static IEnumerator LoadAsync(string sceneName)
        {
            // Unlike Load, this path replaces all scenes in single mode and loads no UI scene.
            if (_isLoading) yield break;
            _isLoading = true;

            // Position sichern vor Szenenwechsel
            if (StatTracker.Instance != null)
            {
                var saveTask = StatTracker.Instance.SavePositionNow();
                // The scene change waits for the save to finish; a faulted task also counts as
                // completed, so the load goes on.
                yield return new WaitUntil(() => saveTask.IsCompleted);
            }

            var op = SceneManager.LoadSceneAsync(sceneName);
            // With activation held back, progress stops at 0.9 until activation is allowed, which
            // is why the loop waits for 0.9 and not 1.
            op.allowSceneActivation = false;

            // Warte bis Szene geladen (0.9 = fast fertig)
            while (op.progress < 0.9f)
            {
                yield return null;
            }

            op.allowSceneActivation = true;
            // The flag is cleared right after activation is allowed, before the new scene has
            // actually become active.
            _isLoading = false;
        }

        internal static void ResetLoadingFlag() => _isLoading = false;
    }

    /// <summary>Hilfs-MonoBehaviour zum Starten der Coroutine auf statischer Klasse.</summary>
    internal class SceneLoadHelper : MonoBehaviour
    {
        public void StartLoad(string sceneName)
        {
            // Without this the helper would be unloaded along with its own scene before the
            // coroutine finishes.
            DontDestroyOnLoad(gameObject);
            StartCoroutine(DoLoad(sceneName));
        }

        private IEnumerator DoLoad(string sceneName)
        {
            // 0. Position sichern vor Szenenwechsel
            if (BrasaVia.Managers.StatTracker.Instance != null)
            {
                System.Threading.Tasks.Task saveTask = BrasaVia.Managers.StatTracker.Instance.SavePositionNow();
                yield return new WaitUntil(() => saveTask.IsCompleted);
            }

            // 1. Alle nicht-persistenten Szenen entladen
            var toUnload = new List<string>();
            // Names are collected first because unloading while iterating by index would shift
            // sceneCount and the indices.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var s = SceneManager.GetSceneAt(i);
                if (s.isLoaded && !SceneLoader.PersistentScenes.Contains(s.name))
                    toUnload.Add(s.name);
            }
            foreach (var name in toUnload)
            {
                var unloadOp = SceneManager.UnloadSceneAsync(name);
                // UnloadSceneAsync returns null when the scene cannot be unloaded, for example the
                // last loaded scene, so that case is skipped.
                if (unloadOp != null) yield return unloadOp;
            }

            // 2. Neue Spielszene laden (additiv) und aktiv machen, sobald sie geladen ist —
            //    vor Start ihrer Objekte, damit z.B. das Spielerschiff in ihr entsteht.
            void OnLoaded(Scene s, LoadSceneMode mode) { if (s.name == sceneName) SceneManager.SetActiveScene(s); }
            SceneManager.sceneLoaded += OnLoaded;
            var loadOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            yield return loadOp;
            SceneManager.sceneLoaded -= OnLoaded;

            // 3. Zugehörige GameplayUI laden
            if (SceneLoader.GameplayUIMap.TryGetValue(sceneName, out string uiScene))
            {
                var uiOp = SceneManager.LoadSceneAsync(uiScene, LoadSceneMode.Additive);
                yield return uiOp;
            }

            // 4. Active Scene sicherstellen
            var newScene = SceneManager.GetSceneByName(sceneName);
            // GetSceneByName returns an invalid scene if loading failed, and then the active scene
            // is left as it was.
            if (newScene.IsValid()) SceneManager.SetActiveScene(newScene);

            // The flag is reset before the sector trigger, so a load started from inside
            // TriggerSectorLoad is not dropped.
            SceneLoader.ResetLoadingFlag();

            // ⭐ Trigger SectorLoader.TriggerSectorLoad() — EINMALIG pro Szenen-Load!
            if (SectorLoader.Instance != null)
            {
                // Nur triggern wenn wir im LoadingSector-State sind
                if (GameStateManager.Instance?.CurrentState == GameStateManager.GameState.LoadingSector)
                {
                    Debug.Log($"[SceneLoadHelper] Szenen fertig — triggere SectorLoader.TriggerSectorLoad()");
                    SectorLoader.Instance.TriggerSectorLoad();
                }
            }

            Destroy(gameObject);
        }
    }
}
