using UnityEngine;

namespace BrasaVia.UI
{
    /// <summary>
    /// Panel der aktiven passiven Boni im TopBar-Canvas.
    /// </summary>
    public class PassiveBuffsPanel : MonoBehaviour
    {
    }
}
