using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BrasaVia.UI
{
    /// <summary>
    /// Popup bei Verbindungsverlust (Zone, Master, Chat) mit optionalem Reconnect-Button.
    /// Wird von ConnectionMonitor über Show() geöffnet.
    /// </summary>
    public class DisconnectPopup : MonoBehaviour
    {
        [Header("UI References")]
        [Tooltip("Panel-Container (wird ein-/ausgeblendet)")]
        public GameObject popupPanel;

        [Tooltip("Grund des Verbindungsverlusts")]
        public TextMeshProUGUI reasonText;

        [Tooltip("Reconnect-Button (nur sichtbar, wenn ein Reconnect möglich ist)")]
        public Button reconnectButton;

        private Action _onReconnect;

        private void Awake()
        {
            if (reconnectButton != null)
                reconnectButton.onClick.AddListener(OnReconnectClicked);
            if (popupPanel != null)
                popupPanel.SetActive(false);
        }

        /// <summary>Zeigt den Grund; ohne onReconnect gibt es keinen Reconnect-Button.</summary>
        public void Show(string reason, Action onReconnect)
        {
            _onReconnect = onReconnect;
            if (reasonText != null)
                reasonText.text = reason;
            if (reconnectButton != null)
                reconnectButton.gameObject.SetActive(onReconnect != null);
            if (popupPanel != null)
                popupPanel.SetActive(true);
        }

        private void OnReconnectClicked()
        {
            // Erst ausblenden, dann reconnecten: ein neuer Verlust kann das Popup sofort wieder öffnen.
            var callback = _onReconnect;
            _onReconnect = null;
            if (popupPanel != null)
                popupPanel.SetActive(false);
            callback?.Invoke();
        }
    }
}
