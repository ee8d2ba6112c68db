using UnityEngine;
using HUDIndicator;

namespace BrasaVia.UI
{
    /// <summary>
    /// Entfernt automatisch den HUDIndicator vom Objekt, wenn das Objekt zerstört wird.
    /// </summary>
    public class IndicatorAutoRemove : MonoBehaviour
    {
        /// <summary>
        /// Removes the indicator when the tracked object is destroyed, if a manager still exists.
        /// </summary>
        private void OnDestroy()
        {
            // Indicator entfernen
            if (IndicatorManager.Instance != null)
            {
                IndicatorManager.Instance.RemoveIndicator(gameObject);
            }
        }
    }
}
