/*
 * Holds the settings of one menu entry (its type, the context it appears in, and either a static
 * submenu panel or dynamically built items) and decides from the docked state whether the entry
 * should be shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BrasaVia.UI
{
    /// <summary>
    /// Einzelner Button (oder Submenu-Panel) im CommMenu
    /// </summary>
    public class MenuButton : MonoBehaviour
    {
        [Header("Button Configuration")]
        [Tooltip("Typ dieses Buttons (bestimmt Funktionalität)")]
        public MenuButtonType buttonType;
        
        [Tooltip("Wann soll dieser Button sichtbar sein?")]
        public MenuContext requiredContext;
        
        [Header("Submenu - Option 1: Static Panel")]
        [Tooltip("Optional: Vorgefertigtes Submenu-Panel (altes System)")]
        public GameObject submenuPanel;
        
        [Header("Submenu - Option 2: Dynamic Items")]
        [Tooltip("Submenu-Items die dynamisch generiert werden (neues System)")]
        public SubMenuItem[] subMenuItems = new SubMenuItem[0];
        
        [Tooltip("Wenn true, werden SubMenuItems verwendet statt submenuPanel")]
        public bool useDynamicSubmenu = true;
        
        [Header("References")]
        [Tooltip("Automatisch gefunden, oder manuell zuweisen")]
        public Button button;
        
        void Awake()
        {
            // Only fills the reference when none was assigned in the Inspector, so a manually set
            // Button is kept.
            if (button == null)
                button = GetComponent<Button>();
        }
        
        /// <summary>
        /// Prüft ob dieser Button im aktuellen Kontext sichtbar sein soll
        /// </summary>
        public bool ShouldBeVisible(bool isDocked)
        {
            // Always ignores the flag, SpaceOnly wants false and DockedOnly wants true; e.g. a
            // SpaceOnly button returns false while docked.
            switch (requiredContext)
            {
                case MenuContext.Always:
                    return true;
                    
                case MenuContext.SpaceOnly:
                    return !isDocked;
                    
                case MenuContext.DockedOnly:
                    return isDocked;
                    
                // Any other enum value hides the button rather than showing it.
                default:
                    return false;
            }
        }
    }
}
