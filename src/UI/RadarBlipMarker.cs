using UnityEngine;

namespace BrasaVia.UI
{
    /// <summary>
    /// Marker-Component: Kennzeichnet GameObjects als Radar-Blips.
    /// 
    /// SETUP:
    /// 1. Hänge dieses Script an alle Stationen, Items, etc.
    /// 2. Setze blipType im Inspector (Station, Item, Friendly, etc.)
    /// 3. RadarUI wird diese Objekte automatisch in seiner Umgebungsscan erkennen
    /// 
    /// BEISPIEL:
    /// - Stationen: RadarBlipMarker + blipType = Station
    /// - Items/Drops: RadarBlipMarker + blipType = Item
    /// - Pickups: RadarBlipMarker + blipType = Item
    /// </summary>
    public class RadarBlipMarker : MonoBehaviour
    {
        /// <summary>
        /// RadarUI reads this when it creates the blip, and it takes priority over the object's
        /// layer.
        /// </summary>
        [Tooltip("Typ des Radar-Blips (bestimmt Farbe/Icon)")]
        public RadarBlipType blipType;

        /// <summary>
        /// Neither useCustomColor nor customColor is read by RadarUI or RadarBlip.
        /// </summary>
        [Tooltip("Custom Farbe verwenden?")]
        public bool useCustomColor = false;

        [Tooltip("Custom Farbe (optional, überschreibt Standard-Farbe)")]
        public Color customColor = Color.white;
    }
}
