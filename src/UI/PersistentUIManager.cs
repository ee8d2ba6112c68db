/*
 * Keeps one UI root alive across scene loads and switches its canvas groups on or off by loaded
 * scene name and by game state. It also owns the shared EventSystem, AudioListener, targeting
 * system and target bracket. Awake enforces the single instance and builds that infrastructure.
 * OnEnable, Start or a waiting coroutine then subscribe to GameStateManager, whichever finds it
 * first, guarded by a flag. Quest tracker visibility follows MissionManager events but is held off
 * while a dialogue runs. Every canvas is bound to Camera.main, or to the fallback camera, in
 * camera space with a fixed sorting order.
 */
using System.Collections;
using BrasaVia.Core;
using BrasaVia.Dialogue;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BrasaVia.Weapons;
using UnityEngine.InputSystem.UI;

namespace BrasaVia.UI
{
    /// <summary>
    /// PersistentUIManager - Zentrale UI-Verwaltung über DontDestroyOnLoad.
    /// Schaltet Canvases pro Szene.
    /// Subscribes zu GameStateManager.OnStateChanged fuer automatisches Scene-Switching.
    /// </summary>
    public class PersistentUIManager : MonoBehaviour
    {
        #region Singleton
        public static PersistentUIManager Instance { get; private set; }
        #endregion

        #region Inspector
        /// <summary>
        /// Every canvas field may be left empty: each helper that touches canvases checks for null,
        /// so an unassigned canvas is skipped when showing, hiding or rebinding cameras.
        /// </summary>
        [Header("Persistent Canvases")]
        [Tooltip("Combat-HUD Canvas (Health, Radar, Fuel, Waffen - aktiv in Tutorial+Game)")]
        public Canvas combatCanvas;

        [Tooltip("TopBar Canvas (Menü-Icons, XP, Buffs - aktiv in Game+Hangar)")]
        public Canvas topBarCanvas;

        [Tooltip("Gameplay Canvas (QuestTracker, StatusTicker - aktiv in Tutorial+Game)")]
        public Canvas gameplayCanvas;

        [Tooltip("Social Canvas (Chat - aktiv in Game+Hangar, NICHT Tutorial)")]
        public Canvas socialCanvas;

        [Tooltip("Notifications Canvas (Toasts - aktiv überall außer Boot/Login)")]
        public Canvas notificationsCanvas;

        [Tooltip("Debug Canvas (FPS, Ping, NetworkStats - optional)")]
        public Canvas debugCanvas;

        [Tooltip("Indicators Canvas (OnScreen/OffScreen HUD-Indikatoren - aktiv in Tutorial+Game)")]
        public Canvas indicatorsCanvas;

        [Header("Combat HUD Components (in combatCanvas)")]
        [Tooltip("Health/Shield-Bar (Player)")]
        public HealthShieldBar healthShieldBar;

        [Tooltip("Player Info Panel (Name, Level, HP/Energy)")]
        public PlayerInfoPanel playerInfoPanel;

        [Tooltip("Radar UI (Rundes Radar-Display)")]
        public RadarUI radarUI;

        [Tooltip("Fuel Bar UI (Treibstoff + Boost)")]
        public FuelBarUI fuelBarUI;

        [Tooltip("Weapon Slots UI (Ammo-Display)")]
        public WeaponSlotsUI weaponSlotsUI;

        [Tooltip("Ship Hotbar (1,2,3... Tasten)")]
        public ShipHotbar shipHotbar;

        [Tooltip("Steering Indicator (RMB-Hold Crosshair)")]
        public SteeringIndicatorUI steeringIndicatorUI;

        [Tooltip("Throttle Slider (Schub)")]
        public ThrottleSliderUI throttleSliderUI;

        [Tooltip("Boost Indicator")]
        public BoostIndicatorUI boostIndicatorUI;

        /// <summary>
        /// If left empty, Awake fills this through EnsureTargetingSystem, so it is normally
        /// non-null after startup.
        /// </summary>
        [Header("Targeting")]
        [Tooltip("Targeting System (wird per Szene aktiviert/deaktiviert)")]
        public TargetingSystem targetingSystem;

        [Tooltip("Sector Map Controller (N-Taste - taktische Karte des aktuellen Sektors)")]
        public SectorMapController sectorMapController;

        [Header("TopBar Components (in topBarCanvas)")]
        [Tooltip("Top Menu Bar (Icon-Buttons)")]
        public TopMenuBarUI topMenuBarUI;

        [Tooltip("Fullscreen Menu Panel (enthält alle Tabs: Schiff, Inventar, Skills, etc.)")]
        public FullScreenMenuControllerDynamic fullscreenMenu;

        [Tooltip("XP Bar (Fortschrittsbalken)")]
        public XPBarUI xpBarUI;

        [Tooltip("Passive Buffs Panel (aktive Boni)")]
        public PassiveBuffsPanel passiveBuffsPanel;

        [Header("Gameplay Components (in gameplayCanvas)")]
        [Tooltip("Quest Tracker (rechts)")]
        public QuestTrackerUI questTrackerUI;

        [Tooltip("Status Ticker (Nachrichten unten)")]
        public StatusTickerUI statusTickerUI;

        [Header("Social Components (in socialCanvas)")]
        [Tooltip("Chat Window")]
        public ChatWindow chatWindow;

        [Header("Notification Components (in notificationsCanvas)")]
        [Tooltip("Notification Toast Manager")]
        public NotificationToast notificationToast;

        [Header("Docking Components (in combatCanvas)")]
        [Tooltip("Dock Button UI (erscheint wenn in Reichweite einer Station)")]
        public DockButtonUI dockButtonUI;

        /// <summary>
        /// Used only when Camera.main is null; if both are null, UpdateCanvasCameras leaves the
        /// canvases as they are.
        /// </summary>
        [Header("Persistent Camera (in PersistentUI.unity)")]
        [Tooltip("Fallback-Kamera wenn keine Game-Kamera aktiv ist (Scene-Transitions). Depth=-10, CullingMask=Nothing.")]
        public Camera persistentCamera;

        /// <summary>
        /// Overwritten by EnsureEventSystem in Awake and again after every scene load, so any value
        /// assigned in the inspector is replaced.
        /// </summary>
        [Header("Event System (DO NOT ASSIGN - Auto-Setup)")]
        [Tooltip("Wird automatisch in Awake() erstellt/gefunden")]
        public EventSystem eventSystem;

        [Header("Target Bracket (Auto-Setup)")]
        [Tooltip("Wird automatisch erstellt falls nicht vorhanden")]
        public TargetBracket targetBracket;

        [Header("Settings")]
        [Tooltip("Debug-Canvas initial sichtbar? (für Development)")]
        public bool showDebugOnStart = true;
        #endregion

        /// <summary>
        /// OnEnable, Start and WaitForGameStateManager can each try to subscribe; this flag keeps
        /// OnGameStateChanged from being added twice and is reset in OnDisable so a later enable
        /// subscribes again.
        /// </summary>
        private bool _gameStateSubscribed = false;
        /// <summary>
        /// Same role for the MissionManager events, so repeated calls to
        /// TrySubscribeToMissionManager add each handler only once.
        /// </summary>
        private bool _missionManagerSubscribed = false;

        #region Unity Lifecycle

        private void Awake()
        {
            // A copy arriving with a newly loaded scene destroys itself before any shared setup.
            // Destroy only takes effect at the end of the frame, so this copy's OnEnable still
            // runs, which is why OnEnable repeats the instance check.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            Debug.Log("[PersistentUIManager] Initialisiert (DontDestroyOnLoad).");

            // Setup EventSystem first (prevents warnings from other UI elements)
            EnsureEventSystem();

            // Auto-Setup TargetingSystem (zentrale Lock-On/Tab-Logik)
            EnsureTargetingSystem();

            // Auto-Setup TargetBracket
            EnsureTargetBracket();

            // Auto-Setup GraphicRaycasters auf allen Canvases (fuer Tooltip-Hover!)
            EnsureGraphicRaycastersOnCanvases();

            // Binds the canvases to whatever camera exists at startup; OnSceneLoaded repeats this
            // for each new scene's camera.
            UpdateCanvasCameras();

            // Debug-Canvas initial setzen
            if (debugCanvas != null)
                debugCanvas.gameObject.SetActive(showDebugOnStart);
        }

        /// <summary>
        /// Start runs after the Awake of every object loaded with this scene, so a GameStateManager
        /// that sets its Instance in Awake is found here even when OnEnable ran too early.
        /// </summary>
        private void Start()
        {
            // Fallback: Falls OnEnable() GameStateManager noch nicht fand,
            // registriere Listeners hier (Script Execution Order!)
            if (!_gameStateSubscribed)
            {
                if (GameStateManager.Instance != null)
                {
                    GameStateManager.Instance.OnStateChanged += OnGameStateChanged;
                    _gameStateSubscribed = true;
                    Debug.Log("[PersistentUIManager] GameState-Subscription in Start() nachgeholt.");

                    // Aktuellen State anwenden, falls nicht mehr im Initialzustand
                    var currentState = GameStateManager.Instance.CurrentState;
                    // The enum's default (zero) value is treated as "nothing has happened yet".
                    // Any other state is replayed with itself as both old and new state, so the
                    // canvases match a state change that happened before this manager was
                    // listening.
                    if (currentState != default(GameStateManager.GameState))
                    {
                        OnGameStateChanged(currentState, currentState);
                    }
                }
                else
                {
                    // Last resort when GameStateManager is created later, for example by a scene
                    // that loads afterwards.
                    StartCoroutine(WaitForGameStateManager());
                }
            }

            TrySubscribeToMissionManager();
        }

        /// <summary>
        /// Polls once per frame with no timeout until GameStateManager exists. Like any coroutine,
        /// it stops if this GameObject is deactivated or destroyed.
        /// </summary>
        private IEnumerator WaitForGameStateManager()
        {
            Debug.Log("[PersistentUIManager] Warte auf GameStateManager...");

            while (GameStateManager.Instance == null)
            {
                yield return null;
            }

            GameStateManager.Instance.OnStateChanged += OnGameStateChanged;
            _gameStateSubscribed = true;
            Debug.Log("[PersistentUIManager] GameState-Subscription über Coroutine (späte Init).");

            // Aktuellen State anwenden
            var state = GameStateManager.Instance.CurrentState;
            if (state != default(GameStateManager.GameState))
                OnGameStateChanged(state, state);
        }

        private void OnEnable()
        {
            // Eine Kopie, die sich in Awake schon zerstört, meldet sich nirgends an.
            if (Instance != this) return;
            // These events are static and outlive this object, so each subscription here is paired
            // with a removal in OnDisable.
            SceneManager.sceneLoaded += OnSceneLoaded;
            DialogueManager.OnDialogueStarted += OnDialogueStarted;
            DialogueManager.OnDialogueFinished += OnDialogueFinished;

            // Falls GameStateManager bereits existiert, direkt hier registrieren.
            if (!_gameStateSubscribed && GameStateManager.Instance != null)
            {
                GameStateManager.Instance.OnStateChanged += OnGameStateChanged;
                _gameStateSubscribed = true;
                Debug.Log("[PersistentUIManager] GameState-Subscription in OnEnable().");
            }

            // May find nothing this early; Start and ShowTutorialHUD call it again.
            TrySubscribeToMissionManager();
        }

        /// <summary>
        /// Removing a delegate that was never added changes nothing in C#, so a destroyed duplicate
        /// passing through here leaves the surviving manager's subscriptions intact.
        /// </summary>
        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            DialogueManager.OnDialogueStarted -= OnDialogueStarted;
            DialogueManager.OnDialogueFinished -= OnDialogueFinished;

            // If GameStateManager is already gone, the flag stays set; its event went with it.
            if (_gameStateSubscribed && GameStateManager.Instance != null)
            {
                GameStateManager.Instance.OnStateChanged -= OnGameStateChanged;
                _gameStateSubscribed = false;
            }

            if (_missionManagerSubscribed && MissionManager.Instance != null)
            {
                MissionManager.Instance.OnObjectiveActivated -= OnAnyObjectiveActivated;
                MissionManager.Instance.OnMissionsUpdated -= RefreshQuestTracker;
                _missionManagerSubscribed = false;
            }
        }

        // MissionManager lebt ueber Szenenwechsel (DontDestroyOnLoad) - wir muessen
        // explizit unsubscriben, sonst bleiben stale Closures feuerbereit.
        private void TrySubscribeToMissionManager()
        {
            // Guards against double subscription; the flag is cleared only in OnDisable.
            if (_missionManagerSubscribed) return;
            var mm = MissionManager.Instance;
            // MissionManager may not exist yet; the method simply returns and relies on a later
            // caller to retry.
            if (mm == null) return;
            // Tracker zeigen wenn ein Quest-Objective aktiv wird.
            mm.OnObjectiveActivated += OnAnyObjectiveActivated;
            mm.OnMissionsUpdated += RefreshQuestTracker;
            _missionManagerSubscribed = true;
        }

        /// <summary>
        /// The objective argument is ignored. Any activation shows the tracker unless a dialogue is
        /// busy; this handler never hides it, which is left to RefreshQuestTracker and
        /// OnDialogueStarted.
        /// </summary>
        private void OnAnyObjectiveActivated(MissionManager.ObjectiveData _)
        {
            if (DialogueManager.Instance?.IsBusy == true) return;  // waehrend Dialog bleibt Tracker aus
            if (questTrackerUI != null)
                questTrackerUI.gameObject.SetActive(true);
        }

        /// <summary>
        /// Visibility follows whether MissionManager reports a current objective. If MissionManager
        /// is missing, the null-conditional call yields null and the tracker is hidden. During a
        /// busy dialogue, the current visibility is kept as it is.
        /// </summary>
        private void RefreshQuestTracker()
        {
            if (questTrackerUI == null) return;
            if (DialogueManager.Instance?.IsBusy == true) return;  // waehrend Dialog bleibt Tracker aus
            bool hasActive = MissionManager.Instance?.GetCurrentObjective() != null;
            questTrackerUI.gameObject.SetActive(hasActive);
        }

        private void OnDialogueStarted()
        {
            // Dialog gerade geoeffnet → Tracker ausblenden (wuerde den Dialog sonst ueberdecken)
            if (questTrackerUI != null)
                questTrackerUI.gameObject.SetActive(false);
        }

        /// <summary>
        /// This only shows the tracker again if DialogueManager no longer reports IsBusy when this
        /// event fires; otherwise RefreshQuestTracker returns early and the tracker stays hidden.
        /// </summary>
        private void OnDialogueFinished()
        {
            // Dialog beendet → Tracker wieder einblenden falls eine Quest aktiv ist
            RefreshQuestTracker();
        }

        /// <summary>
        /// Runs for every load, additive ones included, because the mode is ignored. The switch
        /// keys on the loaded scene's name, not the active scene, which is why overlay scenes
        /// loaded alongside others are listed explicitly to leave visibility unchanged.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Ensure EventSystem still exists (in case it was destroyed)
            EnsureEventSystem();

            // Ensure exactly one AudioListener is active (prevents Unity warning)
            EnsureAudioListener();

            // Canvas-Kameras aktualisieren (Scene-Transition puffert Game-Kamera)
            UpdateCanvasCameras();

            // Canvas-Sichtbarkeit je nach Szene
            switch (scene.name)
            {
                case "Boot":
                    HideAll();
                    BrasaVia.Utility.CursorController.Release();
                    SetTargetingActive(false);
                    break;
                case "Login":
                case "MainMenu":
                    HideAll();
                    SetCanvasActive(indicatorsCanvas, false);
                    BrasaVia.Utility.CursorController.Release();
                    SetTargetingActive(false);
                    break;
                // Only the indicators come back here; the rest of the tutorial HUD appears when
                // ShowTutorialHUD is called.
                case "Tutorial":
                case "TutorialSektor":
                    HideAll();
                    SetCanvasActive(indicatorsCanvas, true);
                    SetTargetingActive(false);
                    break;
                case "Game":
                    ShowAll();
                    SetTargetingActive(true);
                    break;
                case "AlphaPrime":
                case "VoidNexus":
                case "CorsairHaven":
                    ShowAll();
                    SetTargetingActive(true);
                    break;
                // Sets each canvas explicitly so chat, top bar and notifications stay visible
                // while combat HUD, indicators and gameplay widgets are hidden; the debug canvas
                // is untouched.
                case "Hangar":
                    SetCanvasActive(combatCanvas, false);
                    SetCanvasActive(indicatorsCanvas, false);
                    SetCanvasActive(topBarCanvas, true);
                    SetCanvasActive(gameplayCanvas, false);
                    SetCanvasActive(socialCanvas, true);
                    SetCanvasActive(notificationsCanvas, true);
                    SetTargetingActive(false);
                    break;
                case "PersistentUI":
                case "MainMenuUI":
                case "TutorialUI":
                    // Overlay-Szenen: alle Canvases behalten
                    break;
                // Any scene name not listed above gets the full HUD with targeting on, so a new
                // menu-like scene must be added to a case above to keep the HUD hidden.
                default:
                    ShowAll();
                    SetTargetingActive(true);
                    break;
            }
        }

        /// <summary>
        /// Reached from the state event and from the replays in Start and the coroutine. States
        /// without a case change nothing. Docked hides only combat HUD and indicators and leaves
        /// every other canvas as it was.
        /// </summary>
        private void OnGameStateChanged(GameStateManager.GameState oldState, GameStateManager.GameState newState)
        {
            Debug.Log($"[PUM] State: {oldState}→{newState}");
            switch (newState)
            {
                case GameStateManager.GameState.WaitingForLogin:
                    HideAll();
                    break;
                case GameStateManager.GameState.Playing:
                    // Only when the active scene is named TutorialSektor is the full HUD not
                    // forced on; there, visibility stays with the scene-load rules and
                    // ShowTutorialHUD.
                    if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "TutorialSektor") break;
                    ShowAll();
                    SetTargetingActive(true);
                    break;
                case GameStateManager.GameState.Docked:
                    SetCanvasActive(combatCanvas, false);
                    SetCanvasActive(indicatorsCanvas, false);
                    break;
            }
        }

        /// <summary>
        /// A canvas needs a GraphicRaycaster to receive pointer events from the EventSystem.
        /// Canvases that already have one are left as they are.
        /// </summary>
        private void EnsureGraphicRaycastersOnCanvases()
        {
            Canvas[] canvases = { combatCanvas, topBarCanvas, gameplayCanvas, socialCanvas, notificationsCanvas, debugCanvas, indicatorsCanvas };
            int count = 0;
            foreach (var canvas in canvases)
            {
                if (canvas == null) continue;
                if (canvas.GetComponent<GraphicRaycaster>() == null)
                {
                    canvas.gameObject.AddComponent<GraphicRaycaster>();
                    count++;
                }
            }
        }

        /// <summary>
        /// Lookup order: the assigned field, then TargetingSystem.Instance, then any scene object
        /// including inactive ones, and only then a new child object. The child inherits
        /// DontDestroyOnLoad from this manager.
        /// </summary>
        private void EnsureTargetingSystem()
        {
            if (targetingSystem == null)
                targetingSystem = TargetingSystem.Instance;
            if (targetingSystem == null)
                targetingSystem = FindFirstObjectByType<TargetingSystem>(FindObjectsInactive.Include);
            if (targetingSystem == null)
            {
                GameObject tgt = new GameObject("TargetingSystem");
                tgt.transform.SetParent(transform);
                targetingSystem = tgt.AddComponent<TargetingSystem>();
            }
        }

        /// <summary>
        /// Same pattern without a singleton step: an assigned or found bracket, inactive ones
        /// included, is reused; otherwise a child of this manager is created.
        /// </summary>
        private void EnsureTargetBracket()
        {
            if (targetBracket == null)
                targetBracket = FindFirstObjectByType<TargetBracket>(FindObjectsInactive.Include);

            if (targetBracket == null)
            {
                GameObject tbGo = new GameObject("TargetBracket");
                tbGo.transform.SetParent(transform);
                targetBracket = tbGo.AddComponent<TargetBracket>();
            }
        }

        /// <summary>
        /// Prefers an EventSystem living in the DontDestroyOnLoad pseudo-scene and disables every
        /// other one found. For example, if the Game scene ships its own EventSystem, that one is
        /// disabled after each load and the persistent one keeps handling input. This overload only
        /// finds active objects.
        /// </summary>
        private void EnsureEventSystem()
        {
            var allEvent = FindObjectsByType<EventSystem>(FindObjectsSortMode.None);
            foreach (var es in allEvent)
            {
                if (es.gameObject.scene.name == "DontDestroyOnLoad")
                {
                    eventSystem = es;
                    EnsureInputSystemModule(es.gameObject);
                    foreach (var other in allEvent)
                        if (other != es && other.enabled) other.enabled = false;
                    return; // already exists
                }
            }

            // Create new
            GameObject esGO = new GameObject("EventSystem");
            // As a child of this manager, the new EventSystem also lives in DontDestroyOnLoad, so
            // the name check above finds it on the next scene load.
            esGO.transform.SetParent(transform);
            eventSystem = esGO.AddComponent<EventSystem>();
            esGO.AddComponent<InputSystemUIInputModule>();

            // Every EventSystem found before creation was scene-local at this point, so all of
            // them are disabled.
            foreach (var other in allEvent)
                if (other != eventSystem) other.enabled = false;
        }

        /// <summary>
        /// Ensures the kept EventSystem reads UI input through the Input System module. A legacy
        /// StandaloneInputModule is destroyed, but Destroy is deferred, so both modules coexist
        /// until the end of the frame.
        /// </summary>
        private void EnsureInputSystemModule(GameObject esGO)
        {
            if (esGO.GetComponent<InputSystemUIInputModule>() != null) return;

            // Remove old StandaloneInputModule if present
            var oldModule = esGO.GetComponent<StandaloneInputModule>();
            if (oldModule != null)
                Destroy(oldModule);

            // Add new InputSystemUIInputModule
            esGO.AddComponent<InputSystemUIInputModule>();
        }

        /// <summary>
        /// Audio is heard from this manager's transform. Every other listener, inactive ones
        /// included, is disabled on each scene load, so camera listeners brought in by a scene
        /// never become active alongside it.
        /// </summary>
        private void EnsureAudioListener()
        {
            // Ensure our AudioListener is the one and only active one
            var listener = GetComponent<AudioListener>();
            if (listener == null)
                listener = gameObject.AddComponent<AudioListener>();

            listener.enabled = true; // PersistentUIManager owns the AudioListener

            // Disable all OTHER AudioListeners
            var allListeners = FindObjectsByType<AudioListener>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var al in allListeners)
            {
                if (al != listener && al.enabled)
                    al.enabled = false;
            }
        }

        /// <summary>
        /// Camera.main is the first enabled camera tagged MainCamera; without one, the persistent
        /// camera is used. Each canvas is forced into camera space with that camera, a plane
        /// distance of 1 and its fixed sorting order. Only changed values are written.
        /// </summary>
        private void UpdateCanvasCameras()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                cam = persistentCamera;
            }

            Debug.Log("[PUM] UpdateCanvasCameras — cam=" + (cam?.name ?? "NULL"));
            if (cam == null) return;

            Canvas[] canvases = { combatCanvas, topBarCanvas, gameplayCanvas, socialCanvas, notificationsCanvas, debugCanvas, indicatorsCanvas };
            int updated = 0;

            foreach (var canvas in canvases)
            {
                if (canvas == null) continue;
                if (canvas.renderMode != RenderMode.ScreenSpaceCamera)
                    canvas.renderMode = RenderMode.ScreenSpaceCamera;
                if (canvas.worldCamera != cam) { canvas.worldCamera = cam; updated++; }
                // The UI plane sits one unit in front of the camera, so a camera whose near clip
                // plane is beyond 1 would clip these canvases.
                if (canvas.planeDistance != 1f) canvas.planeDistance = 1f;
                int expectedOrder = GetCanvasSortingOrder(canvas);
                if (canvas.sortingOrder != expectedOrder) canvas.sortingOrder = expectedOrder;
            }
        }

        /// <summary>
        /// Higher values draw on top: debug over top bar, social, notifications, combat, gameplay
        /// and indicators. For example, a toast (180) covers the combat HUD (100) but stays under
        /// chat (190). A canvas matching none of the fields gets 0.
        /// </summary>
        private int GetCanvasSortingOrder(Canvas canvas)
        {
            if (canvas == null) return 0;
            if (canvas == debugCanvas) return 1000;
            if (canvas == topBarCanvas) return 200;
            if (canvas == socialCanvas) return 190;
            if (canvas == notificationsCanvas) return 180;
            if (canvas == combatCanvas) return 100;
            if (canvas == gameplayCanvas) return 90;
            if (canvas == indicatorsCanvas) return 50;
            return 0;
        }

        #endregion

        #region Scene Visibility

        /// <summary>
        /// Tutorial-spezifische UI: Combat-HUD + Top-Bar + Gameplay sichtbar.
        /// Chat unsichtbar.
        /// </summary>
        public void ShowTutorialHUD()
        {
            Debug.Log($"[PUM] ShowTutorialHUD — combat={combatCanvas != null}, topBar={topBarCanvas != null}, gameplay={gameplayCanvas != null}, cam={combatCanvas?.worldCamera?.name ?? "NULL"}");

            // Combat-HUD Canvas: Health, Hotbar, Radar, Fuel, Ammo
            SetCanvasActive(combatCanvas, true);
            SetCanvasActive(indicatorsCanvas, true);

            // Top-Bar Canvas: Menü-Icons (Overlay über dem Hotbar)
            SetCanvasActive(topBarCanvas, true);

            // Gameplay Canvas: QuestTracker, StatusTicker (Recruit-Prompt)
            SetCanvasActive(gameplayCanvas, true);

            // Social Canvas: Chat - im Tutorial AUSGEBLENDET
            SetCanvasActive(socialCanvas, false);

            // Notifications Canvas: Info-Toasts (Tutorial-Feedback)
            SetCanvasActive(notificationsCanvas, true);

            // Targeting ist im Tutorial aktiv (Tab + Lock-On).
            SetTargetingActive(true);

            // Docking + Quest-Tracker im Tutorial ausgeblendet.
            if (dockButtonUI != null) dockButtonUI.gameObject.SetActive(false);
            // The tracker is hidden first and then re-evaluated by RefreshQuestTracker below, so
            // it reappears only if an objective is current and no dialogue is busy.
            if (questTrackerUI != null) questTrackerUI.gameObject.SetActive(false);

            // MissionManager subscriben falls noch nicht passiert + Tracker initial synchronisieren.
            TrySubscribeToMissionManager();
            RefreshQuestTracker();

            Debug.Log("[PUM] ShowTutorialHUD abgeschlossen.");
        }

        /// <summary>
        /// Zeige alle Canvases (nach Login / Hangar-Undock / Tutorial-Complete).
        /// </summary>
        public void ShowAll()
        {
            // Neither targeting nor the debug canvas is touched here; callers enable targeting
            // separately when needed.
            SetCanvasActive(combatCanvas, true);
            SetCanvasActive(indicatorsCanvas, true);
            SetCanvasActive(topBarCanvas, true);
            SetCanvasActive(gameplayCanvas, true);
            SetCanvasActive(socialCanvas, true);
            SetCanvasActive(notificationsCanvas, true);
        }

        /// <summary>
        /// Aktiviert/Deaktiviert das TargetingSystem (z.B. im Tutorial oder im Hangar).
        /// </summary>
        public void SetTargetingActive(bool active)
        {
            // Only the component's enabled flag changes; its GameObject stays active.
            if (targetingSystem != null)
            {
                targetingSystem.enabled = active;
            }
        }

        /// <summary>
        /// Alle Canvases ausblenden (Boot/Login).
        /// </summary>
        public void HideAll()
        {
            // The debug canvas is excluded, so a debug overlay stays visible through Boot and
            // Login.
            SetCanvasActive(combatCanvas, false);
            SetCanvasActive(indicatorsCanvas, false);
            SetCanvasActive(topBarCanvas, false);
            SetCanvasActive(gameplayCanvas, false);
            SetCanvasActive(socialCanvas, false);
            SetCanvasActive(notificationsCanvas, false);
        }

        #endregion

        #region Toast / Notifications

        /// <summary>
        /// Zeigt Toast-Notification
        /// </summary>
        public void ShowNotification(string message, NotificationType type = NotificationType.Info, float duration = 3f)
        {
            // Without an assigned toast component, the message is dropped silently.
            if (notificationToast != null)
                notificationToast.Show(message, type, duration);
        }

        #endregion

        #region Public API

        /// <summary>
        /// Refresht Health/Shield-Bars manuell.
        /// </summary>
        public void RefreshHealthShield()
        {
            // No effect if the health bar is not assigned.
            if (healthShieldBar != null)
                healthShieldBar.ForceUpdate();
        }

        /// <summary>
        /// Refresht Player-Info manuell.
        /// </summary>
        public void RefreshPlayerInfo()
        {
            // Toggling enabled runs the panel's OnDisable and then OnEnable immediately. This only
            // redraws if the panel refreshes in OnEnable, and OnEnable does not run while its
            // GameObject is inactive.
            if (playerInfoPanel != null)
            {
                // Force-Update via Deaktivieren/Aktivieren
                playerInfoPanel.enabled = false;
                playerInfoPanel.enabled = true;
            }
        }

        /// <summary>
        /// Toggle Debug-Canvas sichtbarkeit.
        /// </summary>
        public void ToggleDebugOverlay()
        {
            if (debugCanvas != null)
            {
                // Uses activeSelf, so the flag flips even when a parent is inactive and the canvas
                // is not actually visible.
                bool isActive = !debugCanvas.gameObject.activeSelf;
                debugCanvas.gameObject.SetActive(isActive);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Toggling the GameObject rather than the Canvas component also disables or enables every
        /// child script on it.
        /// </summary>
        private void SetCanvasActive(Canvas canvas, bool active)
        {
            if (canvas != null)
                canvas.gameObject.SetActive(active);
        }

        /// <summary>
        /// Because of Conditional, calls to these helpers, including evaluation of their arguments,
        /// are removed from builds where UNITY_EDITOR is not defined.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void DebugLog(string message)
        {
            Debug.Log(message);
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void DebugWarning(string message)
        {
            Debug.LogWarning(message);
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void DebugError(string message)
        {
            Debug.LogError(message);
        }

        #endregion
    }
}
