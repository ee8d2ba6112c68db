using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BrasaVia.Core;

namespace BrasaVia.UI
{
    /// <summary>
    /// Gameplay-HUD-Komponente: Top-Down Radar/Minimap
    /// 
    /// SETUP-ANLEITUNG:
    /// 1. Erstelle im Canvas einen PanelDocked als Child von HudPanel
    /// 2. Im PanelDocked: Erstelle runden RadarContainerParent (Image mit RadarMask)
    /// 3. Als Child erstelle weiteres runden Image (RadarBackground) → verwendet RadarMask
    /// 4. Als Child von RadarContainerParent: Erstelle Player-Schiff-Icon (z.B. grünes Dreieck)
    /// 5. Erstelle Prefabs für Blips (BlipEnemy, BlipFriendly, BlipStation, BlipAsteroid)
    ///    - Jeder Blip-Prefab bekommt ein RadarBlip.cs Script (spawnt automatisch)
    ///    - Mit Image als Root
    /// 6. Ziehe ALL Prefabs + Container in RadarUI Inspector-Slots
    /// 7. Stelle updateInterval auf 0.2 (for ~5 Hz Performance)
    /// </summary>
    public class RadarUI : MonoBehaviour
    {
        [Header("Radar Settings")]
        [Tooltip("Radar-Radius in Unity-Units (liest aus GameSession.RadarRange)")]
        public float radarRange = 1000f;
        [Tooltip("UI-Skalierung (Radar-Radius in Pixeln)")]
        public float radarUIRadius = 150f;
        [Tooltip("Update-Frequenz (Sekunden)")]
        public float updateInterval = 0.2f;

        [Header("UI References")]
        [Tooltip("Radar-Container (rundes Image mit Mask)")]
        public RectTransform radarContainer;
        [Tooltip("Radar-Background (rundes Bild)")]
        public Image radarBackground;
        [Tooltip("Spieler-Schiff Icon in Radar-Mitte")]
        public Image playerShipIcon;

        [Header("Radar Blip Prefabs")]
        [Tooltip("Prefab für feindliche Schiffe (rotes Dreieck)")]
        public GameObject enemyBlipPrefab;
        [Tooltip("Prefab für freundliche Schiffe (grünes Dreieck)")]
        public GameObject friendlyBlipPrefab;
        [Tooltip("Prefab für Stationen (blaues Quadrat)")]
        public GameObject stationBlipPrefab;
        [Tooltip("Prefab für Asteroiden (grauer Kreis)")]
        public GameObject asteroidBlipPrefab;
        [Tooltip("Prefab für Items/Drops (orange Raute)")]
        public GameObject itemBlipPrefab;

        [Header("Map Buttons")]
        [Tooltip("Button: Sektormap öffnen (N-Taste)")]
        public Button sectorMapButton;
        [Tooltip("Button: Galaxymap öffnen (M-Taste)")]
        public Button galaxyMapButton;

        private MouseSteering _playerShip;
        /// <summary>
        /// Both collections must always change together: every blip in _blips is also a value in
        /// _blipCache.
        /// </summary>
        private List<RadarBlip> _blips = new List<RadarBlip>();
        private Dictionary<Transform, RadarBlip> _blipCache = new Dictionary<Transform, RadarBlip>();
        private float _lastUpdateTime = 0f;

        /// <summary>
        /// The buffers have a fixed size, so at most 100 enemies and 100 asteroids are found per
        /// scan; any more are left out with no warning.
        /// </summary>
        private Collider[] _enemyBuffer = new Collider[100];
        private Collider[] _asteroidBuffer = new Collider[100];

        void Start()
        {
            // Finde Spieler-Schiff
            MouseSteering playerShip = FindFirstObjectByType<MouseSteering>();
            if (playerShip != null)
            {
                Initialize(playerShip);
            }
            else
            {
                Debug.LogWarning("[RadarUI] Kein Spieler-Schiff gefunden!");
            }

            // Map-Button Listeners registrieren (M-Taste = GalaxyMap)
            if (sectorMapButton != null)
            {
                sectorMapButton.onClick.AddListener(() =>
                {
                    var sectorMap = SectorMapController.Instance;
                    if (sectorMap != null)
                    {
                        sectorMap.Toggle();
                    }
                    else
                    {
                        Debug.LogWarning("[RadarUI] SectorMapController nicht gefunden!");
                    }
                });
            }

            if (galaxyMapButton != null)
            {
                galaxyMapButton.onClick.AddListener(() =>
                {
                    var galaxyMap = MapController.Instance;
                    if (galaxyMap != null)
                    {
                        galaxyMap.Toggle();
                    }
                    else
                    {
                        Debug.LogWarning("[RadarUI] MapController (GalaxyMap) nicht gefunden!");
                    }
                });
            }
        }

        /// <summary>
        /// Initialisiert Radar mit Spieler-Schiff.
        /// </summary>
        void Initialize(MouseSteering playerShip)
        {
            _playerShip = playerShip;

            // Hole radarRange aus GameSession falls verfügbar
            if (GameSession.Instance != null)
            {
                radarRange = 1000f; // Default (könnte aus Energy berechnet werden)
            }

            // Erstelle Mask auf Background wenn nicht vorhanden
            if (radarBackground != null && radarBackground.GetComponent<Mask>() == null)
            {
                var mask = radarBackground.gameObject.AddComponent<Mask>();
                mask.showMaskGraphic = true;
            }
        }

        void Update()
        {
            if (_playerShip == null)
            {
                // Versuche erneut zu finden
                if (Time.time - _lastUpdateTime >= 2f)
                {
                    _lastUpdateTime = Time.time;
                    MouseSteering playerShip = FindFirstObjectByType<MouseSteering>();
                    if (playerShip != null)
                    {
                        Initialize(playerShip);
                    }
                }
                return;
            }

            // Update Radar alle updateInterval Sekunden (Performance)
            if (Time.time - _lastUpdateTime < updateInterval)
            {
                return;
            }

            _lastUpdateTime = Time.time;
            UpdateRadar();
        }

        /// <summary>
        /// Update alle Blips basierend auf Umgebung.
        /// </summary>
        void UpdateRadar()
        {
            Vector3 playerPos = _playerShip.transform.position;

            // 1. Finde alle Targets via LayerMask-basierter Suche
            HashSet<Transform> detectedTargets = new HashSet<Transform>();

            // Verwende LayerMask statt FindObjectsByType (weit effizienter!)
            // OverlapSphereNonAlloc: Nur GameObjects in radarRange, kein Memory-Alloc
            int enemyMask = UnityEngine.LayerMask.GetMask("Enemy");
            int enemyCount = UnityEngine.Physics.OverlapSphereNonAlloc(playerPos, radarRange, _enemyBuffer, enemyMask);
            for (int i = 0; i < enemyCount; i++)
            {
                detectedTargets.Add(_enemyBuffer[i].transform);
            }

            // A scene without an "Asteroid" layer gives a mask of 0, which finds nothing; the
            // catch swallows every exception, so this scan can never stop the update.
            try
            {
                int asteroidMask = UnityEngine.LayerMask.GetMask("Asteroid");
                int asteroidCount = UnityEngine.Physics.OverlapSphereNonAlloc(playerPos, radarRange, _asteroidBuffer, asteroidMask);
                for (int i = 0; i < asteroidCount; i++)
                {
                    detectedTargets.Add(_asteroidBuffer[i].transform);
                }
            }
            catch (System.Exception)
            {
            }

            // Find Stations (via Tag falls vorhanden)
            try
            {
                // If the "Station" tag is not defined, Unity throws a UnityException, and the
                // catch then skips stations.
                GameObject[] stations = GameObject.FindGameObjectsWithTag("Station");
                foreach (GameObject station in stations)
                {
                    float distance = UnityEngine.Vector3.Distance(playerPos, station.transform.position);
                    if (distance <= radarRange)
                    {
                        detectedTargets.Add(station.transform);
                    }
                }
            }
            catch (UnityEngine.UnityException)
            {
                // Tag nicht definiert
            }

            // Find Items/RadarBlipMarkers (generic marker system)
            RadarBlipMarker[] blipMarkers = UnityEngine.Object.FindObjectsByType<RadarBlipMarker>(UnityEngine.FindObjectsSortMode.None);
            foreach (RadarBlipMarker marker in blipMarkers)
            {
                float distance = UnityEngine.Vector3.Distance(playerPos, marker.transform.position);
                if (distance <= radarRange)
                {
                    detectedTargets.Add(marker.transform);
                }
            }

            // 2. Aktualisiere Blips
            List<Transform> toRemove = new List<Transform>();
            // Keys are collected first and removed after the loop, because changing the dictionary
            // while looping over it throws.
            foreach (var cached in _blipCache)
            {
                // A destroyed target compares equal to null under Unity's rules, so its blip is
                // removed here too.
                if (cached.Key == null || !detectedTargets.Contains(cached.Key))
                {
                    if (cached.Value != null && cached.Value.gameObject != null)
                    {
                        UnityEngine.Object.Destroy(cached.Value.gameObject);
                    }
                    // Auch ein Blip, der sich schon selbst zerstört hat, verlässt die Liste.
                    _blips.Remove(cached.Value);
                    toRemove.Add(cached.Key);
                }
            }

            foreach (var key in toRemove)
            {
                _blipCache.Remove(key);
            }

            // 3. Erstelle neue Blips für Targets
            foreach (var target in detectedTargets)
            {
                if (!_blipCache.ContainsKey(target))
                {
                    RadarBlipType blipType;

                    // Prüfe ob Target einen RadarBlipMarker hat (enthält Blip-Typ-Info)
                    RadarBlipMarker blipMarker = target.GetComponent<RadarBlipMarker>();
                    // A marker's blipType wins over the layer, so marked stations and items get
                    // their own prefab.
                    if (blipMarker != null)
                    {
                        blipType = blipMarker.blipType;
                    }
                    else
                    {
                        // Fallback: Nutze Layer-basierte Typisierung
                        int layer = target.gameObject.layer;
                        if (layer == UnityEngine.LayerMask.NameToLayer("Enemy"))
                        {
                            blipType = RadarBlipType.Enemy;
                        }
                        else if (layer == UnityEngine.LayerMask.NameToLayer("Asteroid"))
                        {
                            blipType = RadarBlipType.Asteroid;
                        }
                        else if (target.CompareTag("Station"))
                        {
                            // Über den Tag gefundene Stationen ohne Marker und ohne gescannten Layer
                            blipType = RadarBlipType.Station;
                        }
                        else
                        {
                            blipType = RadarBlipType.Enemy; // Default
                        }
                    }

                    CreateBlip(target, blipType);
                }
            }
        }

        /// <summary>
        /// Erstelle neuen Radar Blip als Instantiate vom Prefab.
        /// </summary>
        void CreateBlip(Transform target, RadarBlipType type)
        {
            if (radarContainer == null)
            {
                Debug.LogError("[RadarUI] radarContainer ist NULL!");
                return;
            }

            GameObject prefab = GetBlipPrefab(type);
            if (prefab == null)
            {
                Debug.LogError($"[RadarUI] Kein Prefab für Type {type} gefunden!");
                return;
            }

            // Instanziiere als Child von Background (damit auf rundem Bild)
            Transform instanceParent = radarBackground != null ? radarBackground.transform : radarContainer;
            GameObject blipObj = UnityEngine.Object.Instantiate(prefab, instanceParent);
            // The prefab's own RadarBlip is used when it has one; otherwise one is added.
            RadarBlip blip = blipObj.GetComponent<RadarBlip>();
            if (blip == null) blip = blipObj.AddComponent<RadarBlip>();
            // radarRange is copied into the blip here, so changes made later apply only to blips
            // created after that.
            blip.Initialize(target, _playerShip.transform, radarUIRadius, radarRange);

            _blipCache[target] = blip;
            _blips.Add(blip);
        }

        /// <summary>
        /// Lösche alle Blips.
        /// </summary>
        void ClearBlips()
        {
            foreach (var blip in _blips)
            {
                if (blip != null && blip.gameObject != null)
                {
                    UnityEngine.Object.Destroy(blip.gameObject);
                }
            }
            _blips.Clear();
            _blipCache.Clear();
        }

        /// <summary>
        /// Hole Prefab für Blip-Type.
        /// </summary>
        GameObject GetBlipPrefab(RadarBlipType type)
        {
            switch (type)
            {
                case RadarBlipType.Enemy:
                    return enemyBlipPrefab;
                case RadarBlipType.Friendly:
                    return friendlyBlipPrefab;
                case RadarBlipType.Station:
                    return stationBlipPrefab;
                case RadarBlipType.Asteroid:
                    return asteroidBlipPrefab;
                case RadarBlipType.Item:
                    return itemBlipPrefab;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Einzelnes Radar-Blip (Instantiate-basiert vom Prefab).
    /// Hängt an Radar-Blip-Prefabs.
    /// </summary>
    public class RadarBlip : MonoBehaviour
    {
        private Transform _target;
        private Transform _playerTransform;
        private float _radarUIRadius;
        private float _radarRange;
        private RectTransform _rectTransform;
        private CanvasGroup _canvasGroup;

        public void Initialize(Transform target, Transform playerTransform, float radarUIRadius, float radarRange)
        {
            _target = target;
            _playerTransform = playerTransform;
            _radarUIRadius = radarUIRadius;
            _radarRange = radarRange;
            _rectTransform = GetComponent<RectTransform>();
            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup == null) _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        void Update()
        {
            // A blip can destroy itself when its target is gone, before RadarUI removes it from
            // its lists; RadarUI's null checks cover that case.
            if (_target == null || _playerTransform == null)
            {
                Destroy(gameObject);
                return;
            }

            // Berechne Position im Radar (relativ zur Spieler-Rotation)
            Vector3 relativePos = _target.position - _playerTransform.position;

            // Transforme in Player-lokales Koordinaten-System
            Vector3 localPos = Quaternion.Inverse(_playerTransform.rotation) * relativePos;

            // Extrahiere X und Z (Z ist hier vorwärts/rückwärts)
            Vector2 radarPos = new Vector2(localPos.x, localPos.z);

            // Wenn außerhalb Radar-Reichweite, verstecke Blip
            if (radarPos.magnitude > _radarRange)
            {
                // Hidden by its CanvasGroup, not SetActive, so Update keeps running and shows it
                // again when the target comes back into range.
                _canvasGroup.alpha = 0f;
                return;
            }

            _canvasGroup.alpha = 1f;

            // Normalisiere und skaliere zu UI-Koordinaten
            radarPos = radarPos * (_radarUIRadius / _radarRange);

            // Update RectTransform
            if (_rectTransform != null)
            {
                _rectTransform.anchoredPosition = radarPos;
            }
        }
    }
}
