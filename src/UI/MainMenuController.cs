/*
 * Runs the main menu. It shows one panel at a time, reflects the login state and build version,
 * and starts the game when Play is clicked. Start hides every panel, wires the button listeners
 * and listens for the settings panel's full-screen menu closing. It then fills the labels from
 * GameSession and ChannelInfo and shows the main panel. Play runs a coroutine that moves
 * GameStateManager through Authenticating and Authenticated and waits for ServerManager.LoadAsync.
 * It then sets the session's sector key and loads either the last sector or the tutorial scene.
 */
using BrasaVia.Core;
using BrasaVia.Managers;
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrasaVia.UI
{
    public class MainMenuController : MonoBehaviour
    {
        [Header("Main Panels")]
        [Tooltip("Hauptmenü Panel")]
        [SerializeField] private GameObject mainMenuPanel;
        [Tooltip("Settings Panel")]
        [SerializeField] private GameObject settingsPanel;
        [Tooltip("Feedback Panel")]
        [SerializeField] private GameObject feedbackPanel;
        [Tooltip("Bug Report Panel")]
        [SerializeField] private GameObject bugReportPanel;
        [Tooltip("Credits Panel")]
        [SerializeField] private GameObject creditsPanel;
        [Tooltip("License Panel")]
        [SerializeField] private GameObject licensePanel;

        [Header("Main Menu UI")]
        [Tooltip("Welcome Text (z.B. 'Welcome back, Commander!')")]
        [SerializeField] private TextMeshProUGUI welcomeText;
        [Tooltip("Status Text (rot, für nicht angemeldet)")]
        [SerializeField] private TextMeshProUGUI statusText;
        [Tooltip("Spielername-Anzeige")]
        [SerializeField] private TextMeshProUGUI usernameLabel;
        [Tooltip("Version-Anzeige")]
        [SerializeField] private TextMeshProUGUI versionLabel;
        [Tooltip("Feedback-Label (Status-Meldungen)")]
        [SerializeField] private TextMeshProUGUI feedbackLabel;

        [Header("Main Menu Buttons")]
        [SerializeField] private Button playButton;
        [SerializeField] private Button settingsButton;
        [SerializeField] private Button feedbackButton;
        [SerializeField] private Button bugReportButton;
        [SerializeField] private Button creditsButton;
        [SerializeField] private Button licenseButton;
        [SerializeField] private Button quitButton;

        /// <summary>
        /// Set when the Play flow starts and cleared only on its failure paths. On success it stays
        /// set, so further Play clicks are ignored while the scene loads.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Taken from the settings panel's children; raising its OnMenuClosed event returns the
        /// user to the main menu.
        /// </summary>
        private FullScreenMenuControllerDynamic _fsMenuController;

        private void Start()
        {
            // Hiding everything first gives a known starting state, whatever panels were left
            // active in the scene.
            HideAllPanels();
            RegisterButtonEvents();
            if (settingsPanel != null)
            {
                // The true argument includes inactive objects; HideAllPanels has just deactivated
                // the settings panel, so without it the lookup would find nothing.
                _fsMenuController = settingsPanel.GetComponentInChildren<FullScreenMenuControllerDynamic>(true);
                if (_fsMenuController != null)
                    _fsMenuController.OnMenuClosed += OnFSMenuClosed;
            }
            InitializeUI();
            ShowMainMenu();
        }

        private void HideAllPanels()
        {
            SetActive(mainMenuPanel, false);
            SetActive(settingsPanel, false);
            SetActive(feedbackPanel, false);
            SetActive(bugReportPanel, false);
            SetActive(creditsPanel, false);
            SetActive(licensePanel, false);
        }

        private void OnDestroy()
        {
            // Removes exactly the handlers added in Start, so the buttons and the full-screen menu
            // no longer call into a destroyed controller.
            UnregisterButtonEvents();
            if (_fsMenuController != null)
                _fsMenuController.OnMenuClosed -= OnFSMenuClosed;
        }

        // ====================================================================
        // ==================== BUTTON EVENTS ==================================
        // ====================================================================

        private void RegisterButtonEvents()
        {
            if (playButton != null) playButton.onClick.AddListener(OnPlayClicked);
            if (settingsButton != null) settingsButton.onClick.AddListener(OnSettingsClicked);
            if (feedbackButton != null) feedbackButton.onClick.AddListener(OnFeedbackClicked);
            if (bugReportButton != null) bugReportButton.onClick.AddListener(OnBugReportClicked);
            if (creditsButton != null) creditsButton.onClick.AddListener(OnCreditsClicked);
            if (licenseButton != null) licenseButton.onClick.AddListener(OnLicenseClicked);
            if (quitButton != null) quitButton.onClick.AddListener(OnQuitClicked);
        }

        private void UnregisterButtonEvents()
        {
            if (playButton != null) playButton.onClick.RemoveListener(OnPlayClicked);
            if (settingsButton != null) settingsButton.onClick.RemoveListener(OnSettingsClicked);
            if (feedbackButton != null) feedbackButton.onClick.RemoveListener(OnFeedbackClicked);
            if (bugReportButton != null) bugReportButton.onClick.RemoveListener(OnBugReportClicked);
            if (creditsButton != null) creditsButton.onClick.RemoveListener(OnCreditsClicked);
            if (licenseButton != null) licenseButton.onClick.RemoveListener(OnLicenseClicked);
            if (quitButton != null) quitButton.onClick.RemoveListener(OnQuitClicked);
        }

        // ====================================================================
        // ==================== UI INITIALISIERUNG =============================
        // ====================================================================

        private void InitializeUI()
        {
            var session = GameSession.Instance;
            // A user counts as logged in only when a session exists and its username is non-empty;
            // every label below keys off this one flag.
            bool loggedIn = session != null && !string.IsNullOrEmpty(session.Username);

            // Welcome/Status Text
            if (welcomeText != null)
            {
                if (loggedIn)
                {
                    string username = session.Username;
                    var locEvent = welcomeText.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>();
                    if (locEvent != null)
                    {
                        // The username is passed as the first format argument of the localized
                        // string, and RefreshString re-formats it. The hard-coded English text is
                        // used only when no LocalizeStringEvent is attached.
                        locEvent.StringReference.Arguments = new object[] { username };
                        locEvent.RefreshString();
                    }
                    else
                    {
                        welcomeText.text = $"Welcome back, {username}!";
                    }
                    welcomeText.gameObject.SetActive(true);
                }
                else
                {
                    welcomeText.gameObject.SetActive(false);
                }
            }

            if (statusText != null)
            {
                if (!loggedIn)
                {
                    var locEvent = statusText.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>();
                    if (locEvent != null)
                    {
                        // Re-resolves the localized text for the current locale; in either branch
                        // the colour is forced to red afterwards.
                        locEvent.RefreshString();
                    }
                    else
                    {
                        statusText.text = "Not logged in";
                    }
                    statusText.color = Color.red;
                    statusText.gameObject.SetActive(true);
                }
                else
                {
                    statusText.gameObject.SetActive(false);
                }
            }

            // Username Label
            if (usernameLabel != null && loggedIn)
                usernameLabel.text = session.Username;

            // Version Label — Version + Kanal (Beta-Kanal ist farbig markiert)
            if (versionLabel != null)
            {
                versionLabel.richText = true;
                // Only channels with a label get a coloured tag, e.g. a beta build shows the version
                // number followed by the channel label in brackets.
                string channelTag = ChannelInfo.ChannelLabel == "" ? "" : $" <color=#FFB300>[{ChannelInfo.ChannelLabel}]</color>";
                // Example: with version 1.2.0 and an empty channel label this shows v1.2.0; with a
                // non-empty label, the bracketed amber tag follows the number.
                versionLabel.text = $"v{ChannelInfo.Version}{channelTag}";
            }

            // Feedback Label clearen
            SetFeedback("", false);
        }

        // ====================================================================
        // ==================== PANEL-NAVIGATION ===============================
        // ====================================================================

        public void ShowMainMenu()
        {
            // Deactivates every sub-panel, so this works as the return path from any of them and
            // also clears stale feedback messages.
            SetActive(mainMenuPanel, true);
            SetActive(settingsPanel, false);
            SetActive(feedbackPanel, false);
            SetActive(bugReportPanel, false);
            SetActive(creditsPanel, false);
            SetActive(licensePanel, false);
            SetFeedback("", false);
        }

        public void ShowSettingsPanel()
        {
            // Each Show*Panel method swaps only the main panel for its target and leaves the other
            // sub-panels untouched. Moving between sub-panels therefore goes through ShowMainMenu.
            SetActive(mainMenuPanel, false);
            SetActive(settingsPanel, true);
        }

        public void ShowFeedbackPanel()
        {
            SetActive(mainMenuPanel, false);
            SetActive(feedbackPanel, true);
        }

        public void ShowBugReportPanel()
        {
            SetActive(mainMenuPanel, false);
            SetActive(bugReportPanel, true);
        }

        public void ShowCreditsPanel()
        {
            SetActive(mainMenuPanel, false);
            SetActive(creditsPanel, true);
        }

        public void ShowLicensePanel()
        {
            SetActive(mainMenuPanel, false);
            SetActive(licensePanel, true);
        }

        // ====================================================================
        // ==================== BUTTON-KLICKS ==================================
        // ====================================================================

        // Play startet das Spiel
        private void OnPlayClicked()
        {
            // Guards against double clicks: a second click before the flow resets _busy is
            // ignored.
            if (_busy) return;
            _busy = true;
            StartCoroutine(PlayFlowCoroutine());
        }

        private IEnumerator PlayFlowCoroutine()
        {
            Debug.Log("[MainMenu] Play clicked");

            var session = GameSession.Instance;
            if (session == null)
            {
                Debug.LogError("[MainMenu] Keine GameSession gefunden!");
                SetFeedback("Error: No session found", true);
                _busy = false;
                yield break;
            }

            var gsm = GameStateManager.Instance;
            // The null-conditional calls let the flow continue without a GameStateManager; only
            // the session is required.
            gsm?.TransitionTo(GameStateManager.GameState.Authenticating, "MainMenu: Launcher-Token");
            SetFeedback("Spielerdaten laden …", false);

            // Save/Tutorial/Stand kommen vom FS-Backend.
            Task<bool> loadTask = ServerManager.LoadAsync();
            // Checks IsCompleted once per frame, so the coroutine stays on Unity's main thread
            // instead of awaiting the task.
            yield return new WaitUntil(() => loadTask.IsCompleted);

            // Result is read only after completion, so it does not block. A false result returns
            // to WaitingForLogin and frees the Play button for another try.
            if (!loadTask.Result)
            {
                SetFeedback("Verbindungsfehler. Bitte Launcher neu starten.", true);
                gsm?.TransitionTo(GameStateManager.GameState.WaitingForLogin, "Load failed");
                _busy = false;
                yield break;
            }

            // Bereit, Welt bauen
            gsm?.TransitionTo(GameStateManager.GameState.Authenticated, "MainMenu: Launcher-Token ok");
            // The sector key is set before LoadingSector so the loading screen and the new
            // scene can read it.
            session.CurrentSectorKey = session.TutorialDone ? session.LastSector : "tutorial";
            // Example: with TutorialDone true and LastSector "alpha", the key is "alpha" and
            // LoadSector("alpha") runs. A new player gets the key "tutorial", while the scene
            // "TutorialSektor" is loaded by name.
            gsm?.TransitionTo(GameStateManager.GameState.LoadingSector, "MainMenu: starting game");

            if (session.TutorialDone)
            {
                string sec = session.LastSector;
                Debug.Log($"[MainMenu] Tutorial done, loading sector: '{sec}'");
                SceneLoader.LoadSector(sec);
            }
            else
            {
                Debug.Log("[MainMenu] New player, starting tutorial.");
                SceneLoader.Load("TutorialSektor");
            }
        }

        // Panel Buttons
        private void OnSettingsClicked()    { Debug.Log("[MainMenu] Settings clicked"); ShowSettingsPanel(); }
        private void OnFeedbackClicked()    { Debug.Log("[MainMenu] Feedback clicked"); ShowFeedbackPanel(); }
        private void OnBugReportClicked()   { Debug.Log("[MainMenu] Bug Report clicked"); ShowBugReportPanel(); }
        private void OnCreditsClicked()     { Debug.Log("[MainMenu] Credits clicked"); ShowCreditsPanel(); }
        private void OnLicenseClicked()     { Debug.Log("[MainMenu] License clicked"); ShowLicensePanel(); }
        /// <summary>
        /// Application.Quit does nothing in the editor; it only ends a built player.
        /// </summary>
        private void OnQuitClicked()        { Debug.Log("[MainMenu] Quit clicked"); Application.Quit(); }
        /// <summary>
        /// Raised by the full-screen settings menu; ShowMainMenu also hides the settings panel that
        /// hosted it.
        /// </summary>
        private void OnFSMenuClosed()
        {
            Debug.Log("[MainMenu] FSMenu closed, showing main menu");
            ShowMainMenu();
        }

        // ====================================================================
        // ==================== HELFER ==========================================
        // ====================================================================

        private void SetActive(GameObject panel, bool active)
        {
            // Tolerates null, so panels left unassigned in the inspector are simply skipped.
            if (panel != null) panel.SetActive(active);
        }

        public void SetFeedback(string message, bool isError)
        {
            if (feedbackLabel != null)
            {
                feedbackLabel.text = message;
                // White for normal messages and red for errors; an empty message with false is how
                // callers clear the label.
                feedbackLabel.color = isError ? Color.red : Color.white;
            }
        }
    }
}
