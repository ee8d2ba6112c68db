using UnityEngine;

namespace BrasaVia.UI
{
    /// <summary>
    /// Dock-Button im Combat-Canvas (erscheint in Reichweite einer Station).
    /// </summary>
    public class DockButtonUI : MonoBehaviour
    {
    }
}
