using System.Linq;
using System.Threading.Tasks;
using BrasaVia.Core;
using BrasaVia.Managers;
using BrasaVia.UI;
using UnityEngine;

namespace BrasaVia.Tutorial
{
    /// <summary>
    /// Steuert den Ablauf des Tutorials.
    ///
    /// Ablauf:
    ///   1. Start() lädt die Tutorial-Schritte vom Backend (TutorialStepList)
    ///      und zeigt sie Seite für Seite im Intro-Panel der TutorialUI.
    ///      ui_highlight-Schritte heben zusätzlich ihr UI-Element hervor (TutorialUIHighlighter).
    ///   2. Weiter auf der letzten Seite oder Überspringen → BeginMission():
    ///      Intro aus, Tutorial-HUD an, TutorialMission startet.
    ///   3. Mission abgeschlossen → OnMissionComplete() markiert das Tutorial in der Session.
    ///   4. Keine Folgemission → OnFactionSelectRequested() zeigt die Fraktionsauswahl.
    /// </summary>
    public class TutorialController : MonoBehaviour
    {
        public static TutorialController Instance { get; private set; }

        private TutorialStep[] _steps = System.Array.Empty<TutorialStep>();
        private int _pageIndex;
        private bool _highlightActive;
        private bool _missionStarted;

        // ── Unity-Lifecycle ────────────────────────────────────────────────────

        private void Awake() => Instance = this;

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        private async void Start()
        {
            var ui = TutorialUI.Instance;
            if (ui != null)
            {
                ui.tutorialCanvas?.SetActive(true);
                ui.introPanel?.SetActive(true);
                ui.factionPanel?.SetActive(false);
            }

            await LoadSteps();
            if (!_missionStarted) ShowPage(0);
        }

        // ── Public API ─────────────────────────────────────────────────────────

        /// <summary>Nächste Seite; nach der letzten Seite startet die Mission.</summary>
        public void OnNext()
        {
            if (_pageIndex + 1 < _steps.Length)
                ShowPage(_pageIndex + 1);
            else
                BeginMission();
        }

        /// <summary>Intro ausblenden, Tutorial-HUD einblenden und die Mission starten.</summary>
        public void BeginMission()
        {
            if (_missionStarted) return;
            _missionStarted = true;

            if (_highlightActive)
            {
                TutorialUIHighlighter.Instance?.ClearHighlight();
                _highlightActive = false;
            }

            TutorialUI.Instance?.introPanel?.SetActive(false);
            PersistentUIManager.Instance?.ShowTutorialHUD();
            TutorialMission.Instance?.StartMission();
            Debug.Log("[TutorialController] Intro beendet — Mission gestartet.");
        }

        /// <summary>Tutorial-Mission abgeschlossen: Tutorial in der Session als erledigt markieren.</summary>
        public void OnMissionComplete()
        {
            if (GameSession.Instance != null)
                GameSession.Instance.TutorialDone = true;
            Debug.Log("[TutorialController] Tutorial abgeschlossen.");
        }

        /// <summary>Fraktionsauswahl einblenden.</summary>
        public void OnFactionSelectRequested()
        {
            var ui = TutorialUI.Instance;
            if (ui == null) return;
            ui.tutorialCanvas?.SetActive(true);
            ui.factionPanel?.SetActive(true);
        }

        /// <summary>Fraktionsauswahl ausblenden.</summary>
        public void HideFactionSelect()
        {
            TutorialUI.Instance?.factionPanel?.SetActive(false);
        }

        // ── Intern ─────────────────────────────────────────────────────────────

        private void ShowPage(int index)
        {
            var ui = TutorialUI.Instance;
            if (ui == null || index >= _steps.Length) return;

            _pageIndex = index;
            var step = _steps[index];

            if (ui.storyText != null) ui.storyText.text = step.content;
            if (ui.pageIndicator != null) ui.pageIndicator.text = $"{index + 1} / {_steps.Length}";

            if (step.IsUIHighlight)
            {
                TutorialUIHighlighter.Instance?.Highlight(step.targetUI, step.content);
                _highlightActive = true;
            }
            else if (_highlightActive)
            {
                TutorialUIHighlighter.Instance?.ClearHighlight();
                _highlightActive = false;
            }
        }

        private async Task LoadSteps()
        {
            string json = await ServerManager.GetAsync("/api/tutorial/steps", "TutorialController");
            if (json == null) return;

            var data = JsonUtility.FromJson<TutorialStepList>(json);
            if (data?.steps != null) _steps = data.steps.OrderBy(s => s.stepOrder).ToArray();
            Debug.Log($"[TutorialController] {_steps.Length} Tutorial-Schritte geladen.");
        }
    }
}
