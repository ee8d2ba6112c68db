using UnityEngine;

namespace BrasaVia.Mining
{
    /// <summary>
    /// Inhalt eines Asteroiden (Rohstoff + Menge). Wird vom AsteroidScanner gescannt.
    /// </summary>
    public class AsteroidContent : MonoBehaviour
    {
        [Header("Inhalt")]
        [Tooltip("Rohstoff im Asteroiden (None = leer)")]
        public ResourceType resourceType = ResourceType.None;

        [Tooltip("Menge in Einheiten")]
        public float resourceAmount = 100f;

        /// <summary>
        /// Meldet den Scan des Asteroiden.
        /// </summary>
        public void Scan()
        {
            Debug.Log($"[AsteroidContent] {gameObject.name} gescannt: {resourceType} ({resourceAmount:F0})");
        }

        /// <summary>
        /// Anzeigename des Rohstoffs.
        /// </summary>
        public string GetResourceName()
        {
            switch (resourceType)
            {
                case ResourceType.Ferro:    return "Ferro";
                case ResourceType.Tylonite: return "Tylonit";
                case ResourceType.Void:     return "Void";
                default:                    return "Leer";
            }
        }

        /// <summary>
        /// Farbe des Scan-Ergebnisses je Rohstoff.
        /// </summary>
        public Color GetScanColor()
        {
            switch (resourceType)
            {
                case ResourceType.Ferro:    return new Color(0.85f, 0.55f, 0.3f);  // Rostbraun
                case ResourceType.Tylonite: return new Color(0.3f, 0.9f, 0.9f);   // Türkis
                case ResourceType.Void:     return new Color(0.7f, 0.3f, 1f);     // Violett
                default:                    return Color.gray;
            }
        }
    }
}
