/*
 * Builds a two-column quest browser with three list containers on the left (unfinished, all,
 * finished) and a detail area on the right for the selected quest. Refresh runs on enable and then
 * from Update every two seconds. It splits the session's quest list by IsCompleted, destroys every
 * existing row and creates new row GameObjects in code, each with its own layout and button
 * components. Clicking a row stores that quest as the selection, recolors the row backgrounds and
 * fills the detail fields. Because Refresh rebuilds every row, it reapplies the highlight and the
 * detail afterwards whenever a quest is selected. Every inspector reference is null-checked before
 * use.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using BrasaVia.Core;
using static BrasaVia.Core.GameSession;

namespace BrasaVia.UI
{
    /// <summary>
    /// Zweispaltig: Links = Quest-Liste (AKTIV / ALLE / ABGESCHLOSSEN), Rechts = Quest-Details.
    /// Einzig korrekter Hook: OnEnable → Refresh(), Update alle 2 s → Refresh(), Zeilen-Tap → Detail.
    /// Prefab-Referenzen via Inspektor: Container-Transforms, Detail-Panel, TMP-Felder.
    /// </summary>
    public class QuestsPanelController : MonoBehaviour
    {
        // ── Inspektor-Felder: Listen ──────────────────────────────────────

        [Header("Links: Quest-Listen Container")]
        [Tooltip("Parent-Transform für 'AKTIV'-Einträge")]
        public Transform activeQuestContainer;
        [Tooltip("Parent-Transform für 'ALLE'-Einträge")]
        public Transform allQuestContainer;
        [Tooltip("Parent-Transform für 'ABGESCHLOSSEN'-Einträge")]
        public Transform completedQuestContainer;

        [Header("Links: Zähler-Labels (optional)")]
        [Tooltip("TMP-Label das die Anzahl aktiver Quests anzeigt")]
        public TextMeshProUGUI activeCountText;
        [Tooltip("TMP-Label das die Gesamtanzahl aller Quests anzeigt")]
        public TextMeshProUGUI allCountText;
        [Tooltip("TMP-Label das die Anzahl abgeschlossener Quests anzeigt")]
        public TextMeshProUGUI completedCountText;

        [Header("Rechts: Detail-Panel")]
        [Tooltip("Das gesamte rechte Detail-Panel (wird bei keiner Auswahl ausgeblendet)")]
        public GameObject detailPanel;
        [Tooltip("Quest-Titel (groß, fett)")]
        public TextMeshProUGUI detailTitleText;
        [Tooltip("Quest-Beschreibung")]
        public TextMeshProUGUI detailDescriptionText;
        [Tooltip("Objectives-Liste als Rich-Text")]
        public TextMeshProUGUI detailObjectivesText;
        [Tooltip("Fortschritts-Slider (nur sichtbar wenn RequiredProgress > 0)")]
        public Slider detailProgressBar;
        [Tooltip("'3 / 10' Fortschritts-Text")]
        public TextMeshProUGUI detailProgressText;
        [Tooltip("Hinweis wenn keine Quest ausgewählt ist")]
        public TextMeshProUGUI emptyDetailHint;

        // ── Private Zustand ────────────────────────────────────────────────

        private const float REFRESH_INTERVAL = 2f;
        /// <summary>
        /// Overwritten by the Refresh in OnEnable before the first Update reads it.
        /// </summary>
        private float _lastRefresh = -999f;
        /// <summary>
        /// Kept across refreshes and compared with == against each row's quest to decide which rows
        /// are highlighted.
        /// </summary>
        private ActiveQuest _selectedQuest;

        // Zeilen-Buttons mit zugehöriger Quest (für die Auswahl-Hervorhebung)
        private readonly List<(Button btn, ActiveQuest quest)> _rowButtons = new();

        /// <summary>
        /// Dot color for the active and all lists; completed quests in the all list also get this
        /// dot, and only their title is dimmed.
        /// </summary>
        private static readonly Color C_ACTIVE_DOT    = new Color(0.25f, 0.75f, 0.35f, 1f);
        private static readonly Color C_COMPLETED_DOT = new Color(0.40f, 0.45f, 0.50f, 1f);
        /// <summary>
        /// Row backgrounds switch between these two in UpdateRowHighlights.
        /// </summary>
        private static readonly Color C_ROW_NORMAL    = new Color(0.08f, 0.10f, 0.15f, 0.80f);
        private static readonly Color C_ROW_SELECTED  = new Color(0.18f, 0.38f, 0.65f, 1.00f);
        private static readonly Color C_TEXT_PRI      = new Color(0.95f, 0.97f, 1.00f, 1f);
        private static readonly Color C_TEXT_SEC      = new Color(0.55f, 0.60f, 0.65f, 1f);
        private static readonly Color C_TEXT_ORANGE   = new Color(0.95f, 0.70f, 0.20f, 1f);

        // ====================================================================

        /// <summary>Einziger Refresh-Hook beim Öffnen – kein Lazy-Init, kein WaitForSeconds.</summary>
        private void OnEnable() => Refresh();

        private void Update()
        {
            // Polls every two seconds while the panel is enabled.
            if (Time.time - _lastRefresh > REFRESH_INTERVAL)
                Refresh();
        }

        // Komplettes Neu-Befüllen der drei Listen + ggf. Hervorhebung
        public void Refresh()
        {
            _lastRefresh = Time.time;
            // Without a session an empty list is used, so all three containers show their
            // placeholder and every counter reads (0).
            var all       = GameSession.Instance?.CurrentQuests ?? new List<ActiveQuest>();
            var active    = new List<ActiveQuest>();
            var completed = new List<ActiveQuest>();

            foreach (var q in all)
            {
                if (q.IsCompleted) completed.Add(q);
                else active.Add(q);
            }

            // Cleared before repopulating because PopulateContainer destroys the old rows, and
            // kept entries would point at destroyed buttons.
            _rowButtons.Clear();
            PopulateContainer(activeQuestContainer,    active,    activeCountText,    C_ACTIVE_DOT);
            // The all list is the session list itself, so every quest gets two rows and two button
            // entries: one here and one in its status list.
            PopulateContainer(allQuestContainer,        all,       allCountText,       C_ACTIVE_DOT);
            PopulateContainer(completedQuestContainer,  completed, completedCountText, C_COMPLETED_DOT);

            // Hervorhebung und Details erhalten falls aktuell eine Quest ausgewählt ist
            if (_selectedQuest != null)
            {
                // The selection survives a refresh: both new rows for the selected quest are
                // highlighted, and the detail is redrawn from the quest's current values.
                UpdateRowHighlights();
                ShowDetail(_selectedQuest);
            }
        }

        // ── Listen-Aufbau ─────────────────────────────────────────────────

        private void PopulateContainer(Transform container, List<ActiveQuest> quests,
                                       TextMeshProUGUI counter, Color dotColor)
        {
            // A missing container skips both the list and its counter. Otherwise the counter reads
            // (n) in both branches, for example (0) or (4).
            if (container == null) return;

            // Alle vorhandenen Zeilen entfernen
            foreach (Transform child in container)
                Destroy(child.gameObject);

            // Zähler aktualisieren
            if (counter != null)
                counter.text = quests.Count > 0 ? $"({quests.Count})" : "(0)";

            // Leer → Platzhalter-Zeile
            if (quests.Count == 0)
            {
                // An empty list gets a single dash row so the container is not blank.
                MakePlaceholderRow(container, "–");
                return;
            }

            // Destroy takes effect at the end of the frame, so the old children still exist during
            // this frame alongside the new rows.
            foreach (var quest in quests)
                MakeQuestRow(container, quest, dotColor);
        }

        /// <summary>
        /// Each row is a 36-high bar made of a background Image, a fixed 8-wide status dot and a
        /// title that takes the remaining width, with a Button that tints the background.
        /// </summary>
        private void MakeQuestRow(Transform parent, ActiveQuest quest, Color dotColor)
        {
            // ── GameObject + visueller Hintergrund ──
            var rowGO = new GameObject("Row_" + quest.MissionKey);
            // With worldPositionStays set to false, the row keeps its local values instead of
            // compensating for the parent's transform.
            rowGO.transform.SetParent(parent, false);

            // RectTransform muss so stehen bleiben – VerticalLayoutGroup braucht sie
            var rt = rowGO.AddComponent<RectTransform>();

            // This Image serves as both the row background and the button's target graphic, and
            // UpdateRowHighlights finds it with GetComponent on the row.
            var bg = rowGO.AddComponent<Image>();
            bg.color = C_ROW_NORMAL;

            // A preferred height of 36 and a flexible width of 1 let the parent layout stretch the
            // row to full width at a fixed height.
            var le = rowGO.AddComponent<LayoutElement>();
            le.preferredHeight = 36;
            le.flexibleWidth   = 1;

            // ── Horizontale Row: Dot + Titel ──
            var hlg = rowGO.AddComponent<HorizontalLayoutGroup>();
            // The padding is 8 left and right and 6 top and bottom, which leaves 24 units of
            // height for the dot and the title inside the 36-high row.
            hlg.padding          = new RectOffset(8, 8, 6, 6);
            hlg.spacing          = 8f;
            hlg.childControlWidth  = true;
            hlg.childControlHeight = true;
            // With force-expand off, only the title's flexibleWidth absorbs spare width, so the
            // dot stays at 8.
            hlg.childForceExpandWidth  = false;
            hlg.childForceExpandHeight = true;

            // Status-Punkt (8 breit)
            var dotGO = new GameObject("Dot");
            dotGO.transform.SetParent(rowGO.transform, false);
            var dotImg = dotGO.AddComponent<Image>();
            dotImg.color = dotColor;
            var dotLE = dotGO.AddComponent<LayoutElement>();
            dotLE.minWidth         = 8f;
            dotLE.preferredWidth   = 8f;
            dotLE.flexibleWidth    = 0f;

            // Titel
            var titleGO = new GameObject("Title");
            titleGO.transform.SetParent(rowGO.transform, false);
            var titleTMP = titleGO.AddComponent<TextMeshProUGUI>();
            titleTMP.text      = quest.Title;
            titleTMP.fontSize  = 13;
            // Completed quests get the grey secondary title color.
            titleTMP.color     = quest.IsCompleted ? C_TEXT_SEC : C_TEXT_PRI;
            titleTMP.fontStyle = FontStyles.Normal;
            // Long titles are cut off with an ellipsis instead of widening the row.
            titleTMP.overflowMode = TextOverflowModes.Ellipsis;
            var titleLE = titleGO.AddComponent<LayoutElement>();
            titleLE.flexibleWidth = 1;

            // ── Button auf der Row-GO ──
            var btn    = rowGO.AddComponent<Button>();
            var colors = btn.colors;
            // Der Button multipliziert die Farbe des Hintergrunds: Weiß lässt sie unverändert
            colors.normalColor      = Color.white;
            // The tint multiplies with the background color: hovering turns its 0.80 alpha into
            // about 0.056, and pressing turns it into 0.12.
            colors.highlightedColor = new Color(1f, 1f, 1f, 0.07f);
            colors.pressedColor     = new Color(1f, 1f, 1f, 0.15f);
            btn.colors = colors;
            // Only the background is tinted; the dot and title keep their colors.
            btn.targetGraphic = bg;

            // Lambda-capture via lokale Variable (C# closure)
            var capturedQuest = quest;
            // Each listener selects the quest its row was built for.
            btn.onClick.AddListener(() => SelectQuest(capturedQuest));

            // Recorded so UpdateRowHighlights can recolor this row.
            _rowButtons.Add((btn, quest));
        }

        private void MakePlaceholderRow(Transform parent, string text)
        {
            // Placeholder rows have no button and are never added to _rowButtons, so they are
            // never highlighted.
            var go  = new GameObject("Placeholder");
            go.transform.SetParent(parent, false);
            var tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text      = text;
            tmp.fontSize  = 12;
            tmp.color     = C_TEXT_SEC;
            tmp.alignment = TextAlignmentOptions.Center;
            var le        = go.AddComponent<LayoutElement>();
            le.preferredHeight = 28;
        }

        // ── Detail-Panel ──────────────────────────────────────────────────

        private void SelectQuest(ActiveQuest quest)
        {
            // Stores the quest object itself, which Refresh reuses to restore the highlight and
            // the detail.
            _selectedQuest = quest;
            UpdateRowHighlights();
            ShowDetail(quest);
        }

        private void UpdateRowHighlights()
        {
            foreach (var (btn, quest) in _rowButtons)
            {
                // Returns the row background; the dot's Image sits on a child object and is not
                // picked up.
                var img = btn.GetComponent<Image>();
                if (img != null)
                    img.color = quest == _selectedQuest ? C_ROW_SELECTED : C_ROW_NORMAL;
            }
        }

        /// <summary>
        /// Shows the panel and hides the empty hint. Nothing in this class reverses that, so the
        /// panel stays visible once a quest has been chosen.
        /// </summary>
        private void ShowDetail(ActiveQuest quest)
        {
            // Hint ausblenden, Panel einblenden
            if (emptyDetailHint != null) emptyDetailHint.gameObject.SetActive(false);
            if (detailPanel != null)     detailPanel.SetActive(true);

            if (detailTitleText != null)
                detailTitleText.text = quest.Title;

            if (detailDescriptionText != null)
                detailDescriptionText.text = quest.Description;

            // Objectives als Rich-Text ([OK] / ○)
            if (detailObjectivesText != null)
            {
                // Completed objectives appear green with [OK] and open ones grey with a circle,
                // one per line.
                if (quest.Objectives != null && quest.Objectives.Count > 0)
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (var obj in quest.Objectives)
                    {
                        if (obj.IsCompleted)
                            sb.AppendLine($"<color=#44FF44>[OK] {obj.Text}</color>");
                        else
                            sb.AppendLine($"<color=#AAAAAA>○  {obj.Text}</color>");
                    }
                    // TrimEnd removes the line break that AppendLine leaves after the last
                    // objective.
                    detailObjectivesText.text = sb.ToString().TrimEnd();
                }
                else
                {
                    // Fallback: Beschreibung als einziges Objective
                    detailObjectivesText.text = string.IsNullOrEmpty(quest.Description)
                        ? "Keine Aufgaben definiert."
                        : quest.Description;
                }
            }

            // Fortschritts-Bereich: nur zeigen wenn RequiredProgress > 0
            bool hasProgress = quest.RequiredProgress > 0;

            // A RequiredProgress of zero or less hides both the bar and the text, and also keeps
            // the division below from running with a zero divisor.
            if (detailProgressBar != null)
            {
                detailProgressBar.gameObject.SetActive(hasProgress);
                // Example: 3 of 10 gives a value of 0.3, while 12 of 10 clamps to 1 even though
                // the text still reads 12 / 10.
                if (hasProgress)
                    detailProgressBar.value = Mathf.Clamp01((float)quest.CurrentProgress / quest.RequiredProgress);
            }

            if (detailProgressText != null)
            {
                detailProgressText.gameObject.SetActive(hasProgress);
                if (hasProgress)
                    detailProgressText.text = $"{quest.CurrentProgress} / {quest.RequiredProgress}";
            }
        }
    }
}
