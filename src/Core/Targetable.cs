using UnityEngine;

namespace BrasaVia.Core
{
    /// <summary>
    /// Kennzeichnet ein GameObject als anvisierbares Ziel (NPC, Station, Asteroid).
    /// Wird vom TargetingSystem verwendet.
    /// </summary>
    public class Targetable : MonoBehaviour
    {
        [Header("Target Info")]
        [Tooltip("Anzeigename im UI")]
        public string displayName = "Unknown";

        [Tooltip("Target-Typ für UI-Darstellung")]
        public TargetType targetType;

        [Header("Visual Settings")]
        [Tooltip("Farbe des Target-Rings (optional, überschreibt Standard)")]
        public Color customTargetColor = Color.cyan;

        [Tooltip("Custom-Farbe verwenden?")]
        public bool useCustomColor = false;
    }
}
