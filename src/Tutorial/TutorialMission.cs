using BrasaVia.Core;
using BrasaVia.Enemys;
using BrasaVia.UI;
using BrasaVia.Utility;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BrasaVia.Tutorial
{
    /// <summary>
    /// Tutorial-Mission Controller — vollständig backend-gesteuert.
    ///
    /// Ablauf:
    ///   1. StartMission() startet InitFromBackend(), das aktive Missionen vom Backend
    ///      lädt und die Tutorial-Mission sucht.
    ///   2. Objectives werden nacheinander aktiviert und je nach
    ///      objective_type entsprechend präsentiert:
    ///        navigate_to → Wegpunkt erscheint, Spieler muss hinfliegen
    ///        kill_npc    → vorhandene Gegner vom target_type werden markiert
    ///        collect     → Asteroiden-Spawner wird aktiviert
    ///   3. Objective-Fortschritt wird via MissionManager.UpdateProgress() ans Backend gemeldet.
    ///   4. Nach Mission-Abschluss: Prüfung auf Folgemission → sonst FactionSelect.
    /// </summary>
    public class TutorialMission : MonoBehaviour
    {
        // ── Inspector ──────────────────────────────────────────────────────────

        [Header("Spieler")]
        [SerializeField] private MouseSteering player;

        [Header("Wegpunkte")]
        [SerializeField] private Transform beacon1;
        [SerializeField] private Transform beacon2;
        [SerializeField] private float beaconRadius = 30f;

        [Header("Drohnen")]
        [SerializeField] private GameObject dronePrefab;

        [Header("Asteroiden")]
        [SerializeField] private GameObject asteroidSpawnerGO;

        // ── State ──────────────────────────────────────────────────────────────

        private MissionManager.MissionData _tutorialMission;
        private MissionManager.ObjectiveData _currentObjective;
        private int _dronesAlive;
        private Coroutine _proximityCoroutine;

        public static TutorialMission Instance { get; private set; }

        // ── Unity-Lifecycle ────────────────────────────────────────────────────

        private void Awake() => Instance = this;

        private void Start()
        {
            // Kein Auto-Start — gestartet via StartMission()
            asteroidSpawnerGO?.SetActive(false);

            // Tutorial-Sektor setzen damit PlayerGalaxyPosition beim Backend-Laden
            // die korrekte Tutorial-Position status=1 bekommt (nicht Galaxie-Zentrum → status=0).
            // Tutorial-Sektor-Key MUSS exakt mit galaxy_sectors.sector_key in der DB übereinstimmen.
            if (GameSession.Instance != null)
                GameSession.Instance.CurrentSectorKey = "tutorial";
        }

        /// <summary>
        /// M-Taste öffnet/schließt die Minimap.
        /// </summary>
        private void Update()
        {
            // Map öffnen/schließen mit M (nur während Mission aktiv)
            if (_tutorialMission != null && Keyboard.current?.mKey.wasPressedThisFrame == true)
            {
                if (MapController.Instance != null)
                {
                    if (MapController.Instance.IsOpen)
                        MapController.Instance.Close();
                    else
                        MapController.Instance.Open();
                }
            }
        }

        /// <summary>
        /// Startet die Tutorial-Mission.
        /// </summary>
        public void StartMission()
        {
            StartCoroutine(InitFromBackend());
        }

        // ── Backend-Integration ────────────────────────────────────────────────

        /// <summary>
        /// Lädt aktive Missionen vom Backend und sucht die Tutorial-Mission anhand des Typs.
        ///
        /// DB-Anforderung: Die Tutorial-Mission in der Tabelle `missions` muss
        /// mission_type == "tutorial" haben.
        /// Falls keine passende Mission gefunden wird, wird eine Warnung ausgegeben und abgebrochen.
        /// </summary>
        private IEnumerator InitFromBackend()
        {
            // Without a MissionManager the tutorial never starts: no events are subscribed and no
            // objective is shown.
            if (MissionManager.Instance == null)
            {
                Debug.LogWarning("[TutorialMission] MissionManager nicht gefunden — Fallback auf Legacy-Modus.");
                yield break;
            }

            MissionManager.Instance.LoadActiveMissions();

            // Warte bis MissionManager die Daten geladen hat (max. 5 Sekunden)
            float waited = 0f;
            // Polls every frame for up to 5 seconds of scaled time; if nothing arrives, the search
            // below runs on whatever list exists, possibly null or empty.
            while (waited < 5f)
            {
                var missions = MissionManager.Instance.GetActiveMissions();
                if (missions != null && missions.Count > 0) break;
                waited += Time.deltaTime;
                yield return null;
            }

            var activeMissions = MissionManager.Instance.GetActiveMissions();

            // Tutorial-Mission anhand des mission_type identifizieren.
            // Die sector_key ist NICHT zuverlässig im Backend-Response (kann null sein) → nicht verwenden.
            _tutorialMission = activeMissions?.Find(m => m.mission_type == "tutorial");

            if (_tutorialMission == null)
            {
                string loadedTypes = activeMissions != null
                    ? string.Join(", ", activeMissions.Select(m => $"id={m.id} type='{m.mission_type}'"))
                    : "keine";
                Debug.LogWarning($"[TutorialMission] Keine Mission mit mission_type='tutorial' gefunden. " +
                                 $"Geladene Missionen: [{loadedTypes}]. Bitte mission_type in der DB auf 'tutorial' setzen.");
                yield break;
            }

            // Subscribed only after a tutorial mission is found, so a failed init leaves this
            // component inert rather than reacting to other missions.
            MissionManager.Instance.OnObjectiveActivated += OnObjectiveActivated;
            MissionManager.Instance.OnObjectiveCompleted += OnObjectiveCompleted;
            MissionManager.Instance.OnMissionCompleted += OnMissionCompleted;
            // Only this subscription survives OnMissionCompleted; it is removed solely in
            // OnDestroy, so the follow-up path must not add it again or the handler would run
            // twice.
            MissionManager.Instance.OnMissionsUpdated += RefreshTutorialMissionRef;

            // The current objective may already be active before the handlers were attached, so it
            // is replayed manually once.
            var objective = MissionManager.Instance.GetCurrentObjective();
            if (objective != null)
                OnObjectiveActivated(objective);

        }

        // ── Callbacks ──────────────────────────────────────────────────────────

        private void OnObjectiveActivated(MissionManager.ObjectiveData objective)
        {
            // Objectives from other missions also raise this event; only ids listed in the cached
            // tutorial mission are handled.
            if (_tutorialMission == null || objective == null) return;

            // Nur reagieren wenn Objective zur Tutorial-Mission gehört
            bool belongsToTutorial = _tutorialMission.objectives?.Any(o => o.id == objective.id) == true;
            if (!belongsToTutorial) return;

            _currentObjective = objective;

            Debug.Log($"[TutorialMission] Objective aktiv: [{objective.objective_type}] {objective.description}");

            // Laufenden Proximity-Check stoppen wenn neues Objective kommt
            if (_proximityCoroutine != null)
            {
                StopCoroutine(_proximityCoroutine);
                _proximityCoroutine = null;
            }

            // UI-Highlight falls konfiguriert
            if (!string.IsNullOrEmpty(objective.ui_key))
                TutorialUIHighlighter.Instance?.Highlight(objective.ui_key, objective.description);

            switch (objective.objective_type)
            {
                case "navigate_to":
                    var beacon = GetBeaconForObjective(objective);
                    // A navigate objective with no resolvable beacon shows no indicator and never
                    // reports progress, so it cannot complete from here.
                    if (beacon != null)
                    {
                        IndicatorManager.Instance?.AddBeaconIndicator(beacon.gameObject, Color.cyan);
                        _proximityCoroutine = StartCoroutine(CheckProximity(objective, beacon));
                    }
                    break;

                case "kill_npc":
                    MarkExistingEnemiesAsObjective(objective);
                    break;

                case "collect":
                    // The spawner stays inactive from Start until a collect objective appears, and
                    // is switched off again when it completes.
                    asteroidSpawnerGO?.SetActive(true);
                    if (asteroidSpawnerGO != null)
                        IndicatorManager.Instance?.AddObjectiveIndicator(asteroidSpawnerGO, new Color(1f, 0.6f, 0f));
                    break;
            }
        }

        private void OnObjectiveCompleted(MissionManager.ObjectiveData objective)
        {
            // As on activation, only objectives of the cached tutorial mission clear beacons, the
            // highlight or the spawner.
            if (_tutorialMission == null || objective == null) return;
            if (_tutorialMission.objectives?.Any(o => o.id == objective.id) != true) return;

            Debug.Log($"[TutorialMission] Objective abgeschlossen: {objective.description}");

            if (!string.IsNullOrEmpty(objective.ui_key))
                TutorialUIHighlighter.Instance?.ClearHighlight();

            switch (objective.objective_type)
            {
                case "navigate_to":
                    var beacon = GetBeaconForObjective(objective);
                    if (beacon != null)
                        IndicatorManager.Instance?.RemoveIndicator(beacon.gameObject);
                    break;

                case "collect":
                    asteroidSpawnerGO?.SetActive(false);
                    if (asteroidSpawnerGO != null)
                        IndicatorManager.Instance?.RemoveIndicator(asteroidSpawnerGO);
                    break;
            }
        }

        private void OnMissionCompleted(MissionManager.MissionData mission)
        {
            // Also true when both ids are null; comparing via ?. avoids a null check on either
            // side.
            if (mission?.id != _tutorialMission?.id) return;

            Debug.Log("[TutorialMission] Tutorial-Mission abgeschlossen — prüfe auf Folgemission.");

            // Alle Listener abmelden bevor weitere Missions geladen werden
            if (MissionManager.Instance != null)
            {
                MissionManager.Instance.OnObjectiveActivated -= OnObjectiveActivated;
                MissionManager.Instance.OnObjectiveCompleted -= OnObjectiveCompleted;
                MissionManager.Instance.OnMissionCompleted -= OnMissionCompleted;
            }

            // Tutorial-Controller über den Mission-Abschluss informieren
            TutorialController.Instance?.OnMissionComplete();

            // Nächste Tutorial-Mission laden bevor FactionSelect kommt
            StartCoroutine(ContinueOrShowFactionSelect());
        }

        /// <summary>
        /// Wartet kurz, lädt aktive Missionen neu und prüft ob eine Folgemission existiert.
        /// Wenn ja: weiter mit der Folgemission. Wenn nein: FactionSelect.
        /// </summary>
        private IEnumerator ContinueOrShowFactionSelect()
        {
            // Kurze Pause für visuellen Übergang
            yield return new WaitForSeconds(1.5f);

            // Listener registrieren und auf LoadCompleted warten
            bool refreshed = false;
            // Local delegate so the exact same instance can be unsubscribed after the wait.
            System.Action onMissionsUpdated = () => refreshed = true;
            if (MissionManager.Instance != null)
                MissionManager.Instance.OnMissionsUpdated += onMissionsUpdated;

            MissionManager.Instance?.LoadActiveMissions();

            float waited = 0f;
            // Stops on the first OnMissionsUpdated or after 5 seconds, whichever comes first;
            // after a timeout the stale list is searched.
            while (!refreshed && waited < 5f)
            {
                waited += Time.deltaTime;
                yield return null;
            }

            if (MissionManager.Instance != null)
                MissionManager.Instance.OnMissionsUpdated -= onMissionsUpdated;

            // If the completed mission is still listed as active, it would be picked up again as
            // its own follow-up.
            var followUp = MissionManager.Instance?.GetActiveMissions()
                ?.Find(m => m.mission_type == "tutorial");

            if (followUp != null)
            {
                Debug.Log($"[TutorialMission] Folgemission: {followUp.name}");
                _tutorialMission = followUp;
                // MissionManager.Instance is known non-null here because followUp came from it.
                MissionManager.Instance.OnObjectiveActivated += OnObjectiveActivated;
                MissionManager.Instance.OnObjectiveCompleted += OnObjectiveCompleted;
                MissionManager.Instance.OnMissionCompleted += OnMissionCompleted;

                var objective = MissionManager.Instance.GetCurrentObjective();
                if (objective != null) OnObjectiveActivated(objective);
            }
            else
            {
                Debug.Log("[TutorialMission] Keine weitere Tutorial-Mission → FactionSelect.");
                // Input sperren, solange die Fraktionsauswahl angezeigt wird
                InputLock.Instance?.Lock();
                TutorialController.Instance?.OnFactionSelectRequested();
            }
        }

        public void OnDroneDestroyed(GameObject drone)
        {
            IndicatorManager.Instance?.RemoveIndicator(drone);
            // Clamped at zero so extra destroy calls cannot push progress past target_count.
            _dronesAlive = Mathf.Max(0, _dronesAlive - 1);

            // Fortschritt ans Backend melden
            if (_currentObjective?.objective_type == "kill_npc")
            {
                // Progress equals the number killed, e.g. target_count 5 with 2 alive reports 3;
                // it assumes _dronesAlive started at target_count.
                int newProgress = _currentObjective.target_count - _dronesAlive;
                MissionManager.Instance?.UpdateProgress(_tutorialMission.id, _currentObjective.id, newProgress);
            }
        }

        /// <summary>
        /// Item vom Spieler eingesammelt.
        /// Meldet den Fortschritt ans Backend.
        /// </summary>
        public void OnItemCollected(GameObject item)
        {
            IndicatorManager.Instance?.RemoveIndicator(item);

            if (_currentObjective?.objective_type == "collect")
            {
                // Based on the cached progress, so it only increases if the cached objective is
                // refreshed between pickups; two pickups before a refresh both report the same
                // value.
                int newProgress = _currentObjective.progress + 1;
                MissionManager.Instance?.UpdateProgress(_tutorialMission.id, _currentObjective.id, newProgress);
            }
        }

        public void OnFactionSelected()
        {
            TutorialController.Instance?.HideFactionSelect();
            InputLock.Instance?.Unlock();
        }

        // ── Hilfsmethoden ──────────────────────────────────────────────────────

        /// <summary>
        /// Falls der Spawner bereits Drohnen vor dem Talk-Step gespawnt hat:
        /// Sie werden hier nachträglich mit Indikator + Tod-Callback versehen,
        /// damit der kill_npc-Fortschritt korrekt läuft.
        /// </summary>
        private void MarkExistingEnemiesAsObjective(MissionManager.ObjectiveData objective)
        {
            if (string.IsNullOrEmpty(objective.target_type))
            {
                Debug.LogWarning("[TutorialMission] kill_npc Objective hat kein target_type — keine Drohnen markiert.");
                return;
            }

            var existingEnemies = FindObjectsByType<EnemyAI>(FindObjectsSortMode.None);
            // The count restarts on every call, but earlier OnDied handlers stay attached; the id
            // check inside limits their reporting to their own objective.
            _dronesAlive = 0;

            foreach (var enemy in existingEnemies)
            {
                // Enemies are matched by the display name in their config against target_type, not
                // by id or tag.
                if (enemy.config?.displayName != objective.target_type) continue;

                IndicatorManager.Instance?.AddDroneIndicator(enemy.gameObject);
                _dronesAlive++;

                // Capture für Closure
                var capturedAI  = enemy;
                var capturedObj = objective;

                // Subscribed and never removed; the handler holds this component and the objective
                // for as long as the enemy lives.
                enemy.OnDied += _ =>
                {
                    IndicatorManager.Instance?.RemoveIndicator(capturedAI.gameObject);
                    _dronesAlive = Mathf.Max(0, _dronesAlive - 1);

                    // Fortschritt ans Backend melden wenn dies noch das aktive Objective ist
                    if (_currentObjective?.id == capturedObj.id)
                    {
                        // Same formula as OnDroneDestroyed: killed so far equals target_count
                        // minus the drones still alive.
                        int newProgress = capturedObj.target_count - _dronesAlive;
                        MissionManager.Instance?.UpdateProgress(_tutorialMission.id, capturedObj.id, newProgress);
                    }
                };
            }

            Debug.Log($"[TutorialMission] kill_npc: {_dronesAlive} Drohnen vom Typ '{objective.target_type}' markiert.");
        }

        private void SpawnDrones(int count)
        {
            if (dronePrefab == null) return;

            _dronesAlive = 0;
            Vector3 basePosition = asteroidSpawnerGO != null
                ? asteroidSpawnerGO.transform.position
                : transform.position + Vector3.forward * 100f;

            for (int i = 0; i < count; i++)
            {
                // Alternates left and right with growing spacing: i=0 → -20, i=1 → +30, i=2 → -40,
                // all on the x axis.
                Vector3 offset = new Vector3((i % 2 == 0 ? -1 : 1) * (20f + i * 10f), 0, 0);
                var drone = Instantiate(dronePrefab, basePosition + offset, Quaternion.identity);
                IndicatorManager.Instance?.AddDroneIndicator(drone);
                _dronesAlive++;
            }
        }

        /// <summary>
        /// Prüft ob der Spieler nahe genug am Wegpunkt ist.
        /// Wird als Coroutine gestartet und beim Aktivieren eines neuen Objectives
        /// per StopCoroutine() beendet.
        ///
        /// Hinweis: Schwellen-Logik lebt lokal im Client — nur der finale
        /// Fortschritt wird via UpdateProgress() ans Backend gemeldet.
        /// </summary>
        private IEnumerator CheckProximity(MissionManager.ObjectiveData objective, Transform target)
        {
            // Falls back to a scene search when no player is wired in the inspector.
            if (player == null)
                player = FindFirstObjectByType<MouseSteering>();

            if (player == null)
            {
                Debug.LogWarning("[TutorialMission] CheckProximity: Kein Spieler gefunden.");
                yield break;
            }

            while (true)
            {
                float dist = Vector3.Distance(player.transform.position, target.position);
                // Strict comparison: with the default radius 30, a distance of exactly 30 does not
                // count.
                if (dist < beaconRadius)
                {
                    // Navigate objectives are reported as progress 1 only; the backend decides
                    // whether that completes them.
                    MissionManager.Instance?.UpdateProgress(_tutorialMission.id, objective.id, 1);
                    yield break; // Nach der Meldung nicht weiterlaufen
                }
                // Checked twice per second, so arrival may be reported up to 0.5 s late.
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Findet die Scene-Beacon-Instanz für ein Navigate-Objective.
        ///
        /// Vorrang:
        ///   1. spawn_ref_id gesetzt → Beacon-GameObject mit Name "waypoint_{spawn_ref_id}"
        ///      in der Szene suchen.
        ///   2. Fallback via step_order → Inspector-Transforms beacon1 / beacon2.
        /// </summary>
        private Transform GetBeaconForObjective(MissionManager.ObjectiveData objective)
        {
            // Values of zero or below mean no scene beacon is referenced.
            if (objective.spawn_ref_id > 0)
            {
                // Scene-Beacon anhand spawn_ref_id suchen
                Transform found = null;
                // GameObject.Find only returns active objects, so an inactive waypoint falls
                // through to the step_order fallback.
                var go = GameObject.Find($"waypoint_{objective.spawn_ref_id}");
                Debug.Log($"[TutorialMission] GetBeacon: spawn_ref_id={objective.spawn_ref_id} → " +
                          (go != null ? $"{go.name} @ {go.transform.position}" : "NICHT GEFUNDEN"));
                if (go != null) found = go.transform;

                if (found != null) return found;
                // Kein Scene-Beacon gefunden → Fallback auf step_order
            }

            // Fallback: Position anhand Schritt-Reihenfolge aus Inspector
            var result = objective.step_order switch
            {
                1 => beacon1,
                2 => beacon2,
                _ => null
            };
            Debug.Log($"[TutorialMission] GetBeacon Fallback: step_order={objective.step_order} → {(result != null ? result.name : "NULL")}");
            return result;
        }

        /// <summary>
        /// Aktualisiert die gecachte Tutorial-Mission-Referenz wenn MissionManager
        /// neue Daten vom Backend lädt (z.B. nach Objective-Abschluss).
        /// </summary>
        private void RefreshTutorialMissionRef()
        {
            var refreshed = MissionManager.Instance?.GetActiveMissions()
                ?.Find(m => m.mission_type == "tutorial");
            // A null result keeps the old reference, so a failed or empty refresh never clears the
            // cached mission.
            if (refreshed != null)
                _tutorialMission = refreshed;
        }

        /// <summary>
        /// Covers the case where this object is destroyed while still subscribed, including the
        /// refresh handler.
        /// </summary>
        private void OnDestroy()
        {
            if (MissionManager.Instance != null)
            {
                MissionManager.Instance.OnObjectiveActivated -= OnObjectiveActivated;
                MissionManager.Instance.OnObjectiveCompleted -= OnObjectiveCompleted;
                MissionManager.Instance.OnMissionCompleted -= OnMissionCompleted;
                MissionManager.Instance.OnMissionsUpdated -= RefreshTutorialMissionRef;
            }
        }
    }
}
