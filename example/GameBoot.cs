// Der Host-Teil des Starts: baut, was die (nicht geschriebenen) Unity-Szenen enthalten, aus den echten Klassen
// des Spiels, und bringt den Zustand von BootingCore nach WaitingForLogin. Grafiken fehlen: leere Platzhalter,
// Symbole als Text.
using System.Collections.Generic;
using BrasaVia.Core;
using BrasaVia.Data;
using BrasaVia.Dialogue;
using BrasaVia.Enemys;
using BrasaVia.Interstellar;
using BrasaVia.Managers;
using BrasaVia.Mining;
using BrasaVia.Network;
using BrasaVia.Tutorial;
using BrasaVia.UI;
using BrasaVia.Utility;
using BrasaVia.Weapons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds every scene's object tree in code from the game's own components. Each builder
    /// creates GameObjects, attaches components and wires their references, either through public
    /// fields or through SetSerialized with a field-name string. SetSerialized returns the
    /// component, so calls can be chained.
    /// </summary>
    public static class GameBoot
    {
        /// <summary>Legt fest, was jede Szene enthält, lädt PersistentUI und MainMenu und meldet sich bereit.</summary>
        public static void Boot()
        {
            // Maps each scene name to the method that populates it. "Game" and "AlphaPrime" share
            // BuildSector, so both get the same camera, ship, asteroids and pirates.
            EngineHost.DefineScene("PersistentUI", BuildPersistentUI);
            EngineHost.DefineScene("MainMenu", BuildMainMenu);
            EngineHost.DefineScene("Game", BuildSector);
            EngineHost.DefineScene("AlphaPrime", BuildSector);
            EngineHost.DefineScene("TutorialSektor", BuildTutorial);
            EngineHost.DefineScene("TutorialUI", BuildTutorialUI);
            // PersistentUI is loaded first. It creates the GameStateManager used on the last line
            // of Boot and the PersistentUIManager that BuildTutorialUI reads.
            EngineHost.LoadScene("PersistentUI");
            EngineHost.LoadScene("MainMenu");
            // Advances the engine one frame after both scenes are loaded and before the state
            // change.
            EngineHost.Frame();
            // Needs the GameStateManager instance created by BuildPersistentUI; without it
            // Instance would be null here.
            GameStateManager.Instance.TransitionTo(GameStateManager.GameState.WaitingForLogin, "Boot fertig");
        }

        // UI-Kinder (mit parent) bekommen ein RectTransform wie im Canvas.
        private static GameObject Node(string name, Transform parent = null)
        {
            // Objects without a parent stay plain GameObjects at the scene root. Scene objects
            // such as cameras, ships and bodies are built this way.
            var go = new GameObject(name);
            // The RectTransform is added before SetParent, and worldPositionStays is false, so the
            // child keeps its default local position instead of being offset to the parent's world
            // position. This is also what makes the later RectTransform casts on children valid.
            if (parent != null) { go.AddComponent<RectTransform>(); go.transform.SetParent(parent, false); }
            return go;
        }

        /// <summary>
        /// These four helpers add one component to a new child node and return that component, not
        /// the GameObject.
        /// </summary>
        private static TextMeshProUGUI Text(string name, Transform parent) => Node(name, parent).AddComponent<TextMeshProUGUI>();
        private static Image Image(string name, Transform parent) => Node(name, parent).AddComponent<Image>();
        private static Button Button(string name, Transform parent) => Node(name, parent).AddComponent<Button>();
        private static Canvas Canvas(string name, Transform parent) => Node(name, parent).AddComponent<Canvas>();

        // Prefab ohne Grafik: ein Symbol als Text (oder keins), benannte Kinder (…Label = Text, sonst Bild).
        private static GameObject Prefab(string name, string symbol, params string[] parts)
        {
            // Prefabs get their own RectTransform because they have no parent and Node would not
            // add one.
            var p = EngineHost.CreatePrefab(name);
            p.AddComponent<RectTransform>();
            // A null symbol skips the "Symbol" text child entirely.
            if (symbol != null) Text("Symbol", p.transform).text = symbol;
            // Child type is chosen by name suffix. For example, Prefab("WeaponSlot", null, "BG",
            // "KeyLabel", "NameLabel", "AmmoLabel") yields one Image "BG" and three text children.
            foreach (var part in parts)
                if (part.EndsWith("Label")) Text(part, p.transform); else Image(part, p.transform);
            return p;
        }

        // ─── PersistentUI: die Systeme, die über alle Szenen leben ───────────
        private static void BuildPersistentUI()
        {
            // Session-wide singletons, each on its own root-level node.
            Node("GameSession").AddComponent<GameSession>();
            Node("GameStateManager").AddComponent<GameStateManager>();
            Node("StatTracker").AddComponent<StatTracker>();
            Node("ChatClient").AddComponent<ChatClient>();
            Node("ZoneClient").AddComponent<ZoneClient>();
            Node("MissionManager").AddComponent<MissionManager>();
            Node("DialogueManager").AddComponent<DialogueManager>();
            Node("InputLock").AddComponent<InputLock>();
            var indicators = Node("IndicatorManager").AddComponent<IndicatorManager>();
            // The six field names must match IndicatorManager's field names exactly, because
            // SetSerialized looks them up by string. Each field gets its own 8×8 texture.
            foreach (var icon in new[] { "beaconIcon", "enemyIcon", "itemIcon", "objectiveIcon", "allyIcon", "arrowTexture" })
                indicators.SetSerialized(icon, new Texture2D(8, 8));
            // SectorLoader is one of the session-wide singletons.
            Node("SectorLoader").AddComponent<SectorLoader>();

            // The root of the HUD hierarchy. PersistentUIManager is added to this same object
            // further down.
            var root = Node("PersistentUIManager");
            // The popup lives under the UI root, while ConnectionMonitor stays at scene root and
            // only holds a reference to it.
            var popup = Node("DisconnectPopup", root.transform).AddComponent<DisconnectPopup>();
            popup.popupPanel = Node("PopupPanel", popup.transform);
            popup.reasonText = Text("ReasonText", popup.popupPanel.transform);
            popup.reconnectButton = Button("ReconnectButton", popup.popupPanel.transform);
            // The monitor gets the popup component, not the panel GameObject.
            Node("ConnectionMonitor").AddComponent<ConnectionMonitor>().SetSerialized("disconnectPopup", popup);

            // The loading screen has its own Canvas, separate from the five HUD canvases.
            var loading = Node("LoadingScreen", root.transform);
            loading.AddComponent<Canvas>();
            // The CanvasGroup is added in the same chain that hands it to the controller.
            loading.AddComponent<LoadingScreenController>()
                .SetSerialized("canvasGroup", loading.AddComponent<CanvasGroup>())
                .SetSerialized("progressFill", Image("Progress", loading.transform))
                .SetSerialized("statusText", Text("Status", loading.transform))
                .SetSerialized("subText", Text("Sub", loading.transform));

            // Each following canvas is stored on the manager, and its transform is kept as the
            // parent for one HUD section.
            var pum = root.AddComponent<PersistentUIManager>();
            // Each assignment expression both fills the manager field and yields the canvas for
            // .transform.
            var combat = (pum.combatCanvas = Canvas("CombatCanvas", root.transform)).transform;
            var top = (pum.topBarCanvas = Canvas("TopBarCanvas", root.transform)).transform;
            var gameplay = (pum.gameplayCanvas = Canvas("GameplayCanvas", root.transform)).transform;
            var social = (pum.socialCanvas = Canvas("SocialCanvas", root.transform)).transform;
            var notifications = (pum.notificationsCanvas = Canvas("NotificationsCanvas", root.transform)).transform;
            // No children are built under the indicators canvas here.
            pum.indicatorsCanvas = Canvas("IndicatorsCanvas", root.transform);

            // Kampf-HUD
            var hp = pum.healthShieldBar = Node("HealthBar", combat).AddComponent<HealthShieldBar>();
            (hp.healthFill, hp.energyFill) = (Image("HullFill", hp.transform), Image("EnergyFill", hp.transform));
            (hp.healthText, hp.energyText) = (Text("HullText", hp.transform), Text("EnergyText", hp.transform));

            // The slider's fillRect is the image's RectTransform. The boost icon is a child of the
            // boost button, not of the bar.
            var fuel = pum.fuelBarUI = Node("FuelBar", combat).AddComponent<FuelBarUI>();
            fuel.fuelBar = Node("FuelSlider", fuel.transform).AddComponent<Slider>();
            fuel.fuelBar.fillRect = Image("FuelFill", fuel.fuelBar.transform).rectTransform;
            fuel.boostButton = Button("BoostButton", fuel.transform);
            (fuel.boostIcon, fuel.fuelText) = (Image("BoostIcon", fuel.boostButton.transform), Text("FuelText", fuel.transform));

            // The crosshair is handed over twice, once as a GameObject and once as its Transform.
            var steering = Node("SteeringIndicator", combat);
            var crosshair = Node("Crosshair", steering.transform);
            pum.steeringIndicatorUI = steering.AddComponent<SteeringIndicatorUI>()
                .SetSerialized("steeringCrosshair", crosshair).SetSerialized("crosshairRect", crosshair.transform);

            // The boost indicator node itself is the panel the component shows and hides.
            var boost = Node("BoostIndicator", combat);
            pum.boostIndicatorUI = boost.AddComponent<BoostIndicatorUI>().SetSerialized("boostPanel", boost)
                .SetSerialized("boostFillImage", Image("BoostFill", boost.transform)).SetSerialized("boostText", Text("BoostText", boost.transform));

            // The throttle slider node gets a Slider component, while the fill image and text are
            // siblings of it, not slider children.
            var throttle = Node("Throttle", combat);
            pum.throttleSliderUI = throttle.AddComponent<ThrottleSliderUI>()
                .SetSerialized("throttleSlider", Node("ThrottleBar", throttle.transform).AddComponent<Slider>())
                .SetSerialized("throttlePercentText", Text("ThrottleText", throttle.transform))
                .SetSerialized("throttleFillImage", Image("ThrottleFill", throttle.transform))
                .SetSerialized("throttleButtonUp", Button("ThrottleUp", throttle.transform))
                .SetSerialized("throttleButtonDown", Button("ThrottleDown", throttle.transform));

            // Slots are created at runtime from the prefab under the "Slots" container.
            var weapons = pum.weaponSlotsUI = Node("WeaponSlots", combat).AddComponent<WeaponSlotsUI>();
            weapons.weaponSlotsContainer = Node("Slots", weapons.transform).transform;
            weapons.weaponSlotPrefab = Prefab("WeaponSlot", null, "BG", "KeyLabel", "NameLabel", "AmmoLabel");

            // The casts to RectTransform hold because Node added one to each child created with a
            // parent.
            var hotbar = pum.shipHotbar = Node("Hotbar", combat).AddComponent<ShipHotbar>();
            hotbar.weaponsContainer = (RectTransform)Node("Weapons", hotbar.transform).transform;
            hotbar.modulesContainer = (RectTransform)Node("Modules", hotbar.transform).transform;
            hotbar.slotPrefab = Prefab("HotbarSlot", null, "BG", "Border", "CooldownOverlay", "KeyLabel", "NameLabel", "AmmoLabel");

            // The background and player icon sit inside the container; the map buttons sit beside
            // it on the radar node.
            var radar = pum.radarUI = Node("Radar", combat).AddComponent<RadarUI>();
            radar.radarContainer = (RectTransform)Node("RadarContainer", radar.transform).transform;
            radar.radarBackground = Image("RadarBackground", radar.radarContainer);
            radar.playerShipIcon = Image("PlayerShipIcon", radar.radarContainer);
            (radar.enemyBlipPrefab, radar.asteroidBlipPrefab, radar.stationBlipPrefab) =
                (Prefab("EnemyBlip", "Feind"), Prefab("AsteroidBlip", "Asteroid"), Prefab("StationBlip", "Station"));
            (radar.sectorMapButton, radar.galaxyMapButton) = (Button("SectorMapButton", radar.transform), Button("GalaxyMapButton", radar.transform));

            // The TargetLock component is not stored on PersistentUIManager, unlike the other HUD
            // parts.
            var lockUi = Node("TargetLock", combat).AddComponent<TargetLockUI>();
            lockUi.targetPanel = Node("TargetPanel", lockUi.transform);
            var panel = lockUi.targetPanel.transform;
            (lockUi.targetNameText, lockUi.targetHealthText) = (Text("TargetName", panel), Text("TargetHealth", panel));
            lockUi.distanceText = Text("TargetDistance", panel);

            // Sektorkarte (Radar-Button, N schließt): Icons als Symbol-Prefabs
            var sector = pum.sectorMapController = Node("SectorMap", combat).AddComponent<SectorMapController>();
            // The icon container, name label, info panel and close button all hang under mapPanel.
            sector.mapPanel = Node("SectorMapPanel", sector.transform);
            sector.mapContainer = (RectTransform)Node("MapIcons", sector.mapPanel.transform).transform;
            sector.sectorNameLabel = Text("SectorName", sector.mapPanel.transform);
            var info = sector.objectInfoPanel = Node("ObjectInfo", sector.mapPanel.transform);
            (sector.objectNameLabel, sector.objectTypeLabel, sector.distanceLabel) =
                (Text("ObjectName", info.transform), Text("ObjectType", info.transform), Text("ObjectDistance", info.transform));
            sector.targetButton = Button("TargetButton", info.transform);
            sector.closeButton = Button("CloseMapButton", sector.mapPanel.transform);
            (sector.playerIconPrefab, sector.stationIconPrefab, sector.enemyIconPrefab, sector.asteroidIconPrefab) =
                (Prefab("PlayerIcon", "Du"), Prefab("StationIcon", "Station"), Prefab("EnemyIcon", "Feind"), Prefab("AsteroidIcon", "Asteroid"));

            // Leiste oben: XP und Galaxiekarte (M im Tutorial, Radar-Button)
            var xp = pum.xpBarUI = Node("XPBar", top).AddComponent<XPBarUI>();
            // Three chained SetSerialized calls. The training panel is passed as a GameObject, the
            // two fills as Images.
            xp.SetSerialized("xpFill", Image("XPFill", xp.transform)).SetSerialized("skillTrainingFill", Image("TrainingFill", xp.transform))
              .SetSerialized("skillTrainingPanel", Node("TrainingPanel", xp.transform));

            // The galaxy map is not registered on PersistentUIManager.
            var galaxy = Node("GalaxyMap", top).AddComponent<MapController>();
            galaxy.mapPanel = Node("GalaxyMapPanel", galaxy.transform);
            // Node icons are placed directly in the panel; the panel itself serves as the
            // container.
            galaxy.nodeContainer = (RectTransform)galaxy.mapPanel.transform;
            galaxy.selectedSectorLabel = Text("SelectedSector", galaxy.mapPanel.transform);
            // Built by hand instead of with parts: the labels are wired into SectorNode, which
            // Prefab cannot do.
            var node = galaxy.sectorNodePrefab = Prefab("SectorNode", null);
            node.AddComponent<Button>();
            var sectorNode = node.AddComponent<SectorNode>();
            (sectorNode.nameLabel, sectorNode.playerCountLabel) = (Text("NameLabel", node.transform), Text("PlayersLabel", node.transform));

            // Quests und Ticker, Chat, Toasts
            var quests = pum.questTrackerUI = Node("QuestTracker", gameplay).AddComponent<QuestTrackerUI>();
            // Each quest entry prefab has two text children and one Image "ProgressFill".
            quests.questContainer = Node("QuestEntries", quests.transform).transform;
            quests.questEntryPrefab = Prefab("QuestEntry", null, "TitleLabel", "ProgressLabel", "ProgressFill");

            // The CanvasGroup sits on the ticker's own GameObject.
            var ticker = pum.statusTickerUI = Node("StatusTicker", gameplay).AddComponent<StatusTickerUI>();
            (ticker.tickerText, ticker.canvasGroup) = (Text("TickerText", ticker.transform), ticker.gameObject.AddComponent<CanvasGroup>());

            // Chat lines are built from a prefab with one text child, "LineLabel", under
            // "Messages".
            var chat = pum.chatWindow = Node("Chat", social).AddComponent<ChatWindow>();
            chat.statusLabel = Text("ChatStatus", chat.transform);
            chat.messageContent = Node("Messages", chat.transform).transform;
            chat.messagePrefab = Prefab("ChatLine", null, "LineLabel");
            chat.messageInput = Node("ChatInput", chat.transform).AddComponent<TMP_InputField>();
            chat.sendButton = Button("SendButton", chat.transform);
            (chat.btnSector, chat.btnFleet) = (Button("SectorChannel", chat.transform), Button("FleetChannel", chat.transform));

            // The text sits inside toastPanel, so hiding the panel hides the text too.
            var toast = pum.notificationToast = Node("Toast", notifications).AddComponent<NotificationToast>();
            toast.toastPanel = Node("ToastPanel", toast.transform);
            toast.messageText = Text("ToastText", toast.toastPanel.transform);

            // Zielring-Prefabs ohne Grafik (Platzhalter).
            var bracket = Node("TargetBracket", root.transform).AddComponent<TargetBracket>();
            // Each ring prefab is named after the field it fills.
            foreach (var ring in new[] { "neutralRingPrefab", "greenRingPrefab", "redRingPrefab" })
                bracket.SetSerialized(ring, EngineHost.CreatePrefab(ring));
            pum.targetBracket = bracket;

            // Cameras with lower depth render first, so any camera with a depth above -10 draws
            // over this one.
            var cam = Node("PersistentCamera", root.transform).AddComponent<Camera>();
            cam.depth = -10;
            pum.persistentCamera = cam;
        }

        // ─── MainMenu ────────────────────────────────────────────────────────
        private static void BuildMainMenu()
        {
            // The menu canvas has no parent, so it sits at the scene root.
            var canvas = Canvas("MainMenuCanvas", null).transform;
            var panel = Node("MainMenuPanel", canvas);
            // Das Settings-Panel ist selbst das Full-Screen-Menü: CloseMenu blendet es aus, Settings zeigt es wieder.
            var settings = Node("SettingsPanel", canvas);
            // The main bar holds the menu buttons; the settings bar holds the tab buttons and
            // their pages.
            var bar = Node("MainBar", settings.transform);
            var tabs = Node("SettingsBar", settings.transform).AddComponent<SettingsSubBarController>();
            // Creates a page with one "Content" text and a tab button, both under the tab bar, and
            // pairs them in one entry.
            SettingsSubBarController.SubBarEntry Tab(string name, string content)
            {
                var page = Node(name + "Page", tabs.transform);
                Text("Content", page.transform).text = content;
                return new SettingsSubBarController.SubBarEntry { button = Button(name, tabs.transform), panel = page };
            }
            // Two tabs, each with its own page.
            tabs.entries = new[] { Tab("GraphicsTab", "Grafik"), Tab("AudioTab", "Audio") };
            // Creates two menu buttons with context Always. Only Settings gets a submenu: the
            // whole tab bar, shown as a static panel rather than a dynamic one.
            foreach (var (name, type) in new[] { ("MenuSettings", MenuButtonType.Settings), ("MenuLogout", MenuButtonType.Logout) })
            {
                var mb = Node(name, bar.transform).AddComponent<MenuButton>();
                (mb.buttonType, mb.requiredContext, mb.button) = (type, MenuContext.Always, mb.gameObject.AddComponent<Button>());
                if (type == MenuButtonType.Settings) (mb.useDynamicSubmenu, mb.submenuPanel) = (false, tabs.gameObject);
            }
            // The controller sits on the settings panel itself, so CloseMenu hides the same object
            // that contains it.
            var menu = settings.AddComponent<FullScreenMenuControllerDynamic>().SetSerialized("mainBarContainer", bar.transform);
            // Im Editor verkabelt: der Schließen-Button ruft CloseMenu.
            Button("CloseButton", settings.transform).onClick.AddListener(menu.CloseMenu);

            // The controller sits on the canvas object. All ten references point to children of
            // mainMenuPanel, except settingsPanel.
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

        // ─── Spielszenen: Spawner mit Schiff-Prefab, Folgekamera, Gegner, Asteroiden ─
        private static GameObject _shipPrefab;

        /// <summary>
        /// Each call creates a new AmmunitionData and a new "Bolt" prefab with a Projectile, so no
        /// two weapons share ammunition data.
        /// </summary>
        private static AmmunitionData Ammo(string name, AmmunitionType type, float damage, float fireRate)
        {
            var ammo = ScriptableObject.CreateInstance<AmmunitionData>();
            ammo.name = name;
            ammo.projectilePrefab = EngineHost.CreatePrefab("Bolt");
            ammo.projectilePrefab.AddComponent<Projectile>();
            (ammo.type, ammo.damage, ammo.fireRate) = (type, damage, fireRate);
            return ammo;
        }

        // Schiff: Primär Energie, Sekundär Munition (beide aus, Tasten 1/2), Mündung in der Schiffsmitte, trifft den Enemy-Layer.
        private static GameObject ShipPrefab()
        {
            // Caches the ship prefab in a static field. The first call builds it, and every later
            // call, including the three in BuildGame, returns that same object.
            if (_shipPrefab != null) return _shipPrefab;
            _shipPrefab = EngineHost.CreatePrefab("PlayerShip");
            // Same 3-unit collider radius as Body gives to targets.
            _shipPrefab.AddComponent<SphereCollider>().radius = 3f;
            _shipPrefab.AddComponent<MeshRenderer>();
            _shipPrefab.AddComponent<MouseSteering>();
            _shipPrefab.AddComponent<FuelSystem>();
            _shipPrefab.AddComponent<FreeAimController>();
            _shipPrefab.AddComponent<AsteroidScanner>();
            // Energy does 20 damage at fire rate 0.5; kinetic does 30 at fire rate 1.
            var (energy, kinetic) = (Ammo("Pulslaser", AmmunitionType.Energy, 20f, 0.5f), Ammo("Massetreiber", AmmunitionType.Kinetic, 30f, 1f));
            (energy.startAmount, energy.maxCapacity, kinetic.startAmount, kinetic.maxCapacity) = (0, 0, 180, 250); // Energie: ohne Vorrat (∞)
            // One muzzle array, the ship's own transform, is shared by both weapon slots.
            var muzzles = new[] { _shipPrefab.transform };
            // The mask is looked up by layer name. LayerMask.GetMask returns 0 for a name the
            // project does not define.
            _shipPrefab.AddComponent<WeaponSystem>()
                .SetSerialized("primaryWeapon", new WeaponSystem.WeaponSlot { ammo = energy, muzzles = muzzles })
                .SetSerialized("secondaryWeapon", new WeaponSystem.WeaponSlot { ammo = kinetic, muzzles = muzzles })
                .SetSerialized("projectileTargetMask", (LayerMask)LayerMask.GetMask("Enemy"));
            return _shipPrefab;
        }

        /// <summary>
        /// Shared base for enemies and asteroids: a root object with tag, layer, world position, a
        /// 3-unit collider and a Targetable named after the object.
        /// </summary>
        private static GameObject Body(string name, string tag, int layer, Vector3 position)
        {
            var go = Node(name);
            (go.tag, go.layer, go.transform.position) = (tag, layer, position);
            go.AddComponent<SphereCollider>().radius = 3f;
            go.AddComponent<Targetable>().displayName = name;
            return go;
        }

        // Gegner vom Typ type (= Ziel-Typ der kill_npc-Objectives), schießt im Angriffsradius (150) zurück.
        private static void Enemy(string name, string type, Vector3 position)
        {
            // Enemies use tag "Enemy" and layer 7.
            var go = Body(name, "Enemy", 7, position);
            go.AddComponent<Health>();
            // The config's displayName carries the type string, for example "Pirat".
            var ai = go.AddComponent<EnemyAI>();
            ai.config = ScriptableObject.CreateInstance<AIBehaviorConfig>();
            ai.config.displayName = type;
            // The enemy cannon does 5 damage at fire rate 2 and gets its own ammunition from Ammo.
            var gun = new EnemyWeapon.WeaponSlot { ammo = Ammo("Bordkanone", AmmunitionType.Kinetic, 5f, 2f) };
            // A one-element slot array.
            go.AddComponent<EnemyWeapon>().SetSerialized("slots", new[] { gun });
        }

        private static void Asteroid(string name, Vector3 position, ResourceType type, float amount)
        {
            // Asteroids use tag "Asteroid" and layer 8, and are marked as asteroid both for
            // targeting and for the radar.
            var go = Body(name, "Asteroid", 8, position);
            // The amount is stored as a float, for example 250 Ferro.
            go.GetComponent<Targetable>().targetType = TargetType.Asteroid;
            go.AddComponent<RadarBlipMarker>().blipType = RadarBlipType.Asteroid;
            var content = go.AddComponent<AsteroidContent>();
            (content.resourceType, content.resourceAmount) = (type, amount);
        }

        /// <summary>
        /// Shared by the sector and the tutorial scene: a main camera, a ship database and a player
        /// spawner.
        /// </summary>
        private static void BuildGame()
        {
            // The "MainCamera" tag is what Camera.main looks up.
            var cam = Node("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<FollowCamera>();
            // Schiffs-Datenbank wie das Asset im Projekt: die Schiffe der Stand-in-Spieler (ID 1 Scout, 7 Korvette).
            var ships = ScriptableObject.CreateInstance<ShipDatabase>();
            // Ship IDs 1 and 7 both map to the same cached prefab and differ only in class name.
            ships.ships.Add(new ShipEntry { shipId = 1, shipClass = "Scout", prefab = ShipPrefab() });
            ships.ships.Add(new ShipEntry { shipId = 7, shipClass = "Korvette", prefab = ShipPrefab() });
            // The spawner gets the database and a fallback prefab, which is the same object again.
            Node("PlayerSpawner").AddComponent<PlayerSpawner>()
                .SetSerialized("shipDatabase", ships)
                .SetSerialized("playerShipPrefab", ShipPrefab());
        }

        // Sektor: um den Spawnpunkt des Servers (120.5, -4, 880.25; Nase nach +X) zwei Asteroiden in Scan-Reichweite (80),
        // ein Pirat voraus im Angriffsradius, einer 90° rechts außerhalb des Feuerwinkels.
        private static void BuildSector()
        {
            // Distances from the spawn point (120.5, -4, 880.25): Asteroid-1 is 60 away along +X,
            // and Asteroid-2 is √(30² + 60²) ≈ 67.1 away, both inside 80. Pirat-1 is 140 ahead
            // along +X, inside the attack radius of 150. Pirat-2 is 200 away along -Z.
            BuildGame();
            Asteroid("Asteroid-1", new Vector3(180.5f, -4f, 880.25f), ResourceType.Ferro, 250f);
            Asteroid("Asteroid-2", new Vector3(150.5f, -4f, 940.25f), ResourceType.Tylonite, 120f);
            Enemy("Pirat-1", "Pirat", new Vector3(260.5f, -4f, 880.25f));
            Enemy("Pirat-2", "Pirat", new Vector3(120.5f, -4f, 680.25f));
        }

        // Tutorial: Spawn (0, 0, -200), Nase nach +Z; Wegpunkt 1 voraus, die drei Trainingsdrohnen dahinter in Waffenreichweite,
        // das Asteroidenfeld des collect-Schritts mit fünf Ferro-Erz-Items (Aufsammeln: `click Ferro-Erz-N`).
        private static void BuildTutorial()
        {
            // The spawn point is (0, 0, -200), facing +Z.
            BuildGame();
            var beacon1 = Node("Beacon1").transform;
            // Beacon 1 is 100 units straight ahead of the spawn point.
            beacon1.position = new Vector3(0, 0, -100);
            var beacon2 = Node("Beacon2").transform;
            // Beacon 2 is at (100, 0, 200), off to the side and past the drones.
            beacon2.position = new Vector3(100, 0, 200);
            // Drones stand at x = 20·i - 20, giving -20, 0 and 20, all at z = 120, which is 320
            // units ahead of the spawn point.
            for (int i = 0; i < 3; i++) Enemy($"Trainingsdrohne-{i + 1}", "Trainingsdrohne", new Vector3(20 * i - 20, 0, 120));
            var field = Node("Asteroidenfeld");
            // The field node marks where the collect step takes place.
            field.transform.position = new Vector3(-60, 0, 160);
            // Each item is created at the origin and parented with worldPositionStays false, so
            // all five sit exactly at the field's position (-60, 0, 160). The "Ferro-Erz" name
            // prefix is what Program.Handle checks to treat a click as a pickup.
            for (int i = 0; i < 5; i++) Node($"Ferro-Erz-{i + 1}").transform.SetParent(field.transform, false);
            // TutorialMission gets both beacons and the field as a GameObject.
            Node("TutorialMission").AddComponent<TutorialMission>()
                .SetSerialized("beacon1", beacon1)
                .SetSerialized("beacon2", beacon2)
                .SetSerialized("asteroidSpawnerGO", field);
        }

        private static void BuildTutorialUI()
        {
            // The TutorialUI component sits on the canvas object, and tutorialCanvas points to
            // that same object.
            var canvas = Canvas("TutorialCanvas", null);
            var intro = Node("IntroPanel", canvas.transform);
            var ui = canvas.gameObject.AddComponent<TutorialUI>();
            // Story text, page indicator and both buttons are all children of the intro panel.
            ui.tutorialCanvas = canvas.gameObject;
            ui.introPanel = intro;
            ui.storyText = Text("StoryText", intro.transform);
            ui.pageIndicator = Text("PageIndicator", intro.transform);
            ui.nextButton = Button("NextButton", intro.transform);
            ui.skipButton = Button("SkipButton", intro.transform);
            // Im Editor verkabelt: die Buttons rufen die Handler von TutorialUI.
            ui.nextButton.onClick.AddListener(ui.OnNextClicked);
            // Listeners are added in code because no editor wiring exists for these buttons.
            ui.skipButton.onClick.AddListener(ui.OnSkipClicked);
            // The CanvasGroup on the canvas object is what TutorialUI fades.
            ui.canvasGroup = canvas.gameObject.AddComponent<CanvasGroup>();
            // TutorialMission.Instance is looked up when the button is clicked, not when it is
            // built, so the mission from BuildTutorial must exist by then.
            ui.factionPanel = Node("FactionPanel", canvas.transform);
            Button("FactionButton", ui.factionPanel.transform).onClick.AddListener(() => TutorialMission.Instance.OnFactionSelected());
            // TutorialController sits on its own node at scene root, outside the canvas.
            Node("TutorialController").AddComponent<TutorialController>();

            // Hervorhebung mit der Hüllen-Leiste des Kampf-HUDs als "health_bar".
            var highlighter = Node("Highlighter", canvas.transform);
            // The tooltip panel and its text sit inside the highlighter.
            var tooltip = Node("Tooltip", highlighter.transform);
            // The "health_bar" key points to the HUD health bar from PersistentUIManager.Instance.
            // That instance must already exist, so PersistentUI must be loaded first. The cast
            // holds because the bar was created by Node with a parent.
            highlighter.AddComponent<TutorialUIHighlighter>()
                .SetSerialized("dimOverlay", Node("Dim", highlighter.transform).AddComponent<CanvasGroup>())
                .SetSerialized("highlightFrame", Node("Frame", highlighter.transform).transform)
                .SetSerialized("tooltipPanel", tooltip)
                .SetSerialized("tooltipText", Text("TooltipText", tooltip.transform))
                .SetSerialized("registeredElements", new List<TutorialUIHighlighter.UIElementEntry> { new TutorialUIHighlighter.UIElementEntry
                    { key = "health_bar", target = (RectTransform)PersistentUIManager.Instance.healthShieldBar.transform } });
        }
    }
}
