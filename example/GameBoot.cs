// Der Host-Teil des Starts: baut, was die (nicht geschriebenen) Unity-Szenen enthalten, aus den echten Klassen
// des Spiels, und bringt den Zustand von BootingCore nach WaitingForLogin.
using BrasaVia.Core;
using BrasaVia.Dialogue;
using BrasaVia.Interstellar;
using BrasaVia.Managers;
using BrasaVia.Network;
using BrasaVia.Tutorial;
using BrasaVia.UI;
using BrasaVia.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class GameBoot
    {
        /// <summary>Legt fest, was jede Szene enthält, lädt PersistentUI und MainMenu und meldet sich bereit.</summary>
        public static void Boot()
        {
            EngineHost.DefineScene("PersistentUI", BuildPersistentUI);
            EngineHost.DefineScene("MainMenu", BuildMainMenu);
            EngineHost.DefineScene("Game", BuildGame);
            EngineHost.DefineScene("AlphaPrime", BuildGame);
            EngineHost.DefineScene("TutorialSektor", BuildTutorial);
            EngineHost.DefineScene("TutorialUI", BuildTutorialUI);
            EngineHost.LoadScene("PersistentUI");
            EngineHost.LoadScene("MainMenu");
            EngineHost.Frame();
            GameStateManager.Instance.TransitionTo(GameStateManager.GameState.WaitingForLogin, "Boot fertig");
        }

        private static GameObject Node(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        private static TextMeshProUGUI Text(string name, Transform parent) => Node(name, parent).AddComponent<TextMeshProUGUI>();

        private static Button Button(string name, Transform parent)
        {
            var b = Node(name, parent).AddComponent<Button>();
            Text("Label", b.transform).text = name;
            return b;
        }

        private static Canvas Canvas(string name, Transform parent) => Node(name, parent).AddComponent<Canvas>();

        // ─── PersistentUI: die Systeme, die über alle Szenen leben ───────────
        private static void BuildPersistentUI()
        {
            Node("GameSession").AddComponent<GameSession>();
            Node("GameStateManager").AddComponent<GameStateManager>();
            Node("StatTracker").AddComponent<StatTracker>();
            Node("ChatClient").AddComponent<ChatClient>();
            Node("ZoneClient").AddComponent<ZoneClient>();
            Node("MissionManager").AddComponent<MissionManager>();
            Node("DialogueManager").AddComponent<DialogueManager>();
            Node("InputLock").AddComponent<InputLock>();
            // Fehlende Grafiken: leere Platzhalter-Texturen.
            var indicators = Node("IndicatorManager").AddComponent<IndicatorManager>();
            foreach (var icon in new[] { "beaconIcon", "enemyIcon", "itemIcon", "objectiveIcon", "allyIcon", "arrowTexture" })
                indicators.SetSerialized(icon, new Texture2D(8, 8));
            Node("SectorLoader").AddComponent<SectorLoader>();

            var root = Node("PersistentUIManager");
            var popup = Node("DisconnectPopup", root.transform);
            var popupUi = popup.AddComponent<DisconnectPopup>();
            Node("ConnectionMonitor").AddComponent<ConnectionMonitor>().SetSerialized("disconnectPopup", popupUi);

            var loading = Node("LoadingScreen", root.transform);
            loading.AddComponent<Canvas>();
            loading.AddComponent<LoadingScreenController>()
                .SetSerialized("canvasGroup", loading.AddComponent<CanvasGroup>())
                .SetSerialized("progressFill", Node("Progress", loading.transform).AddComponent<Image>())
                .SetSerialized("statusText", Text("Status", loading.transform))
                .SetSerialized("subText", Text("Sub", loading.transform));

            var combat = Canvas("CombatCanvas", root.transform);
            var gameplay = Canvas("GameplayCanvas", root.transform);
            var notifications = Canvas("NotificationsCanvas", root.transform);
            var pum = root.AddComponent<PersistentUIManager>();
            pum.combatCanvas = combat;
            pum.topBarCanvas = Canvas("TopBarCanvas", root.transform);
            pum.gameplayCanvas = gameplay;
            pum.socialCanvas = Canvas("SocialCanvas", root.transform);
            pum.notificationsCanvas = notifications;
            pum.indicatorsCanvas = Canvas("IndicatorsCanvas", root.transform);
            pum.healthShieldBar = Node("HealthShieldBar", combat.transform).AddComponent<HealthShieldBar>();
            pum.throttleSliderUI = Node("ThrottleSlider", combat.transform).AddComponent<ThrottleSliderUI>();
            pum.statusTickerUI = Node("StatusTicker", gameplay.transform).AddComponent<StatusTickerUI>();
            pum.notificationToast = Node("Toast", notifications.transform).AddComponent<NotificationToast>();

            // Zielring-Prefabs ohne Grafik (Platzhalter).
            var bracket = Node("TargetBracket", root.transform).AddComponent<TargetBracket>();
            foreach (var ring in new[] { "neutralRingPrefab", "greenRingPrefab", "redRingPrefab" })
                bracket.SetSerialized(ring, EngineHost.CreatePrefab(ring));
            pum.targetBracket = bracket;

            var cam = Node("PersistentCamera", root.transform).AddComponent<Camera>();
            cam.depth = -10;
            pum.persistentCamera = cam;
        }

        // ─── MainMenu ────────────────────────────────────────────────────────
        private static void BuildMainMenu()
        {
            var canvas = Canvas("MainMenuCanvas", null).transform;
            var panel = Node("MainMenuPanel", canvas);
            var settings = Node("SettingsPanel", canvas);
            var menu = Node("FullScreenMenu", settings.transform);
            menu.AddComponent<FullScreenMenuControllerDynamic>().SetSerialized("mainBarContainer", Node("MainBar", menu.transform).transform);
            canvas.gameObject.AddComponent<MainMenuController>()
                .SetSerialized("mainMenuPanel", panel)
                .SetSerialized("settingsPanel", settings)
                .SetSerialized("welcomeText", Text("WelcomeText", panel.transform))
                .SetSerialized("statusText", Text("StatusText", panel.transform))
                .SetSerialized("usernameLabel", Text("UsernameLabel", panel.transform))
                .SetSerialized("versionLabel", Text("VersionLabel", panel.transform))
                .SetSerialized("feedbackLabel", Text("FeedbackLabel", panel.transform))
                .SetSerialized("playButton", Button("PlayButton", panel.transform))
                .SetSerialized("settingsButton", Button("SettingsButton", panel.transform))
                .SetSerialized("quitButton", Button("QuitButton", panel.transform));
        }

        // ─── Game: Spawner mit Schiff-Prefab und Folgekamera ─────────────────
        private static GameObject _shipPrefab;

        private static GameObject ShipPrefab()
        {
            if (_shipPrefab != null) return _shipPrefab;
            _shipPrefab = EngineHost.CreatePrefab("PlayerShip");
            _shipPrefab.AddComponent<SphereCollider>().radius = 3f;
            _shipPrefab.AddComponent<MeshRenderer>();
            _shipPrefab.AddComponent<MouseSteering>();
            _shipPrefab.AddComponent<FuelSystem>();
            _shipPrefab.AddComponent<FreeAimController>();
            return _shipPrefab;
        }

        private static void BuildGame()
        {
            var cam = Node("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<FollowCamera>();
            Node("PlayerSpawner").AddComponent<PlayerSpawner>().SetSerialized("playerShipPrefab", ShipPrefab());
        }

        private static void BuildTutorial()
        {
            BuildGame();
            var beacon1 = Node("Beacon1").transform;
            beacon1.position = new Vector3(0, 0, 100);
            var beacon2 = Node("Beacon2").transform;
            beacon2.position = new Vector3(100, 0, 200);
            Node("TutorialMission").AddComponent<TutorialMission>()
                .SetSerialized("beacon1", beacon1)
                .SetSerialized("beacon2", beacon2);
        }

        private static void BuildTutorialUI()
        {
            var canvas = Canvas("TutorialCanvas", null);
            var intro = Node("IntroPanel", canvas.transform);
            var ui = canvas.gameObject.AddComponent<TutorialUI>();
            ui.tutorialCanvas = canvas.gameObject;
            ui.introPanel = intro;
            ui.storyText = Text("StoryText", intro.transform);
            ui.pageIndicator = Text("PageIndicator", intro.transform);
            ui.nextButton = Button("NextButton", intro.transform);
            ui.skipButton = Button("SkipButton", intro.transform);
            // Im Editor verkabelt: die Buttons rufen die Handler von TutorialUI.
            ui.nextButton.onClick.AddListener(ui.OnNextClicked);
            ui.skipButton.onClick.AddListener(ui.OnSkipClicked);
            ui.canvasGroup = canvas.gameObject.AddComponent<CanvasGroup>();
            ui.factionPanel = Node("FactionPanel", canvas.transform);
            Node("TutorialController").AddComponent<TutorialController>();
        }
    }
}
