/*
 * Displays one sector on a map UI. Initialize copies a SectorData into the node: it picks the
 * background colour from the sector type string and the ring colour and opacity from the home or
 * controlling faction. It also sets the anchored position from the map coordinates and the
 * visibility of the station, event and player-count elements. Awake wires the node's Button to
 * OnClick, which passes the stored data to MapController.Instance.SelectSector. SetHighlighted
 * enlarges the ring, and SetTutorialTarget starts or stops a pulsing coroutine; stopping it calls
 * Initialize again to restore the colours the pulse overwrote.
 */
using System.Collections;
using BrasaVia.Core;
using BrasaVia.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace BrasaVia.UI
{
    /// <summary>
    /// Einzelner Sektor-Knoten auf der Karte.
    /// Repräsentiert einen Sektor mit Farbcodierung und Informationen.
    /// </summary>
    public class SectorNode : MonoBehaviour
    {
        /// <summary>
        /// Null until Initialize runs; OnClick and SetTutorialTarget check it before use.
        /// </summary>
        public SectorData SectorData { get; private set; }

        [Header("UI Components")]
        [Tooltip("Hintergrund-Kreis (PvP/PvE Farbcodierung)")]
        public Image background;

        [Tooltip("Ring um Sektor (Fraktionskontrolle)")]
        public Image controlRing;

        [Tooltip("Sektor-Name")]
        public TMP_Text nameLabel;

        [Tooltip("Station-Icon (nur sichtbar wenn hasStation = true)")]
        public Image stationIcon;

        [Tooltip("Event-Icon (nur sichtbar wenn hasActiveEvent = true)")]
        public Image eventIcon;

        [Tooltip("Spieler-Count Badge (optional)")]
        public TMP_Text playerCountLabel;

        [Header("Settings")]
        [Tooltip("PvP Sektor Farbe")]
        public Color pvpColor = new Color(1f, 0.3f, 0.3f, 0.5f);

        [Tooltip("PvE Sektor Farbe")]
        public Color pveColor = new Color(0.3f, 1f, 0.3f, 0.5f);

        [Tooltip("Contested Sektor Farbe")]
        public Color contestedColor = new Color(1f, 1f, 0.3f, 0.5f);

        [Tooltip("Deep Void Farbe")]
        public Color deepVoidColor = new Color(0.8f, 0.3f, 1f, 0.5f);

        [Tooltip("Default Farbe")]
        public Color defaultColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        /// <summary>
        /// The alpha of the faction colours is replaced in Initialize by 1, 0.7 or 0.3, depending
        /// on how the faction relates to the sector.
        /// </summary>
        [Tooltip("Terran Fraktion Farbe")]
        public Color terranColor = new Color(0.2f, 0.5f, 1f, 1f);

        [Tooltip("Cylon Fraktion Farbe")]
        public Color cylonColor = new Color(1f, 0.2f, 0.2f, 1f);

        [Tooltip("Korsaren Fraktion Farbe")]
        public Color corsairColor = new Color(1f, 0.8f, 0.2f, 1f);

        [Tooltip("Neutral Farbe")]
        public Color neutralColor = new Color(0.7f, 0.7f, 0.7f, 1f);

        // Button für Interaktion
        private Button _button;

        // Tutorial-Blink-Effekt
        private Coroutine _blinkCoroutine;


        void Awake()
        {
            // Versuche Button zu finden (auf sich selbst oder in Kindern)
            // Unitys null-Vergleich statt ??: ein fehlendes Component ist im Editor ein Platzhalter-Objekt
            _button = GetComponent<Button>();
            if (_button == null) _button = GetComponentInChildren<Button>();
            // Without a Button the node cannot be clicked, but Initialize and the visual methods
            // still work.
            if (_button != null)
            {
                _button.onClick.AddListener(OnClick);
                Debug.Log($"[SectorNode] Button gefunden ({_button.gameObject.name}) und OnClick-Listener registriert.");
            }
            else
            {
                Debug.LogWarning($"[SectorNode] KEIN Button-Component gefunden! Prefab muss Button-Component haben!");
            }
        }

        // Initialisiert die UI mit Sektor-Daten
        public void Initialize(SectorData data)
        {
            // Stored first so SetTutorialTarget can later run Initialize again from the same data.
            SectorData = data;

            // Name setzen
            if (nameLabel != null)
            {
                nameLabel.text = data.displayName;
            }

            // Hintergrund-Farbe (PvP/PvE)
            if (background != null)
            {
                // Type strings are matched exactly, case included; any other value, such as PvP or
                // null, gets defaultColor.
                background.color = data.sectorType switch
                {
                    "safe" => pveColor,
                    "contested" => contestedColor,
                    "pvp" => pvpColor,
                    "deep_void" => deepVoidColor,
                    _ => defaultColor
                };
            }

            // Fraktionskontrolle - Ring
            if (controlRing != null)
            {
                // A home faction takes precedence over a controlling one; each is matched against
                // ids 2, 3 and 4, and any other id uses neutralColor.
                if (data.homeFactionId != null)
                {
                    // Home-Sektor (voll ausgefüllt)
                    controlRing.color = data.homeFactionId switch
                    {
                        2 => terranColor,
                        3 => cylonColor,
                        4 => corsairColor,
                        _ => neutralColor
                    };
                    // The switch sets only the hue for a home sector; this line forces the ring
                    // fully opaque.
                    controlRing.color = new Color(controlRing.color.r, controlRing.color.g, controlRing.color.b, 1f);
                }
                else if (data.controllingFaction != null)
                {
                    // Kontrolliert (halb transparent)
                    controlRing.color = data.controllingFaction switch
                    {
                        2 => terranColor,
                        3 => cylonColor,
                        4 => corsairColor,
                        _ => neutralColor
                    };
                    // Controlled sectors get alpha 0.7, so faction 3 yields cylonColor at 70%
                    // opacity.
                    controlRing.color = new Color(controlRing.color.r, controlRing.color.g, controlRing.color.b, 0.7f);
                }
                else
                {
                    // Neutral (sehr transparent)
                    controlRing.color = new Color(neutralColor.r, neutralColor.g, neutralColor.b, 0.3f);
                }
            }

            // Position auf Karte
            RectTransform rect = GetComponent<RectTransform>();
            if (rect != null)
            {
                // mapX and mapY are used unchanged as anchored UI units relative to the node's
                // anchors.
                rect.anchoredPosition = new Vector2(data.mapX, data.mapY);
            }

            // Station-Icon
            if (stationIcon != null)
            {
                stationIcon.gameObject.SetActive(data.hasStation);
            }

            // Event-Icon
            if (eventIcon != null)
            {
                eventIcon.gameObject.SetActive(data.hasActiveEvent);
            }

            // Spieler-Count
            if (playerCountLabel != null)
            {
                // The badge shows only when someone is present, e.g. 3 of 20 as 3/20; a zero or
                // negative count hides it.
                if (data.currentPlayers > 0)
                {
                    playerCountLabel.text = $"{data.currentPlayers}/{data.maxPlayers}";
                    playerCountLabel.gameObject.SetActive(true);
                }
                else
                {
                    playerCountLabel.gameObject.SetActive(false);
                }
            }
        }

        // Klick-Handler
        void OnClick()
        {
            Debug.Log($"[SectorNode] OnClick() aufgerufen für Sektor: {SectorData?.displayName ?? "NULL"}");
            // Both the map controller and the data must exist; otherwise only a warning is logged.
            if (MapController.Instance != null && SectorData != null)
            {
                MapController.Instance.SelectSector(SectorData);
            }
            else
            {
                Debug.LogWarning($"[SectorNode] Kann SelectSector nicht aufrufen - MapController.Instance={MapController.Instance != null}, SectorData={SectorData != null}");
            }
        }

        // Hover-Highlight
        public void SetHighlighted(bool highlighted)
        {
            // Only the ring is scaled, by 1.2, leaving the node's own scale to the tutorial blink.
            if (controlRing != null)
            {
                // Ring vergrößern bei Highlight
                controlRing.transform.localScale = highlighted ? Vector3.one * 1.2f : Vector3.one;
            }
        }

        // Tutorial-Markierung (Blinken) ein-/ausschalten
        public void SetTutorialTarget(bool isTarget)
        {
            // Any running blink is stopped first, so calling with true again restarts it instead
            // of stacking two coroutines.
            if (_blinkCoroutine != null)
            {
                StopCoroutine(_blinkCoroutine);
                _blinkCoroutine = null;

                // Ursprünglichen Zustand wiederherstellen: die Farben des Sektors wie nach Initialize
                if (SectorData != null)
                {
                    // Running Initialize again restores background and ring colours, and also
                    // reapplies position, icons and player count from the same data.
                    Initialize(SectorData);
                }
                else if (background != null)
                {
                    Color color = background.color;
                    color.a = GetBaseAlpha();
                    background.color = color;
                }
                // Undoes the scale the pulse left behind.
                transform.localScale = Vector3.one;
            }

            if (isTarget)
            {
                _blinkCoroutine = StartCoroutine(BlinkRoutine());
            }
        }

        float GetBaseAlpha()
        {
            // Only reached when there is no SectorData; the switch below also yields 0.5 for every
            // type.
            if (SectorData == null) return 0.5f;

            return SectorData.sectorType switch
            {
                "safe" => 0.5f,
                "pvp" => 0.5f,
                "contested" => 0.5f,
                "deep_void" => 0.5f,
                _ => 0.5f
            };
        }

        IEnumerator BlinkRoutine()
        {
            float time = 0f;
            while (true)
            {
                // Time advances 2.5 units per second and the sine has a period of 2 of those
                // units, so one dim-bright-dim cycle takes 0.8 seconds.
                time += Time.deltaTime * 2.5f;
                // Maps the sine from -1..1 to 0..1; at the start sin(0)=0 gives a pulse of 0.5,
                // halfway between the two colours.
                float pulse = (Mathf.Sin(time * Mathf.PI) + 1f) * 0.5f;

                if (background != null)
                {
                    // Replaces the sector's own colour entirely while blinking, which is why
                    // stopping needs Initialize to restore it.
                    background.color = Color.Lerp(new Color(1f, 0.9f, 0.2f, 0.3f), new Color(1f, 1f, 0.5f, 0.9f), pulse);
                }

                float scale = Mathf.Lerp(1f, 1.15f, pulse);
                // Scales the whole node between 1 and 1.15 in step with the colour.
                transform.localScale = Vector3.one * scale;
                // Yields once per frame with no exit of its own; it ends only through
                // StopCoroutine in SetTutorialTarget or when the node is disabled or destroyed.
                yield return null;
            }
        }
    }
}
