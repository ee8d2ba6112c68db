using System.Collections;
using UnityEngine;
using TMPro;

namespace BrasaVia.UI
{
    /// <summary>
    /// Art einer Toast-Meldung; bestimmt die Textfarbe.
    /// </summary>
    public enum NotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }

    /// <summary>
    /// NotificationToast - zeigt eine kurze Meldung (Toast), eingefärbt nach Typ,
    /// und blendet sie nach der angegebenen Dauer wieder aus.
    /// Ein neuer Toast ersetzt den laufenden und startet die Dauer neu.
    /// </summary>
    public class NotificationToast : MonoBehaviour
    {
        [Header("UI References")]
        [Tooltip("Panel des Toasts (wird ein-/ausgeblendet)")]
        public GameObject toastPanel;

        [Tooltip("Text-Komponente für die Meldung")]
        public TextMeshProUGUI messageText;

        [Header("Farben nach Typ")]
        public Color colorInfo = new Color(0.9f, 0.9f, 0.9f);
        public Color colorSuccess = new Color(0.4f, 1f, 0.4f);
        public Color colorWarning = new Color(1f, 0.85f, 0.2f);
        public Color colorError = new Color(1f, 0.3f, 0.3f);

        private Coroutine _hideRoutine;

        /// <summary>
        /// Zeigt die Meldung im Farbton des Typs und blendet sie nach duration Sekunden
        /// (unscaled, läuft auch bei Pause) wieder aus.
        /// </summary>
        public void Show(string message, NotificationType type, float duration)
        {
            if (messageText != null)
            {
                messageText.text = message;
                messageText.color = GetTypeColor(type);
            }
            if (toastPanel != null)
                toastPanel.SetActive(true);

            if (_hideRoutine != null)
                StopCoroutine(_hideRoutine);
            _hideRoutine = StartCoroutine(HideAfter(duration));
        }

        private IEnumerator HideAfter(float duration)
        {
            yield return new WaitForSecondsRealtime(duration);
            if (toastPanel != null)
                toastPanel.SetActive(false);
            _hideRoutine = null;
        }

        private Color GetTypeColor(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.Success: return colorSuccess;
                case NotificationType.Warning: return colorWarning;
                case NotificationType.Error:   return colorError;
                default:                       return colorInfo;
            }
        }
    }
}
