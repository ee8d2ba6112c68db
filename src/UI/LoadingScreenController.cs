/*
 * Drives a full-screen loading overlay from GameStateManager state changes. On each change,
 * GetLoadingConfig maps the new state to visibility, bar fill, status text and bar colour.
 * SetProgress applies these values, and a coroutine blends the colour over time, while Show and
 * Hide fade the CanvasGroup alpha. Ready fills the bar and schedules a delayed hide, which any
 * later state cancels; states outside the loading sequence hide the overlay at once. All animation
 * uses unscaled time, so the overlay still moves while Time.timeScale is zero.
 */
using System.Collections;
using BrasaVia.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrasaVia.UI
{
    public class LoadingScreenController : MonoBehaviour
    {
        [Header("UI Referenzen")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Image progressFill;
        [SerializeField] private TMP_Text statusText;
        [SerializeField] private TMP_Text subText;

        [Header("Balken-Farben pro Lade-Schritt")]
        [SerializeField] private Color colorBooting           = new(0.29f, 0,    0.51f);
        [SerializeField] private Color colorAuthenticating    = new(0.1f,  0.3f, 0.8f);
        [SerializeField] private Color colorLoadingSector     = new(0,     0.7f, 0.9f);
        [SerializeField] private Color colorSpawning          = new(0,     0.75f,0.55f);
        [SerializeField] private Color colorInitializing      = new(0.2f,  0.8f, 0.2f);
        [SerializeField] private Color colorReady             = new(0.6f,  1f,   0.4f);

        [Header("Timing")]
        [SerializeField] private float fadeDuration       = 0.3f;
        [SerializeField] private float colorLerpDuration  = 0.4f;
        [SerializeField] private float readyHoldTime      = 0.8f;

        /// <summary>
        /// One handle per kind lets a new request stop the running coroutine of that kind, so at
        /// most one fade, one colour blend and one pending hide run at a time.
        /// </summary>
        private Coroutine _fadeCoroutine;
        private Coroutine _colorCoroutine;
        private Coroutine _hideCoroutine;
        /// <summary>
        /// Holds the requested visibility, not the current alpha; it flips as soon as Show or Hide
        /// is called, before the fade finishes.
        /// </summary>
        private bool _visible;

        private void Awake()
        {
            // Starts hidden and non-blocking, so the overlay neither shows nor swallows clicks
            // until a loading state arrives.
            canvasGroup.alpha = 0f;
            canvasGroup.blocksRaycasts = false;
            _visible = false;

            if (progressFill != null)
            {
                progressFill.fillAmount = 0f;
                progressFill.color      = colorBooting;
            }

            var canvas = GetComponent<Canvas>();
            // This applies only if this object carries a Canvas; the high sorting order draws the
            // overlay above canvases with a lower order.
            if (canvas != null) canvas.sortingOrder = 9999;
        }

        private void OnEnable()
        {
            if (GameStateManager.Instance != null)
            {
                GameStateManager.Instance.OnStateChanged += OnStateChanged;
                // Replays the current state as both old and new, so an overlay enabled mid-load
                // shows the matching progress at once. If Instance is null at enable time, nothing
                // is subscribed and the overlay stays hidden.
                OnStateChanged(
                    GameStateManager.Instance.CurrentState,
                    GameStateManager.Instance.CurrentState);
            }
        }

        private void OnDisable()
        {
            if (GameStateManager.Instance != null)
                GameStateManager.Instance.OnStateChanged -= OnStateChanged;
        }

        private void OnStateChanged(
            GameStateManager.GameState oldState,
            GameStateManager.GameState newState)
        {
            var (show, progress, status, barColor) = GetLoadingConfig(newState);
            // A pending hide from an earlier Ready is cancelled by every later state.
            if (_hideCoroutine != null) { StopCoroutine(_hideCoroutine); _hideCoroutine = null; }

            if (show)
            {
                SetProgress(progress, status, barColor);
                UpdateSubText(newState);
                // Show runs only on the hidden-to-visible edge, so successive loading states do
                // not restart the fade-in.
                if (!_visible) Show();
                if (newState == GameStateManager.GameState.Ready)
                    _hideCoroutine = StartCoroutine(HideAfterDelay(readyHoldTime));
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Example: LoadingSector gives a 30% filled bar in colorLoadingSector. Any state not
        /// listed yields show = false, which makes OnStateChanged hide the overlay.
        /// </summary>
        private (bool show, float progress, string status, Color barColor) GetLoadingConfig(
            GameStateManager.GameState state) => state switch
        {
            GameStateManager.GameState.BootingCore =>
                (true, 0.05f, "Starte Spiel...",        colorBooting),
            GameStateManager.GameState.Authenticating =>
                (true, 0.15f, "Anmeldung läuft...",     colorAuthenticating),
            GameStateManager.GameState.LoadingSector =>
                (true, 0.30f, "Lade Sektor...",         colorLoadingSector),
            GameStateManager.GameState.SpawningObjects =>
                (true, 0.60f, "Baue Welt auf...",        colorSpawning),
            GameStateManager.GameState.InitializingSystems =>
                (true, 0.85f, "Initialisiere Systeme...", colorInitializing),
            GameStateManager.GameState.Ready =>
                (true, 1.0f,  "Bereit!",                 colorReady),
            _ => (false, 0f, "", Color.clear)
        };

        private void UpdateSubText(GameStateManager.GameState state)
        {
            if (subText == null) return;
            // Only the three states in which the sector is being built show the sector key; every
            // other state clears the line.
            subText.text = state switch
            {
                GameStateManager.GameState.LoadingSector      => GameStateManager.Instance?.CurrentSectorKey ?? "",
                GameStateManager.GameState.SpawningObjects     => GameStateManager.Instance?.CurrentSectorKey ?? "",
                GameStateManager.GameState.InitializingSystems => GameStateManager.Instance?.CurrentSectorKey ?? "",
                _ => ""
            };
        }

        /// <summary>
        /// The fill is set instantly and clamped to 0..1, so 1.2 becomes 1; only the colour
        /// animates, and a null colour leaves the current one as it is.
        /// </summary>
        public void SetProgress(float normalized, string status, Color? targetColor = null)
        {
            if (progressFill != null)
                progressFill.fillAmount = Mathf.Clamp01(normalized);

            if (statusText != null)
                statusText.text = status;

            if (targetColor.HasValue && progressFill != null)
            {
                if (_colorCoroutine != null) StopCoroutine(_colorCoroutine);
                // The blend starts from the current colour, so an interrupted blend continues from
                // where it stopped instead of jumping.
                _colorCoroutine = StartCoroutine(LerpColor(progressFill.color, targetColor.Value));
            }
        }

        private IEnumerator LerpColor(Color from, Color to)
        {
            float elapsed = 0f;
            while (elapsed < colorLerpDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                // With a 0.4 s duration and 0.1 s frames, t runs 0.25, 0.5, 0.75, 1; Color.Lerp
                // clamps t, and the assignment after the loop sets the exact target.
                progressFill.color = Color.Lerp(from, to, elapsed / colorLerpDuration);
                yield return null;
            }
            progressFill.color = to;
        }

        public void Show()
        {
            _visible = true;
            canvasGroup.blocksRaycasts = true;
            Fade(1f);
        }

        public void Hide()
        {
            _visible = false;
            canvasGroup.blocksRaycasts = false;
            Fade(0f);
        }

        private void Fade(float target)
        {
            if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = StartCoroutine(FadeCoroutine(target));
        }

        private IEnumerator FadeCoroutine(float target)
        {
            // Fading from the current alpha lets a reversed fade continue smoothly; if
            // fadeDuration is zero or less, the loop is skipped and alpha jumps to the target.
            float start   = canvasGroup.alpha;
            float elapsed = 0f;
            while (elapsed < fadeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                canvasGroup.alpha = Mathf.Lerp(start, target, elapsed / fadeDuration);
                yield return null;
            }
            canvasGroup.alpha = target;
        }

        private IEnumerator HideAfterDelay(float delay)
        {
            // A realtime wait, so the hold after Ready (0.8 s by default) runs out even while game
            // time is paused.
            yield return new WaitForSecondsRealtime(delay);
            Hide();
        }
    }
}
