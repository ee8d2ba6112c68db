/*
 * Connects a throttle slider, a percentage label, a fill bar and up/down buttons to the
 * MouseSteering component found in the scene. Every frame, Update reads CurrentThrust and pushes
 * it into the slider, text and bar color, so the display follows thrust changes from any source.
 * User input goes the other way, through SetThrust. The short-lived _sliderDragging flag stops
 * Update from writing back into the slider right after the user has moved it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BrasaVia.UI
{
    /// <summary>
    /// Throttle-Slider für Schub-Kontrolle.
    /// Slider-position mappt Werte von 0-100%.
    /// Update throttle: MouseSteering.SetThrust() wird aufgerufen.
    /// </summary>
    public class ThrottleSliderUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Slider throttleSlider;
        [SerializeField] private TMP_Text throttlePercentText;
        [SerializeField] private Image throttleFillImage;
        [SerializeField] private Button throttleButtonUp;
        [SerializeField] private Button throttleButtonDown;
        
        [Header("Settings")]
        [SerializeField] private float throttleButtonStep = 0.1f;
        [SerializeField] private Color throttleColorLow = new Color(0.3f, 0.6f, 1f); // Cyan für niedrig
        [SerializeField] private Color throttleColorHigh = new Color(1f, 0.8f, 0.2f); // Gold für hoch
        [SerializeField] private bool allowSliderInput = true;

        private MouseSteering _playerShip;
        private bool _sliderDragging;

        private void Start()
        {
            // Finde MouseSteering
            _playerShip = FindFirstObjectByType<MouseSteering>();

            if (_playerShip == null)
            {
                Debug.LogWarning("[ThrottleSliderUI] Kein MouseSteering-Script gefunden!");
            }
            
            // Slider Event-Listener registrieren
            if (throttleSlider != null)
            {
                // With slider input disabled, the slider still shows the thrust but cannot be
                // moved, and no listener is registered.
                throttleSlider.interactable = allowSliderInput;
                
                if (allowSliderInput)
                {
                    throttleSlider.onValueChanged.AddListener(OnThrottleSliderChanged);
                }
            }
            
            // Button-Listener registrieren
            if (throttleButtonUp != null)
            {
                throttleButtonUp.onClick.AddListener(OnThrottleButtonUpClicked);
            }
            
            if (throttleButtonDown != null)
            {
                throttleButtonDown.onClick.AddListener(OnThrottleButtonDownClicked);
            }
        }

        private void Update()
        {
            if (_playerShip == null)
            {
                // Keeps searching every frame, including inactive objects, until a MouseSteering
                // appears. The return skips the display update on the frame it is found.
                _playerShip = Object.FindFirstObjectByType<MouseSteering>(FindObjectsInactive.Include);
                return;
            }

            // Sync Slider mit aktuellem CurrentThrust
            float currentThrust = _playerShip.CurrentThrust;
            
            if (throttleSlider != null && !_sliderDragging)
            {
                // SetValueWithoutNotify avoids firing onValueChanged, which would otherwise call
                // SetThrust again from this sync.
                throttleSlider.SetValueWithoutNotify(currentThrust);
            }
            
            // Update Text
            if (throttlePercentText != null)
            {
                // CurrentThrust is shown as a percentage of 0 to 1; for example, 0.456 displays as
                // 46%.
                throttlePercentText.text = $"{Mathf.RoundToInt(currentThrust * 100f)}%";
            }
            
            // Update Bar-Farbe (Gradient: cyan → gold)
            if (throttleFillImage != null)
            {
                // Color.Lerp clamps its factor, so thrust 0.5 gives the midpoint between the two
                // colors and out-of-range values stay at the ends.
                throttleFillImage.color = Color.Lerp(throttleColorLow, throttleColorHigh, currentThrust);
            }
        }

        /// <summary>
        /// Callback: Nutzer zieht Throttle-Slider.
        /// </summary>
        private void OnThrottleSliderChanged(float value)
        {
            if (_playerShip == null || !allowSliderInput)
                return;
            
            // Each change sets the flag and queues another ResetSliderDragging 0.1 s later.
            // Earlier queued calls are not cancelled, so the flag clears 0.1 s after each change
            // until the next change sets it again.
            _sliderDragging = true;
            _playerShip.SetThrust(value);
            
            // Reset Dragging-Flag nach kurzer Weile (damit SetValueWithoutNotify() nicht interferiert)
            Invoke(nameof(ResetSliderDragging), 0.1f);
        }

        /// <summary>
        /// Reset Dragging-Flag nach Slider-Interaktion.
        /// </summary>
        private void ResetSliderDragging()
        {
            _sliderDragging = false;
        }

        /// <summary>
        /// Throttle-Button up gedrückt: Schub erhöhen.
        /// </summary>
        private void OnThrottleButtonUpClicked()
        {
            if (_playerShip == null)
                return;
            
            // Clamped to the range 0 to 1; at 0.95 with the default step of 0.1, Up gives 1.0
            // rather than 1.05.
            float newThrust = Mathf.Clamp01(_playerShip.CurrentThrust + throttleButtonStep);
            _playerShip.SetThrust(newThrust);
        }

        /// <summary>
        /// Throttle-Button down gedrückt: Schub verringern.
        /// </summary>
        private void OnThrottleButtonDownClicked()
        {
            if (_playerShip == null)
                return;
            
            // Down clamps at 0 in the same way.
            float newThrust = Mathf.Clamp01(_playerShip.CurrentThrust - throttleButtonStep);
            _playerShip.SetThrust(newThrust);
        }
    }
}
