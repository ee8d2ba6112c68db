using UnityEngine;
using UnityEngine.InputSystem;

namespace BrasaVia.UI
{
    /// <summary>
    /// Zeigt das Steering-Crosshair an, wenn RMB gehalten wird.
    /// Bewegt das Crosshair visuell mit der Maus, um zu zeigen, wohin das Schiff steuert.
    /// </summary>
    public class SteeringIndicatorUI : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("Crosshair GameObject (wird ein-/ausgeblendet)")]
        [SerializeField] private GameObject steeringCrosshair;
        
        [Tooltip("RectTransform des Crosshairs (für Positionierung)")]
        [SerializeField] private RectTransform crosshairRect;
        
        [Header("Settings")]
        [SerializeField] private float crosshairSensitivity = 2f;

        private MouseSteering _playerShip;
        private Vector2 _crosshairOffset;

        /// <summary>
        /// Looks up MouseSteering at Start; if it is not there yet, Update keeps looking.
        /// </summary>
        private void Start()
        {
            _playerShip = FindFirstObjectByType<MouseSteering>();
            
            if (_playerShip == null)
            {
                Debug.LogWarning("[SteeringIndicatorUI] Kein MouseSteering-Script gefunden!");
            }
            
            // Crosshair standardmäßig ausblenden
            if (steeringCrosshair != null)
            {
                steeringCrosshair.SetActive(false);
            }
        }

        private void Update()
        {
            if (_playerShip == null) _playerShip = FindFirstObjectByType<MouseSteering>();
            if (_playerShip == null || steeringCrosshair == null)
                return;
            
            bool isSteering = _playerShip.IsSteeringHeld;
            
            // Crosshair ein/ausblenden basierend auf RMB-Status
            steeringCrosshair.SetActive(isSteering);
            
            if (isSteering)
            {
                // Crosshair-Offset mit Maus bewegen (visuell sichtbar machen)
                var mouse = Mouse.current;
                if (mouse != null && crosshairRect != null)
                {
                    Vector2 mouseDelta = mouse.delta.ReadValue();
                    // The mouse delta is already per frame, so it is not scaled by deltaTime.
                    _crosshairOffset += mouseDelta * crosshairSensitivity;
                    
                    // Offset begrenzen (im Screen)
                    float maxRadius = Screen.width * 0.4f;
                    float maxHeight = Screen.height * 0.4f;
                    _crosshairOffset.x = Mathf.Clamp(_crosshairOffset.x, -maxRadius, maxRadius);
                    _crosshairOffset.y = Mathf.Clamp(_crosshairOffset.y, -maxHeight, maxHeight);
                    
                    // Crosshair-Position aktualisieren
                    crosshairRect.anchoredPosition = _crosshairOffset;
                }
            }
            else
            {
                // Crosshair zentriert lassen wenn nicht gesteuert wird
                _crosshairOffset = Vector2.zero;
            }
        }
    }
}
