/*
 * Shows the locked target's name, health, an energy placeholder and its distance to the player
 * ship in a HUD panel. SetTarget and ClearTarget switch the target: they move the subscription to
 * the target's Health.OnHealthChanged event and show or hide the panel. SetTarget also fills the
 * panel right away. LateUpdate then refreshes all values at most once per updateInterval and hides
 * the panel once the target is gone, while the health event updates the bar in between. The player
 * transform is found through its MouseSteering component.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrasaVia.Weapons;

namespace BrasaVia.UI
{
    /// <summary>
    /// HUD-Display für aktuelles Ziel (Name, Health, Energie, Distanz).
    /// </summary>
    public class TargetLockUI : MonoBehaviour
    {
        /// <summary>
        /// Every reference here is optional and skipped when missing; only a missing targetPanel is
        /// logged, in SetTarget.
        /// </summary>
        [Header("UI References")]
        [Tooltip("Panel-Container (wird ein-/ausgeblendet)")]
        public GameObject targetPanel;
        
        [Tooltip("Name des Ziels (TextMeshPro)")]
        public TextMeshProUGUI targetNameText;
        
        [Tooltip("Health Bar des Ziels (Filled Image)")]
        public Image targetHealthBar;
        
        [Tooltip("Health Text (z.B. '850/1000')")]
        public TextMeshProUGUI targetHealthText;
        
        [Tooltip("Energy Bar des Ziels (Filled Image)")]
        public Image targetEnergyBar;
        
        [Tooltip("Energy Text (z.B. '450/600')")]
        public TextMeshProUGUI targetEnergyText;
        
        [Tooltip("Distanz-Anzeige (in Metern)")]
        public TextMeshProUGUI distanceText;
        
        /// <summary>
        /// A value of 0.1 allows about ten full refreshes per second.
        /// </summary>
        [Header("Settings")]
        [Tooltip("Update-Frequenz (Sekunden)")]
        public float updateInterval = 0.1f;
        
        /// <summary>
        /// _targetHealth is the Health found under _currentTarget and is the only object whose
        /// event this component subscribes to.
        /// </summary>
        private GameObject _currentTarget;
        private Health     _targetHealth;
        private Transform  _playerTransform;
        private float      _lastUpdateTime;
        
        /// <summary>
        /// Set in Awake by each instance, so the last one to wake is the one reachable here.
        /// </summary>
        public static TargetLockUI Instance { get; private set; }
        
        private void Awake()
        {
            Instance = this;
        }
        
        private void OnDestroy()
        {
            // Unsubscribe von Events
            if (_targetHealth != null)
            {
                // The Health object can outlive this UI, and the subscription would otherwise keep
                // calling into a destroyed component.
                _targetHealth.OnHealthChanged -= OnTargetHealthChanged;
            }
        }
        
        private void Start()
        {
            // Initialisiere Bars auf 0
            if (targetHealthBar != null)
            {
                targetHealthBar.fillAmount = 0f;
                // Filled type with the Horizontal method makes fillAmount crop the image
                // horizontally; with another image type, fillAmount has no visible effect.
                targetHealthBar.type = Image.Type.Filled;
                targetHealthBar.fillMethod = Image.FillMethod.Horizontal;
            }
            
            if (targetEnergyBar != null)
            {
                targetEnergyBar.fillAmount = 0f;
                targetEnergyBar.type = Image.Type.Filled;
                targetEnergyBar.fillMethod = Image.FillMethod.Horizontal;
            }
            
            // Finde Player-Schiff (MouseSteering ist eindeutig für Player-Spaceship)
            MouseSteering playerSteering = FindFirstObjectByType<MouseSteering>();
            if (playerSteering != null)
            {
                _playerTransform = playerSteering.transform;
            }
            
            // Panel initial verstecken
            ClearTarget();
        }
        
        private void LateUpdate()
        {
            // Nochmaliger Versuch Player-Transform zu finden falls noch NULL
            if (_playerTransform == null)
            {
                MouseSteering playerSteering = FindFirstObjectByType<MouseSteering>();
                if (playerSteering != null)
                {
                    _playerTransform = playerSteering.transform;
                }
            }
            
            // Unity's null check also treats a destroyed target as null, so a destroyed target
            // hides the panel without a call to ClearTarget.
            if (_currentTarget == null)
            {
                if (targetPanel != null && targetPanel.activeSelf)
                {
                    Debug.Log("[TargetLockUI] LateUpdate() versteckt Panel - _currentTarget ist NULL");
                    targetPanel.SetActive(false);
                }
                return;
            }
            
            // Update-Intervall prüfen
            if (Time.time - _lastUpdateTime < updateInterval) return;
            // With an interval of 0.1 and a refresh at 5.00 s, every frame before 5.10 s returns
            // early above.
            _lastUpdateTime = Time.time;
            
            // Update UI mit aktuellen Werten
            UpdateTargetInfo();
        }

        /// <summary>
        /// Setzt ein neues Ziel für die Anzeige.
        /// </summary>
        public void SetTarget(GameObject target)
        {
            Debug.Log($"[TargetLockUI] SetTarget aufgerufen mit: {(target != null ? target.name : "NULL")}");
            
            // Unsubscribe von altem Target
            if (_targetHealth != null)
            {
                // Unsubscribing before the switch keeps at most one Health subscribed, so repeated
                // calls with the same target do not stack handlers.
                _targetHealth.OnHealthChanged -= OnTargetHealthChanged;
            }
            
            _currentTarget = target;
            // The Health can sit on the target itself or on an active child. A null target leaves
            // _targetHealth null through the null-conditional operator.
            _targetHealth  = target?.GetComponentInChildren<Health>();

            if (_targetHealth != null)
            {
                _targetHealth.OnHealthChanged += OnTargetHealthChanged;
                Debug.Log($"[TargetLockUI] Health-Komponente gefunden für {target.name} → HP: {_targetHealth.CurrentHealth}/{_targetHealth.MaxHealth}");
            }
            else if (target != null)
            {
                Debug.LogWarning($"[TargetLockUI] Keine Health-Komponente gefunden für {target.name}");
            }
            
            // Panel aktivieren
            if (targetPanel != null)
            {
                Debug.Log($"[TargetLockUI] Panel aktivieren: {target != null} | Panel war: {targetPanel.activeSelf}");
                // The panel is visible only for a non-null target. SetTarget(null) hides it like
                // ClearTarget and also drops the subscription.
                targetPanel.SetActive(target != null);
                
                // Force Canvas-Refresh
                if (target != null)
                {
                    // Applies pending canvas layout now, so the panel that was just activated is
                    // laid out before the values are written below.
                    Canvas.ForceUpdateCanvases();
                }
            }
            else
            {
                Debug.LogError("[TargetLockUI] ⚠️ targetPanel ist NULL! Inspector prüfen!");
            }
            
            // Sofort UI aktualisieren
            if (target != null)
            {
                // Fills the panel at once instead of waiting for the next interval in LateUpdate.
                UpdateTargetInfo();
            }
        }
        
        /// <summary>
        /// Entfernt das aktuelle Ziel aus der Anzeige.
        /// </summary>
        public void ClearTarget()
        {
            // Unsubscribe
            if (_targetHealth != null)
            {
                // Also called from Start, so the panel begins hidden.
                _targetHealth.OnHealthChanged -= OnTargetHealthChanged;
            }
            
            _currentTarget = null;
            _targetHealth  = null;
            
            // Panel verstecken
            if (targetPanel != null)
            {
                targetPanel.SetActive(false);
            }
        }
        
        /// <summary>
        /// Aktualisiert alle UI-Elemente mit aktuellen Zielwerten.
        /// </summary>
        private void UpdateTargetInfo()
        {
            if (_currentTarget == null)
            {
                Debug.LogWarning("[TargetLockUI] UpdateTargetInfo() aufgerufen aber _currentTarget ist NULL!");
                return;
            }

            // Name
            if (targetNameText != null)
                targetNameText.text = _currentTarget.name;
            
            // Health (mit Update)
            if (_targetHealth != null)
            {
                // Enable Health Bar GameObject
                if (targetHealthBar != null)
                {
                    // The bar's parent object is the one toggled, so whatever frames the bar shows
                    // and hides with it.
                    targetHealthBar.transform.parent?.gameObject.SetActive(true);
                    // A MaxHealth of zero or less yields an empty bar instead of a division by
                    // zero, and Clamp01 keeps the fill within 0 to 1.
                    float healthPercent = _targetHealth.MaxHealth > 0 
                        ? (_targetHealth.CurrentHealth / _targetHealth.MaxHealth) 
                        : 0f;
                    targetHealthBar.fillAmount = Mathf.Clamp01(healthPercent);
                }
                
                // Health Text
                if (targetHealthText != null)
                    targetHealthText.text = $"{_targetHealth.CurrentHealth:F0}/{_targetHealth.MaxHealth:F0}";
                
                // Energy Bar (dummy - nicht auf Ships/Stations)
                if (targetEnergyBar != null)
                {
                    // Whenever Health exists, the energy bar is shown, but it is always empty and
                    // its text is cleared.
                    targetEnergyBar.transform.parent.gameObject.SetActive(true);
                    targetEnergyBar.fillAmount = 0f;
                }
                
                // Energy Text
                if (targetEnergyText != null)
                    targetEnergyText.text = "";
            }
            else
            {
                // Disable Health Bar wenn kein Health vorhanden
                if (targetHealthBar != null)
                    targetHealthBar.transform.parent?.gameObject.SetActive(false);
                
                // Disable Energy Bar
                if (targetEnergyBar != null)
                    targetEnergyBar.transform.parent.gameObject.SetActive(false);
                
                // Clear Texts
                if (targetHealthText != null)
                    targetHealthText.text = "";
                
                if (targetEnergyText != null)
                    targetEnergyText.text = "";
            }
            
            // Distanz
            if (distanceText != null && _playerTransform != null)
            {
                float distance = Vector3.Distance(
                    _playerTransform.position,
                    _currentTarget.transform.position
                );
                // F0 rounds to whole metres, so 123.6 becomes "124m".
                distanceText.text = $"{distance:F0}m";
                
                // Warne bei sehr großen Distanzen
                if (distance > 500f)
                {
                    // Logged on every refresh while the target is beyond 500 units, so at most
                    // once per updateInterval.
                    Debug.LogWarning($"[TargetLockUI] ⚠️ Sehr große Distanz! Ship: {_playerTransform.position}, Target: {_currentTarget.transform.position}, Distance: {distance:F0}m");
                }
            }
        }
        
        /// <summary>
        /// Callback für Health-Update-Event.
        /// </summary>
        private void OnTargetHealthChanged(float healthPercent)
        {
            // The event's float is used directly as the fill amount, while the text below is
            // rebuilt from the Health values instead.
            if (targetHealthBar != null)
                targetHealthBar.fillAmount = healthPercent;
            
            if (targetHealthText != null && _targetHealth != null)
                targetHealthText.text = $"{_targetHealth.CurrentHealth:F0}/{_targetHealth.MaxHealth:F0}";
        }
    }
}
