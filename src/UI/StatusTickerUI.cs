/*
 * Scene singleton that shows queued messages one at a time as a single line of text scrolling from
 * right to left, colored by category, and fades the panel out after a stretch with no activity.
 * ShowEvent enqueues a message and stamps the time. Update starts the ScrollNext coroutine
 * whenever nothing is scrolling and the queue is not empty. Otherwise it starts FadeOut once
 * inactivityFadeDelay seconds have passed since the last event or the last finished scroll. The
 * _isScrolling and _isFadingOut flags, shared by Update and the coroutines, stop Update from
 * starting a second scroll or fade while one runs. All timing uses unscaled time, so the ticker
 * keeps moving while Time.timeScale is 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace BrasaVia.UI
{
    public class StatusTickerUI : MonoBehaviour
    {
        [Header("UI References")]
        [Tooltip("Text-Komponente für den scrollenden Ticker")]
        public TextMeshProUGUI tickerText;

        [Tooltip("Hintergrund-Panel (optional, für Fade)")]
        public CanvasGroup canvasGroup;

        [Header("Scroll-Einstellungen")]
        [Tooltip("Geschwindigkeit in Pixel/Sekunde für den Scroll nach links")]
        public float scrollSpeed = 80f;

        [Tooltip("Startposition X (rechter Rand, z.B. 1920)")]
        public float startX = 1920f;

        [Tooltip("Endposition X (linker Rand, z.B. -400 bei langem Text)")]
        public float endX = -400f;

        [Header("Fade-Einstellungen")]
        [Tooltip("Sekunden ohne neue Events bis Fade-out beginnt")]
        public float inactivityFadeDelay = 6f;

        [Tooltip("Dauer des Fade-out in Sekunden")]
        public float fadeDuration = 1.5f;

        [Header("Farben nach Kategorie")]
        public Color colorDefault = new Color(0.9f, 0.9f, 0.9f);
        public Color colorPvP = new Color(1f, 0.3f, 0.3f);
        public Color colorMining = new Color(1f, 0.85f, 0.2f);
        public Color colorOutpost = new Color(0.4f, 0.8f, 1f);
        public Color colorSystem = new Color(0.6f, 1f, 0.6f);

        public enum EventCategory
        {
            Default,
            PvP,
            Mining,
            Outpost,
            System
        }

        public static StatusTickerUI Instance { get; private set; }

        /// <summary>
        /// Pending messages in arrival order. ShowEvent adds to it, and only ScrollNext removes
        /// from it.
        /// </summary>
        private readonly Queue<(string message, EventCategory category)> _queue = new Queue<(string, EventCategory)>();
        private bool _isScrolling;
        /// <summary>
        /// A value of 0 means there is nothing to fade. Update's fade check requires a value above
        /// 0, and FadeOut resets it to 0.
        /// </summary>
        private float _lastEventTime;
        private bool _isFadingOut;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void Start()
        {
            // Starts hidden and empty, and the first ScrollNext fades the panel in. Without a
            // CanvasGroup, SetAlpha does nothing here or anywhere else.
            SetAlpha(0f);
            if (tickerText != null)
            {
                tickerText.text = "";
            }
        }

        private void Update()
        {
            // Check if we should start a new event
            if (!_isScrolling && _queue.Count > 0)
            {
                // Returning skips the fade check this frame. ScrollNext sets _isScrolling on its
                // first step, before StartCoroutine returns, so the next frame will not start a
                // second scroll.
                StartCoroutine(ScrollNext());
                return;
            }

            // Fade out after inactivity
            if (!_isScrolling && !_isFadingOut && _lastEventTime > 0f &&
                Time.unscaledTime - _lastEventTime > inactivityFadeDelay)
            {
                // With the defaults, a scroll that ends at 20 s leaves the panel visible until
                // more than 6 s have passed, and it then fades over 1.5 s.
                StartCoroutine(FadeOut());
            }
        }

        private void OnDestroy()
        {
            // Clears the static only if it still points here, so a destroyed duplicate does not
            // unset the live instance.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void ShowEvent(string message, EventCategory category = EventCategory.Default)
        {
            if (string.IsNullOrWhiteSpace(message))
                return;

            _queue.Enqueue((message, category));
            _lastEventTime = Time.unscaledTime;

            // If we're currently fading out, reactivate
            if (_isFadingOut)
            {
                // An incoming event cancels the fade. Stopping every coroutine on this component
                // ends FadeOut, the flags are reset and the panel returns to full alpha, and
                // Update then picks up the queued message.
                StopAllCoroutines();
                _isFadingOut = false;
                _isScrolling = false;
                SetAlpha(1f);
            }
        }

        // Convenience methods for specific event types
        public void ShowPvPEvent(string message) => ShowEvent(message, EventCategory.PvP);
        public void ShowMiningEvent(string message) => ShowEvent(message, EventCategory.Mining);
        public void ShowOutpostEvent(string message) => ShowEvent(message, EventCategory.Outpost);
        public void ShowSystemEvent(string message) => ShowEvent(message, EventCategory.System);

        private IEnumerator ScrollNext()
        {
            _isScrolling = true;

            // Update starts this coroutine only when the queue is not empty, so Dequeue always has
            // an item.
            var (message, category) = _queue.Dequeue();

            tickerText.text = message;
            tickerText.color = GetCategoryColor(category);

            // Fade in if needed
            if (canvasGroup != null && canvasGroup.alpha < 0.9f)
            {
                // Waiting on FadeIn delays positioning and scrolling until the panel is opaque.
                // When the panel is already mostly visible (alpha 0.9 or more) or there is no
                // CanvasGroup, alpha is set directly.
                yield return StartCoroutine(FadeIn());
            }
            else
            {
                SetAlpha(1f);
            }

            // Position text at right edge
            RectTransform rectTransform = tickerText.rectTransform;
            Vector2 pos = rectTransform.anchoredPosition;
            pos.x = startX;
            rectTransform.anchoredPosition = pos;

            // Scroll to left
            float targetX = endX - tickerText.preferredWidth;
            // targetX subtracts the text's preferred width so longer messages travel farther. For
            // example, with startX 1920, endX -400 and a 600-pixel message, targetX is -1000, and
            // the 2920-pixel run at 80 px/s takes about 36.5 s.
            while (pos.x > targetX)
            {
                pos.x -= scrollSpeed * Time.unscaledDeltaTime;
                rectTransform.anchoredPosition = pos;
                yield return null;
            }

            _isScrolling = false;
            // Restamping here makes the inactivity delay count from the end of the scroll rather
            // than from when the event arrived.
            _lastEventTime = Time.unscaledTime;
        }

        private IEnumerator FadeIn()
        {
            float elapsed = 0f;
            float startAlpha = canvasGroup != null ? canvasGroup.alpha : 0f;

            // Fades from the current alpha to 1 over a fixed 0.3 s.
            while (elapsed < 0.3f)
            {
                elapsed += Time.unscaledDeltaTime;
                SetAlpha(Mathf.Lerp(startAlpha, 1f, elapsed / 0.3f));
                yield return null;
            }

            SetAlpha(1f);
        }

        private IEnumerator FadeOut()
        {
            _isFadingOut = true;
            float elapsed = 0f;

            while (elapsed < fadeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                SetAlpha(Mathf.Lerp(1f, 0f, elapsed / fadeDuration));
                yield return null;
            }

            SetAlpha(0f);
            _isFadingOut = false;
            // Resetting _lastEventTime to 0 keeps Update from starting another fade until a new
            // event or scroll sets it again.
            _lastEventTime = 0f;

            // Clear text
            if (tickerText != null)
            {
                tickerText.text = "";
            }
        }

        private void SetAlpha(float alpha)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = alpha;
            }
        }

        /// <summary>
        /// Categories without their own color, including Default, fall back to colorDefault.
        /// </summary>
        private Color GetCategoryColor(EventCategory category)
        {
            switch (category)
            {
                case EventCategory.PvP:     return colorPvP;
                case EventCategory.Mining:  return colorMining;
                case EventCategory.Outpost: return colorOutpost;
                case EventCategory.System:  return colorSystem;
                default:                    return colorDefault;
            }
        }
    }
}
