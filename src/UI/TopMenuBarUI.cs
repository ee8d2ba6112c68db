using UnityEngine;

namespace BrasaVia.UI
{
    /// <summary>
    /// Obere Menüleiste (Icon-Buttons) im TopBar-Canvas.
    /// </summary>
    public class TopMenuBarUI : MonoBehaviour
    {
    }
}
