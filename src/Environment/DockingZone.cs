using UnityEngine;

namespace BrasaVia.Environment
{
    /// <summary>
    /// Andockbereich einer Station. Die Sektorkarte zeigt ihn mit dem Stationsnamen an.
    /// </summary>
    public class DockingZone : MonoBehaviour
    {
        [Tooltip("Name der Station (Anzeige auf der Sektorkarte)")]
        public string stationName;
    }
}
