/*
 * Spawns the player's ship into the scene when this component starts, and again whenever
 * SpawnPlayer is called. GetShipPrefab chooses the prefab: first the ship database by active ship
 * id, then by class string, then the inspector fallback. SpawnPlayer takes the first spawn pose
 * that exists, in this order: the one-shot undock position, the saved position, an object tagged
 * PlayerSpawn, the server coordinates, then the inspector default. It then instantiates the ship,
 * names, tags and layers it, and adds missing health components. Finally it links the follow
 * camera and free-aim controller. The current ship and its spawn time are static, so every spawner
 * and DespawnPlayer share the same instance.
 */
using UnityEngine;
using BrasaVia.Data;

namespace BrasaVia.Core
{
    /// <summary>
    /// Spawnt das gewählte Player-Schiff am Start / beim Respawn.
    /// Liest Schiff-Auswahl aus GameSession, lädt das korrekte Prefab aus ShipDatabase.
    /// </summary>
    public class PlayerSpawner : MonoBehaviour
    {
        /// <summary>
        /// GetShipPrefab queries this first; when it is null, both database lookups are skipped and
        /// only the inspector fallback prefab remains.
        /// </summary>
        [Header("Ship Database")]
        [Tooltip("Die zentrale Schiffs-Datenbank (enthält alle Ship-Prefabs)")]
        [SerializeField] private ShipDatabase shipDatabase;

        /// <summary>
        /// Used only after both database lookups fail; if this is also null, SpawnPlayer adopts a
        /// scene object tagged Player or gives up.
        /// </summary>
        [Header("Fallback (nur für Tests ohne Login)")]
        [Tooltip("Fallback-Prefab falls keine GameSession oder ShipDatabase vorhanden")]
        [SerializeField] private GameObject playerShipPrefab;

        /// <summary>
        /// Reached only when there is no undock position, the saved position is zero, no object is
        /// tagged PlayerSpawn and all three server spawn coordinates are zero.
        /// </summary>
        [Header("Spawn Settings")]
        [Tooltip("Fallback-Position falls GameSession keine Spawn-Koordinaten hat")]
        [SerializeField] private Vector3 defaultSpawnPosition = new Vector3(0f, 0f, -200f);
        /// <summary>
        /// Degrees around the Y axis, used together with the default position.
        /// </summary>
        [Tooltip("Fallback-Rotation (Y-Achse)")]
        [SerializeField] private float defaultSpawnRotationY = 0f;

        /// <summary>
        /// Instantiated at the spawn position with identity rotation, not parented to the ship, and
        /// destroyed after three seconds.
        /// </summary>
        [Header("Optional: Spawn-Effekt")]
        [Tooltip("VFX-Prefab für Spawn-Animation (z.B. Warp-Effekt)")]
        [SerializeField] private GameObject spawnEffectPrefab;

        /// <summary>
        /// Played through PlayClipAtPoint at the spawn position, so this object needs no
        /// AudioSource.
        /// </summary>
        [Tooltip("Audio-Clip beim Spawn (z.B. Hyperspace-Exit)")]
        [SerializeField] private AudioClip spawnSound;

        // Aktuelle Player Ship Instanz
        public static GameObject CurrentPlayerShip { get; private set; }

        /// <summary>Zeitpunkt des letzten Spawns — für PlayerDeathWatcher-Cooldown.</summary>
        public static float LastSpawnTime { get; private set; } = -999f;

        private void Start()
        {
            // Respawns call SpawnPlayer directly, which removes the previous instance first.
            SpawnPlayer();
        }

        /// <summary>
        /// Spawnt das Player Ship am Spawnpoint mit Rotation aus GameSession.
        /// </summary>
        public void SpawnPlayer()
        {
            // Schiff-Prefab aus GameSession UND Database holen
            var prefabToSpawn = GetShipPrefab();
            // With no prefab from any source, the spawner falls back to an object already in the
            // scene.
            if (prefabToSpawn == null)
            {
                var existing = GameObject.FindWithTag("Player");
                if (existing != null)
                {
                    Debug.LogWarning($"[PlayerSpawner] Kein Prefab zugewiesen – nutze vorhandenes Scene-GO: {existing.name}\n→ Tipp: Schiff-GO in Assets ziehen um Prefab zu erstellen, dann hier zuweisen.");
                    // An adopted object gets no rename, tag, layer, health components or
                    // LastSpawnTime update; only the camera is linked.
                    CurrentPlayerShip = existing;
                    SetupCamera(existing);
                    return;
                }
                Debug.LogError("[PlayerSpawner] Kein Schiff-Prefab und kein GO mit Tag 'Player' in der Szene!\n→ Inspector: 'Fallback'-Prefab zuweisen ODER Ship-GO Tag auf 'Player' setzen.");
                return;
            }

            // Alte Instanz zerstören falls vorhanden
            if (CurrentPlayerShip != null)
            {
                // CurrentPlayerShip is static, so this removes the previous ship no matter which
                // spawner created it. Destroy takes effect at the end of the frame, so the old
                // object briefly coexists with the new one.
                Debug.Log("[PlayerSpawner] Alte Player Ship Instanz zerstört.");
                Destroy(CurrentPlayerShip);
                CurrentPlayerShip = null;
            }

            // Spawn-Position + Rotation berechnen
            Vector3 spawnPos;
            // Every branch of the priority chain below assigns both spawnPos and spawnRot.
            Quaternion spawnRot;

            // ⭐ PRIO 1: Undock-Spawn (außerhalb Station-Trigger)
            if (GameSession.Instance != null && GameSession.Instance.UndockPosition.HasValue)
            {
                // The undock position comes from the session; only its yaw is restored, from
                // LastRotationY.
                spawnPos = GameSession.Instance.UndockPosition.Value;
                spawnRot = Quaternion.Euler(0f, GameSession.Instance.LastRotationY, 0f);
                Debug.Log($"[PlayerSpawner] 🚀 Undock-Spawn außerhalb Zone: {spawnPos}");
                // Cleared here so the next spawn falls through to the saved position or a later
                // priority.
                GameSession.Instance.UndockPosition = null; // Einmalig verwenden
            }
            // ⭐ PRIO 2: AutoSave-Position
            else if (GameSession.Instance != null && GameSession.Instance.LastPosition != Vector3.zero)
            {
                // Vector3.zero counts as "nothing saved", so a save exactly at the origin falls
                // through to the spawn point.
                spawnPos = GameSession.Instance.LastPosition;
                spawnRot = Quaternion.Euler(0f, GameSession.Instance.LastRotationY, 0f);
                Debug.Log($"[PlayerSpawner] Spawn aus AutoSave (LastPosition): {spawnPos}, Rotation: {GameSession.Instance.LastRotationY}°");
            }
            else
            {
                var spawnPoint = GameObject.FindWithTag("PlayerSpawn");

                if (spawnPoint != null)
                {
                    // PRIO 3: PlayerSpawnPoint in Szene (INSPECTOR - nur für Tests!)
                    spawnPos = spawnPoint.transform.position;
                    // Unlike the other branches, the spawn point supplies its full rotation, not
                    // only the yaw.
                    spawnRot = spawnPoint.transform.rotation;
                    Debug.Log($"[PlayerSpawner] Spawn an PlayerSpawnPoint (kein AutoSave): {spawnPos}");
                    
                    // ⚠️ WARNUNG falls Position auf (0,0,0)
                    if (spawnPos == Vector3.zero)
                    {
                        Debug.LogWarning($"[PlayerSpawner] ⚠️ PlayerSpawnPoint ist bei (0,0,0)! Das Schiff könnte in anderen Objekten stecken oder unsichtbar sein.");
                        Debug.LogWarning($"[PlayerSpawner] → Tipp: Verschiebe '{spawnPoint.name}' in der Szene auf eine freie Position (z.B. 100, 0, 100)");
                    }
                }
                else if (GameSession.Instance != null && (GameSession.Instance.SpawnX != 0f || GameSession.Instance.SpawnY != 0f || GameSession.Instance.SpawnZ != 0f))
                {
                    // PRIO 4: Server-Spawn-Position (aus Login/PlayerDataDTO)
                    spawnPos = new Vector3(GameSession.Instance.SpawnX, GameSession.Instance.SpawnY, GameSession.Instance.SpawnZ);
                    // The server position counts as present when any single axis is nonzero: (0,
                    // 0, 50) is used, while (0, 0, 0) falls through to the default.
                    spawnRot = Quaternion.Euler(0f, GameSession.Instance.LastRotationY, 0f);
                    Debug.Log($"[PlayerSpawner] Spawn aus Server (SpawnX/Y/Z): {spawnPos}, Sektor: {GameSession.Instance.SpawnSectorId}");
                }
                else
                {
                    // PRIO 5: Fallback Default
                    spawnPos = defaultSpawnPosition;
                    spawnRot = Quaternion.Euler(0f, defaultSpawnRotationY, 0f);
                    Debug.LogWarning($"[PlayerSpawner] Kein PlayerSpawnPoint + keine gespeicherte Position → Default {spawnPos}");
                }
            }

            // Instanziieren
            LastSpawnTime = Time.time;
            // LastSpawnTime is stamped before Instantiate, so it changes even if the null check
            // below returns early.
            CurrentPlayerShip = Instantiate(prefabToSpawn, spawnPos, spawnRot);
            
            // ⚠️ KRITISCH: Null-Check nach Instantiate!
            if (CurrentPlayerShip == null)
            {
                Debug.LogError($"[PlayerSpawner] ⚠️⚠️⚠️ KRITISCH: Instantiate() fehlgeschlagen! Prefab={prefabToSpawn.name}");
                Debug.LogError($"[PlayerSpawner] Mögliche Ursachen: Prefab korrupt, Out-of-Memory, Missing Scripts auf Prefab");
                return;
            }
            
            // The clone is renamed from the default "(Clone)" name and retagged, so lookups by tag
            // "Player" find the spawned ship.
            CurrentPlayerShip.name = "PlayerShip";
            CurrentPlayerShip.tag = "Player";

            // ⚠️ KRITISCH: Player Layer setzen! Enemy-Projektile treffen NUR Player Layer!
            int playerLayer = LayerMask.NameToLayer("Player");
            // NameToLayer returns -1 for an undefined layer. Only the root object is assigned;
            // child objects keep their prefab layers.
            if (playerLayer >= 0)
            {
                CurrentPlayerShip.layer = playerLayer;
                Debug.Log($"[PlayerSpawner] Player Layer gesetzt: {playerLayer} (Player)");
            }
            else
            {
                Debug.LogWarning("[PlayerSpawner] Layer 'Player' nicht gefunden! Enemy-Projektile treffen nicht!");
            }

            Debug.Log($"[PlayerSpawner] ✓ Player Ship erstellt: {CurrentPlayerShip.name} | Prefab: {prefabToSpawn.name}");
            Debug.Log($"[PlayerSpawner] 📍 Ship Position NACH Instantiate: {CurrentPlayerShip.transform.position}");

            // Optional: Spawn-Effekt
            if (spawnEffectPrefab != null)
            {
                var effect = Instantiate(spawnEffectPrefab, spawnPos, Quaternion.identity);
                Destroy(effect, 3f);
            }

            // Optional: Spawn-Sound
            if (spawnSound != null)
            {
                AudioSource.PlayClipAtPoint(spawnSound, spawnPos);
            }

            Debug.Log($"[PlayerSpawner] Player Ship gespawnt: {CurrentPlayerShip.name} @ {spawnPos}");
            Debug.Log($"[PlayerSpawner] Ship aktiv: {CurrentPlayerShip.activeSelf} | Szene: {CurrentPlayerShip.scene.name}");

            // Mesh/Renderer-Check
            var renderers = CurrentPlayerShip.GetComponentsInChildren<Renderer>(true);
            // Passing true includes inactive children, so the loop below can report disabled
            // renderers as well.
            Debug.Log($"[PlayerSpawner] Renderer gefunden: {renderers.Length}");
            
            if (renderers.Length == 0)
            {
                Debug.LogError($"[PlayerSpawner] ⚠️⚠️⚠️ KRITISCH: Schiff hat KEINE Renderer! Es ist unsichtbar!");
            }
            else
            {
                int activeRenderers = 0;
                foreach (var r in renderers)
                {
                    // A renderer counts as active only when it is enabled and its GameObject is
                    // active in the hierarchy.
                    if (r.enabled && r.gameObject.activeInHierarchy)
                    {
                        activeRenderers++;
                    }
                    else
                    {
                        Debug.LogWarning($"[PlayerSpawner] Renderer deaktiviert: {r.name} (enabled={r.enabled}, active={r.gameObject.activeInHierarchy})");
                    }
                }
                Debug.Log($"[PlayerSpawner] Aktive Renderer: {activeRenderers}/{renderers.Length}");
                
                // Bounds-Check
                if (activeRenderers > 0)
                {
                    // These are the bounds of the first renderer in the array, whether or not that
                    // particular one is active.
                    var bounds = renderers[0].bounds;
                    Debug.Log($"[PlayerSpawner] Ship Bounds: Center={bounds.center}, Size={bounds.size}");
                }
            }

            // Ship Layer prüfen
            Debug.Log($"[PlayerSpawner] Ship Layer: {LayerMask.LayerToName(CurrentPlayerShip.layer)} ({CurrentPlayerShip.layer})");

            // Health-Komponente sicherstellen
            SetupHealthSystem(CurrentPlayerShip);

            // Kamera-Follow setzen
            SetupCamera(CurrentPlayerShip);
        }

        /// <summary>
        /// Stellt sicher, dass die Player Ship Health-System korrekt konfiguriert ist.
        /// </summary>
        private void SetupHealthSystem(GameObject ship)
        {
            // Each component is added only when it is missing, so running this again on the same
            // ship creates no duplicates.
            if (ship.GetComponent<BrasaVia.Weapons.Health>() == null)
            {
                ship.AddComponent<BrasaVia.Weapons.Health>();
                Debug.Log("[PlayerSpawner] Health-Komponente hinzugefügt.");
            }

            if (ship.GetComponent<BrasaVia.Ship.PlayerHealthBridge>() == null)
            {
                ship.AddComponent<BrasaVia.Ship.PlayerHealthBridge>();
                Debug.Log("[PlayerSpawner] PlayerHealthBridge hinzugefügt.");
            }
        }

        /// <summary>
        /// Verknüpft FollowCamera mit Player Ship.
        /// </summary>
        private void SetupCamera(GameObject ship)
        {
            // The first FollowCamera found is used. shipController becomes null when the ship has
            // no MouseSteering.
            var followCamera = FindFirstObjectByType<FollowCamera>();
            if (followCamera != null)
            {
                followCamera.target = ship.transform;
                followCamera.shipController = ship.GetComponent<MouseSteering>();
                Debug.Log($"[PlayerSpawner] FollowCamera Target gesetzt: {ship.name}");
                Debug.Log($"[PlayerSpawner] Camera Position: {followCamera.transform.position}");
                // The distance is logged with two decimals (F2).
                Debug.Log($"[PlayerSpawner] Distance Ship↔Camera: {Vector3.Distance(ship.transform.position, followCamera.transform.position):F2}");
            }
            else
            {
                Debug.LogWarning("[PlayerSpawner] Keine FollowCamera in der Szene gefunden!");
            }

            // Main Camera prüfen
            var mainCam = Camera.main;
            // Camera.main is only logged here; nothing is assigned to it.
            if (mainCam != null)
            {
                Debug.Log($"[PlayerSpawner] Main Camera: {mainCam.name} @ {mainCam.transform.position}");
                Debug.Log($"[PlayerSpawner] Camera looking at: {mainCam.transform.forward}");
            }
            else
            {
                Debug.LogError("[PlayerSpawner] ⚠️ KEINE Main Camera gefunden! Schiff kann nicht gerendert werden!");
            }

            // FreeAim-Controller verknüpfen (falls vorhanden)
            var freeAim = ship.GetComponent<FreeAimController>();
            // The free-aim link needs both a FreeAimController on the ship and a FollowCamera
            // found above.
            if (freeAim != null && followCamera != null)
            {
                freeAim.followCamera = followCamera;
            }
        }

        /// <summary>
        /// Entfernt Player Ship (z.B. bei Game Over).
        /// </summary>
        public static void DespawnPlayer()
        {
            // Static, so it can be called without a spawner instance. The destroy is deferred to
            // the end of the frame, and LastSpawnTime is left unchanged.
            if (CurrentPlayerShip != null)
            {
                Destroy(CurrentPlayerShip);
                CurrentPlayerShip = null;
                Debug.Log("[PlayerSpawner] Player Ship despawned.");
            }
        }

        /// <summary>
        /// Lädt das korrekte Schiff-Prefab aus GameSession UND ShipDatabase.
        /// </summary>
        private GameObject GetShipPrefab()
        {
            var session = GameSession.Instance;

            // PRIO 1: ShipDatabase + GameSession (Settings-basiert) - INSPECTOR UNIFIED
            if (shipDatabase != null && session != null && session.ActiveShipId > 0)
            {
                // Only ids greater than zero are looked up; for example, ActiveShipId 0 skips
                // straight to the class lookup.
                var prefab = shipDatabase.GetShipById(session.ActiveShipId);
                if (prefab != null)
                {
                    Debug.Log($"[PlayerSpawner] ✓ Lade Schiff aus Database (ID {session.ActiveShipId}): {prefab.name}");
                    Debug.Log($"[PlayerSpawner] Prefab-Check: activeSelf={prefab.activeSelf}, Components={prefab.GetComponents<Component>().Length}");
                    return prefab;
                }
                else
                {
                    // A failed id lookup falls through to the class-string lookup below.
                    Debug.LogWarning($"[PlayerSpawner] ⚠️ ShipDatabase.GetShipById({session.ActiveShipId}) returned NULL!");
                }
            }

            // PRIO 1b: Fallback über ShipClass-String (Legacy)
            if (shipDatabase != null && session != null && !string.IsNullOrEmpty(session.CurrentShipClass))
            {
                // A failed class lookup is not logged and falls through to the inspector prefab.
                var prefab = shipDatabase.GetShipByClass(session.CurrentShipClass);
                if (prefab != null)
                {
                    Debug.Log($"[PlayerSpawner] Lade Schiff aus Database (Klasse {session.CurrentShipClass}): {prefab.name}");
                    return prefab;
                }
            }

            // PRIO 2: Fallback zu direktem Prefab (für Tests ohne Login)
            if (playerShipPrefab != null)
            {
                Debug.LogWarning("[PlayerSpawner] Keine GameSession/ShipDatabase - nutze Fallback-Prefab aus Inspector.");
                // The prefab asset itself is returned; SpawnPlayer instantiates it.
                return playerShipPrefab;
            }

            // A null result makes SpawnPlayer search for an existing object tagged Player.
            return null;
        }
    }
}
