/*
 * Covers the main menu, the full-screen menu with its dynamic sub bar, and the settings sub bar.
 * Each builder creates the object tree the controller expects, injects private fields with
 * SetSerialized and only then lets Unity run its lifecycle. The Play tests use Systems(token),
 * whose token selects the server's answer, and compare the list of states seen. FsMenu builds the
 * root inactive so that the docked state and the wired buttons are in place before the menu
 * components wake. The later tests drive buttons with Click and read panel activity.
 */
using System.Linq;
using BrasaVia.Core;
using BrasaVia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Parts;
using State = BrasaVia.Core.GameStateManager.GameState;

namespace Tests
{
    /// Hauptmenü (Job 3), Full-Screen-Menü mit SubBar (Job 5), Settings-SubBar (Job 6).
    public class MenuTests : ServerTestBase
    {
        // ── Hauptmenü ────────────────────────────────────────────────────
        class Main { public GameObject main, settings; public Button play, settingsBtn; public TextMeshProUGUI welcome, status, version, feedback;
                     public FullScreenMenuControllerDynamic fs; }

        // Wie in der Szene: Panels, Texte, Buttons; das Settings-Panel hält das Full-Screen-Menü als Kind.
        static Main MainMenu()
        {
            var m = new Main();
            // The nested panels matter: the full-screen menu sits under the settings panel, so
            // closing it can bring the main panel back.
            Wired<MainMenuController>("MainMenu", mm =>
            {
                (m.main, m.settings) = (Child("MainPanel", mm.gameObject), Child("SettingsPanel", mm.gameObject));
                m.fs = Child<FullScreenMenuControllerDynamic>("FSMenu", m.settings);
                (m.play, m.settingsBtn) = (Child<Button>("Play", m.main), Child<Button>("Settings", m.main));
                (m.welcome, m.status, m.version, m.feedback) = (Child<TextMeshProUGUI>("W", m.main), Child<TextMeshProUGUI>("S", m.main),
                    Child<TextMeshProUGUI>("V", m.main), Child<TextMeshProUGUI>("F", m.main));
                // Each name must equal a serialized field name on MainMenuController. A wrong name
                // is only caught by SetSerialized, not by the compiler.
                foreach (var (f, v) in new (string, object)[] { ("mainMenuPanel", m.main), ("settingsPanel", m.settings), ("playButton", m.play),
                    ("settingsButton", m.settingsBtn), ("welcomeText", m.welcome), ("statusText", m.status), ("versionLabel", m.version), ("feedbackLabel", m.feedback) })
                    mm.SetSerialized(f, v);
            });
            // The welcome, status and version texts are read right after this method returns, so
            // they must already be set by this one frame.
            EngineHost.Frame();
            return m;
        }

        [Theory]
        [InlineData("new-player-token", "TutorialSektor", "tutorial")]
        [InlineData("veteran-token", "Game", "sector-7")]
        public void Play_LoadsPlayer_NewPlayerToTutorial_VeteranToLastSector(string token, string scene, string sector)
        {
            // The new-player token must lead to the TutorialSektor scene and the key "tutorial".
            // The veteran token must lead to Game and the key "sector-7".
            var (gs, gsm, seen) = Systems(token);
            string keyAtLoading = null; // was der Ladebildschirm bei LoadingSector zeigt
            // The key is captured at the moment LoadingSector fires, which proves the sector key
            // is set before the loading state is announced, not after.
            gsm.OnStateChanged += (_, n) => { if (n == State.LoadingSector) keyAtLoading = gs.CurrentSectorKey; };
            // All three scene names are registered, so the test fails only on a wrong choice of
            // scene, not on a missing one.
            foreach (var n in new[] { "TutorialSektor", "TutorialUI", "Game" }) EngineHost.DefineScene(n, null);
            var m = MainMenu();

            m.play.Click();

            Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == scene));
            Assert.Equal((sector, sector), (gs.CurrentSectorKey, keyAtLoading));
            // The exact order is required: no extra or repeated states between login and loading.
            Assert.Equal(new[] { State.Authenticating, State.Authenticated, State.LoadingSector }, seen);
        }

        [Fact]
        public void Play_LoadFails_ShowsMessage_BackToWaitingForLogin_AndPlayCanBeClickedAgain()
        {
            var (_, gsm, seen) = Systems("unknown-token");
            var m = MainMenu();

            m.play.Click();
            // The unknown token yields exactly two states before falling back to WaitingForLogin.
            Assert.True(EngineHost.RunUntil(() => gsm.CurrentState == State.WaitingForLogin && seen.Count == 2));
            Assert.Equal("Verbindungsfehler. Bitte Launcher neu starten.", m.feedback.text);
            Assert.Equal(Color.red, m.feedback.color);

            // Two more states after a second click show that the failure re-enabled Play rather
            // than leaving it locked.
            m.play.Click();
            Assert.True(EngineHost.RunUntil(() => seen.Count == 4));
        }

        [Fact]
        public void Settings_OpensPanel_ClosingTheFullScreenMenuReturnsToMainMenu()
        {
            // An empty token is enough here, since the settings flow never contacts the server.
            Systems("");
            var m = MainMenu();
            Assert.True(m.main.activeSelf);
            Assert.False(m.settings.activeSelf);

            m.settingsBtn.Click();
            Assert.False(m.main.activeSelf);
            Assert.True(m.settings.activeSelf);

            // Closing is triggered on the full-screen menu itself, and the main menu has to notice
            // it and swap the panels back.
            m.fs.CloseMenu();
            Assert.True(m.main.activeSelf);
            Assert.False(m.settings.activeSelf);
        }

        [Theory]
        [InlineData("Kira")]
        [InlineData("")]
        public void Start_ShowsWelcomeOrNotLoggedIn_AndVersion(string user) // Kanal-Tag: BootTests (Job 2)
        {
            var (gs, _, _) = Systems("");
            gs.Username = user;
            var m = MainMenu();

            // A non-empty name shows only the welcome text and an empty one shows only the status
            // text; the two are never visible together.
            Assert.Equal(user != "", m.welcome.gameObject.activeSelf);
            Assert.Equal(user == "", m.status.gameObject.activeSelf);
            Assert.Equal(user != "" ? "Welcome back, Kira!" : "Not logged in", user != "" ? m.welcome.text : m.status.text);
            // StartsWith allows a suffix after the version, such as a channel tag.
            Assert.StartsWith($"v{ChannelInfo.Version}", m.version.text);
        }

        // ── Full-Screen-Menü ─────────────────────────────────────────────
        class Fs { public FullScreenMenuControllerDynamic fs; public SubMenuManager sub; public MenuButton ship, quests, hangar, logout;
                   public GameObject hull, modules, questPanel; }

        /// <summary>
        /// Fills the MenuButton fields directly, the same values an inspector would set, and gives
        /// each its own Button to click.
        /// </summary>
        static MenuButton Btn(GameObject bar, MenuButtonType type, MenuContext ctx)
        {
            var go = Child("Btn" + type, bar);
            var mb = go.AddComponent<MenuButton>();
            (mb.buttonType, mb.requiredContext, mb.button) = (type, ctx, go.AddComponent<Button>()); // wie im Inspector zugewiesen
            return mb;
        }

        // Hauptleiste: Schiff (dynamische SubBar mit 2 Items), Quests (statisches Panel), Skills (nur angedockt), Logout.
        static Fs FsMenu(bool docked)
        {
            // The dock state is set before the buttons exist, because their visibility follows the
            // session when the root becomes active.
            Session().IsDocked = docked;
            var root = new GameObject("FSMenu");
            // Components on an inactive object do not run Awake or OnEnable until activation, so
            // every field below is wired before the controllers start.
            root.SetActive(false);
            var f = new Fs { fs = root.AddComponent<FullScreenMenuControllerDynamic>() };
            var bar = Child("MainBar", root);
            f.sub = Child<SubMenuManager>("SubMenu", root);
            f.sub.subBarContainer = Child("SubBar", root).transform;
            // The prefab needs a Button and a TMP label child, because the tests read each sub
            // button's text with GetComponentInChildren<TMP_Text>.
            f.sub.subButtonPrefab = EngineHost.CreatePrefab("SubButton");
            f.sub.subButtonPrefab.AddComponent<Button>();
            Child<TextMeshProUGUI>("Label", f.sub.subButtonPrefab);
            f.hull = Child("HullPanel", root); f.modules = Child("ModulePanel", root); f.questPanel = Child("QuestPanel", root);

            f.ship = Btn(bar, MenuButtonType.Ship, MenuContext.Always);
            f.ship.subMenuItems = new[] { new SubMenuItem { label = "Rumpf", panel = f.hull }, new SubMenuItem { label = "Module", panel = f.modules } };
            f.quests = Btn(bar, MenuButtonType.Quests, MenuContext.SpaceOnly);
            (f.quests.useDynamicSubmenu, f.quests.submenuPanel) = (false, f.questPanel);
            // The Skills entry is marked DockedOnly and serves as the hangar button in the
            // visibility theory.
            f.hangar = Btn(bar, MenuButtonType.Skills, MenuContext.DockedOnly);
            f.logout = Btn(bar, MenuButtonType.Logout, MenuContext.Always);
            f.fs.SetSerialized("mainBarContainer", bar.transform);
            f.fs.SetSerialized("subMenuManager", f.sub);
            root.SetActive(true);
            return f;
        }

        /// <summary>
        /// One frame runs first, because Unity destroys objects at the end of a frame.
        /// includeInactive also counts hidden buttons, so Assert.Empty proves they are gone.
        /// </summary>
        static Button[] SubButtons(Fs f) { EngineHost.Frame(); return f.sub.subBarContainer.GetComponentsInChildren<Button>(true); }

        [Fact]
        public void MenuButton_OpensItsSubBar_SubItemShowsItsPanel_SecondClickCloses()
        {
            var f = FsMenu(false);
            Assert.False(f.sub.subBarContainer.gameObject.activeSelf);

            f.ship.button.Click();
            var subs = SubButtons(f);
            Assert.True(f.sub.subBarContainer.gameObject.activeSelf);
            Assert.Equal(new[] { "Rumpf", "Module" }, subs.Select(b => b.GetComponentInChildren<TMP_Text>().text));

            // Choosing the second item shows only its panel and hides the first.
            subs[1].Click();
            Assert.True(f.modules.activeSelf);
            Assert.False(f.hull.activeSelf);

            // A second click on the same main button closes the sub bar and also hides the panel
            // it opened.
            f.ship.button.Click();
            Assert.False(f.sub.subBarContainer.gameObject.activeSelf);
            Assert.False(f.modules.activeSelf);
            Assert.Empty(SubButtons(f));
        }

        [Theory]
        [InlineData(false, true, true, false)]
        [InlineData(true, true, false, true)]
        public void Buttons_ShownByDockState(bool docked, bool ship, bool quests, bool hangar)
        {
            // Undocked shows Ship and the SpaceOnly Quests but hides the DockedOnly hangar; docked
            // hides Quests and shows the hangar. Logout is Always in both rows.
            var f = FsMenu(docked);
            Assert.Equal(new[] { ship, quests, hangar, true },
                new[] { f.ship, f.quests, f.hangar, f.logout }.Select(b => b.gameObject.activeSelf));
        }

        [Fact]
        public void StaticPanel_Toggles_LogoutOpensNothing_CloseMenuRaisesOnMenuClosed_OpenWithSubmenu()
        {
            var f = FsMenu(false);
            int closed = 0;
            f.fs.OnMenuClosed += () => closed++;
            // Quests is a static panel, so opening it after Ship must close Ship's sub bar.
            f.ship.button.Click();
            f.quests.button.Click();
            Assert.True(f.questPanel.activeSelf);
            Assert.False(f.sub.subBarContainer.gameObject.activeSelf);
            f.quests.button.Click();
            Assert.False(f.questPanel.activeSelf);
            // Logout opens no panel; the only observable effect is the log line.
            f.logout.button.Click();
            Assert.Contains(EngineHost.Logs, l => l.Contains("Logout geklickt"));

            f.fs.CloseMenu();
            // CloseMenu deactivates the whole root and raises OnMenuClosed exactly once.
            Assert.Equal((false, 1), (f.fs.gameObject.activeSelf, closed));
            f.fs.OpenWithSubmenu(MenuButtonType.Quests);
            Assert.True(f.questPanel.activeSelf);
            f.quests.button.Click(); // nach erneutem Öffnen nur einmal registriert: schließt genau einmal
            Assert.False(f.questPanel.activeSelf);
            f.quests.button.Click(); // der Button ist vermerkt: der nächste Klick öffnet wieder
            Assert.True(f.questPanel.activeSelf);
            f.fs.OpenWithSubmenu(MenuButtonType.Quests); // schon offen: bleibt offen
            Assert.True(f.questPanel.activeSelf);
        }

        // ── Settings-SubBar ──────────────────────────────────────────────
        [Fact]
        public void SettingsSubBar_FirstPanelOnEnable_ButtonShowsItsPanelOnly()
        {
            // The root starts inactive so the entries exist before OnEnable picks the first panel.
            var root = new GameObject("SettingsBar");
            root.SetActive(false);
            var bar = root.AddComponent<SettingsSubBarController>();
            bar.entries = Enumerable.Range(0, 3).Select(i => new SettingsSubBarController.SubBarEntry
            {
                button = Child<Button>("Tab" + i, root), panel = Child("Panel" + i, root)
            }).ToArray();
            // Each tab gets an Image so the active and inactive colours can be read from it.
            foreach (var e in bar.entries) e.button.gameObject.AddComponent<Image>();
            bool[] Shown() => bar.entries.Select(e => e.panel.activeSelf).ToArray();

            root.SetActive(true);
            Assert.Equal(new[] { true, false, false }, Shown());
            Assert.Equal(bar.activeColor, bar.entries[0].button.GetComponent<Image>().color);

            bar.entries[2].button.Click();
            Assert.Equal(new[] { false, false, true }, Shown());
            Assert.Equal(bar.inactiveColor, bar.entries[0].button.GetComponent<Image>().color);
            // Index 7 is out of range for three entries and is ignored: ActiveIndex stays at 2.
            bar.ShowPanel(7);
            Assert.Equal(2, bar.ActiveIndex);

            // Disabling and enabling again resets to the first panel, so the choice does not
            // persist between openings.
            root.SetActive(false);
            root.SetActive(true);
            Assert.Equal(new[] { true, false, false }, Shown());
        }
    }
}
