/*
 * Drives HUD widgets and the persistent UI manager through a headless engine host. Each test
 * builds its widget from fresh GameObjects and wires its serialized fields by hand. It then steps
 * frames, presses keys or clicks buttons before asserting on texts, colours, fill amounts and
 * active flags. Shared helpers build slot prefabs whose child type follows the child name, move
 * the state machine into Playing, and compare vectors with a tolerance. The second class checks
 * which canvases the persistent UI manager shows for each scene name and game state, the engine
 * objects it creates, its toasts and the tutorial HUD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrasaVia.Dialogue;
using BrasaVia.Core;
using BrasaVia.Enemys;
using BrasaVia.Environment;
using BrasaVia.UI;
using BrasaVia.Weapons;
using HUDIndicator;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Tests.Parts;
using Quest = BrasaVia.Core.GameSession.ActiveQuest;
using State = BrasaVia.Core.GameStateManager.GameState;

namespace Tests
{
    /// HUD: Waffen-Slots (25), Hotbar (26), Leisten (27), Radar (28), Indikatoren (29), Label (30), Ticker (31),
    /// Quests (33), Sektorkarte (34).
    public class HudTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one and
        /// discards what the previous test left in the host.
        /// </summary>
        public HudTests() => EngineHost.Reset();

        /// <summary>
        /// Compares by distance with a 0.01 tolerance, because anchored positions come from float
        /// arithmetic and exact equality could fail on rounding. The message prints both vectors.
        /// </summary>
        static void Near(Vector2 expected, Vector2 actual) => Assert.True(Vector2.Distance(expected, actual) < 0.01f, $"{actual} != {expected}");
        /// <summary>
        /// Reads the TMP text of a named direct child. A missing child or text component throws,
        /// which fails the test.
        /// </summary>
        static string Txt(Transform t, string child) => t.Find(child).GetComponent<TMP_Text>().text;

        // Prefab mit benannten Kindern (TMP-Texte, sonst Images), wie die Slot-/Eintrags-Prefabs.
        static GameObject Prefab(string name, params string[] children)
        {
            var p = EngineHost.CreatePrefab(name);
            p.AddComponent<RectTransform>();
            // A child whose name ends in Label gets a TextMeshProUGUI so Txt can read it. Any
            // other name, such as BG or ProgressFill, gets an Image so colour and fill assertions
            // work. The root carries a RectTransform as UI prefabs do.
            foreach (var c in children)
                if (c.EndsWith("Label")) Child<TextMeshProUGUI>(c, p); else Child<Image>(c, p);
            return p;
        }

        /// <summary>
        /// Lets one frame run so the manager's startup code executes before the transition. A
        /// second frame after switching to Playing lets components that listen for the state change
        /// build their content.
        /// </summary>
        static GameStateManager Playing()
        {
            var gsm = new GameObject("GSM").AddComponent<GameStateManager>();
            EngineHost.Frame();
            gsm.TransitionTo(State.Playing, "test");
            EngineHost.Frame();
            return gsm;
        }

        [Fact]
        public void WeaponSlots_BuiltFromEquippedWeaponsOnPlaying_KeysAndClicksToggle()
        {
            var gs = Session();
            // The three loadouts cover the slot cases: max 0 means unlimited ammo and is shown as
            // ∞; Rakete is disabled; Mine is enabled but has 0 of 5 rounds left.
            foreach (var (n, cur, max, on) in new[] { ("Laser", 0, 0, true), ("Rakete", 4, 10, false), ("Mine", 0, 5, true) })
                gs.EquippedWeapons.Add(new GameSession.WeaponLoadout { WeaponName = n, AmmoCurrent = cur, AmmoMax = max, IsEnabled = on });
            var ui = Ui<WeaponSlotsUI>("WeaponSlots");
            ui.weaponSlotsContainer = new GameObject("Slots").transform;
            ui.weaponSlotPrefab = Prefab("Slot", "BG", "KeyLabel", "NameLabel", "AmmoLabel");
            // The slots are expected to be built on the switch to Playing, so the container and
            // prefab are assigned before this call.
            Playing();

            var slots = ui.weaponSlotsContainer.Cast<Transform>().ToArray();
            Assert.Equal(new[] { "1 Laser ∞", "2 Rakete 4/10", "3 Mine 0/5" },
                slots.Select(s => $"{Txt(s, "KeyLabel")} {Txt(s, "NameLabel")} {Txt(s, "AmmoLabel")}"));
            Color Bg(int i) => slots[i].Find("BG").GetComponent<Image>().color;
            // Colour rule as expected here: enabled with ammo gives activeColor, disabled gives
            // inactiveColor, and enabled but empty gives emptyAmmoColor.
            Assert.Equal(new[] { ui.activeColor, ui.inactiveColor, ui.emptyAmmoColor }, new[] { Bg(0), Bg(1), Bg(2) });

            // Key 2 toggles the Rakete slot on and the click on slot 0 toggles the Laser off.
            // After a frame the flags read false, true, true, and the two backgrounds swap between
            // inactive and active.
            Tap(Keyboard.current.digit2Key);
            slots[0].GetComponent<Button>().Click();
            EngineHost.Frame();
            Assert.Equal(new[] { false, true, true }, gs.EquippedWeapons.Select(w => w.IsEnabled));
            Assert.Equal(new[] { ui.inactiveColor, ui.activeColor }, new[] { Bg(0), Bg(1) });
        }

        [Fact]
        public void Hotbar_PrimarySecondaryScanner_TogglesReachTheSystems_AmmoShown()
        {
            var ship = new GameObject("PlayerShip");
            var ws = ship.AddComponent<WeaponSystem>();
            var ammo = ScriptableObject.CreateInstance<AmmunitionData>();
            (ammo.startAmount, ammo.maxCapacity) = (40, 50);
            // The primary slot gets ammo at 40 of 50, so its label reads 40/50. The secondary slot
            // has no ammo asset, so it reads ∞, and it is expected to start inactive.
            ws.SetSerialized("primaryWeapon", new WeaponSystem.WeaponSlot { ammo = ammo, enabled = true });
            ws.SetSerialized("secondaryWeapon", new WeaponSystem.WeaponSlot());
            var scanner = ship.AddComponent<AsteroidScanner>();
            var bar = Ui<ShipHotbar>("Hotbar");
            (bar.weaponsContainer, bar.modulesContainer) = (Ui<RectTransform>("Weapons"), Ui<RectTransform>("Modules"));
            bar.slotPrefab = Prefab("HotbarSlot", "BG", "Border", "CooldownOverlay", "KeyLabel", "NameLabel", "AmmoLabel");
            Playing();

            // Weapon slots come before module slots, so indices 0 and 1 are primary and secondary
            // and index 2 is the scanner.
            var slots = bar.weaponsContainer.Cast<Transform>().Concat(bar.modulesContainer.Cast<Transform>()).ToArray();
            string Row(int i) => $"{Txt(slots[i], "KeyLabel")} {Txt(slots[i], "NameLabel")} {Txt(slots[i], "AmmoLabel")}";
            Assert.Equal(new[] { "1 Primär 40/50", "2 Sekundär ∞", "3 Scanner Bereit" }, Enumerable.Range(0, 3).Select(Row));
            Assert.Equal(bar.colorInactive, slots[1].Find("BG").GetComponent<Image>().color);

            // Key 1 turns the primary off and key 3 disables the scanner component. The click on
            // slot 1 turns the secondary on. The scanner row then reads AUS instead of Bereit.
            Tap(Keyboard.current.digit1Key);
            Tap(Keyboard.current.digit3Key);
            slots[1].GetComponent<Button>().Click();
            EngineHost.Frame();
            Assert.Equal((false, true, false), (ws.PrimaryEnabled, ws.SecondaryEnabled, scanner.enabled));
            Assert.Equal("3 Scanner AUS", Row(2));
            Assert.Equal(bar.colorActive, slots[1].Find("BG").GetComponent<Image>().color);
        }

        [Fact]
        public void HealthShieldBar_AndXPBar_FollowTheSession()
        {
            var gs = Session();
            (gs.CurrentHP, gs.MaxHP, gs.CurrentEnergy, gs.MaxEnergy, gs.Experience) = (200f, 1000f, 300f, 600f, 250L);
            // Training started 30 minutes ago and ends in 30, so its bar sits near 0.5. Elapsed
            // real time shifts it slightly, which is why a range is checked.
            gs.CurrentSkillTraining = new GameSession.ActiveSkillTraining { StartTime = DateTime.UtcNow.AddMinutes(-30), EndTime = DateTime.UtcNow.AddMinutes(30) };
            var hp = Ui<HealthShieldBar>("Health");
            (hp.healthFill, hp.energyFill, hp.healthText, hp.energyText) = (Ui<Image>("HF"), Ui<Image>("EF"), Ui<TextMeshProUGUI>("HT"), Ui<TextMeshProUGUI>("ET"));
            var xpGo = new GameObject("XP");
            // The object stays inactive while the private fields are set through SetSerialized, so
            // the component's startup runs only after activation, with everything wired.
            xpGo.SetActive(false);
            var xp = xpGo.AddComponent<XPBarUI>();
            var (xpFill, trainFill, trainPanel) = (Ui<Image>("XF"), Ui<Image>("TF"), new GameObject("TrainPanel"));
            xp.SetSerialized("xpFill", xpFill); xp.SetSerialized("skillTrainingFill", trainFill); xp.SetSerialized("skillTrainingPanel", trainPanel);
            xpGo.SetActive(true);
            EngineHost.Frames(10);

            Assert.Equal((0.2f, "200 / 1000", 0.5f, "300 / 600"), (hp.healthFill.fillAmount, hp.healthText.text, hp.energyFill.fillAmount, hp.energyText.text));
            // At 20 percent health the fill uses the low colour.
            Assert.Equal(hp.healthColorLow, hp.healthFill.color);
            Assert.Equal(0.25f, xpFill.fillAmount);
            Assert.True(trainPanel.activeSelf);
            Assert.InRange(trainFill.fillAmount, 0.49f, 0.51f);

            (gs.CurrentHP, gs.CurrentSkillTraining) = (625f, null);
            hp.ForceUpdate();
            xp.Refresh();
            Assert.Equal(Color.Lerp(hp.healthColorLow, hp.healthColorFull, 0.5f), hp.healthFill.color);
            Assert.False(trainPanel.activeSelf);
        }

        [Fact]
        public void Radar_BlipsForEnemiesAsteroidsStationsAndMarkersInRange_PlacedRelativeToPlayer()
        {
            FlightTests.Ship();
            // Scene contents: an enemy 100 units ahead, a rock on layer 8 at 300, and an enemy at
            // 3000 beyond the 1000 range. There is also a station found through its
            // RadarBlipMarker and a depot found only by its Station tag. Four blips are expected.
            var enemy = CombatTests.Body("Enemy", "Enemy", 7, new Vector3(0, 0, 100));
            CombatTests.Body("Rock", "Untagged", 8, new Vector3(300, 0, 0));
            CombatTests.Body("FarEnemy", "Enemy", 7, new Vector3(0, 0, 3000));
            new GameObject("Station") { tag = "Station" }.AddComponent<RadarBlipMarker>().blipType = RadarBlipType.Station;
            new GameObject("Depot") { tag = "Station" }.transform.position = new Vector3(0, 0, -200); // nur der Tag
            var radar = Ui<RadarUI>("Radar");
            radar.radarContainer = Ui<RectTransform>("Container");
            radar.radarBackground = Ui<Image>("Background");
            (radar.enemyBlipPrefab, radar.asteroidBlipPrefab, radar.stationBlipPrefab) = (Prefab("E"), Prefab("A"), Prefab("S"));
            // Only the enemy prefab carries a RadarBlip beforehand. The query below also finds the
            // A and S clones, so the radar is expected to add the component where a prefab lacks
            // it.
            radar.enemyBlipPrefab.AddComponent<RadarBlip>(); // Blip-Prefab mit eigenem RadarBlip
            radar.sectorMapButton = Ui<Button>("SectorMapBtn");
            var map = SectorMap();

            EngineHost.Frames(20);
            var blips = radar.radarBackground.GetComponentsInChildren<RadarBlip>();
            Assert.Equal(new[] { "A(Clone)", "E(Clone)", "S(Clone)", "S(Clone)" }, blips.Select(b => b.name).OrderBy(n => n));
            var e = blips.Single(b => b.name == "E(Clone)");
            // The enemy 100 units straight ahead lands at (0, 15). Forward maps to +y and the
            // distance is scaled down onto the radar plane.
            Near(new Vector2(0, 15), e.GetComponent<RectTransform>().anchoredPosition);

            radar.radarRange = 5000f;                // der Blip behält seine 1000: außerhalb versteckt, zurück wieder sichtbar
            enemy.transform.position = new Vector3(0, 0, 1500);
            EngineHost.Frames(20);
            // Hiding is read from the blip's CanvasGroup alpha. After the return, both the active
            // flag and an alpha of 1 are checked.
            Assert.Equal(0f, e.GetComponent<CanvasGroup>().alpha);
            enemy.transform.position = new Vector3(0, 0, 100);
            EngineHost.Frames(20);
            Assert.True(e.gameObject.activeSelf && e.GetComponent<CanvasGroup>().alpha == 1f);
            // Restores the range so the count below again reflects the 1000-unit radius.
            radar.radarRange = 1000f;

            // Destroying the enemy must remove its blip, leaving the rock blip and the two station
            // blips.
            UnityEngine.Object.Destroy(enemy);
            EngineHost.Frames(20);
            Assert.Equal(3, radar.radarBackground.GetComponentsInChildren<RadarBlip>().Length);

            // The radar's button opens the map built by SectorMap. The test checks IsOpen without
            // stepping a frame.
            radar.sectorMapButton.Click();
            Assert.True(map.IsOpen);
        }

        [Fact]
        public void Indicators_AddedStyledRecolouredHiddenRemoved_RendererFollowsMainCamera()
        {
            var im = Ui<IndicatorManager>("IndicatorManager");
            var (icon, arrow) = (new Texture2D(8, 8), new Texture2D(4, 4));
            // The icons are private serialized fields, so they are set by name. The same 8x8
            // texture serves as both the beacon icon and the enemy icon.
            im.SetSerialized("beaconIcon", icon); im.SetSerialized("arrowTexture", arrow); im.SetSerialized("enemyIcon", icon);
            var beacon = new GameObject("Beacon");
            im.AddBeaconIndicator(beacon);
            var (on, off) = (beacon.GetComponent<IndicatorOnScreen>(), beacon.GetComponent<IndicatorOffScreen>());
            // Beacon defaults: a cyan on-screen icon 40 wide, and an off-screen arrow with margin
            // 8. An auto-remove component is attached as well.
            Assert.Equal((icon, Color.cyan, 40f, true), (on.style.texture, on.style.color, on.style.width, on.visible));
            Assert.Equal((arrow, 8f, true), (off.arrowStyle.texture, off.arrowStyle.margin, off.showArrow));
            Assert.NotNull(beacon.GetComponent<IndicatorAutoRemove>());

            // A colour change reaches the on-screen style, the off-screen style and the arrow. A
            // visibility change reaches both indicators.
            im.SetIndicatorColor(beacon, Color.red);
            im.SetIndicatorVisible(beacon, false);
            Assert.Equal((Color.red, Color.red, Color.red, false, false), (on.style.color, off.style.color, off.arrowStyle.color, on.visible, off.visible));
            im.RemoveIndicator(beacon);
            // The removed components are gone only after a frame, which matches Unity deferring
            // Destroy to the end of the frame.
            EngineHost.Frame();
            Assert.Null(beacon.GetComponent<IndicatorOnScreen>());
            Assert.Null(beacon.GetComponent<IndicatorOffScreen>());

            var enemy = new GameObject("Enemy");
            // Enemies get only an off-screen indicator, 32 wide.
            im.AddEnemyIndicator(enemy);
            Assert.Null(enemy.GetComponent<IndicatorOnScreen>());
            Assert.Equal(32f, enemy.GetComponent<IndicatorOffScreen>().style.width);

            // The bridge keeps the renderer on the enabled main camera. After the first camera is
            // disabled and a second MainCamera appears, one frame is enough for the switch.
            var renderer = new GameObject("IndicatorRenderer").AddComponent<IndicatorRenderer>();
            renderer.gameObject.AddComponent<IndicatorRendererBridge>();
            var cam = new GameObject("Cam") { tag = "MainCamera" }.AddComponent<Camera>();
            EngineHost.Frame();
            Assert.Same(cam, renderer.camera);
            cam.enabled = false;
            var cam2 = new GameObject("Cam2") { tag = "MainCamera" }.AddComponent<Camera>();
            EngineHost.Frame();
            Assert.Same(cam2, renderer.camera);
        }

        /// <summary>
        /// 1543.2 units shows in kilometres with one decimal. 842.6 stays in metres and rounds to
        /// 843; with showName, the target's name sits on the line above.
        /// </summary>
        [Theory]
        [InlineData(1543.2f, false, "1.5 km")]
        [InlineData(842.6f, true, "Wrack\n843 m")]
        public void WorldspaceLabel_ShowsNameAndDistance(float z, bool showName, string text)
        {
            FlightTests.Ship();
            var target = new GameObject("Wrack");
            target.transform.position = new Vector3(0, 0, z);
            var label = target.AddComponent<WorldspaceLabel>();
            // showName is private, so it is set before the first frame builds the label child.
            label.SetSerialized("showName", showName);
            EngineHost.Frame();
            Assert.Equal(text, target.transform.Find("WorldspaceLabel").GetComponent<TextMeshPro>().text);
            label.Hide();
            Assert.False(target.transform.Find("WorldspaceLabel").gameObject.activeSelf);
        }

        [Fact]
        public void StatusTicker_QueuedMessagesScrollInCategoryColours_FadeAfterQuiet()
        {
            var t = Ui<StatusTickerUI>("Ticker");
            (t.tickerText, t.canvasGroup, t.scrollSpeed, t.inactivityFadeDelay) = (Ui<TextMeshProUGUI>("Text"), Ui<CanvasGroup>("Group"), 20000f, 1f);
            EngineHost.Frame();
            // With no message yet, the ticker is fully transparent.
            Assert.Equal(0f, t.canvasGroup.alpha);

            // The whitespace-only message is dropped, so the first text shown is the PvP event in
            // colorPvP. The mining event follows in its own colour once the first has scrolled
            // out.
            t.ShowEvent("  ");
            t.ShowPvPEvent("Pirat gesichtet");
            t.ShowMiningEvent("Ferro gefunden");
            EngineHost.Frames(2);
            Assert.Equal(("Pirat gesichtet", t.colorPvP), (t.tickerText.text, t.tickerText.color));
            Assert.True(EngineHost.RunUntil(() => t.tickerText.text == "Ferro gefunden"));
            Assert.Equal(t.colorMining, t.tickerText.color);
            Assert.Equal(1f, t.canvasGroup.alpha);
            // Once the queue is empty the text clears, and after the quiet delay the alpha returns
            // to 0.
            Assert.True(EngineHost.RunUntil(() => t.tickerText.text == ""));
            Assert.Equal(0f, t.canvasGroup.alpha);
        }

        static void Quests(GameSession gs)
        {
            // Four quests: 3 of 10, one needing no progress (0 of 0), one complete at 5 of 5, and
            // 1 of 2. The description is the title plus an exclamation mark, which the detail test
            // checks.
            foreach (var (title, cur, req) in new[] { ("Erz sammeln", 3, 10), ("Patrouille", 0, 0), ("Drohnen", 5, 5), ("Kurier", 1, 2) })
                gs.CurrentQuests.Add(new Quest { Title = title, MissionKey = title, Description = title + "!", CurrentProgress = cur, RequiredProgress = req });
        }

        [Fact]
        public void QuestTracker_ShowsUpToThreeEntriesWithTitleAndProgress()
        {
            Quests(Session());
            var tracker = Ui<QuestTrackerUI>("Tracker");
            tracker.questContainer = new GameObject("Entries").transform;
            tracker.questEntryPrefab = Prefab("QuestEntry", "TitleLabel", "ProgressLabel", "ProgressFill");
            // Entries appear on a later frame, so the test waits until exactly three are present,
            // the tracker's limit with four quests.
            Assert.True(EngineHost.RunUntil(() => tracker.questContainer.childCount == 3));
            var first = tracker.questContainer.GetChild(0);
            Assert.Equal(("Erz sammeln", "3 / 10"), (Txt(first, "TitleLabel"), Txt(first, "ProgressLabel")));
            // 3 of 10 gives a fill of 0.3, compared to three decimals.
            Assert.Equal(0.3f, first.Find("ProgressFill").GetComponent<Image>().fillAmount, 3);
            // The 0 of 0 quest shows an empty progress label instead of 0 / 0.
            Assert.Equal("", Txt(tracker.questContainer.GetChild(1), "ProgressLabel"));
        }

        [Fact]
        public void QuestsPanel_ListsActiveAllCompleted_RowShowsDetail()
        {
            Quests(Session());
            var root = new GameObject("QuestsPanel");
            // The root stays inactive so every public field is assigned before the controller's
            // startup runs on activation.
            root.SetActive(false);
            var p = root.AddComponent<QuestsPanelController>();
            (p.activeQuestContainer, p.allQuestContainer, p.completedQuestContainer) = (Ui<RectTransform>("A"), Ui<RectTransform>("All"), Ui<RectTransform>("C"));
            (p.activeCountText, p.allCountText, p.completedCountText) = (Ui<TextMeshProUGUI>("AC"), Ui<TextMeshProUGUI>("AllC"), Ui<TextMeshProUGUI>("CC"));
            (p.detailPanel, p.detailTitleText, p.detailObjectivesText) = (new GameObject("Detail"), Ui<TextMeshProUGUI>("DT"), Ui<TextMeshProUGUI>("DO"));
            (p.detailProgressBar, p.detailProgressText) = (Ui<Slider>("DP"), Ui<TextMeshProUGUI>("DPT"));
            root.SetActive(true);

            // Counts: three active, four in all, and one completed (the 5 of 5 quest).
            Assert.Equal(("(3)", "(4)", "(1)"), (p.activeCountText.text, p.allCountText.text, p.completedCountText.text));
            // Clicking the first active row fills the detail panel with the title, the description
            // as objectives, a slider value of 0.3 and the text 3 / 10.
            p.activeQuestContainer.GetChild(0).GetComponent<Button>().Click();
            Assert.Equal(("Erz sammeln", "Erz sammeln!", 0.3f, "3 / 10"),
                (p.detailTitleText.text, p.detailObjectivesText.text, p.detailProgressBar.value, p.detailProgressText.text));
            // With the list order kept, row 1 is the 0 of 0 quest, whose detail hides the progress
            // bar.
            p.activeQuestContainer.GetChild(1).GetComponent<Button>().Click();
            Assert.False(p.detailProgressBar.gameObject.activeSelf);
        }

        /// <summary>
        /// Builds a sector map with every serialized reference wired. The radar test and both map
        /// tests use it.
        /// </summary>
        static SectorMapController SectorMap() => Wired<SectorMapController>("SectorMap", map =>
        {
            (map.mapPanel, map.objectInfoPanel, map.mapContainer) = (new GameObject("Panel"), new GameObject("Info"), Ui<RectTransform>("Container"));
            (map.objectNameLabel, map.objectTypeLabel, map.distanceLabel) = (Ui<TextMeshProUGUI>("N"), Ui<TextMeshProUGUI>("T"), Ui<TextMeshProUGUI>("D"));
            (map.playerIconPrefab, map.stationIconPrefab, map.enemyIconPrefab, map.asteroidIconPrefab) = (Prefab("P"), Prefab("S"), Prefab("E"), Prefab("A"));
            (map.targetButton, map.zoomSlider) = (Ui<Button>("Target"), Ui<Slider>("Zoom"));
        });

        [Fact]
        public void SectorMap_IconsForPlayerStationEnemyAsteroid_SelectShowsInfo_TargetLocksAndCloses()
        {
            FlightTests.Ship();
            var targeting = Ui<TargetingSystem>("Targeting");
            // The station sits 500 units along x. Its icon is expected at (50, 0), a factor of 0.1
            // at zoom 1.
            var station = CombatTests.Body("Aurora", "Station", 0, new Vector3(500, 0, 0)).AddComponent<DockingZone>();
            station.stationName = "Aurora";
            CombatTests.Body("Drone", "Enemy", 7, new Vector3(0, 0, 900)).AddComponent<EnemyAI>().config = ScriptableObject.CreateInstance<AIBehaviorConfig>();
            new GameObject("Rock").AddComponent<RadarBlipMarker>().blipType = RadarBlipType.Asteroid;
            var map = SectorMap();
            map.Open();
            EngineHost.Frames(40);

            var icons = map.mapContainer.Cast<Transform>().ToArray();
            // Icon order is player first, then station, enemy and asteroid, as the children appear
            // in the container.
            Assert.Equal(new[] { "P(Clone)", "S(Clone)", "E(Clone)", "A(Clone)" }, icons.Select(i => i.name));
            Near(new Vector2(50, 0), icons[1].GetComponent<RectTransform>().anchoredPosition);
            // Nothing is selected yet, so the target button is not interactable.
            Assert.False(map.targetButton.interactable);

            // Selecting the station fills the name in bold, the type and the distance in whole
            // metres. The target button then locks the station in the TargetingSystem and closes
            // the map.
            icons[1].GetComponent<Button>().Click();
            Assert.Equal(("<b>Aurora</b>", "Typ: Station", "Distanz: 500m"), (map.objectNameLabel.text, map.objectTypeLabel.text, map.distanceLabel.text));
            map.targetButton.Click();
            Assert.Same(station.transform, targeting.CurrentTarget);
            Assert.False(map.IsOpen);
        }

        [Fact]
        public void SectorMap_WheelZooms_MiddleDragPans_NCloses()
        {
            FlightTests.Ship();
            var map = SectorMap();
            map.Open();
            EngineHost.Frame();

            // A wheel delta of 120 raises the zoom from 1 to 1.12, and the container scale follows
            // the slider value.
            Mouse.current.SetScroll(new Vector2(0, 120));
            EngineHost.Frame();
            Assert.Equal(1.12f, map.zoomSlider.value, 3);
            Assert.Equal(1.12f, map.mapContainer.localScale.x, 3);

            // A middle-button drag of 40 pixels to the right is expected to shift the first icon
            // by 20 units along x.
            Mouse.current.SetPosition(new Vector2(100, 100));
            Mouse.current.middleButton.Press();
            EngineHost.Frame();
            Mouse.current.SetPosition(new Vector2(140, 100));
            EngineHost.Frames(40);
            Near(new Vector2(20, 0), map.mapContainer.GetChild(0).GetComponent<RectTransform>().anchoredPosition);

            // Tapping N while the map is open closes it.
            Tap(Keyboard.current.nKey);
            Assert.False(map.IsOpen);
        }
    }

    /// PersistentUIManager (Job 32): Canvases nach Szene und Zustand, Auto-Setup, Toasts, Tutorial-HUD, Quest-Tracker.
    public class PersistentUiTests : ServerTestBase
    {
        /// <summary>
        /// Creates the manager with its canvases, toast, tracker, dock button and player-info texts
        /// wired. The event system, targeting system and bracket are left for the manager to
        /// create, as the next test checks.
        /// </summary>
        PersistentUIManager Pum() => Wired<PersistentUIManager>("PersistentUI", p =>
        {
            (p.combatCanvas, p.indicatorsCanvas, p.topBarCanvas) = (Ui<Canvas>("Combat"), Ui<Canvas>("Indicators"), Ui<Canvas>("TopBar"));
            (p.gameplayCanvas, p.socialCanvas, p.notificationsCanvas) = (Ui<Canvas>("Gameplay"), Ui<Canvas>("Social"), Ui<Canvas>("Notifications"));
            p.notificationToast = Ui<NotificationToast>("Toast");
            (p.notificationToast.toastPanel, p.notificationToast.messageText) = (new GameObject("ToastPanel"), Ui<TextMeshProUGUI>("ToastText"));
            (p.questTrackerUI, p.dockButtonUI) = (Ui<QuestTrackerUI>("Tracker"), Ui<DockButtonUI>("Dock"));
            p.playerInfoPanel = Ui<PlayerInfoPanel>("PlayerInfo");
            (p.playerInfoPanel.nameText, p.playerInfoPanel.levelText) = (Ui<TextMeshProUGUI>("Name"), Ui<TextMeshProUGUI>("Level"));
        });

        /// <summary>
        /// Encodes visibility as seven digits: the six canvases in the order combat, indicators,
        /// top bar, gameplay, social and notifications, then whether the targeting system is
        /// enabled.
        /// </summary>
        static string Shown(PersistentUIManager p) => string.Concat(new[] { p.combatCanvas, p.indicatorsCanvas, p.topBarCanvas,
            p.gameplayCanvas, p.socialCanvas, p.notificationsCanvas }.Select(c => c.gameObject.activeSelf ? "1" : "0")) + (p.targetingSystem.enabled ? "1" : "0");

        /// <summary>
        /// Game and Sektor-9 show everything. TutorialSektor shows only indicators, Hangar shows
        /// the top bar, social and notifications, and TutorialUI shows nothing. Docked hides combat
        /// and indicators, WaitingForLogin leaves only targeting enabled, and Playing shows
        /// everything even in MainMenu.
        /// </summary>
        [Theory]
        [InlineData("Game", null, "1111111")]
        [InlineData("Sektor-9", null, "1111111")]
        [InlineData("TutorialSektor", null, "0100000")]
        [InlineData("Hangar", null, "0010110")]
        [InlineData("TutorialUI", null, "0000000")]
        [InlineData("Game", State.Docked, "0011111")]
        [InlineData("Game", State.WaitingForLogin, "0000001")]
        [InlineData("MainMenu", State.Playing, "1111111")]
        public void Canvases_PerSceneName_AndPerState(string scene, State? state, string expected)
        {
            var gsm = new GameObject("GSM").AddComponent<GameStateManager>();
            var p = Pum();
            // Every case loads MainMenu first and then the scene under test, so the manager reacts
            // to a real scene change. When the scene is MainMenu it is loaded twice.
            foreach (var n in new[] { "MainMenu", scene }) { EngineHost.DefineScene(n, null); EngineHost.LoadScene(n); }
            if (state != null) gsm.TransitionTo(state.Value, "test");
            Assert.Equal(expected, Shown(p));
        }

        [Fact]
        public void EnsuresEventSystemTargetingBracketRaycasters_OneAudioListener_CanvasesOnMainCamera_PlayerInfo()
        {
            var gs = Session("");
            var p = Pum();
            (gs.Username, gs.Level) = ("Kira", 3);
            // Name and level are read from the session by RefreshPlayerInfo, and the level is
            // shown with a Level prefix.
            p.RefreshPlayerInfo();
            Assert.Equal(("Kira", "Level 3"), (p.playerInfoPanel.nameText.text, p.playerInfoPanel.levelText.text));
            // The manager is expected to have created an event system with the Input System UI
            // module, a targeting system, a target bracket and raycasters on its canvases.
            Assert.NotNull(p.eventSystem.GetComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>());
            Assert.NotNull(p.targetingSystem);
            Assert.NotNull(p.targetBracket);
            Assert.NotNull(p.combatCanvas.GetComponent<GraphicRaycaster>());

            var cam = new GameObject("Cam") { tag = "MainCamera" }.AddComponent<Camera>();
            var camListener = cam.gameObject.AddComponent<AudioListener>();
            EngineHost.DefineScene("Game", null);
            EngineHost.LoadScene("Game");
            // When Game loads, the camera's own listener is switched off, so the manager's
            // listener is the enabled one.
            Assert.False(camListener.enabled);
            Assert.True(p.GetComponent<AudioListener>().enabled);
            EngineHost.DefineScene("Hangar", () => new GameObject("PersistentUI").AddComponent<PersistentUIManager>());
            EngineHost.LoadScene("Hangar");                  // ihre Kopie zerstört sich, der Ton bleibt beim Original
            EngineHost.Frame();
            Assert.True(p.GetComponent<AudioListener>().enabled);
            // After the scene loads, canvases render in ScreenSpaceCamera on the main camera, with
            // combat at sorting order 100 and the top bar at 200.
            Assert.Equal((cam, RenderMode.ScreenSpaceCamera, 100, 200), (p.combatCanvas.worldCamera, p.combatCanvas.renderMode, p.combatCanvas.sortingOrder, p.topBarCanvas.sortingOrder));
        }

        [Fact]
        public void ShowNotification_ToastColouredByType_HiddenAfterDuration()
        {
            var p = Pum();
            // An error toast shows at once in colorError with the panel visible.
            p.ShowNotification("Zu weit entfernt", NotificationType.Error, 0.5f);
            var toast = p.notificationToast;
            Assert.Equal(("Zu weit entfernt", toast.colorError, true), (toast.messageText.text, toast.messageText.color, toast.toastPanel.activeSelf));
            EngineHost.Frames(20);
            // The second notification recolours the toast to colorSuccess. Within two seconds the
            // panel hides again.
            p.ShowNotification("Scan fertig", NotificationType.Success, 0.5f);
            EngineHost.Frames(20);
            Assert.Equal((toast.colorSuccess, true), (toast.messageText.color, toast.toastPanel.activeSelf));
            Assert.True(EngineHost.RunUntil(() => !toast.toastPanel.activeSelf, 2f));
        }

        [Fact]
        public void TutorialHud_ShowsHudWithoutChat_QuestTrackerFollowsObjectives_HiddenDuringDialogue()
        {
            Session("new-player-token");
            var missions = new GameObject("MissionManager").AddComponent<MissionManager>();
            var dm = new GameObject("DialogueManager").AddComponent<DialogueManager>();
            var panel = Wired<DialoguePanel>("DialoguePanel", d => d.skipButton = Ui<Button>("Skip"));
            var p = Pum();
            EngineHost.Frame();

            p.ShowTutorialHUD();
            // The tutorial HUD shows everything except the social canvas, while the dock button
            // and quest tracker stay hidden until missions exist.
            Assert.Equal("1111011", Shown(p));
            Assert.False(p.dockButtonUI.gameObject.activeSelf);
            Assert.False(p.questTrackerUI.gameObject.activeSelf);

            // Run drives the mission-loading routine to completion. Once active missions exist,
            // the tracker appears.
            Run(missions.LoadActiveMissions());
            Assert.True(p.questTrackerUI.gameObject.activeSelf);

            // A running dialogue hides the tracker. Skipping ends the dialogue, and once the
            // manager is no longer busy the tracker returns.
            dm.StartDialogue(new List<DialogueNode> { new DialogueNode { speaker_name = "Ausbilder", text = "Willkommen." } });
            EngineHost.Frame();
            Assert.False(p.questTrackerUI.gameObject.activeSelf);
            panel.skipButton.Click();
            Assert.True(EngineHost.RunUntil(() => !dm.IsBusy));
            Assert.True(p.questTrackerUI.gameObject.activeSelf);
        }
    }
}
