using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using BrasaVia.Core;

namespace BrasaVia.UI
{
    /// <summary>
    /// Gameplay-UI: Full-Screen Menu Controller (DYNAMISCHES SYSTEM)
    /// Automatische Button-Discovery: Buttons in MainBar toggeln automatisch ihr Submenu
    /// 
    /// WICHTIG: Buttons benutzen KEINE UnityEvents, sondern werden automatisch erkannt!
    /// - Kein Inspector-Setup pro Button nötig
    /// </summary>
    public class FullScreenMenuControllerDynamic : MonoBehaviour
    {
        [Header("Auto-Discovery")]
        [Tooltip("Parent Container mit allen MainBar-Buttons (mit MenuButton Components)")]
        [SerializeField] private Transform mainBarContainer;

        [Header("Submenu Management")]
        [Tooltip("SubMenuManager für dynamische Submenu-Generierung")]
        [SerializeField] private SubMenuManager subMenuManager;

        [Header("Settings")]
        [Tooltip("Debug-Logs aktivieren")]
        [SerializeField] private bool showDebugLogs = true;

        // Runtime
        private readonly List<MenuButton> _allMenuButtons = new List<MenuButton>();
        /// <summary>
        /// Holds the static submenu panel opened last, so a second ShowSubmenu call with the same
        /// panel can close it instead of reopening.
        /// </summary>
        private GameObject _currentActiveSubmenu;
        /// <summary>
        /// The button whose submenu is open; a second click on the same button closes it, and
        /// HideAllSubmenus always resets this to null.
        /// </summary>
        private MenuButton _currentActiveMenuButton;

        /// <summary>Wird ausgelöst, wenn CloseMenu das Menü schließt.</summary>
        public event System.Action OnMenuClosed;

        /// <summary>
        /// Buttons are discovered once here, so buttons added under mainBarContainer later are
        /// never registered, shown or hidden.
        /// </summary>
        void Awake()
        {
            DiscoverMenuButtons();
        }

        /// <summary>
        /// Order matters: listeners first, then visibility by dock state, then every submenu
        /// closed, so the menu always reopens with no submenu open.
        /// </summary>
        void OnEnable()
        {
            RegisterButtonEvents();
            UpdateButtonVisibility();
            HideAllSubmenus();
        }

        void OnDisable()
        {
            // Listeners are removed on disable so that the next OnEnable, which adds them again,
            // does not make one click fire twice.
            UnregisterButtonEvents();
        }

        /// <summary>
        /// Findet alle MenuButton Components im mainBarContainer
        /// </summary>
        void DiscoverMenuButtons()
        {
            _allMenuButtons.Clear();

            if (mainBarContainer == null)
            {
                Debug.LogError("[FullScreenMenu] mainBarContainer nicht zugewiesen!");
                return;
            }

            // Passing true also finds buttons that are inactive, which UpdateButtonVisibility
            // relies on to show a button it hid earlier.
            MenuButton[] buttons = mainBarContainer.GetComponentsInChildren<MenuButton>(true);
            _allMenuButtons.AddRange(buttons);

            if (showDebugLogs)
            {
                Debug.Log($"[FullScreenMenu] {_allMenuButtons.Count} MenuButtons gefunden:");
                foreach (var btn in _allMenuButtons)
                {
                    Debug.Log($"  - {btn.buttonType} ({btn.requiredContext})");
                }
            }
        }

        /// <summary>
        /// Registriert Click-Events für alle gefundenen MenuButtons
        /// </summary>
        void RegisterButtonEvents()
        {
            foreach (var menuButton in _allMenuButtons)
            {
                if (menuButton.button != null)
                {
                    // The lambda captures the foreach variable, and C# gives each iteration its
                    // own copy, so each listener gets its own button.
                    menuButton.button.onClick.AddListener(() => OnMenuButtonClicked(menuButton));
                }
            }
        }

        /// <summary>
        /// Deregistriert Events
        /// </summary>
        void UnregisterButtonEvents()
        {
            foreach (var menuButton in _allMenuButtons)
            {
                if (menuButton.button != null)
                {
                    // RemoveAllListeners also removes runtime listeners added by other scripts to
                    // the same button; listeners set in the Inspector are kept.
                    menuButton.button.onClick.RemoveAllListeners();
                }
            }
        }

        /// <summary>
        /// Zentraler Button-Click-Handler
        /// </summary>
        void OnMenuButtonClicked(MenuButton menuButton)
        {
            if (showDebugLogs)
            {
                Debug.Log($"[FullScreenMenu] Button geklickt: {menuButton.buttonType}");
            }

            // Spezial-Handling: Logout
            if (menuButton.buttonType == MenuButtonType.Logout)
            {
                // Logout returns before the toggle check, so it never opens a submenu and never
                // changes _currentActiveMenuButton.
                HandleLogout();
                return;
            }

            // Dynamisches Submenu-Handling (Toggle: wenn gleicher Button erneut geklickt → schließen)
            if (_currentActiveMenuButton == menuButton)
            {
                if (showDebugLogs)
                {
                    Debug.Log($"[FullScreenMenu] Gleicher Button erneut geklickt - Submenu schließen");
                }
                // HideAllSubmenus also sets _currentActiveMenuButton to null, so a third click on
                // the same button opens the submenu again.
                HideAllSubmenus();
            }
            else if (menuButton.useDynamicSubmenu && menuButton.subMenuItems.Length > 0)
            {
                // Dynamische Submenu-Population direkt vom Button
                if (subMenuManager != null)
                {
                    // SubBar mit Items dieses Buttons füllen (übergebe auch den Button)
                    subMenuManager.PopulateSubBar(menuButton.subMenuItems, menuButton);

                    // SubBar anzeigen
                    subMenuManager.SetSubBarVisible(true);

                    // Set only when the sub bar was filled; with no manager the click changes no
                    // state.
                    _currentActiveMenuButton = menuButton;
                }
                else
                {
                    Debug.LogWarning($"[FullScreenMenu] subMenuManager nicht zugewiesen!");
                }
            }
            else if (menuButton.submenuPanel != null)
            {
                // Fallback: Statisches Submenu
                ShowSubmenu(menuButton.submenuPanel);
                // ShowSubmenu has already closed any other submenu or sub bar, so only this
                // button's panel is open after this; if its toggle closed a shared panel, no
                // button is recorded and the next click opens it again.
                if (menuButton.submenuPanel.activeSelf) _currentActiveMenuButton = menuButton;
            }
            else
            {
                if (showDebugLogs)
                {
                    Debug.LogWarning($"[FullScreenMenu] Button '{menuButton.buttonType}' hat kein Submenu!");
                }
            }
        }

        /// <summary>
        /// Aktualisiert Visibility aller Buttons basierend auf Dock-Status
        /// </summary>
        void UpdateButtonVisibility()
        {
            // If there is no GameSession, the menu treats the ship as undocked.
            bool isDocked = GameSession.Instance?.IsDocked ?? false;

            if (showDebugLogs)
            {
                Debug.Log($"[FullScreenMenu] UpdateButtonVisibility - IsDocked: {isDocked}");
            }

            foreach (var menuButton in _allMenuButtons)
            {
                bool shouldShow = menuButton.ShouldBeVisible(isDocked);
                // A hidden button keeps its listener, so showing it again later needs no new
                // registration.
                menuButton.gameObject.SetActive(shouldShow);

                if (showDebugLogs)
                {
                    Debug.Log($"  - {menuButton.buttonType}: {(shouldShow ? "VISIBLE" : "HIDDEN")}");
                }
            }
        }

        /// <summary>
        /// Zeigt ein Submenu (zeigt nur dieses, versteckt andere)
        /// </summary>
        void ShowSubmenu(GameObject submenu)
        {
            // Wenn gleiches Submenu schon aktiv → Toggle (schließen)
            if (_currentActiveSubmenu == submenu && submenu.activeSelf)
            {
                if (showDebugLogs)
                {
                    Debug.Log($"[FullScreenMenu] Submenu '{submenu.name}' geschlossen (Toggle)");
                }
                HideAllSubmenus();
                return;
            }

            // Alle anderen Submenus verstecken
            HideAllSubmenus();

            // Gewünschtes Submenu anzeigen
            submenu.SetActive(true);
            _currentActiveSubmenu = submenu;

            if (showDebugLogs)
            {
                Debug.Log($"[FullScreenMenu] Submenu '{submenu.name}' geöffnet");
            }
        }

        /// <summary>
        /// Versteckt alle Submenus UND SubBar
        /// </summary>
        void HideAllSubmenus()
        {
            // SubBar komplett ausblenden (Container + alle Buttons)
            if (subMenuManager != null)
            {
                // The sub bar is cleared before it is hidden, so no buttons from the last dynamic
                // submenu remain when it is shown again.
                subMenuManager.ClearSubBar();
                subMenuManager.SetSubBarVisible(false);
            }

            // Alle statischen Submenu-Panels verstecken
            var uniqueSubmenus = _allMenuButtons
                .Where(mb => mb.submenuPanel != null)
                .Select(mb => mb.submenuPanel)
                .Distinct();

            foreach (var submenu in uniqueSubmenus)
            {
                submenu.SetActive(false);
            }

            _currentActiveSubmenu = null;
            _currentActiveMenuButton = null;
        }

        /// <summary>
        /// Behandelt Logout
        /// </summary>
        void HandleLogout()
        {
            Debug.Log("[FullScreenMenu] Logout geklickt");
        }

        // Public API (for external calls)

        /// <summary>
        /// Schließt das komplette Menu
        /// </summary>
        public void CloseMenu()
        {
            if (showDebugLogs)
            {
                Debug.Log("[FullScreenMenu] Menu geschlossen");
            }
            gameObject.SetActive(false);
            OnMenuClosed?.Invoke();
        }

        /// <summary>
        /// Öffnet ein spezifisches Submenu
        /// </summary>
        public void OpenWithSubmenu(MenuButtonType buttonType)
        {
            // Activating the object runs OnEnable first, which closes all submenus, before the
            // requested submenu is opened below; a menu already open is closed down the same way,
            // so ShowSubmenu's toggle never closes the requested panel.
            gameObject.SetActive(true);
            HideAllSubmenus();

            // Finde Button mit diesem Typ
            var menuButton = _allMenuButtons.FirstOrDefault(mb => mb.buttonType == buttonType);
            // Only a static panel is opened here; a button that uses only a dynamic submenu, or a
            // type with no button, opens the menu with no submenu.
            if (menuButton?.submenuPanel != null)
            {
                ShowSubmenu(menuButton.submenuPanel);
                // Recorded as after a click, so the next click on that button closes the panel.
                _currentActiveMenuButton = menuButton;
            }
        }

        /// <summary>
        /// Aktualisiert Button-Sichtbarkeit (z.B. bei Dock/Undock)
        /// </summary>
        public void RefreshButtonVisibility()
        {
            UpdateButtonVisibility();
        }
    }
}
