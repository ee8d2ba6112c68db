/*
 * Mirrors the boost state of the first MouseSteering found in the scene onto a fill image, its
 * tint and a text label, every frame. Start looks up the ship and shows the panel. Update repeats
 * the lookup while no ship is found and leaves the display unchanged until one exists. Each
 * reference is optional and is skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrasaVia.UI
{
    /// <summary>
    /// Live boost indicator (fill + active state), bound to active ship.
    /// </summary>
    public class BoostIndicatorUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private GameObject boostPanel;
        [SerializeField] private Image boostFillImage;
        [SerializeField] private TMPro.TMP_Text boostText;

        [Header("Settings")]
        [SerializeField] private Color boostColorActive = new Color(1f, 0.5f, 0f); // Orange
        [SerializeField] private Color boostColorInactive = new Color(0.3f, 0.3f, 0.3f); // Grey

        private MouseSteering _playerShip;

        /// <summary>
        /// The ship is searched for at Start; if none exists yet, Update keeps searching.
        /// </summary>
        void Start()
        {
            // Find player ship (could be injected instead)
            _playerShip = FindFirstObjectByType<MouseSteering>();
            if (_playerShip == null)
            {
                Debug.LogWarning("[BoostIndicatorUI] Kein MouseSteering-Script gefunden!");
            }

            if (boostPanel != null)
            {
                boostPanel.SetActive(true);
            }
        }

        void Update()
        {
            // The lookup is retried every frame while no ship is known. This also picks up a
            // replacement after the tracked ship is destroyed, because Unity's null check then
            // reports it as missing.
            if (_playerShip == null) _playerShip = FindFirstObjectByType<MouseSteering>();
            if (_playerShip == null)
            {
                return;
            }

            bool boostActive = _playerShip.IsBoostActive;
            float boostLevel = _playerShip.BoostLevel;

            // Update fill (0.0 - 1.0)
            if (boostFillImage != null)
            {
                boostFillImage.fillAmount = boostLevel;
                boostFillImage.color = boostActive ? boostColorActive : boostColorInactive;
            }

            // Update text label
            if (boostText != null)
            {
                // An active boost takes priority over the percentage. Otherwise a level of 0.456
                // reads "BOOST 46%", and a level of 0.01 or less falls through to plain "BOOST".
                if (boostActive)
                {
                    boostText.text = "BOOST ACTIVE";
                }
                else if (boostLevel > 0.01f)
                {
                    boostText.text = $"BOOST {Mathf.RoundToInt(boostLevel * 100f)}%";
                }
                else
                {
                    boostText.text = "BOOST";
                }
            }
        }
    }
}
