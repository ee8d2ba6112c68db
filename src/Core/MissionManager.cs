using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaVia.Managers;
using UnityEngine;

namespace BrasaVia.Core
{
    /// <summary>
    /// Verwaltet die aktiven Missionen des Spielers (überlebt Szenenwechsel).
    ///
    /// Ablauf:
    ///   1. LoadActiveMissions() lädt die aktiven Missionen vom Backend.
    ///   2. UpdateProgress() meldet Objective-Fortschritt ans Backend und lädt danach neu.
    ///   3. Nach jedem Neuladen werden die Events aus dem ausgelöst, was sich geändert hat:
    ///        OnObjectiveCompleted → Objective hat target_count erreicht
    ///        OnMissionCompleted   → Mission ist nicht mehr aktiv (Backend hat sie abgeschlossen)
    ///        OnObjectiveActivated → das aktuelle Objective ist ein anderes geworden
    ///        OnMissionsUpdated    → immer zuletzt, nach jedem erfolgreichen Laden
    /// </summary>
    public class MissionManager : MonoBehaviour
    {
        public static MissionManager Instance { get; private set; }

        // ── Datenmodelle (Backend-Format) ──────────────────────────────────────

        [Serializable]
        public class MissionData
        {
            public int id;
            public string name = "";
            public string mission_type = "";     // z.B. "tutorial"
            public ObjectiveData[] objectives;
        }

        [Serializable]
        public class ObjectiveData
        {
            public int id;
            public string objective_type = "";   // "navigate_to" | "kill_npc" | "collect"
            public string description = "";
            public string narrative_text = "";
            public string ui_key = "";           // Key für TutorialUIHighlighter (leer = kein Highlight)
            public string target_type = "";      // kill_npc: Anzeigename der Gegner (AIBehaviorConfig.displayName)
            public int target_count;
            public int progress;
            public int spawn_ref_id;             // > 0: Szenen-Beacon "waypoint_{spawn_ref_id}"
            public int step_order;
        }

        [Serializable] private class MissionListResponse { public MissionData[] missions; }

        // ── Events ─────────────────────────────────────────────────────────────

        public event Action<ObjectiveData> OnObjectiveActivated;
        public event Action<ObjectiveData> OnObjectiveCompleted;
        public event Action<MissionData> OnMissionCompleted;
        public event Action OnMissionsUpdated;

        // ── State ──────────────────────────────────────────────────────────────

        private List<MissionData> _activeMissions = new List<MissionData>();

        // ── Unity-Lifecycle ────────────────────────────────────────────────────

        private void Awake()
        {
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        // ── Public API ─────────────────────────────────────────────────────────

        public List<MissionData> GetActiveMissions() => _activeMissions;

        /// <summary>
        /// Erstes offenes Objective (nach step_order) der ersten aktiven Mission, die noch eines hat.
        /// </summary>
        public ObjectiveData GetCurrentObjective()
        {
            foreach (var mission in _activeMissions)
            {
                var open = mission.objectives?
                    .OrderBy(o => o.step_order)
                    .FirstOrDefault(o => o.progress < o.target_count);
                if (open != null) return open;
            }
            return null;
        }

        /// <summary>Lädt die aktiven Missionen vom Backend und löst die Änderungs-Events aus.</summary>
        public async Task LoadActiveMissions()
        {
            string json = await ServerManager.GetAsync("/api/missions/active", "MissionManager");
            if (json == null) return;

            var data = JsonUtility.FromJson<MissionListResponse>(json);
            ApplyMissions(data?.missions != null ? new List<MissionData>(data.missions) : new List<MissionData>());
        }

        /// <summary>Meldet den Fortschritt eines Objectives ans Backend und lädt danach neu.</summary>
        public async Task UpdateProgress(int missionId, int objectiveId, int progress)
        {
            string body = $"{{\"missionId\":{missionId},\"objectiveId\":{objectiveId},\"progress\":{progress}}}";
            if (!await ServerManager.PostAsync(ServerManager.BaseUrl + "/api/missions/progress", GameSession.Instance?.Token ?? "", body))
            {
                Debug.LogWarning("[MissionManager] Fortschritt melden fehlgeschlagen.");
                return;
            }

            Debug.Log($"[MissionManager] Fortschritt gemeldet: Mission {missionId} / Objective {objectiveId} = {progress}");
            await LoadActiveMissions();
        }

        // ── Intern ─────────────────────────────────────────────────────────────

        /// <summary>
        /// Übernimmt die neu geladene Liste und vergleicht sie mit der alten.
        /// Bereits bekannte Objectives behalten ihre Instanz (nur progress wird übernommen),
        /// damit gecachte Referenzen (z.B. in TutorialMission) den aktuellen Fortschritt sehen.
        /// </summary>
        private void ApplyMissions(List<MissionData> loaded)
        {
            var previousObjective = GetCurrentObjective();
            var known = new Dictionary<int, ObjectiveData>();
            foreach (var mission in _activeMissions)
                foreach (var o in mission.objectives ?? Array.Empty<ObjectiveData>())
                    known[o.id] = o;

            var completedObjectives = new List<ObjectiveData>();
            foreach (var mission in loaded)
            {
                if (mission.objectives == null) continue;
                for (int i = 0; i < mission.objectives.Length; i++)
                {
                    if (!known.TryGetValue(mission.objectives[i].id, out var old)) continue;
                    bool wasDone = old.progress >= old.target_count;
                    old.progress = mission.objectives[i].progress;
                    mission.objectives[i] = old;
                    if (!wasDone && old.progress >= old.target_count) completedObjectives.Add(old);
                }
            }

            // Missionen, die nicht mehr aktiv geliefert werden, hat das Backend abgeschlossen:
            // ihre offenen Objectives gelten als erledigt.
            var completedMissions = _activeMissions.Where(m => !loaded.Any(n => n.id == m.id)).ToList();
            foreach (var mission in completedMissions)
                foreach (var o in mission.objectives ?? Array.Empty<ObjectiveData>())
                {
                    if (o.progress >= o.target_count) continue;
                    o.progress = o.target_count;
                    completedObjectives.Add(o);
                }

            _activeMissions = loaded;
            SyncQuests();
            var currentObjective = GetCurrentObjective();
            Debug.Log($"[MissionManager] {loaded.Count} aktive Missionen geladen. Aktuelles Objective: {currentObjective?.description ?? "keins"}");

            foreach (var o in completedObjectives)
                OnObjectiveCompleted?.Invoke(o);
            foreach (var mission in completedMissions)
                OnMissionCompleted?.Invoke(mission);
            if (currentObjective != null && currentObjective.id != previousObjective?.id)
                OnObjectiveActivated?.Invoke(currentObjective);
            OnMissionsUpdated?.Invoke();
        }

        /// <summary>
        /// Bringt GameSession.CurrentQuests in Gleichschritt mit den aktiven Missionen (wie das Backend beim Laden):
        /// je Mission ein Eintrag, Fortschritt = erledigte Objectives / Anzahl, Beschreibung des aktuellen Objectives.
        /// </summary>
        private void SyncQuests()
        {
            var quests = GameSession.Instance?.CurrentQuests;
            if (quests == null) return;

            quests.RemoveAll(q => !_activeMissions.Any(m => m.id == q.MissionId));
            foreach (var mission in _activeMissions)
            {
                var objectives = mission.objectives ?? Array.Empty<ObjectiveData>();
                var quest = quests.FirstOrDefault(q => q.MissionId == mission.id);
                if (quest == null) quests.Add(quest = new GameSession.ActiveQuest { MissionId = mission.id, Title = mission.name });
                quest.CurrentProgress  = objectives.Count(o => o.progress >= o.target_count);
                quest.RequiredProgress = objectives.Length;
                quest.Description      = objectives.OrderBy(o => o.step_order).FirstOrDefault(o => o.progress < o.target_count)?.description ?? "";
            }
        }

    }
}
