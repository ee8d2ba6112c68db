/*
 * Drives the main menu through UI Toolkit: once a GameSession instance exists, it looks up named
 * elements in the UIDocument tree, wires click and value callbacks, and fills the settings,
 * feedback and bug-report panels. The Play button runs a coroutine that awaits
 * Managers.ServerManager.LoadAsync. That coroutine moves GameStateManager through its
 * authentication and loading states, then loads either the last sector or the tutorial scene. The
 * settings panel copies the static GameSettings values into its widgets when opened, and Apply
 * writes them back and saves. The feedback and bug-report panels check their text fields, build
 * request data from the session and send it asynchronously, reporting progress in their own status
 * labels.
 */
using BrasaVia.Core;
using BrasaVia.API;
using BrasaVia.Settings;
using UnityEngine;
using UnityEngine.UIElements;
using TMPro;

namespace BrasaVia.UI
{
    /// <summary>
    /// Controller für das Hauptmenü mit UIToolkit
    /// Platzieren Sie diesen Script auf ein GameObject mit UIDocument Component
    /// </summary>
    public class MainMenuUIController : MonoBehaviour
    {
        /// <summary>
        /// Optional inspector reference; when left empty, InitializeUI takes the UIDocument on the
        /// same GameObject instead.
        /// </summary>
        [SerializeField] private UIDocument uiDocument;
        
        // UI Elements
        private VisualElement mainMenuPanel;
        private VisualElement settingsPanel;
        private Button playButton;
        private Button settingsButton;
        private Button quitButton;
        private Button feedbackButton;
        private Button bugReportButton;
        private Button creditsButton;
        private Button licenseButton;
        private Label usernameLabel;
        /// <summary>
        /// Status line for the Play flow, written by ShowFeedback; it is separate from
        /// feedbackStatusLabel, which belongs to the feedback panel.
        /// </summary>
        private Label feedbackLabel;
        private Label versionLabel;

        // Settings UI
        private Button closeSettingsButton;
        private Button applyButton;
        private Button resetDefaultsButton;
        /// <summary>
        /// Tab buttons and their content containers work in pairs; SwitchTab shows exactly one
        /// container and marks the matching button with the "tab-active" class.
        /// </summary>
        private Button tabGraphics, tabSound, tabGameplay, tabControls;
        private VisualElement tabContentGraphics, tabContentSound, tabContentGameplay, tabContentControls;
        
        // Graphics Tab
        private DropdownField qualityDropdown;
        private DropdownField resolutionDropdown;
        private Toggle fullscreenToggle;
        private Toggle vsyncToggle;
        /// <summary>
        /// An integer slider, so its value is assigned straight to and from
        /// GameSettings.TargetFrameRate.
        /// </summary>
        private SliderInt fpsSlider;
        private Label fpsValueLabel;
        private Slider brightnessSlider;
        private Label brightnessValueLabel;
        
        // Sound Tab
        private Slider masterVolumeSlider;
        private Label masterVolumeValueLabel;
        private Slider musicVolumeSlider;
        private Label musicVolumeValueLabel;
        private Slider sfxVolumeSlider;
        private Label sfxVolumeValueLabel;
        private Slider voiceVolumeSlider;
        private Label voiceVolumeValueLabel;
        
        // Gameplay Tab
        private Toggle autoTargetToggle;
        /// <summary>
        /// Each value label next to a slider is refreshed in two places: by the value-changed
        /// callbacks in RegisterSettingsEvents and directly in LoadCurrentSettings.
        /// </summary>
        private Slider mouseSensitivitySlider;
        private Label mouseSensitivityValueLabel;
        private Toggle cameraShakeToggle;
        private Toggle damageNumbersToggle;
        private Toggle healthBarsToggle;
        private Toggle invertYToggle;
        private Toggle invertXToggle;

        /// <summary>
        /// Set while StartGameFlow runs; OnPlayClicked checks it so a second click cannot start a
        /// second flow.
        /// </summary>
        private bool _busy = false;

        /// <summary>
        /// Feedback panel elements, looked up in InitializeFeedbackPanels rather than InitializeUI.
        /// </summary>
        private VisualElement feedbackPanel;
        private Button closeFeedbackButton;
        private DropdownField feedbackCategoryDropdown;
        private TextField feedbackSubjectField;
        private TextField feedbackMessageField;
        private Label feedbackStatusLabel;
        private Button cancelFeedbackButton;
        private Button sendFeedbackButton;

        /// <summary>
        /// Bug-report panel elements, also looked up in InitializeFeedbackPanels.
        /// </summary>
        private VisualElement bugReportPanel;
        private Button closeBugReportButton;
        private DropdownField bugSeverityDropdown;
        private TextField bugTitleField;
        private TextField bugDescriptionField;
        private TextField bugStepsField;
        private Label bugReportStatusLabel;
        private Button cancelBugReportButton;
        private Button sendBugReportButton;

        private void OnEnable()
        {
            // Initialisation runs as a coroutine so it can wait across frames for the GameSession
            // singleton before any element is touched.
            StartCoroutine(InitializeWhenReady());
        }

        /// <summary>
        /// Polls once per frame for up to 2 seconds of game time. At 60 fps that is about 120
        /// frames. If no session appears in that time, it logs an error and quits the application
        /// instead of building the UI.
        /// </summary>
        private System.Collections.IEnumerator InitializeWhenReady()
        {
            if (GameSession.Instance == null)
            {
                Debug.Log("[MainMenuUI] Warte auf GameSession...");

                float timeout = 2f;
                float elapsed = 0f;

                // elapsed is increased only after each yield, so the loop gives up on the first
                // check where the summed frame times reach the timeout.
                while (GameSession.Instance == null && elapsed < timeout)
                {
                    yield return null;
                    elapsed += Time.deltaTime;
                }

                if (GameSession.Instance == null)
                {
                    Debug.LogError("[MainMenuUI] GameSession fehlt! Spiel neu starten.");
                    Application.Quit();
                    yield break;
                }

                Debug.Log("[MainMenuUI] ✓ GameSession gefunden!");
            }

            // Reached either right away, when the session already exists, or after the wait above
            // succeeds.
            InitializeUI();
        }

        /// <summary>
        /// Caches every named element. It then wires events, fills the settings and feedback
        /// panels, and sets the labels and initial panel visibility. The order matters: the
        /// register and load steps read the cached fields, so the queries must run first.
        /// </summary>
        private void InitializeUI()
        {
            // Get UIDocument from current GameObject if not assigned
            if (uiDocument == null)
            {
                // If no UIDocument is assigned or attached, the next line has nothing to read the
                // root from.
                uiDocument = GetComponent<UIDocument>();
            }

            // Get root element
            var root = uiDocument.rootVisualElement;

            // Query all required elements
            mainMenuPanel = root.Q<VisualElement>("MainMenuPanel");
            // Q returns null when no element has the given name. The Register methods tolerate
            // that through ?., but SwitchTab, LoadCurrentSettings and the panel methods
            // dereference these fields directly.
            settingsPanel = root.Q<VisualElement>("SettingsPanel");
            playButton = root.Q<Button>("PlayButton");
            settingsButton = root.Q<Button>("SettingsButton");
            quitButton = root.Q<Button>("QuitButton");
            feedbackButton = root.Q<Button>("FeedbackButton");
            bugReportButton = root.Q<Button>("BugReportButton");
            creditsButton = root.Q<Button>("CreditsButton");
            licenseButton = root.Q<Button>("LicenseButton");
            usernameLabel = root.Q<Label>("UsernameLabel");
            feedbackLabel = root.Q<Label>("FeedbackLabel");
            versionLabel = root.Q<Label>("VersionLabel");

            // Settings Panel Elements
            closeSettingsButton = root.Q<Button>("CloseSettingsButton");
            applyButton = root.Q<Button>("ApplyButton");
            resetDefaultsButton = root.Q<Button>("ResetDefaultsButton");
            
            // Settings Tabs
            tabGraphics = root.Q<Button>("TabGraphics");
            tabSound = root.Q<Button>("TabSound");
            tabGameplay = root.Q<Button>("TabGameplay");
            tabControls = root.Q<Button>("TabControls");
            
            tabContentGraphics = root.Q<VisualElement>("TabContentGraphics");
            tabContentSound = root.Q<VisualElement>("TabContentSound");
            tabContentGameplay = root.Q<VisualElement>("TabContentGameplay");
            tabContentControls = root.Q<VisualElement>("TabContentControls");

            // Graphics Settings
            qualityDropdown = root.Q<DropdownField>("QualityDropdown");
            resolutionDropdown = root.Q<DropdownField>("ResolutionDropdown");
            fullscreenToggle = root.Q<Toggle>("FullscreenToggle");
            vsyncToggle = root.Q<Toggle>("VSyncToggle");
            fpsSlider = root.Q<SliderInt>("FPSSlider");
            fpsValueLabel = root.Q<Label>("FPSValueLabel");
            brightnessSlider = root.Q<Slider>("BrightnessSlider");
            brightnessValueLabel = root.Q<Label>("BrightnessValueLabel");

            // Sound Settings
            masterVolumeSlider = root.Q<Slider>("MasterVolumeSlider");
            masterVolumeValueLabel = root.Q<Label>("MasterVolumeValueLabel");
            musicVolumeSlider = root.Q<Slider>("MusicVolumeSlider");
            musicVolumeValueLabel = root.Q<Label>("MusicVolumeValueLabel");
            sfxVolumeSlider = root.Q<Slider>("SFXVolumeSlider");
            sfxVolumeValueLabel = root.Q<Label>("SFXVolumeValueLabel");
            voiceVolumeSlider = root.Q<Slider>("VoiceVolumeSlider");
            voiceVolumeValueLabel = root.Q<Label>("VoiceVolumeValueLabel");

            // Gameplay Settings
            autoTargetToggle = root.Q<Toggle>("AutoTargetToggle");
            mouseSensitivitySlider = root.Q<Slider>("MouseSensitivitySlider");
            mouseSensitivityValueLabel = root.Q<Label>("MouseSensitivityValueLabel");
            cameraShakeToggle = root.Q<Toggle>("CameraShakeToggle");
            damageNumbersToggle = root.Q<Toggle>("DamageNumbersToggle");
            healthBarsToggle = root.Q<Toggle>("HealthBarsToggle");
            invertYToggle = root.Q<Toggle>("InvertYToggle");
            invertXToggle = root.Q<Toggle>("InvertXToggle");

            // Event registration comes before InitializeSettings. The value-changed callbacks are
            // therefore already in place when LoadCurrentSettings sets the slider values.
            RegisterMainMenuEvents();
            RegisterSettingsEvents();
            InitializeSettings();
            // Receives the same root so that the feedback and bug-report elements come from the
            // same tree.
            InitializeFeedbackPanels(root);
            
            if (versionLabel != null)
            {
                // Application.version is the player version string; for version 1.2.0 the label
                // reads "v1.2.0".
                versionLabel.text = $"v{Application.version}";
            }
            
            UpdateUsernameDisplay();

            // Show main menu, hide settings
            if (mainMenuPanel != null)
                mainMenuPanel.style.display = DisplayStyle.Flex;
            // The settings panel starts hidden and only appears through OpenSettings.
            if (settingsPanel != null)
                settingsPanel.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Pairs with the registration done in InitializeUI; each Unregister method mirrors its
        /// Register counterpart.
        /// </summary>
        private void OnDisable()
        {
            UnregisterMainMenuEvents();
            UnregisterSettingsEvents();
            UnregisterFeedbackEvents();
        }

        /// <summary>
        /// Every button reference may be null, so each registration uses ?. and a missing button is
        /// skipped silently.
        /// </summary>
        private void RegisterMainMenuEvents()
        {
            playButton?.RegisterCallback<ClickEvent>(OnPlayClicked);
            settingsButton?.RegisterCallback<ClickEvent>(OnSettingsClicked);
            quitButton?.RegisterCallback<ClickEvent>(OnQuitClicked);
            feedbackButton?.RegisterCallback<ClickEvent>(OnFeedbackClicked);
            bugReportButton?.RegisterCallback<ClickEvent>(OnBugReportClicked);
            creditsButton?.RegisterCallback<ClickEvent>(OnCreditsClicked);
            licenseButton?.RegisterCallback<ClickEvent>(OnLicenseClicked);
        }

        private void UnregisterMainMenuEvents()
        {
            playButton?.UnregisterCallback<ClickEvent>(OnPlayClicked);
            settingsButton?.UnregisterCallback<ClickEvent>(OnSettingsClicked);
            quitButton?.UnregisterCallback<ClickEvent>(OnQuitClicked);
            feedbackButton?.UnregisterCallback<ClickEvent>(OnFeedbackClicked);
            bugReportButton?.UnregisterCallback<ClickEvent>(OnBugReportClicked);
            creditsButton?.UnregisterCallback<ClickEvent>(OnCreditsClicked);
            licenseButton?.UnregisterCallback<ClickEvent>(OnLicenseClicked);
        }

        /// <summary>
        /// Guards in order: no new flow while one is running, then a session must exist, then it
        /// must carry a non-empty token. Only when all three hold does the coroutine start.
        /// </summary>
        private void OnPlayClicked(ClickEvent evt)
        {
            if (_busy) return;

            var session = GameSession.Instance;
            if (session == null)
            {
                ShowFeedback("Spielsitzung fehlt. Bitte Spiel neu starten.");
                return;
            }

            // Check if already authenticated
            if (string.IsNullOrEmpty(session.Token))
            {
                ShowFeedback("Nicht angemeldet. Bitte über Launcher anmelden.");
                return;
            }
            StartCoroutine(StartGameFlow());
        }


        /// <summary>
        /// Runs the Play sequence across frames. The state manager moves to Authenticating, and if
        /// loading succeeds, on to Authenticated and then LoadingSector. After a short pause the
        /// matching scene loads. If loading fails, the busy state is cleared and the state manager
        /// returns to WaitingForLogin so the player can try again.
        /// </summary>
        private System.Collections.IEnumerator StartGameFlow()
        {
            SetBusy(true);
            ShowFeedback("Token validieren…");

            // Transition to Authenticating state
            GameStateManager stateManager = GameStateManager.Instance;
            // stateManager can be null; every transition uses ?., so the flow still proceeds
            // without a state manager.
            stateManager?.TransitionTo(GameStateManager.GameState.Authenticating, "Validating token");

            // Token is already valid, skip login and load server
            System.Threading.Tasks.Task<bool> loadTask = Managers.ServerManager.LoadAsync();
            // WaitUntil checks the condition once per frame, so the coroutine resumes on the first
            // frame after the task has finished, without blocking the main thread.
            yield return new WaitUntil(() => loadTask.IsCompleted);

            // A false result counts as failed token validation.
            if (!loadTask.Result)
            {
                SetBusy(false);
                ShowFeedback("Anmeldung fehlgeschlagen. Bitte Launcher neu starten.");
                // Clearing busy before leaving re-enables Play and Settings for a retry.
                stateManager?.TransitionTo(GameStateManager.GameState.WaitingForLogin, "Token validation failed");
                yield break;
            }

            // Transition to Authenticated state
            stateManager?.TransitionTo(GameStateManager.GameState.Authenticated, "Token valid");
            ShowFeedback("Spiel wird geladen…");

            // Transition to LoadingSector state
            stateManager?.TransitionTo(GameStateManager.GameState.LoadingSector, "Starting game");

            // Kurze Verzögerung für smooth Loading
            yield return new WaitForSeconds(0.5f);

            // The session is read again after the waits rather than reused from OnPlayClicked.
            var session = GameSession.Instance;

            // Returning players go to their stored sector and new players to the tutorial.
            // CurrentSectorKey is set before the scene load so that code in the new scene can read
            // it.
            if (session.TutorialDone)
            {
                string sectorName = session.LastSector;
                // An empty or null LastSector falls back to "alpha-prime". For example, LastSector
                // = "" gives CurrentSectorKey = "alpha-prime".
                if (string.IsNullOrEmpty(sectorName))
                    sectorName = "alpha-prime";

                Debug.Log($"[MainMenuUI] Tutorial done, loading sector: '{sectorName}'");
                session.CurrentSectorKey = sectorName;
                SceneLoader.LoadSector(sectorName);
            }
            else
            {
                Debug.Log("[MainMenuUI] New player, starting tutorial.");
                session.CurrentSectorKey = "tutorial";
                // The tutorial uses the key "tutorial" but is loaded by its scene name through
                // SceneLoader.Load, not through LoadSector.
                SceneLoader.Load("TutorialSektor");
            }
        }


        private void OnSettingsClicked(ClickEvent evt)
        {
            OpenSettings();
        }

        private void OnQuitClicked(ClickEvent evt)
        {
            Application.Quit();
        }

        private void OnFeedbackClicked(ClickEvent evt)
        {
            OpenFeedbackPanel();
        }

        private void OnBugReportClicked(ClickEvent evt)
        {
           OpenBugReportPanel();
        }

        private void OnCreditsClicked(ClickEvent evt)
        {
            // Only logs; no panel is opened for this button.
            Debug.Log("[MainMenuUI] Credits clicked");
        }

        private void OnLicenseClicked(ClickEvent evt)
        {
            Debug.Log("[MainMenuUI] License clicked");
        }

        /// <summary>
        /// Öffnet das Settings-Panel
        /// </summary>
        public void OpenSettings()
        {
            // Each time the panel opens, the widgets are reloaded from GameSettings. Edits that
            // were never applied are therefore discarded, and the Graphics tab is always the one
            // shown first.
            settingsPanel.style.display = DisplayStyle.Flex;
            LoadCurrentSettings();
            SwitchTab("Graphics");
        }

        /// <summary>
        /// Schließt das Settings-Panel
        /// </summary>
        public void CloseSettings()
        {
            // Hides the panel only; values not applied through OnApplySettings stay unsaved.
            settingsPanel.style.display = DisplayStyle.None;
        }

        private void RegisterSettingsEvents()
        {
            // Close Button
            closeSettingsButton?.RegisterCallback<ClickEvent>(evt => CloseSettings());
            
            // Action Buttons
            applyButton?.RegisterCallback<ClickEvent>(OnApplySettings);
            resetDefaultsButton?.RegisterCallback<ClickEvent>(OnResetDefaults);
            
            // Tab Navigation
            tabGraphics?.RegisterCallback<ClickEvent>(evt => SwitchTab("Graphics"));
            tabSound?.RegisterCallback<ClickEvent>(evt => SwitchTab("Sound"));
            tabGameplay?.RegisterCallback<ClickEvent>(evt => SwitchTab("Gameplay"));
            tabControls?.RegisterCallback<ClickEvent>(evt => SwitchTab("Controls"));
            
            // Slider Value Display Callbacks
            fpsSlider?.RegisterValueChangedCallback(evt => fpsValueLabel.text = evt.newValue.ToString());
            brightnessSlider?.RegisterValueChangedCallback(evt => brightnessValueLabel.text = evt.newValue.ToString("F1"));
            // Volumes are 0–1 values shown as truncated percentages: 0.75 becomes "75%", and 0.999
            // becomes (int)99.9 = "99%".
            masterVolumeSlider?.RegisterValueChangedCallback(evt => masterVolumeValueLabel.text = $"{(int)(evt.newValue * 100)}%");
            musicVolumeSlider?.RegisterValueChangedCallback(evt => musicVolumeValueLabel.text = $"{(int)(evt.newValue * 100)}%");
            sfxVolumeSlider?.RegisterValueChangedCallback(evt => sfxVolumeValueLabel.text = $"{(int)(evt.newValue * 100)}%");
            voiceVolumeSlider?.RegisterValueChangedCallback(evt => voiceVolumeValueLabel.text = $"{(int)(evt.newValue * 100)}%");
            // Sensitivity is shown with one decimal and an "x" suffix, so 2 becomes "2.0x".
            mouseSensitivitySlider?.RegisterValueChangedCallback(evt => mouseSensitivityValueLabel.text = $"{evt.newValue:F1}x");
        }

        /// <summary>
        /// Mirrors RegisterSettingsEvents; the slider value callbacks have no counterpart here.
        /// </summary>
        private void UnregisterSettingsEvents()
        {
            closeSettingsButton?.UnregisterCallback<ClickEvent>(evt => CloseSettings());
            applyButton?.UnregisterCallback<ClickEvent>(OnApplySettings);
            resetDefaultsButton?.UnregisterCallback<ClickEvent>(OnResetDefaults);
            tabGraphics?.UnregisterCallback<ClickEvent>(evt => SwitchTab("Graphics"));
            tabSound?.UnregisterCallback<ClickEvent>(evt => SwitchTab("Sound"));
            tabGameplay?.UnregisterCallback<ClickEvent>(evt => SwitchTab("Gameplay"));
            tabControls?.UnregisterCallback<ClickEvent>(evt => SwitchTab("Controls"));
        }

        /// <summary>
        /// Wechselt zwischen den Settings-Tabs
        /// </summary>
        private void SwitchTab(string tabName)
        {
            // Hide all tab contents
            tabContentGraphics.style.display = DisplayStyle.None;
            tabContentSound.style.display = DisplayStyle.None;
            tabContentGameplay.style.display = DisplayStyle.None;
            tabContentControls.style.display = DisplayStyle.None;

            // Remove active class from all tabs
            tabGraphics.RemoveFromClassList("tab-active");
            tabSound.RemoveFromClassList("tab-active");
            tabGameplay.RemoveFromClassList("tab-active");
            tabControls.RemoveFromClassList("tab-active");

            // Show selected tab content and mark tab as active
            switch (tabName)
            {
                case "Graphics":
                    tabContentGraphics.style.display = DisplayStyle.Flex;
                    tabGraphics.AddToClassList("tab-active");
                    break;
                case "Sound":
                    tabContentSound.style.display = DisplayStyle.Flex;
                    tabSound.AddToClassList("tab-active");
                    break;
                case "Gameplay":
                    tabContentGameplay.style.display = DisplayStyle.Flex;
                    tabGameplay.AddToClassList("tab-active");
                    break;
                case "Controls":
                    tabContentControls.style.display = DisplayStyle.Flex;
                    tabControls.AddToClassList("tab-active");
                    break;
            }
        }

        /// <summary>
        /// Initialisiert die Settings-UI
        /// </summary>
        private void InitializeSettings()
        {
            // Quality Settings
            var qualityNames = new System.Collections.Generic.List<string>();
            for (int i = 0; i < QualitySettings.names.Length; i++)
            {
                qualityNames.Add(QualitySettings.names[i]);
            }
            qualityDropdown.choices = qualityNames;

            // Resolution Settings
            var resolutions = Screen.resolutions;
            var resolutionNames = new System.Collections.Generic.List<string>();
            foreach (var res in resolutions)
            {
                // Builds one entry per entry in Screen.resolutions. The refresh rate is a double
                // rounded with F0, so 1920 by 1080 at 59.94 Hz shows as "1920 x 1080 @ 60 Hz".
                resolutionNames.Add($"{res.width} x {res.height} @ {res.refreshRateRatio.value:F0} Hz");
            }
            resolutionDropdown.choices = resolutionNames;

            LoadCurrentSettings();
        }

        /// <summary>
        /// Lädt alle aktuellen Einstellungen in die UI
        /// </summary>
        private void LoadCurrentSettings()
        {
            // Graphics
            qualityDropdown.index = GameSettings.QualityLevel;
            fullscreenToggle.value = GameSettings.Fullscreen;
            vsyncToggle.value = GameSettings.VSync;
            fpsSlider.value = GameSettings.TargetFrameRate;
            fpsValueLabel.text = GameSettings.TargetFrameRate.ToString();
            brightnessSlider.value = GameSettings.Brightness;
            brightnessValueLabel.text = GameSettings.Brightness.ToString("F1");

            // Sound
            masterVolumeSlider.value = GameSettings.MasterVolume;
            masterVolumeValueLabel.text = $"{(int)(GameSettings.MasterVolume * 100)}%";
            musicVolumeSlider.value = GameSettings.MusicVolume;
            musicVolumeValueLabel.text = $"{(int)(GameSettings.MusicVolume * 100)}%";
            sfxVolumeSlider.value = GameSettings.SFXVolume;
            sfxVolumeValueLabel.text = $"{(int)(GameSettings.SFXVolume * 100)}%";
            voiceVolumeSlider.value = GameSettings.VoiceVolume;
            voiceVolumeValueLabel.text = $"{(int)(GameSettings.VoiceVolume * 100)}%";

            // Gameplay
            autoTargetToggle.value = GameSettings.AutoTarget;
            mouseSensitivitySlider.value = GameSettings.MouseSensitivity;
            mouseSensitivityValueLabel.text = $"{GameSettings.MouseSensitivity:F1}x";
            cameraShakeToggle.value = GameSettings.CameraShake;
            damageNumbersToggle.value = GameSettings.ShowDamageNumbers;
            healthBarsToggle.value = GameSettings.ShowHealthBars;
            invertYToggle.value = GameSettings.InvertY;
            invertXToggle.value = GameSettings.InvertX;
        }

        /// <summary>
        /// Übernimmt alle Einstellungen und speichert sie
        /// </summary>
        private void OnApplySettings(ClickEvent evt)
        {
            // Graphics
            GameSettings.QualityLevel = qualityDropdown.index;
            GameSettings.Fullscreen = fullscreenToggle.value;
            GameSettings.VSync = vsyncToggle.value;
            GameSettings.TargetFrameRate = fpsSlider.value;
            GameSettings.Brightness = brightnessSlider.value;

            // Sound
            GameSettings.MasterVolume = masterVolumeSlider.value;
            GameSettings.MusicVolume = musicVolumeSlider.value;
            GameSettings.SFXVolume = sfxVolumeSlider.value;
            GameSettings.VoiceVolume = voiceVolumeSlider.value;

            // Gameplay
            GameSettings.AutoTarget = autoTargetToggle.value;
            GameSettings.MouseSensitivity = mouseSensitivitySlider.value;
            GameSettings.CameraShake = cameraShakeToggle.value;
            GameSettings.ShowDamageNumbers = damageNumbersToggle.value;
            GameSettings.ShowHealthBars = healthBarsToggle.value;
            GameSettings.InvertY = invertYToggle.value;
            GameSettings.InvertX = invertXToggle.value;

            // Speichern
            GameSettings.Save();
            Debug.Log("[MainMenuUI] Settings applied and saved.");
        }

        /// <summary>
        /// Setzt alle Einstellungen auf Standard zurück
        /// </summary>
        private void OnResetDefaults(ClickEvent evt)
        {
            GameSettings.ResetToDefaults();
            LoadCurrentSettings();
            Debug.Log("[MainMenuUI] Settings reset to defaults.");
        }

        /// <summary>
        /// Falls back to a generic greeting when there is no session or the username is empty.
        /// </summary>
        private void UpdateUsernameDisplay()
        {
            var session = GameSession.Instance;
            if (session != null && !string.IsNullOrEmpty(session.Username))
            {
                usernameLabel.text = $"Willkommen zurück, {session.Username}!";
            }
            else
            {
                usernameLabel.text = "Willkommen, Commander!";
            }
        }

        /// <summary>
        /// Writes to the Play status label; the feedback and bug-report panels use their own status
        /// labels.
        /// </summary>
        private void ShowFeedback(string message)
        {
            feedbackLabel.text = message;
        }

        /// <summary>
        /// Only Play and Settings are disabled; Quit, Feedback and the other buttons stay usable
        /// while the flow runs.
        /// </summary>
        private void SetBusy(bool busy)
        {
            _busy = busy;
            playButton.SetEnabled(!busy);
            settingsButton.SetEnabled(!busy);
            
        }

        /// <summary>
        /// Looks up the two dialog panels in the shared root, fills their dropdowns, then registers
        /// their buttons. The dropdowns must be filled before the panels are opened, because the
        /// Open methods set an index into these lists.
        /// </summary>
        private void InitializeFeedbackPanels(VisualElement root)
        {
            // Get Feedback Panel Elements
            feedbackPanel = root.Q<VisualElement>("FeedbackPanel");
            closeFeedbackButton = root.Q<Button>("CloseFeedbackButton");
            feedbackCategoryDropdown = root.Q<DropdownField>("FeedbackCategoryDropdown");
            feedbackSubjectField = root.Q<TextField>("FeedbackSubjectField");
            feedbackMessageField = root.Q<TextField>("FeedbackMessageField");
            feedbackStatusLabel = root.Q<Label>("FeedbackStatusLabel");
            cancelFeedbackButton = root.Q<Button>("CancelFeedbackButton");
            sendFeedbackButton = root.Q<Button>("SendFeedbackButton");

            // Get Bug Report Panel Elements
            bugReportPanel = root.Q<VisualElement>("BugReportPanel");
            closeBugReportButton = root.Q<Button>("CloseBugReportButton");
            bugSeverityDropdown = root.Q<DropdownField>("BugSeverityDropdown");
            bugTitleField = root.Q<TextField>("BugTitleField");
            bugDescriptionField = root.Q<TextField>("BugDescriptionField");
            bugStepsField = root.Q<TextField>("BugStepsField");
            bugReportStatusLabel = root.Q<Label>("BugReportStatusLabel");
            cancelBugReportButton = root.Q<Button>("CancelBugReportButton");
            sendBugReportButton = root.Q<Button>("SendBugReportButton");

            // Initialize Dropdowns
            InitializeFeedbackDropdowns();

            // Register Events
            RegisterFeedbackEvents();
        }

        /// <summary>
        /// The choice lists are fixed strings. The chosen text, not the index, goes into the
        /// request as category or severity.
        /// </summary>
        private void InitializeFeedbackDropdowns()
        {
            // Feedback Category Dropdown
            feedbackCategoryDropdown.choices = new System.Collections.Generic.List<string>
            {
                "Feature Request",
                "UI/UX Verbesserung",
                "Balance/Gameplay",
                "Performance",
                "Sonstiges"
            };
            feedbackCategoryDropdown.index = 0;

            // Bug Severity Dropdown
            bugSeverityDropdown.choices = new System.Collections.Generic.List<string>
            {
                "Kritisch (Game Crash)",
                "Hoch (Wichtiger Fehler)",
                "Mittel (Merkbarer Bug)",
                "Niedrig (Kleinigkeit)"
            };
            // Index 2 is the third entry of the severity list; OpenBugReportPanel resets to the
            // same index, so both must change if the list order changes.
            bugSeverityDropdown.index = 2; // Default: Mittel
        }

        private void RegisterFeedbackEvents()
        {
            // Feedback Panel Events
            closeFeedbackButton?.RegisterCallback<ClickEvent>(evt => CloseFeedbackPanel());
            cancelFeedbackButton?.RegisterCallback<ClickEvent>(evt => CloseFeedbackPanel());
            sendFeedbackButton?.RegisterCallback<ClickEvent>(OnSendFeedbackClicked);

            // Bug Report Panel Events
            closeBugReportButton?.RegisterCallback<ClickEvent>(evt => CloseBugReportPanel());
            cancelBugReportButton?.RegisterCallback<ClickEvent>(evt => CloseBugReportPanel());
            sendBugReportButton?.RegisterCallback<ClickEvent>(OnSendBugReportClicked);
        }

        private void UnregisterFeedbackEvents()
        {
            closeFeedbackButton?.UnregisterCallback<ClickEvent>(evt => CloseFeedbackPanel());
            cancelFeedbackButton?.UnregisterCallback<ClickEvent>(evt => CloseFeedbackPanel());
            sendFeedbackButton?.UnregisterCallback<ClickEvent>(OnSendFeedbackClicked);

            closeBugReportButton?.UnregisterCallback<ClickEvent>(evt => CloseBugReportPanel());
            cancelBugReportButton?.UnregisterCallback<ClickEvent>(evt => CloseBugReportPanel());
            sendBugReportButton?.UnregisterCallback<ClickEvent>(OnSendBugReportClicked);
        }

        // 🆕 ═══════════════════════════════════════════════════════════
        // 🆕 PANEL CONTROL METHODS
        // 🆕 ═══════════════════════════════════════════════════════════

        public void OpenFeedbackPanel()
        {
            feedbackPanel.style.display = DisplayStyle.Flex;
            feedbackSubjectField.value = "";
            feedbackMessageField.value = "";
            feedbackStatusLabel.text = "";
            feedbackCategoryDropdown.index = 0;
        }

        public void CloseFeedbackPanel()
        {
            feedbackPanel.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Validates, builds the request, and sends it. The send button is disabled during the
        /// await so one click sends one request. Whitespace-only text counts as empty. The subject
        /// is checked before the message, so only the first problem is shown.
        /// </summary>
        private async void OnSendFeedbackClicked(ClickEvent evt)
        {
            // Validation
            if (string.IsNullOrWhiteSpace(feedbackSubjectField.value))
            {
                feedbackStatusLabel.text = "⚠️ Bitte Betreff eingeben!";
                return;
            }

            if (string.IsNullOrWhiteSpace(feedbackMessageField.value))
            {
                feedbackStatusLabel.text = "⚠️ Bitte Nachricht eingeben!";
                return;
            }

            var session = BrasaVia.Core.GameSession.Instance;

            // Without a session the request still goes out, with user_id 0 and username "Guest".
            var feedback = new BrasaVia.API.FeedbackData
            {
                user_id = session?.UserId ?? 0,
                username = session?.Username ?? "Guest",
                category = feedbackCategoryDropdown.value,
                subject = feedbackSubjectField.value,
                message = feedbackMessageField.value,
                game_version = Application.version
            };

            sendFeedbackButton.SetEnabled(false);
            feedbackStatusLabel.text = "📤 Wird gesendet...";

            bool success = await BrasaVia.API.FeedbackAPI.SendFeedbackAsync(feedback);

            // The button is re-enabled before the result is known to the user, so a failed send
            // can be retried at once.
            sendFeedbackButton.SetEnabled(true);

            if (success)
            {
                feedbackStatusLabel.text = "✅ Feedback gesendet! Danke!";
                // After a successful send, the thank-you text stays visible for 2000 ms before the
                // panel closes.
                await System.Threading.Tasks.Task.Delay(2000);
                CloseFeedbackPanel();
            }
            else
            {
                // On failure the panel stays open with the entered text kept, so nothing has to be
                // typed again.
                feedbackStatusLabel.text = "❌ Fehler beim Senden. Bitte später versuchen.";
            }
        }

        /// <summary>
        /// Clears all three text fields and the status, and returns severity to the middle default
        /// at index 2.
        /// </summary>
        public void OpenBugReportPanel()
        {
            bugReportPanel.style.display = DisplayStyle.Flex;
            bugTitleField.value = "";
            bugDescriptionField.value = "";
            bugStepsField.value = "";
            bugReportStatusLabel.text = "";
            bugSeverityDropdown.index = 2;
        }

        public void CloseBugReportPanel()
        {
            bugReportPanel.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Works like OnSendFeedbackClicked, but only title and description are required;
        /// steps_to_reproduce may be empty.
        /// </summary>
        private async void OnSendBugReportClicked(ClickEvent evt)
        {
            // Validation
            if (string.IsNullOrWhiteSpace(bugTitleField.value))
            {
                bugReportStatusLabel.text = "⚠️ Bitte Titel eingeben!";
                return;
            }

            if (string.IsNullOrWhiteSpace(bugDescriptionField.value))
            {
                bugReportStatusLabel.text = "⚠️ Bitte Beschreibung eingeben!";
                return;
            }

            var session = BrasaVia.Core.GameSession.Instance;

            // Adds environment details the feedback request lacks: game version, Unity version and
            // operating system string.
            var bugReport = new BrasaVia.API.BugReportData
            {
                user_id = session?.UserId ?? 0,
                username = session?.Username ?? "Guest",
                severity = bugSeverityDropdown.value,
                title = bugTitleField.value,
                description = bugDescriptionField.value,
                steps_to_reproduce = bugStepsField.value,
                game_version = Application.version,
                unity_version = Application.unityVersion,
                os = SystemInfo.operatingSystem
            };

            sendBugReportButton.SetEnabled(false);
            bugReportStatusLabel.text = "📤 Wird gesendet...";

            bool success = await BrasaVia.API.FeedbackAPI.SendBugReportAsync(bugReport);

            sendBugReportButton.SetEnabled(true);

            if (success)
            {
                bugReportStatusLabel.text = "✅ Bug Report gesendet! Danke!";
                // Same 2000 ms pause as the feedback panel before closing after success.
                await System.Threading.Tasks.Task.Delay(2000);
                CloseBugReportPanel();
            }
            else
            {
                bugReportStatusLabel.text = "❌ Fehler beim Senden. Bitte später versuchen.";
            }
        }
    }
}
