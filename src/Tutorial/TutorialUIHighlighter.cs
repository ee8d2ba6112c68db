using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrasaVia.Tutorial
{
    /// <summary>
    /// UI-Highlight-System: Blendet ein halbtransparentes Overlay ein,
    /// zeigt einen Rahmen um das konfigurierte Element und
    /// einen Tooltip mit dem Objective.description.
    ///
    /// Elemente werden über einen Key (Objective.ui_key) gefunden —
    /// per Inspector-Liste oder zur Laufzeit via Register().
    /// </summary>
    public class TutorialUIHighlighter : MonoBehaviour
    {
        // ── Inspector ──────────────────────────────────────────────────────────

        [Header("Overlay")]
        [SerializeField] private CanvasGroup dimOverlay;    // voller-Bildschirm halbtransparentes Panel
        [SerializeField] private RectTransform highlightFrame; // Rahmen um das hervorgehobene Element
        [SerializeField] private GameObject tooltipPanel;
        [SerializeField] private TMP_Text tooltipText;

        [Header("Animation")]
        [SerializeField] private float fadeDuration = 0.25f;

        [Header("UI-Element Registrierungen")]
        [Tooltip("Key (z.B. 'health_bar') → RectTransform des UI-Elements das hervorgehoben werden soll")]
        [SerializeField] private List<UIElementEntry> registeredElements = new List<UIElementEntry>();

        // ── Datenstruktur ──────────────────────────────────────────────────────

        [Serializable]
        public class UIElementEntry
        {
            public string key = "";          // Referenz in Objective.ui_key
            public RectTransform target;     // Das hervorzuhebende UI-Element
        }

        // ── State ──────────────────────────────────────────────────────────────

        private Dictionary<string, RectTransform> _lookup = new Dictionary<string, RectTransform>();
        private Coroutine _fadeCoroutine;

        public static TutorialUIHighlighter Instance { get; private set; }

        // ── Unity-Lifecycle ────────────────────────────────────────────────────

        private void Awake()
        {
            // The last instance to wake overwrites the reference; there is no duplicate check,
            // unlike TutorialUI.
            Instance = this;

            // Lookup aus Inspector-Liste aufbauen
            foreach (var entry in registeredElements)
            {
                // Entries with an empty key or no target are skipped; on duplicate keys the later
                // entry wins.
                if (!string.IsNullOrEmpty(entry.key) && entry.target != null)
                    _lookup[entry.key] = entry.target;
            }

            // Overlay standardmäßig unsichtbar
            if (dimOverlay != null)
            {
                // Input is blocked only while the overlay is fading in or visible.
                dimOverlay.alpha = 0f;
                dimOverlay.interactable = false;
                dimOverlay.blocksRaycasts = false;
            }

            if (highlightFrame != null) highlightFrame.gameObject.SetActive(false);
            if (tooltipPanel != null) tooltipPanel.SetActive(false);
        }

        /// <summary>
        /// Öffnet den Highlight-Modus für ein UI-Element.
        /// uiKey: z.B. "health_bar" — muss registriert sein.
        /// text: Tooltip-Text (aus Objective.description).
        /// </summary>
        public void Highlight(string uiKey, string text)
        {
            // Tooltip setzen
            if (tooltipText != null) tooltipText.text = text;

            // Highlight-Frame für das Ziel-Element anzeigen
            // Ohne Rahmen bleibt es beim Tooltip und dem Overlay, wie im else-Zweig und in ClearHighlight.
            if (highlightFrame != null && !string.IsNullOrEmpty(uiKey) && _lookup.TryGetValue(uiKey, out var target))
            {
                highlightFrame.gameObject.SetActive(true);
                highlightFrame.position = target.position;
                // Adds 8 px padding per side, e.g. 200×40 becomes 216×56; this uses sizeDelta, so
                // it only matches targets whose size is not stretched by anchors.
                highlightFrame.sizeDelta = target.sizeDelta + new Vector2(16f, 16f);
            }
            else

            {
                // Kein bekanntes UI-Element → Frame ausblenden, Overlay bleibt erhalten
                if (highlightFrame != null) highlightFrame.gameObject.SetActive(false);
            }

            if (tooltipPanel != null) tooltipPanel.SetActive(true);

            // The overlay fades to 55 % opacity even when no frame was found.
            FadeOverlay(targetAlpha: 0.55f);
        }

        /// <summary>
        /// Schließt den Highlight-Modus.
        /// </summary>
        public void ClearHighlight()
        {
            // Frame and tooltip are hidden only after the fade finishes; a new Highlight during
            // the fade stops this coroutine, so the callback never runs.
            FadeOverlay(0f, () =>
            {
                if (highlightFrame != null) highlightFrame.gameObject.SetActive(false);
                if (tooltipPanel != null) tooltipPanel.SetActive(false);
            });
        }

        /// <summary>
        /// Registriert ein UI-Element zur Laufzeit (alternativ zur Inspector-Liste).
        /// </summary>
        public void Register(string key, RectTransform target)
        {
            _lookup[key] = target;
        }

        // ── Interner Fade ──────────────────────────────────────────────────────

        private void FadeOverlay(float targetAlpha, Action onComplete = null)
        {
            // Stopping the running fade also drops its onComplete, so an interrupted
            // ClearHighlight leaves the frame and tooltip as they are.
            if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = StartCoroutine(FadeCoroutine(targetAlpha, onComplete));
        }

        private IEnumerator FadeCoroutine(float target, Action onComplete)
        {
            // Without an overlay there is nothing to fade: onComplete runs at once, so
            // ClearHighlight still hides the frame and tooltip.
            if (dimOverlay == null) { onComplete?.Invoke(); yield break; }

            if (target > 0f)
            {
                // Raycasts are blocked before fading in, so clicks cannot reach elements behind a
                // half-visible overlay.
                dimOverlay.interactable  = true;
                dimOverlay.blocksRaycasts = true;
            }

            float start   = dimOverlay.alpha;
            float elapsed = 0f;

            while (elapsed < fadeDuration)
            {
                // Uses unscaled time so the fade still runs when the game is paused with timeScale
                // 0.
                elapsed += Time.unscaledDeltaTime;
                dimOverlay.alpha = Mathf.Lerp(start, target, elapsed / fadeDuration);
                yield return null;
            }

            // Sets the exact target because the last lerp step may overshoot or stop short.
            dimOverlay.alpha = target;

            if (target <= 0f)
            {
                dimOverlay.interactable  = false;
                dimOverlay.blocksRaycasts = false;
            }

            onComplete?.Invoke();
        }
    }
}
