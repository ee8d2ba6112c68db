/*
 * Polls GameSession.Instance at most once per updateInterval seconds and shows current and maximum
 * HP and energy as bar fills and "current / max" text, with the health bar tinted between the low
 * and full colours. Update only throttles and then delegates to UpdateDisplay, which does nothing
 * while no session exists. ForceUpdate refreshes at once without waiting for the interval. Every
 * UI reference is optional and is skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrasaVia.Core;

namespace BrasaVia.UI
{
    /// <summary>
    /// Gameplay-HUD: Health & Energy Bars unten links.
    /// Zeigt GameSession.CurrentHP und GameSession.CurrentEnergy an (live updates).
    /// 
    /// SETUP:
    /// 1. Erstelle 2 UI-Images (Filled): HealthBar + EnergyBar
    /// 2. Erstelle 2 TextMeshProUGUI: HealthText + EnergyText
    /// 3. Hänge dieses Script ans GameObject
    /// 4. Ziehe Images/Texts in Inspector-Slots
    /// </summary>
    public class HealthShieldBar : MonoBehaviour
    {
        [Header("UI References")]
        [Tooltip("Image-Komponente für Health-Bar (Fill Type = Filled)")]
        public Image healthFill;
        [Tooltip("Image-Komponente für Energy-Bar (Fill Type = Filled)")]
        public Image energyFill;

        [Tooltip("TextMeshPro für Health-Wert (z.B. '850 / 1000')")]
        public TextMeshProUGUI healthText;
        [Tooltip("TextMeshPro für Energy-Wert (z.B. '450 / 600')")]
        public TextMeshProUGUI energyText;

        [Header("Visual Settings")]
        [Tooltip("Farbe bei voller Health (Grün)")]
        public Color healthColorFull = new Color(0.2f, 0.8f, 0.2f);
        [Tooltip("Farbe bei niedriger Health (Rot)")]
        public Color healthColorLow = new Color(0.8f, 0.2f, 0.2f);
        [Tooltip("Schwellwert für 'niedrige Health' (Prozent)")]
        [Range(0f, 0.5f)]
        public float lowHealthThreshold = 0.25f;

        [Header("Update Settings")]
        [Tooltip("Update-Frequenz in Sekunden (0 = jedes Frame)")]
        public float updateInterval = 0.1f;

        /// <summary>
        /// This starts at 0, so with the default of 0.1 the first refresh happens once Time.time
        /// reaches 0.1. An interval of 0 refreshes every frame.
        /// </summary>
        private float _lastUpdateTime = 0f;

        void Update()
        {
            // Stagger updates for performance (optional)
            if (Time.time - _lastUpdateTime < updateInterval)
            {
                return;
            }

            _lastUpdateTime = Time.time;
            UpdateDisplay();
        }

        void UpdateDisplay()
        {
            var gameSession = GameSession.Instance;
            if (gameSession == null)
            {
                return;
            }

            // Get values from GameSession
            float healthPercent = gameSession.MaxHP > 0 ? gameSession.CurrentHP / gameSession.MaxHP : 0f;
            // As with health, a maximum of 0 or less yields 0 instead of dividing by it.
            float energyPercent = gameSession.MaxEnergy > 0 ? gameSession.CurrentEnergy / gameSession.MaxEnergy : 0f;

            // Update Health Bar
            if (healthFill != null)
            {
                healthFill.fillAmount = Mathf.Clamp01(healthPercent);
                // At or below the threshold the bar uses the low colour. Above it, the blend
                // factor rescales the remaining range: with a threshold of 0.25 and 62.5% health,
                // (0.625 - 0.25) / 0.75 = 0.5, halfway between the two colours.
                healthFill.color = healthPercent <= lowHealthThreshold ? healthColorLow : Color.Lerp(healthColorLow, healthColorFull, (healthPercent - lowHealthThreshold) / (1f - lowHealthThreshold));
            }

            // Update Energy Bar
            if (energyFill != null)
            {
                energyFill.fillAmount = Mathf.Clamp01(energyPercent);
            }

            // Update Health Text
            if (healthText != null)
            {
                // F0 prints whole numbers, so 849.6 of 1000 shows as "850 / 1000".
                healthText.text = $"{gameSession.CurrentHP:F0} / {gameSession.MaxHP:F0}";
            }

            // Update Energy Text
            if (energyText != null)
            {
                energyText.text = $"{gameSession.CurrentEnergy:F0} / {gameSession.MaxEnergy:F0}";
            }
        }

        /// <summary>
        /// Force-refresh UI (useful for external calls)
        /// </summary>
        public void ForceUpdate()
        {
            // Clearing the timestamp also lets the next Update refresh immediately instead of
            // waiting out the interval.
            _lastUpdateTime = 0f;
            UpdateDisplay();
        }
    }
}
