/*
 * Shows a top-down map of the current scene. Open collects the player, docking stations, active
 * enemies and asteroid radar markers into a list of MapIcon entries, each with a spawned UI icon.
 * While the map is open, Update moves those icons every updateInterval seconds to positions
 * relative to the player's X/Z position. The list is built only in Open, so objects that appear
 * while the map is open are not added until it is reopened. The mouse wheel and the slider both
 * drive _currentZoom and the container scale, and middle-mouse drag accumulates _panOffset.
 * Clicking a station or enemy icon fills the info panel and enables the target and navigate
 * buttons, which act on the stored selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using TMPro;
using BrasaVia.Core;
using BrasaVia.Data;
using BrasaVia.Environment;
using BrasaVia.Enemys;
using BrasaVia.Weapons;

namespace BrasaVia.UI
{
    /// <summary>
    /// Erweiterte Sektor-Karte (N-Taste).
    /// - Zoom + Pan
    /// - Lokale Objekte anzeigen (Spieler, NPCs, Stationen, Asteroiden)
    /// - Objekt-Info-Panel (Name, Distanz, Typ)
    /// - Target-Button: Setzt Objekt als Target
    /// - Navigate-Button: AutoPilot noch nicht implementiert
    /// </summary>
    public class SectorMapController : MonoBehaviour
    {
        /// <summary>
        /// Set by the first controller to run Awake; later ones destroy their GameObject and leave
        /// it unchanged.
        /// </summary>
        public static SectorMapController Instance { get; private set; }

        [Header("UI References")]
        [Tooltip("Haupt-Panel (wird ein-/ausgeblendet)")]
        public GameObject mapPanel;

        [Tooltip("Map Container (RectTransform für Zoom/Pan)")]
        public RectTransform mapContainer;

        [Tooltip("Background Image (Sektor-Hintergrund)")]
        public Image mapBackground;

        [Tooltip("Grid Overlay (optional)")]
        public Image gridOverlay;

        [Tooltip("Sektor-Name Label (oben)")]
        public TMP_Text sectorNameLabel;

        [Tooltip("Objekt-Info Panel (unten links)")]
        public GameObject objectInfoPanel;

        [Tooltip("Objekt-Name Label")]
        public TMP_Text objectNameLabel;

        [Tooltip("Objekt-Typ Label")]
        public TMP_Text objectTypeLabel;

        [Tooltip("Distanz Label")]
        public TMP_Text distanceLabel;

        [Tooltip("Target Button (Objekt anvisieren)")]
        public Button targetButton;

        [Tooltip("Navigate Button (zu Objekt fliegen)")]
        public Button navigateButton;

        [Tooltip("Close Button (X)")]
        public Button closeButton;

        [Tooltip("Zoom Slider (optional)")]
        public Slider zoomSlider;

        [Header("Icon Prefabs")]
        [Tooltip("Spieler-Icon (blaues Dreieck)")]
        public GameObject playerIconPrefab;

        [Tooltip("Station-Icon (grünes Quadrat)")]
        public GameObject stationIconPrefab;

        [Tooltip("Feind-Icon (rotes Dreieck)")]
        public GameObject enemyIconPrefab;

        [Tooltip("Asteroid-Icon (grauer Kreis)")]
        public GameObject asteroidIconPrefab;

        [Tooltip("Item-Icon (oranges Diamant)")]
        public GameObject itemIconPrefab;

        [Tooltip("Wrack-Icon (gelbes Kreuz)")]
        public GameObject wreckIconPrefab;

        [Header("Settings")]
        [Tooltip("Map-Skalierung (Unity-Units → UI-Pixel)")]
        public float mapScale = 0.1f;

        [Tooltip("Zoom-Range (Min-Max)")]
        public Vector2 zoomRange = new Vector2(0.5f, 3f);

        [Tooltip("Update-Frequenz (Sekunden)")]
        public float updateInterval = 0.5f;

        [Tooltip("Auto-Center auf Spieler")]
        public bool autoCenterPlayer = true;

        // ── Runtime State ────────────────────────────────────────────────────
        private Transform _playerTransform;
        /// <summary>
        /// Rebuilt from scratch by RefreshMap; UpdateIcons skips entries whose icon or target has
        /// since been destroyed.
        /// </summary>
        private List<MapIcon> _icons = new List<MapIcon>();
        /// <summary>
        /// Stays set after the map closes; the target and navigate handlers read it.
        /// </summary>
        private MapIcon _selectedIcon = null;
        private float _currentZoom = 1f;
        private float _lastUpdateTime = 0f;
        /// <summary>
        /// Accumulated middle-mouse drag in icon anchor units; neither Open nor Close resets it.
        /// </summary>
        private Vector2 _panOffset = Vector2.zero;
        private bool _isDragging = false;
        private Vector2 _lastMousePos;

        // ── MapIcon Class ────────────────────────────────────────────────────
        private class MapIcon
        {
            public Transform target;           // Unity Transform
            public GameObject iconObject;      // UI-Icon
            public MapIconType iconType;
            /// <summary>
            /// Filled for stations, enemies and asteroids; the player entry leaves it null.
            /// </summary>
            public GameObject targetableObject; // Für Target-System
            public string displayName = "";
        }

        private enum MapIconType
        {
            Player,
            Station,
            Enemy,
            Asteroid,
            Item,
            Wreck
        }

        // ── Lifecycle ────────────────────────────────────────────────────────

        void Awake()
        {
            // Returning right after Destroy keeps a duplicate from registering button listeners or
            // hiding the shared panels.
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;

            // Button-Events registrieren
            if (closeButton != null)
                closeButton.onClick.AddListener(Close);

            if (targetButton != null)
            {
                targetButton.onClick.AddListener(OnTargetButtonClicked);
                // Target and navigate stay disabled until SelectIcon picks a non-player icon.
                targetButton.interactable = false;
            }

            if (navigateButton != null)
            {
                navigateButton.onClick.AddListener(OnNavigateButtonClicked);
                navigateButton.interactable = false;
            }

            // Zoom Slider
            if (zoomSlider != null)
            {
                // The range is set before the value so the starting zoom is clamped into the
                // configured range; the listener is added afterwards so this setup does not call
                // OnZoomChanged.
                zoomSlider.minValue = zoomRange.x;
                zoomSlider.maxValue = zoomRange.y;
                zoomSlider.value = _currentZoom;
                zoomSlider.onValueChanged.AddListener(OnZoomChanged);
            }

            // Initial: Panels verstecken
            if (mapPanel != null) mapPanel.SetActive(false);
            if (objectInfoPanel != null) objectInfoPanel.SetActive(false);
        }

        void Update()
        {
            // All input handling and icon updates stop while the panel is hidden.
            if (!IsOpen) return;

            // N zum Schließen
            if (Keyboard.current?.nKey.wasPressedThisFrame == true)
            {
                Close();
                // Returning here skips zoom, pan and icon work for a map that is now closed.
                return;
            }

            // Mouse Wheel Zoom
            float scroll = Mouse.current?.scroll.ReadValue().y ?? 0f;
            if (scroll != 0f)
            {
                // Each wheel unit changes zoom by 0.001: a scroll reading of 120 at zoom 1.0 gives
                // 1.12. The result is clamped to zoomRange, so at 3.0 further upward scrolling
                // changes nothing.
                _currentZoom = Mathf.Clamp(_currentZoom + scroll * 0.001f, zoomRange.x, zoomRange.y);
                if (mapContainer != null)
                    mapContainer.localScale = Vector3.one * _currentZoom;

                if (zoomSlider != null)
                    zoomSlider.value = _currentZoom;
            }

            // Pan (Middle-Mouse-Drag)
            HandlePanning();

            // Update Icons
            if (Time.time - _lastUpdateTime > updateInterval)
            {
                // _lastUpdateTime does not advance while the map is closed, so after a long closed
                // period the first open frame already exceeds the interval and places icons at
                // once.
                UpdateIcons();
                _lastUpdateTime = Time.time;
            }
        }

        // ── Public API ───────────────────────────────────────────────────────

        public bool IsOpen => mapPanel != null && mapPanel.activeSelf;

        public void Toggle()
        {
            if (IsOpen) Close();
            else Open();
        }

        public void Open()
        {
            // Without a panel nothing could be shown and IsOpen would stay false, so opening is
            // abandoned.
            if (mapPanel == null) return;

            mapPanel.SetActive(true);
            // The cursor is unlocked and shown so that icons and buttons can be clicked.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // Player-Transform finden
            var mouseSteering = Object.FindFirstObjectByType<MouseSteering>();
            // The player is the transform of the first MouseSteering found. If none exists, the
            // previous transform is kept; a null one leaves the map without a player icon and
            // without position updates.
            if (mouseSteering != null)
                _playerTransform = mouseSteering.transform;

            // Sektor-Name setzen
            if (sectorNameLabel != null)
            {
                // Falls back to Unknown when there is no session or its key is null.
                string sectorKey = GameSession.Instance?.CurrentSectorKey ?? "Unknown";
                sectorNameLabel.text = $"<b>Sektor:</b> {sectorKey}";
            }

            // Icons are rebuilt only after the player transform is resolved, because RefreshMap
            // needs it for the player icon.
            RefreshMap();
            Debug.Log("[SectorMapController] Karte geöffnet.");
        }

        public void Close()
        {
            if (mapPanel != null) mapPanel.SetActive(false);
            var session = GameSession.Instance;
            // The cursor is relocked only when a session exists and its sector key is not empty;
            // otherwise its state is left as it was.
            if (session != null && session.CurrentSectorKey != "")
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = true;
            }
            Debug.Log("[SectorMapController] Karte geschlossen.");
        }

        // ── Map Setup ────────────────────────────────────────────────────────

        void RefreshMap()
        {
            // Alte Icons löschen
            foreach (var icon in _icons)
            {
                // Destroy takes effect at the end of the frame, but the list is cleared right away
                // so new entries never mix with old ones.
                if (icon.iconObject != null)
                    Destroy(icon.iconObject);
            }
            _icons.Clear();

            // Without a container no icons are created, leaving UpdateIcons nothing to move.
            if (mapContainer == null) return;

            // Spieler-Icon
            if (_playerTransform != null && playerIconPrefab != null)
            {
                var playerIcon = Instantiate(playerIconPrefab, mapContainer);
                // The player entry gets no click listener and no targetable object.
                _icons.Add(new MapIcon
                {
                    target = _playerTransform,
                    iconObject = playerIcon,
                    iconType = MapIconType.Player,
                    displayName = "Du"
                });
            }

            // Stationen
            var stations = Object.FindObjectsByType<DockingZone>(FindObjectsSortMode.None);
            foreach (var station in stations)
            {
                if (stationIconPrefab != null)
                {
                    var icon = Instantiate(stationIconPrefab, mapContainer);
                    _icons.Add(new MapIcon
                    {
                        target = station.transform,
                        iconObject = icon,
                        iconType = MapIconType.Station,
                        displayName = station.stationName ?? "Station",
                        targetableObject = station.gameObject
                    });

                    // Button-Komponente hinzufügen
                    var button = icon.GetComponent<Button>();
                    if (button == null)
                        button = icon.AddComponent<Button>();
                    // A per-iteration local is captured so each lambda selects its own entry,
                    // namely the one just added at the end of the list.
                    var currentIcon = _icons[_icons.Count - 1];
                    button.onClick.AddListener(() => SelectIcon(currentIcon));
                }
            }

            // Feinde
            var enemies = Object.FindObjectsByType<EnemyAI>(FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                // Only enemies active in the hierarchy are shown, and only when an enemy prefab is
                // set.
                if (enemyIconPrefab != null && enemy.gameObject.activeInHierarchy)
                {
                    var icon = Instantiate(enemyIconPrefab, mapContainer);
                    _icons.Add(new MapIcon
                    {
                        target = enemy.transform,
                        iconObject = icon,
                        iconType = MapIconType.Enemy,
                        displayName = enemy.name,
                        targetableObject = enemy.gameObject
                    });

                    // Button-Komponente hinzufügen
                    var button = icon.GetComponent<Button>();
                    if (button == null)
                        button = icon.AddComponent<Button>();
                    var currentIcon = _icons[_icons.Count - 1];
                    button.onClick.AddListener(() => SelectIcon(currentIcon));
                }
            }

            // Asteroiden
            var asteroids = Object.FindObjectsByType<RadarBlipMarker>(FindObjectsSortMode.None);
            foreach (var marker in asteroids)
            {
                // Only markers of type Asteroid are shown; no click listener is attached to them
                // here, so this code never selects them.
                if (marker.blipType == RadarBlipType.Asteroid && asteroidIconPrefab != null)
                {
                    var icon = Instantiate(asteroidIconPrefab, mapContainer);
                    _icons.Add(new MapIcon
                    {
                        target = marker.transform,
                        iconObject = icon,
                        iconType = MapIconType.Asteroid,
                        displayName = "Asteroid",
                        targetableObject = marker.gameObject
                    });
                }
            }

            Debug.Log($"[SectorMapController] {_icons.Count} Objekte auf Karte.");
        }

        void UpdateIcons()
        {
            // Positions are relative to the player, so without a player transform nothing is
            // moved.
            if (_playerTransform == null || mapContainer == null) return;

            Vector3 playerPos = _playerTransform.position;

            foreach (var icon in _icons)
            {
                if (icon.iconObject == null || icon.target == null) continue;

                // Position: Unity X/Z → UI X/Y
                Vector3 targetPos = icon.target.position;
                // World X maps to UI X and world Z to UI Y, and height is ignored: a target at
                // (150, 20, -50) with the player at (100, 0, 0) and mapScale 0.1 lands at (5, -5).
                Vector2 uiPos = new Vector2(
                    (targetPos.x - playerPos.x) * mapScale,
                    (targetPos.z - playerPos.z) * mapScale
                );

                // Pan-Offset anwenden
                if (autoCenterPlayer && icon.iconType != MapIconType.Player)
                {
                    // Other icons shift by the drag offset so the whole map moves together.
                    uiPos += _panOffset;
                }
                else if (icon.iconType == MapIconType.Player && autoCenterPlayer)
                {
                    // The player's relative position is always zero, so placing it at the offset
                    // keeps it aligned with the shifted map.
                    uiPos = _panOffset; // Player immer zentriert
                }

                // Icons without a RectTransform keep their position and rotation.
                var rect = icon.iconObject.GetComponent<RectTransform>();
                if (rect != null)
                    rect.anchoredPosition = uiPos;

                // Rotation für Spieler und Feinde
                if (icon.iconType == MapIconType.Player || icon.iconType == MapIconType.Enemy)
                {
                    if (icon.target != null && rect != null)
                    {
                        float angle = icon.target.eulerAngles.y;
                        // Yaw is negated because positive world Y rotation turns clockwise seen
                        // from above, while positive UI Z rotation turns counterclockwise; a
                        // heading of 90° therefore points right on the map.
                        rect.localRotation = Quaternion.Euler(0, 0, -angle);
                    }
                }
            }
        }

        // ── Object Selection & Info ──────────────────────────────────────────

        void SelectIcon(MapIcon icon)
        {
            _selectedIcon = icon;

            if (objectInfoPanel != null)
                objectInfoPanel.SetActive(true);

            // Name
            if (objectNameLabel != null)
                objectNameLabel.text = $"<b>{icon.displayName}</b>";

            // Typ
            if (objectTypeLabel != null)
                objectTypeLabel.text = $"Typ: {icon.iconType}";

            // Distanz
            if (distanceLabel != null && _playerTransform != null && icon.target != null)
            {
                // Distance is measured in 3D, including the height the map ignores, and is rounded
                // to whole metres (1234.6 shows as 1235m); it is not refreshed while the selection
                // stays.
                float dist = Vector3.Distance(_playerTransform.position, icon.target.position);
                distanceLabel.text = $"Distanz: {dist:F0}m";
            }

            // Buttons aktivieren
            if (targetButton != null)
                targetButton.interactable = (icon.iconType != MapIconType.Player);

            if (navigateButton != null)
                navigateButton.interactable = (icon.iconType != MapIconType.Player);

            Debug.Log($"[SectorMapController] Ausgewählt: {icon.displayName}");
        }

        void OnTargetButtonClicked()
        {
            // The selection, or its target, may have been destroyed since it was chosen.
            if (_selectedIcon == null || _selectedIcon.target == null)
                return;

            // The map closes only when a TargetingSystem is found; otherwise the click does
            // nothing. The transform is passed, not targetableObject.
            var targeting = Object.FindFirstObjectByType<TargetingSystem>();
            if (targeting != null)
            {
                targeting.SetTarget(_selectedIcon.target);
                Debug.Log($"[SectorMapController] Target gesetzt: {_selectedIcon.displayName}");
                Close();
            }
        }

        void OnNavigateButtonClicked()
        {
            if (_selectedIcon == null) return;

            // Only logs and closes; no movement is started here.
            Debug.Log($"[SectorMapController] Navigation zu: {_selectedIcon.displayName} (AutoPilot noch nicht implementiert)");
            Close();
        }

        // ── Zoom & Pan ──────────────────────────────────────────────────────

        void OnZoomChanged(float value)
        {
            // The slider already limits its value to zoomRange through its min and max, so no
            // extra clamp is applied here.
            _currentZoom = value;
            if (mapContainer != null)
                mapContainer.localScale = Vector3.one * _currentZoom;
        }

        void HandlePanning()
        {
            var mouse = Mouse.current;
            // Without a mouse device there is no panning this frame.
            if (mouse == null) return;

            // Middle-Mouse-Button
            if (mouse.middleButton.wasPressedThisFrame)
            {
                // On the press frame the drag block below also runs, but with a zero delta because
                // the start position was just recorded.
                _isDragging = true;
                _lastMousePos = mouse.position.ReadValue();
            }
            else if (mouse.middleButton.wasReleasedThisFrame)
            {
                _isDragging = false;
            }

            if (_isDragging)
            {
                Vector2 currentMousePos = mouse.position.ReadValue();
                Vector2 delta = currentMousePos - _lastMousePos;
                // Pan moves at half the mouse speed: dragging 100 pixels right adds 50 to the X
                // offset.
                _panOffset += delta * 0.5f;
                _lastMousePos = currentMousePos;
            }
        }
    }
}
