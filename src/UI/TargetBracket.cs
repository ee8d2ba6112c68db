/*
 * Draws a ring around the target the TargetingSystem reports and keeps it on that target in every
 * LateUpdate. When the reported target changes or is destroyed, SpawnRing removes the old ring and
 * builds a new one. The new ring comes from one of three prefabs chosen by the "Enemy" tag, or,
 * when none fits, it is a 48-point LineRenderer circle with a generated material. Each frame the
 * ring is moved to the centre of the target's renderer bounds, turned toward the camera, spun, and
 * scaled from the bounds size with a sine pulse. The ring and any generated material belong to
 * this component and are destroyed here.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using BrasaVia.Weapons;

namespace BrasaVia.UI
{
    /// <summary>
    /// Erstellt einen dynamischen, pulsierenden Ring um das aktuell anvisierte Ziel.
    ///
    /// Unterscheidet zwischen
    ///  - HOSTILE (Tag "Enemy")                  → roter Ring
    ///  - alle anderen Ziele                     → grüner Ring
    ///  - Fallback (Prefab fehlt)                → neutraler Ring
    ///  - kein Prefab zugewiesen                 → prozeduraler LineRenderer-Ring
    /// </summary>
    public class TargetBracket : MonoBehaviour
    {
        /// <summary>
        /// Resolved in Start if left empty. While it stays null, LateUpdate returns at once and no
        /// ring is ever shown.
        /// </summary>
        [Header("References")]
        [SerializeField] private TargetingSystem targetingSystem;

        /// <summary>
        /// Hostile targets use redRingPrefab and all others use greenRingPrefab. When the matching
        /// one is unassigned, neutralRingPrefab is used, and with no usable prefab SpawnRing builds
        /// a procedural ring.
        /// </summary>
        [Header("sTargeting Prefabs")]
        [Tooltip("Neutraler Ring (z.B. '2d ring target 5' oder 'ring target 3')")]
        [SerializeField] private GameObject neutralRingPrefab;
        [Tooltip("Grüner Ring für anvisierte Ziele")]
        [SerializeField] private GameObject greenRingPrefab;
        [Tooltip("Roter Ring für Feinde (Tag = Enemy)")]
        [SerializeField] private GameObject redRingPrefab;

        /// <summary>
        /// sizeOffset multiplies the bounds diameter, and minSize is the floor for that product
        /// before the pulse is applied.
        /// </summary>
        [Header("Ring Settings")]
        [Tooltip("Extra-Abstand über die Bounds-Größe des Ziels")]
        [SerializeField] private float sizeOffset = 1.2f;
        [Tooltip("Minimale Ringgröße in World Units")]
        [SerializeField] private float minSize = 2f;
        [Tooltip("Dreht sich der Ring? (Grad/Sekunde)")]
        [SerializeField] private float spinSpeed = 30f;
        /// <summary>
        /// pulseAmount is the fraction the scale swings around 1, so 0.08 gives a factor from 0.92
        /// to 1.08. pulseSpeed is the sine's rate in radians per second of Time.time.
        /// </summary>
        [Tooltip("Puls-Amplitude (0 = kein Puls)")]
        [SerializeField] private float pulseAmount = 0.08f;
        [SerializeField] private float pulseSpeed = 2f;

        /// <summary>
        /// Only one ring exists at a time. _currentTarget remembers which target it was built for,
        /// so LateUpdate can detect a change.
        /// </summary>
        private GameObject _activeRing;
        private Transform  _currentTarget;
        private Camera     _cam;
        /// <summary>
        /// Accumulated spin in degrees. It keeps growing and is applied in full each frame.
        /// </summary>
        private float      _spinAngle;
        // Material des prozeduralen Rings: Destroy des Rings nimmt es nicht mit
        private Material   _ringMaterial;

        private void Awake()
        {
            _cam = Camera.main;

            // Zerstöre alte Ring-Instanzen
            GameObject oldRing = GameObject.Find("ActiveTargetRing");
            // GameObject.Find returns at most one active object with this exact name, so at most
            // one leftover ring is removed. Both ring kinds end up named "ActiveTargetRing", so
            // either kind can be found.
            if (oldRing != null)
            {
                Destroy(oldRing);
            }
        }

        private void Start()
        {
            // Auto-find TargetingSystem
            if (targetingSystem == null)
            {
                // Lookup order is the Inspector value, then PersistentUIManager.Instance, then a
                // scene search that also includes inactive objects.
                targetingSystem = PersistentUIManager.Instance?.targetingSystem;
            }
            if (targetingSystem == null)
            {
                targetingSystem = FindFirstObjectByType<TargetingSystem>(FindObjectsInactive.Include);
            }

            if (targetingSystem == null)
                Debug.LogWarning("[TargetBracket] TargetingSystem nicht gefunden – Ring bleibt inaktiv.");
            else
                Debug.Log($"[TargetBracket] ✓ TargetingSystem gefunden: {targetingSystem.gameObject.name}");

            // Ring-Prefabs prüfen
            if (neutralRingPrefab == null && greenRingPrefab == null && redRingPrefab == null)
            {
                Debug.LogError("[TargetBracket] ⚠️⚠️⚠️ KRITISCH: KEINE Ring-Prefabs zugewiesen! Target-Ring wird NICHT erscheinen!");
                Debug.LogError("[TargetBracket] → Inspector: Weise neutralRingPrefab/greenRingPrefab/redRingPrefab zu (z.B. aus sTargeting Asset)");
                // This return only skips the summary log below. LateUpdate still runs, and
                // SpawnRing then falls back to the procedural ring.
                return;
            }

            Debug.Log($"[TargetBracket] Ring-Prefabs: Neutral={neutralRingPrefab != null}, Green={greenRingPrefab != null}, Red={redRingPrefab != null}");
        }

        private void LateUpdate()
        {
            if (targetingSystem == null) return;

            // Main-Kamera kann null werden (DontDestroyOnLoad cleanup) → refresh
            if (_cam == null || _cam.Equals(null))
            {
                _cam = Camera.main;
                // Without a camera the ring cannot be oriented, so the whole frame is skipped,
                // including the handling of a target change.
                if (_cam == null) return;
            }

            // Prüfung: Ist das aktuelle Target wirklich noch gültig?
            // UnityEngine.Object null-Vergleich ist true, auch wenn das Objekt destroyed ist.
            if (!ReferenceEquals(_currentTarget, null) && _currentTarget == null)
            {
                // Target wurde destroyed → Clean up
                if (_activeRing != null)
                {
                    Destroy(_activeRing);
                    _activeRing = null;
                }
                _currentTarget = null;
            }

            // Hat sich das Target geändert?
            Transform newTarget = targetingSystem.HasTarget ? targetingSystem.CurrentTarget : null;
            // Unity's overloaded comparison is used, so a destroyed Transform reported by the
            // system compares equal to null. After the cleanup above, a destroyed target therefore
            // counts as no target.
            if (newTarget != _currentTarget)
            {
                if (newTarget != null)
                    Debug.Log($"[TargetBracket] Target gewechselt: {(_currentTarget?.name ?? "null")} → {newTarget.name}");
                else if (_currentTarget != null)
                    Debug.Log($"[TargetBracket] Target entfernt: {_currentTarget.name} → null");
                
                // SpawnRing always removes the previous ring first, so passing null here just
                // clears it.
                SpawnRing(newTarget);
                _currentTarget = newTarget;
            }

            // Kein Target → nichts zu tun
            if (_activeRing == null || _currentTarget == null) return;

            // Position: über dem Target-Mittelpunkt
            Vector3 center = GetTargetCenter(_currentTarget);
            // The ring is not parented to the target, so it has to be repositioned every frame to
            // follow it.
            _activeRing.transform.position = center;

            // Rotation: immer in Kamera-Richtung schauen
            Vector3 toCamera = _cam.transform.position - center;
            if (toCamera != Vector3.zero)
                _activeRing.transform.rotation = Quaternion.LookRotation(-toCamera);

            // Langsames Spin: der Winkel läuft weiter, da die Rotation oben jeden Frame neu gesetzt wird
            _spinAngle += spinSpeed * Time.deltaTime;
            // Rotates about local Z by the whole accumulated angle, on top of the camera-facing
            // rotation. At 30 degrees per second, after 3 s this adds 90 degrees.
            _activeRing.transform.Rotate(Vector3.forward, _spinAngle, Space.Self);

            // Skalierung nach Target-Größe + Puls
            float size  = Mathf.Max(GetTargetBoundsRadius(_currentTarget) * 2f * sizeOffset, minSize);
            float pulse = 1f + Mathf.Sin(Time.time * pulseSpeed) * pulseAmount;
            float scale = size * pulse;

            // LineRenderer-Dicke skalieren (für den prozeduralen Fallback)
            LineRenderer lr = _activeRing.GetComponent<LineRenderer>();
            if (lr != null)
                lr.widthMultiplier = Mathf.Max(0.06f, scale * 0.015f);

            // The procedural circle has radius 1 in local units and the ring sits at the scene
            // root, so its world radius equals scale.
            _activeRing.transform.localScale = Vector3.one * scale;
        }

        private void OnDestroy()
        {
            if (_activeRing != null) Destroy(_activeRing);
            if (_ringMaterial != null) Destroy(_ringMaterial);
        }

        // ------------------------------------------------------------------
        //  Ring-Erstellung & Auswahl
        // ------------------------------------------------------------------

        private void SpawnRing(Transform target)
        {
            // Altes Ring löschen
            if (_activeRing != null)
            {
                // Destroy takes effect at the end of the frame, so the old ring can still exist
                // for the rest of this frame alongside the new one.
                Destroy(_activeRing);
                if (_ringMaterial != null) Destroy(_ringMaterial);
                _activeRing = null;
            }

            if (target == null) return;

            // Ziel-Klassifizierung
            bool isHostile = false;
            // Any exception from the tag check leaves the target classified as not hostile.
            try { isHostile = target.CompareTag("Enemy"); } catch { }

            // Ring-Prefab wählen basierend auf Klassifizierung
            GameObject prefabToUse = null;
            // Example of the fallback chain: a hostile target with only greenRingPrefab assigned
            // gets no prefab, because green is only for non-hostile targets. With neutral also
            // unassigned it gets a procedural ring with the hostile colour.
            if (isHostile && redRingPrefab != null)
                prefabToUse = redRingPrefab;
            else if (!isHostile && greenRingPrefab != null)
                prefabToUse = greenRingPrefab;
            else if (neutralRingPrefab != null)
                prefabToUse = neutralRingPrefab; // Fallback

            // Wenn Prefab vorhanden → Instanz erstellen
            if (prefabToUse != null)
            {
                // Instantiated at the scene root, not under the target or this object; LateUpdate
                // positions it.
                _activeRing = Object.Instantiate(prefabToUse);

                // Physik ausschalten (falls Kollider im Prefab vorhanden)
                Collider col = _activeRing.GetComponent<Collider>();
                // GetComponent returns only the first Collider on the root object, so colliders on
                // child objects of the prefab stay enabled.
                if (col != null) col.enabled = false;

                Debug.Log($"[TargetBracket] ✓ Ring erstellt (Prefab): {prefabToUse.name} für {target.name} (Hostile={isHostile})");
                // Renamed so that Awake of a later instance can find and remove it.
                _activeRing.name = "ActiveTargetRing";
                return;
            }

            // Fallback: Prozeduraler Ring (wenn kein Prefab zugewiesen)
            Debug.Log($"[TargetBracket] ✓ Ring erstellt (Procedural LineRenderer) für {target.name} (Hostile={isHostile})");
            _activeRing = new GameObject("ActiveTargetRing_Line");
            LineRenderer line = _activeRing.AddComponent<LineRenderer>();

            // Local-space points let the transform's position, rotation and scale move the whole
            // circle, and loop joins the last point back to the first.
            line.useWorldSpace       = false;
            line.loop                = true;
            line.widthMultiplier     = 0.12f;
            line.positionCount       = 48;
            line.shadowCastingMode   = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows      = false;

            // Kept in _ringMaterial so it can be destroyed when this ring is replaced or this
            // component is destroyed.
            Material m = _ringMaterial = BuildRingMaterial(isHostile);
            line.material = m;

            for (int i = 0; i < 48; i++)
            {
                // 48 points at steps of 7.5 degrees (2π/48 radians) on a unit circle in the local
                // XY plane.
                float angle = (i / 48f) * Mathf.PI * 2f;
                line.SetPosition(i, new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f));
            }

            _activeRing.name = "ActiveTargetRing";
        }

        // ------------------------------------------------------------------
        //  Material helper — erstellt ein einfaches, leuchtendes Linien-Material
        // ------------------------------------------------------------------
        private Material BuildRingMaterial(bool isHostile)
        {
            // Shader.Find returns null when no shader of that name is available, so the URP unlit
            // shader is tried first and the built-in Unlit/Color is used otherwise.
            var shader = Shader.Find("Universal Render Pipeline/Unlit")
                         ?? Shader.Find("Unlit/Color");

            Material m = new Material(shader);
            // Channel values above 1 are HDR intensities, which can drive post-processing such as
            // bloom.
            Color col = isHostile
                ? new Color(4f, 0.2f, 0.1f, 1f)   // heftig rot, HDR
                : new Color(0.1f, 3f, 2f, 1f);    // heftig grün, HDR

            // Each colour property is set only where the chosen shader has it: _BaseColor for the
            // URP shader and _Color for the built-in one.
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", col);
            if (m.HasProperty("_Color"))    m.SetColor("_Color", col);
            if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", col);
            m.EnableKeyword("_EMISSION");
            return m;
        }

        // ------------------------------------------------------------------
        //  Hilfsmethoden
        // ------------------------------------------------------------------
        private Vector3 GetTargetCenter(Transform target)
        {
            // The bounds are the world-space, axis-aligned union of all model renderers. A target
            // without any falls back to its pivot position.
            Renderer[] rs = GetModelRenderers(target);
            if (rs.Length == 0) return target.position;

            // Starting from the first renderer's bounds avoids a union with a default Bounds at
            // the origin, which would pull the centre toward (0,0,0).
            Bounds b = rs[0].bounds;
            foreach (Renderer r in rs) b.Encapsulate(r.bounds);
            return b.center;
        }

        private float GetTargetBoundsRadius(Transform target)
        {
            Renderer[] rs = GetModelRenderers(target);
            if (rs.Length == 0) return 1f;

            Bounds b = rs[0].bounds;
            foreach (Renderer r in rs) b.Encapsulate(r.bounds);
            // The largest half-extent, so the ring covers the longest axis: extents (1, 0.5, 3)
            // give 3.
            return Mathf.Max(b.extents.x, b.extents.y, b.extents.z);
        }

        private Renderer[] GetModelRenderers(Transform target)
        {
            // Without arguments, GetComponentsInChildren skips inactive children and includes the
            // target's own Renderer.
            Renderer[] all = target.GetComponentsInChildren<Renderer>();
            List<Renderer> valid = new List<Renderer>();
            foreach (Renderer r in all)
            {
                // Text and UI Graphic objects that carry a Renderer are excluded, so labels or
                // bars attached to the target neither enlarge nor shift the ring.
                if (r.GetComponent<TMP_Text>() != null) continue;
                if (r.GetComponent<Graphic>()  != null) continue;

                valid.Add(r);
            }
            return valid.ToArray();
        }
    }
}
