// Stand-in: die Unity-Player-Schleife. Der Host (Beispiel oder Test) ruft Frame() einmal pro Frame auf:
// Zeit, Eingabe, Szenen-Operationen, Start, Update, Coroutinen, Invoke, Hauptthread-Kontext, LateUpdate, Zerstören.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<(Object obj, float time)> _pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly Dictionary<string, Action> SceneDefinitions = new Dictionary<string, Action>(StringComparer.Ordinal);
        private static readonly MainThreadContext _context = new MainThreadContext();

        /// <summary>
        /// The tag list is fixed here, whereas Unity reads the defined tags from the project's Tag
        /// Manager.
        /// </summary>
        internal static readonly string[] Tags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController", "Enemy", "Asteroid", "Station", "PlayerSpawn" };
        /// <summary>
        /// The layer names are a fixed array here, whereas Unity takes them from the project's
        /// layer settings.
        /// </summary>
        internal static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player", "Enemy", "Asteroid" };

        /// <summary>Alle Debug-Ausgaben dieses Laufs.</summary>
        public static readonly List<string> Logs = new List<string>();
        /// <summary>Schreibt Debug-Ausgaben zusätzlich auf die Konsole.</summary>
        public static bool EchoLogs { get; set; }
        public static bool QuitRequested { get; internal set; }

        static EngineHost() { Reset(); }

        /// <summary>Alles zurücksetzen: Objekte zerstören, Szenen leeren, Zeit 0, Eingabe los, PlayerPrefs leer.</summary>
        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            foreach (var go in _objects.ToList()) if (!go._destroyed && go.transform.parent == null) DestroyNow(go);
            _objects.Clear();
            _pendingDestroy.Clear();
            _context.Clear();
            SceneDefinitions.Clear();
            SceneManager.ResetAll();
            Time.ResetAll();
            InputSystem.InputState.ResetAll();
            PlayerPrefs.ResetAll();
            Logs.Clear();
            QuitRequested = false;
        }

        /// <summary>Legt fest, was eine Szene enthält: build läuft beim Laden, neue Objekte landen in ihr.</summary>
        public static void DefineScene(string name, Action build) => SceneDefinitions[name] = build ?? (() => { });

        /// <summary>Lädt eine Szene sofort additiv (baut ihren Inhalt).</summary>
        public static Scene LoadScene(string name) { SceneManager.LoadScene(name, LoadSceneMode.Additive); return SceneManager.GetSceneByName(name); }

        /// <summary>Ein Asset (Prefab): in keiner Szene, ohne Lebenszyklus; Instantiate kopiert es in die aktive Szene.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name, true) { IsAsset = true };
            return go;
        }

        public static void Frames(int n, float dt = 1f / 60f) { for (int i = 0; i < n; i++) Frame(dt); }

        public static bool RunUntil(Func<bool> cond, float timeoutSeconds = 10f, float dt = 1f / 60f)
        {
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!cond())
            {
                if (DateTime.UtcNow > end) return false;
                Frame(dt);
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Ein Frame der Player-Schleife.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            Time.Advance(dt);
            InputSystem.InputState.NewFrame();
            SceneManager.ProcessOperations();
            var behaviours = LiveBehaviours();
            foreach (var mb in behaviours)
                if (!mb._started && mb._awoken && mb.isActiveAndEnabled && !mb._destroyed) { mb._started = true; CallStart(mb); }
            // Unlike Unity, this loop never calls FixedUpdate and runs no physics step, so code in
            // FixedUpdate never runs here.
            foreach (var mb in behaviours) if (mb._started && mb.isActiveAndEnabled && !mb._destroyed) Call(mb, "Update");
            foreach (var mb in behaviours) RunCoroutines(mb);
            foreach (var mb in behaviours) RunInvokes(mb);
            _context.Pump();
            foreach (var mb in behaviours) if (mb._started && mb.isActiveAndEnabled && !mb._destroyed) Call(mb, "LateUpdate");
            ProcessDestroys();
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in _objects.ToList())
                if (go.activeInHierarchy)
                    foreach (var c in go.Components) if (c is MonoBehaviour mb && !mb._destroyed) list.Add(mb);
            return list;
        }

        private static void RunCoroutines(MonoBehaviour mb)
        {
            if (mb._destroyed || !mb.gameObject.activeInHierarchy) return;
            foreach (var co in mb._coroutines.ToList()) if (!co.Done && co.Ready()) co.Step();
            mb._coroutines.RemoveAll(c => c.Done);
        }

        private static void RunInvokes(MonoBehaviour mb)
        {
            if (mb._destroyed || !mb.isActiveAndEnabled) return;
            for (int i = 0; i < mb._invokes.Count; i++)
            {
                var inv = mb._invokes[i];
                if (Time.time < inv.time) continue;
                mb._invokes.RemoveAt(i); i--;
                var m = FindMethod(mb.GetType(), inv.method);
                if (m != null) Guard(() => m.Invoke(mb, null));
                if (mb._destroyed) return;
            }
        }

        // ─── Registrierung und Lebenszyklus ─────────────────────────────────
        internal static void Register(GameObject go) { _objects.Add(go); }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var go in _objects.ToList())
            {
                if (go._destroyed || go.transform.root.gameObject.IsAsset) continue;
                var s = go.transform.root.gameObject._scene;
                if (s != null && s.Loaded) yield return go;
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb) || !c.gameObject.activeInHierarchy || SceneManager.Building) return;
            Awaken(mb);
        }

        private static void Awaken(MonoBehaviour mb)
        {
            if (!mb._awoken) { mb._awoken = true; Call(mb, "Awake"); }
            if (!mb._destroyed && mb.isActiveAndEnabled && !mb._enabledCalled) { mb._enabledCalled = true; Call(mb, "OnEnable"); }
        }

        /// <summary>Ruft Awake/OnEnable für eine neu aktivierte Hierarchie auf (Instantiate, Szenenaufbau).</summary>
        internal static void Activate(GameObject root)
        {
            if (!root.activeInHierarchy) return;
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(false)) if (!mb._destroyed) Awaken(mb);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            var list = go.GetComponentsInChildren<MonoBehaviour>(true);
            if (nowActive) { foreach (var mb in list) if (mb.gameObject.activeInHierarchy && !mb._destroyed) Awaken(mb); }
            else
                foreach (var mb in list)
                {
                    mb.StopAllCoroutines();
                    Disable(mb);
                }
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool now)
        {
            if (now) Awaken(mb);
            else Disable(mb);
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb._enabledCalled) { mb._enabledCalled = false; Call(mb, "OnDisable"); }
        }

        internal static void ScheduleDestroy(Object obj, float time)
        {
            if (obj is GameObject g && g.IsAsset) { Debug.LogError("Destroying assets is not permitted."); return; }
            _pendingDestroy.Add((obj, time));
        }

        private static void ProcessDestroys()
        {
            var due = _pendingDestroy.Where(p => p.time <= Time.time).ToList();
            _pendingDestroy.RemoveAll(p => p.time <= Time.time);
            foreach (var (obj, _) in due) if (!obj._destroyed) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) ActiveChanged(go, false);
                    DestroyTree(go);
                    go.transform.SetParentRaw(null);
                    break;
                // Unity refuses to destroy a Transform and logs an error instead, while this stub
                // destroys the whole GameObject that owns it.
                case Transform _:
                    DestroyNow(((Component)obj).gameObject);
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        mb.StopAllCoroutines();
                        Disable(mb);
                        if (mb._awoken) Call(mb, "OnDestroy");
                    }
                    c._destroyed = true;
                    c.gameObject?.Components.Remove(c);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var ch in go.transform.Children.ToList()) DestroyTree(ch.gameObject);
            foreach (var c in go.Components.ToList())
                if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) { mb.StopAllCoroutines(); Call(mb, "OnDestroy"); }
            foreach (var c in go.Components) c._destroyed = true;
            go._destroyed = true;
            _objects.Remove(go);
        }

        /// <summary>Application.Quit: OnApplicationQuit an alle Skripte.</summary>
        internal static void Quit()
        {
            // Unlike Unity, which shuts the player down after OnApplicationQuit, this stub only
            // sets QuitRequested. All objects stay alive, and later frames keep running.
            QuitRequested = true;
            foreach (var mb in LiveBehaviours()) Call(mb, "OnApplicationQuit");
        }

        // ─── Aufrufe per Reflection ─────────────────────────────────────────
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            _methods[(type, name)] = m;
            return m;
        }

        private static void Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m != null) Guard(() => m.Invoke(mb, null));
        }

        internal static void CallIfPresent(object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            if (m != null) m.Invoke(target, null);
        }

        private static void CallStart(MonoBehaviour mb)
        {
            var m = FindMethod(mb.GetType(), "Start");
            if (m == null) return;
            Guard(() =>
            {
                var r = m.Invoke(mb, null);
                if (r is IEnumerator e) mb.StartCoroutine(e);
            });
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void CheckTag(string tag)
        {
            if (Array.IndexOf(Tags, tag) < 0) throw new UnityException($"Tag: {tag} is not defined.");
        }

        internal static void Log(string line)
        {
            Logs.Add(line);
            if (EchoLogs) Console.WriteLine(line);
        }

        /// <summary>Hauptthread-Kontext: Fortsetzungen von await laufen im nächsten Frame auf dem Spielthread.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public void Clear() => _queue.Clear();
            /// <summary>Führt aus, was vor diesem Aufruf gepostet wurde; Neues wartet auf den nächsten Frame.</summary>
            public void Pump()
            {
                for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--) Guard(() => item.Item1(item.Item2));
            }
        }
    }

    /// <summary>Eine laufende Coroutine mit Stapel verschachtelter IEnumerator.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private float _waitUntil;
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; _stack.Push(routine); }

        internal void Stop() { Done = true; _owner._coroutines.Remove(this); }

        internal bool Ready()
        {
            switch (_wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= _waitUntil;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= _waitUntil;
                case WaitUntil u: return u.Predicate();
                case Coroutine co: return co.Done;
                case AsyncOperation op: return op.isDone;
                // Unlike Unity, where WaitForEndOfFrame resumes at the end of the same frame, any
                // yield value not listed here resumes on the next frame's coroutine pass.
                default: return true;
            }
        }

        internal void Step()
        {
            while (!Done)
            {
                if (_stack.Count == 0) { Done = true; return; }
                var top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Done = true; return; }
                if (Done) return;
                if (!moved) { _stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                _wait = y;
                if (y is WaitForSeconds w) _waitUntil = Time.time + w.Seconds;
                else if (y is WaitForSecondsRealtime wr) _waitUntil = Time.unscaledTime + wr.Seconds;
                else if (y is WaitUntil u && u.Predicate()) { continue; }
                return;
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float Seconds; public WaitForSeconds(float seconds) { Seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal readonly float Seconds; public WaitForSecondsRealtime(float time) { Seconds = time; } }
    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> Predicate;
        public WaitUntil(Func<bool> predicate) { Predicate = predicate; }
    }
}
