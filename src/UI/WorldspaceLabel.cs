/*
 * Creates a child TextMeshPro label above this object that shows its name, its distance to the
 * player object, or both. Start caches the main camera and the first MouseSteering object's
 * transform, then builds the label. Each LateUpdate turns the label to face away from the camera
 * and rewrites the text. The label object is destroyed together with this component.
 */
using TMPro;
using UnityEngine;

namespace BrasaVia.UI
{
    /// <summary>
    /// Zeigt Name + Distanz als Worldspace-Label über der Planet Hülle
    /// </summary>
    public class WorldspaceLabel : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private float  yOffset      = 3.5f;
        [SerializeField] private float  fontSize     = 3.0f;
        [SerializeField] private Color  textColor    = new Color(1f, 0.85f, 0.2f);
        [SerializeField] private bool   showDistance = true;
        [SerializeField] private bool   showName     = false;

        private Transform    _cam;
        private Transform    _player;
        private GameObject   _labelGO;
        private TextMeshPro  _tmp;

        private void Start()
        {
            // Both lookups happen only once; if neither exists at Start, the label never turns and
            // never shows a distance.
            _cam    = Camera.main?.transform;
            _player = FindFirstObjectByType<MouseSteering>()?.transform;
            BuildLabel();
        }

        private void LateUpdate()
        {
            // LateUpdate runs after movement, so the facing and the distance use this frame's
            // final positions.
            if (_labelGO == null) return;

            // zu Kamera (fetzt noch)
            if (_cam != null)
                _labelGO.transform.rotation =
                    Quaternion.LookRotation(_labelGO.transform.position - _cam.position);

            // Distanz aktualisieren
            UpdateText();
        }

        private void OnDestroy()
        {
            if (_labelGO != null) Destroy(_labelGO);
        }

        /// <summary>
        /// Versteckt Label
        /// </summary>
        public void Hide() => _labelGO?.SetActive(false);

        // Private
        private void BuildLabel()
        {
            _labelGO = new GameObject("WorldspaceLabel");
            _labelGO.transform.SetParent(transform, false);
            // As a child, the label follows this object, sitting yOffset units above its pivot in
            // local space.
            _labelGO.transform.localPosition = new Vector3(0f, yOffset, 0f);

            _tmp = _labelGO.AddComponent<TextMeshPro>();
            _tmp.alignment  = TextAlignmentOptions.Center;
            _tmp.fontSize   = fontSize;
            _tmp.color      = textColor;
            _tmp.fontStyle  = FontStyles.Bold;

            UpdateText();
        }

        private void UpdateText()
        {
            if (_tmp == null) return;

            string namePart     = showName ? gameObject.name : "";
            string distancePart = "";

            if (showDistance && _player != null)
            {
                float dist = Vector3.Distance(transform.position, _player.position);
                // Example: 1534 gives "1.5 km". 999.6 stays under the threshold but F0 rounds it,
                // so it shows "1000 m".
                distancePart = dist >= 1000f
                    ? $"{dist / 1000f:F1} km"
                    : $"{dist:F0} m";
            }

            // The newline is added only when both parts are non-empty; with neither part, the
            // label is empty.
            _tmp.text = (namePart + (namePart.Length > 0 && distancePart.Length > 0 ? "\n" : "") + distancePart).Trim();
        }
    }
}
