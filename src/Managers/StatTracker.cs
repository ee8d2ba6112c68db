/*
 * Keeps one scene-surviving tracker that counts kills, deaths and real playtime, and that saves
 * the session position to the backend. Position saves run on a fixed real-time interval, on
 * explicit request and at application quit. Each one first copies the ship transform into
 * GameSession through UpdatePositionInSession and then calls ServerManager.SaveAsync. The counters
 * live only in this object and are not part of the save body.
 */
using System.Collections;
using System.Threading.Tasks;
using BrasaVia.Core;
using UnityEngine;

namespace BrasaVia.Managers
{
    /// <summary>
    /// Persistenter Statistik-Tracker (überlebt Szenenwechsel).
    /// Trackt Kills, Deaths, Playtime und löst periodische Saves aus.
    ///
    /// Setup: Als GameObject "StatTracker" in Menu- UND Game-Scene setzen.
    /// Das Script ist DontDestroyOnLoad und akkumuliert über Szenen hinweg.
    /// </summary>
    public class StatTracker : MonoBehaviour
    {
        public static StatTracker Instance { get; private set; }

        [Header("Auto-Save")]
        [Tooltip("Intervall in Sekunden zwischen automatischen Positions-Saves")]
        [SerializeField] private float autoSaveInterval = 30f;

        public int   KillsTotal    { get; private set; }
        public int   KillsPvP      { get; private set; }
        public int   DeathsTotal   { get; private set; }
        public float PlaytimeSeconds { get; private set; }

        private bool _autoSaveRunning;

        private void Awake()
        {
            // A second tracker, such as one from the next scene, destroys its own GameObject and
            // leaves Instance pointing at the first. Its OnDestroy then does not clear Instance.
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void Start() => StartAutoSave();

        private void Update()
        {
            // Unscaled time keeps counting while timeScale is zero, so paused time adds to
            // playtime.
            PlaytimeSeconds += Time.unscaledDeltaTime;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        private void OnApplicationQuit()
        {
            // Letzter Sicherheitsspeicher beim Schließen.
            // UI-Szenen (Menu, Login) haben keinen PlayerShip → Session hat bereits
            // den letzten bekannten Punkt im RAM, kein Überschreiben nötig.
            if (GameSession.Instance != null && !string.IsNullOrEmpty(GameSession.Instance.Token))
            {
                UpdatePositionInSession();
                // Started without awaiting, because the quit callback cannot wait for it;
                // SaveAsync still requires a loaded session.
                _ = ServerManager.SaveAsync();
                Debug.Log("[StatTracker] Client schließt → Position gespeichert.");
            }
        }

        // ── Public API (von anderen Systemen aufrufbar) ──────────────────────

        public void StartAutoSave()
        {
            // The flag is set in the coroutine's first step, which runs inside StartCoroutine, so
            // a second call right after the first already returns here.
            if (_autoSaveRunning) return;
            StartCoroutine(AutoSaveLoop());
        }

        /// <summary>Manuelles Speichern (z.B. bei Dock am Stützpunkt).</summary>
        public async Task SavePositionNow()
        {
            UpdatePositionInSession();
            bool ok = await ServerManager.SaveAsync();
            if (ok) Debug.Log("[StatTracker] Position gespeichert.");
            else    Debug.LogWarning("[StatTracker] Save fehlgeschlagen (kein Token oder Server nicht erreichbar).");
        }

        /// <summary>Anbindung von Kills: Controller oder CombatSystem ruft hier rein.</summary>
        public void OnKill(bool isPvP = false)
        {
            KillsTotal++;
            // A PvP kill counts in both totals, so KillsPvP never exceeds KillsTotal.
            if (isPvP) KillsPvP++;
            Debug.Log($"[StatTracker] Kill registriert (PvP={isPvP}) | Total={KillsTotal}");
        }

        /// <summary>Anbindung von Deaths: CombatSystem ruft hier nach Spielerzerstörung auf.</summary>
        public void OnDeath()
        {
            DeathsTotal++;
            // The death position is copied into the session but not sent; the next auto-save or
            // manual save carries it.
            UpdatePositionInSession();
            Debug.Log($"[StatTracker] Tod registriert | Deaths={DeathsTotal}");
        }

        /// <summary>Anbindung von Credits-Gewinnen: Mining, Missionen, Kills.</summary>
        public void OnCreditsChanged(long delta)
        {
            // Negative deltas subtract. Nothing is saved here, and without a session the change is
            // dropped.
            if (GameSession.Instance != null)
                GameSession.Instance.Credits += delta;
        }

        // ── Coroutines ───────────────────────────────────────────────────────

        private IEnumerator AutoSaveLoop()
        {
            _autoSaveRunning = true;
            while (true)
            {
                // A realtime wait, so the interval also runs while the game is paused. With the
                // default 30 seconds, saves come about every 30 seconds plus the time the previous
                // save took.
                yield return new WaitForSecondsRealtime(autoSaveInterval);

                var gs = GameSession.Instance;
                // A missing session or token skips only this round; the loop keeps waiting for the
                // next interval.
                if (gs == null || string.IsNullOrEmpty(gs.Token)) continue;

                UpdatePositionInSession();
                var task = ServerManager.SaveAsync();
                // Waiting for completion keeps the loop's saves from overlapping, and reading
                // Result afterwards does not block.
                yield return new WaitUntil(() => task.IsCompleted);

                if (task.Result) Debug.Log("[StatTracker] Auto-Save OK.");
                else             Debug.LogWarning("[StatTracker] Auto-Save fehlgeschlagen.");
            }
        }

        // ── Intern ───────────────────────────────────────────────────────────

        private static void UpdatePositionInSession()
        {
            var gs     = GameSession.Instance;
            if (gs == null) return;

            // While docked, the stored position is kept, so a save does not replace it with the
            // ship's last transform.
            if (gs.IsDocked)
            {
                Debug.Log($"[StatTracker] Spieler gedockt an '{gs.DockedStationName}' → Position-Update übersprungen (bleibt gedockt).");
                return;
            }

            var player = PlayerSpawner.CurrentPlayerShip;
            // Skipped with a warning; SaveAsync then sends the previously stored position.
            if (player == null)
            {
                Debug.LogWarning("[StatTracker] Kein PlayerShip gefunden und nicht gedockt → Position-Update übersprungen.");
                return;
            }

            gs.LastPosition  = player.transform.position;
            // Only yaw is kept, in the 0 to 360 degree range that eulerAngles returns; pitch and
            // roll are dropped.
            gs.LastRotationY = player.transform.eulerAngles.y;
        }
    }
}
