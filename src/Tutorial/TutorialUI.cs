/*
 * Holds the tutorial canvas references wired in the Inspector and exposes them through a static
 * Instance. Its button handlers hold no logic of their own and forward clicks to
 * TutorialController, with Skip jumping straight to BeginMission.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrasaVia.Tutorial
{
    /// <summary>
    /// Steuert die UI-Panels des Tutorials.
    /// Alle UI-Referenzen werden im Inspector verkabelt.
    /// </summary>
    public class TutorialUI : MonoBehaviour
    {
        // ── Singleton ──────────────────────────────────────────────────────────────
        public static TutorialUI Instance { get; private set; }

        private void Awake()
        {
            // A second copy destroys its whole GameObject, not just this component, so the first
            // registered instance stays the one that Instance returns.
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
        }

        /// <summary>
        /// Clearing only when this is the registered instance keeps a destroyed duplicate from
        /// nulling the live singleton.
        /// </summary>
        private void OnDestroy() { if (Instance == this) Instance = null; }

        // ── Inspector-Referenzen ───────────────────────────────────────────────────

        [Header("Root Canvas")]
        [Tooltip("Root Canvas GameObject (Intro + FactionSelect Overlay)")]
        public GameObject tutorialCanvas;

        [Header("Intro UI")]
        public GameObject introPanel;
        public TMP_Text storyText;
        public TMP_Text pageIndicator;
        public Button nextButton;
        public Button skipButton;
        public CanvasGroup canvasGroup;

        [Header("Faction Select")]
        public GameObject factionPanel;

        // ── Button-Handler ─────────────────────────────────────────────────────────

        public void OnNextClicked() => TutorialController.Instance?.OnNext();

        /// <summary>
        /// Skip-Button im Intro: startet direkt die Mission.
        /// </summary>
        public void OnSkipClicked()         => TutorialController.Instance?.BeginMission();
    }
}
