/*
 * Shows the first few quests from the game session as instantiated entry prefabs. Update polls on
 * a timer and rebuilds the whole list each time instead of patching existing entries. Each poll
 * destroys every entry recorded in _questEntries and instantiates fresh ones, so that list is the
 * only record of what must be cleaned up. While enabled, the component also listens for mission
 * objective activations and forwards each objective's UI key and narrative text to the tutorial
 * highlighter, or clears the highlight when the key is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using BrasaVia.Core;
using static BrasaVia.Core.GameSession;

namespace BrasaVia.UI
{
    /// <summary>
    /// Quest-Tracker im BSGO-Style.
    /// Zeigt bis zu 3 aktive Quests mit Fortschrittsbalken.
    /// </summary>
    public class QuestTrackerUI : MonoBehaviour
    {
        /// <summary>
        /// Caps how many quests get entries; with 5 quests and the default of 3, only indices 0 to
        /// 2 are shown.
        /// </summary>
        [Header("Settings")]
        [Tooltip("Maximale Anzahl angezeigter Quests (BSGO = 1-3)")]
        public int maxVisibleQuests = 3;
        
        [Tooltip("Update-Frequenz in Sekunden")]
        public float updateInterval = 1f;
        
        [Header("UI References")]
        [Tooltip("Container für Quest-Entries (Vertical Layout Group)")]
        public Transform questContainer;
        
        [Tooltip("Prefab für einzelnen Quest-Eintrag")]
        public GameObject questEntryPrefab;
        
        /// <summary>
        /// Holds only the entries this tracker created; ClearQuests destroys exactly these, not
        /// other children of questContainer.
        /// </summary>
        private List<QuestEntry> _questEntries = new List<QuestEntry>();
        /// <summary>
        /// Starts at zero, so the first poll happens once Time.time reaches updateInterval.
        /// </summary>
        private float _lastUpdateTime;
        private int _lastQuestCount = -1;
        
        private void OnEnable()
        {
            // Subscribes only if the manager exists at enable time; this class has no later retry.
            if (MissionManager.Instance != null)
            {
                MissionManager.Instance.OnObjectiveActivated += OnObjectiveActivated;
            }
        }

        private void OnDisable()
        {
            if (MissionManager.Instance != null)
            {
                MissionManager.Instance.OnObjectiveActivated -= OnObjectiveActivated;
            }
        }

        private void OnObjectiveActivated(MissionManager.ObjectiveData objective)
        {
            // A null or empty ui_key clears any highlight; a null narrative text is passed on as
            // an empty string.
            if (!string.IsNullOrEmpty(objective.ui_key))
            {
                BrasaVia.Tutorial.TutorialUIHighlighter.Instance?.Highlight(objective.ui_key, objective.narrative_text ?? "");
            }
            else
            {
                BrasaVia.Tutorial.TutorialUIHighlighter.Instance?.ClearHighlight();
            }
        }
        
        private void Update()
        {
            // Frames that fall inside updateInterval since the last poll return here; with 1 s,
            // roughly one frame per second gets through.
            if (Time.time - _lastUpdateTime < updateInterval) return;
            _lastUpdateTime = Time.time;
            
            // Without a session the list is null, and UpdateQuests clears all entries.
            var quests = GameSession.Instance?.CurrentQuests;
            UpdateQuests(quests);
        }
        
        /// <summary>
        /// Aktualisiert die UI mit aktuellen Quests
        /// </summary>
        public void UpdateQuests(List<ActiveQuest> quests)
        {
            int questCount = quests?.Count ?? 0;
            _lastQuestCount = questCount;
            
            // Null and empty lists both clear every entry and return before GetRange is reached.
            if (quests == null || quests.Count == 0)
            {
                ClearQuests();
                return;
            }
            
            // Nur die ersten maxVisibleQuests Quests anzeigen
            var visibleQuests = quests.GetRange(0, Mathf.Min(quests.Count, maxVisibleQuests));

            // UI updaten
            ClearQuests();

            // Entries are instantiated in list order, so they appear in the container in the
            // session's quest order.
            for (int i = 0; i < visibleQuests.Count; i++)
            {
                CreateQuestEntry(visibleQuests[i]);
            }
        }
        
        private void CreateQuestEntry(ActiveQuest quest)
        {
            // Missing references log an error and create nothing, so the entry list stays
            // unchanged.
            if (questEntryPrefab == null || questContainer == null)
            {
                Debug.LogError("[QuestTrackerUI] questEntryPrefab oder questContainer nicht zugewiesen!");
                return;
            }
            
            var entryObj = Instantiate(questEntryPrefab, questContainer);
            var entry = entryObj.GetComponent<QuestEntry>();

            if (entry == null)
            {
                // Falls kein Component vorhanden, dynamisch hinzufügen
                entry = entryObj.AddComponent<QuestEntry>();
            }
            
            entry.Initialize(quest);
            // Recorded so the next ClearQuests destroys it.
            _questEntries.Add(entry);
        }
        
        private void ClearQuests()
        {
            foreach (var entry in _questEntries)
            {
                // Unity's == treats destroyed objects as null, so entries already destroyed
                // elsewhere are skipped.
                if (entry != null && entry.gameObject != null)
                {
                    Destroy(entry.gameObject);
                }
            }
            _questEntries.Clear();
        }
    }
}
