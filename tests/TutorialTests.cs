/*
 * Tests the tutorial: TutorialController and TutorialUI page through intro steps from the backend
 * and then start the mission, TutorialMission runs its navigate, kill and collect objectives
 * through the MissionManager, the MissionManager raises events when it reloads missions, and
 * TutorialUIHighlighter frames registered UI elements. The builders at the top create each
 * component inactive, set its fields the way the Inspector would, and then activate it, so its
 * references are already set when it wakes. Progress goes to the test backend and comes back
 * through reloads, so most steps wait with RunUntil instead of asserting straight after an action.
 */
using System.Collections.Generic;
using System.Linq;
using BrasaVia.Core;
using BrasaVia.Enemys;
using BrasaVia.Tutorial;
using BrasaVia.UI;
using BrasaVia.Utility;
using HUDIndicator;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Tests.Parts;
using static Tests.FlightTests;

namespace Tests
{
    /// Tutorial: TutorialController + TutorialUI (Job 36), TutorialMission + MissionManager (Job 37),
    /// TutorialUIHighlighter (Job 38) und die Regeln, nach denen MissionManager seine Events aus einem Neuladen ableitet.
    public class TutorialTests : ServerTestBase
    {
        /// <summary>
        /// MissionManager.Instance, read by Current, points to the manager created here.
        /// </summary>
        static MissionManager Missions() => new GameObject("MissionManager").AddComponent<MissionManager>();

        /// <summary>
        /// The button listeners are added in code because the intro paging only reacts to clicks
        /// that are routed to OnNextClicked and OnSkipClicked.
        /// </summary>
        static TutorialUI TutUi() => Wired<TutorialUI>("TutorialUI", u =>
        {
            u.tutorialCanvas = Child<Canvas>("Canvas", u.gameObject).gameObject;
            u.introPanel = Child<RectTransform>("Intro", u.tutorialCanvas).gameObject;
            (u.storyText, u.pageIndicator) = (Child<TextMeshProUGUI>("Story", u.introPanel), Child<TextMeshProUGUI>("Page", u.introPanel));
            (u.nextButton, u.skipButton) = (Child<Button>("Next", u.introPanel), Child<Button>("Skip", u.introPanel));
            u.factionPanel = Child<RectTransform>("FactionSelect", u.tutorialCanvas).gameObject;
            u.nextButton.onClick.AddListener(u.OnNextClicked);   // Inspector-Verkabelung
            u.skipButton.onClick.AddListener(u.OnSkipClicked);
        });

        static RectTransform Rect(string name, Vector3 pos, Vector2 size)
        {
            var rt = new GameObject(name).AddComponent<RectTransform>();
            (rt.position, rt.sizeDelta) = (pos, size);
            return rt;
        }

        /// <summary>
        /// Registers one element under the key health_bar; any other key has to be added later with
        /// Register.
        /// </summary>
        static TutorialUIHighlighter Highlighter(RectTransform healthBar) => Wired<TutorialUIHighlighter>("Highlighter", h =>
        {
            h.SetSerialized("dimOverlay", Child<CanvasGroup>("Dim", h.gameObject));
            h.SetSerialized("highlightFrame", Child<RectTransform>("Frame", h.gameObject));
            h.SetSerialized("tooltipPanel", Child<RectTransform>("Tooltip", h.gameObject).gameObject);
            h.SetSerialized("tooltipText", Child<TextMeshProUGUI>("TooltipText", h.gameObject));
            h.SetSerialized("registeredElements", new List<TutorialUIHighlighter.UIElementEntry> { new() { key = "health_bar", target = healthBar } });
        });

        /// <summary>
        /// The dim overlay is found with includeInactive set to true; the frame and tooltip are
        /// found by the child names used in Highlighter.
        /// </summary>
        static (CanvasGroup dim, RectTransform frame, GameObject tip) Parts(TutorialUIHighlighter h) =>
            (h.GetComponentInChildren<CanvasGroup>(true), h.transform.Find("Frame") as RectTransform, h.transform.Find("Tooltip").gameObject);

        /// <summary>
        /// An object counts as marked while it carries an IndicatorOnScreen component.
        /// </summary>
        static bool Marked(GameObject go) => go != null && go.GetComponent<IndicatorOnScreen>() != null;
        /// <summary>
        /// Read again on every access, so waiting lambdas see the objective change as soon as a
        /// reload replaces it.
        /// </summary>
        static MissionManager.ObjectiveData Current => MissionManager.Instance.GetCurrentObjective();

        // ── Job 36 ────────────────────────────────────────────

        [Fact]
        public void Intro_PagesThroughBackendSteps_HighlightsUiStep_LastNextStartsMissionWithTutorialHud()
        {
            // The new-player token makes the backend return the four-page intro and the tutorial
            // mission.
            Session("new-player-token");
            Missions();
            // The combat canvas starts hidden, so starting the mission must be what turns it on.
            var pum = Wired<PersistentUIManager>("PersistentUI", p => p.combatCanvas = Child<Canvas>("Combat", p.gameObject));
            pum.combatCanvas.gameObject.SetActive(false);
            var (_, frame, _) = Parts(Highlighter(Rect("HealthBar", Vector3.zero, new Vector2(200, 40))));
            var ui = TutUi();
            Ui<TutorialMission>("TutorialMission");
            Ui<TutorialController>("TutorialController");

            Assert.True(EngineHost.RunUntil(() => ui.pageIndicator.text == "1 / 4"));
            Assert.Equal("Die Grenze brennt. Die Flotte braucht Piloten.", ui.storyText.text);
            Assert.True(ui.introPanel.activeSelf);
            Assert.False(ui.factionPanel.activeSelf);

            ui.nextButton.Click();
            ui.nextButton.Click();
            // The third step carries a ui_highlight for health_bar, so the highlight frame shows
            // on this page.
            Assert.Equal("3 / 4", ui.pageIndicator.text);   // ui_highlight "health_bar"
            Assert.True(frame.gameObject.activeSelf);
            ui.nextButton.Click();
            EngineHost.Frames(30);
            Assert.Equal("Absolvieren Sie die Grundausbildung.", ui.storyText.text);
            // Leaving the highlight page clears the frame again.
            Assert.False(frame.gameObject.activeSelf);

            // A click past the last page closes the intro, shows the combat HUD and activates the
            // first objective.
            ui.nextButton.Click();                          // nach der letzten Seite: Mission
            Assert.False(ui.introPanel.activeSelf);
            Assert.True(pum.combatCanvas.gameObject.activeSelf);
            Assert.True(EngineHost.RunUntil(() => EngineHost.Logs.Any(l => l.Contains("Objective aktiv: [navigate_to]"))));
        }

        [Fact]
        public void Skip_StartsMissionFromFirstPage()
        {
            Session("new-player-token");
            Missions();
            var ui = TutUi();
            Ui<TutorialMission>("TutorialMission");
            Ui<TutorialController>("TutorialController");
            Assert.True(EngineHost.RunUntil(() => ui.pageIndicator.text == "1 / 4"));

            // Skip starts the mission from page 1 without paging through the rest.
            ui.skipButton.Click();
            Assert.False(ui.introPanel.activeSelf);
            // Objective 11 is the first objective of the tutorial mission.
            Assert.True(EngineHost.RunUntil(() => Current?.id == 11));
        }

        // ── Job 37 ────────────────────────────────────────────

        [Fact]
        public void TutorialMission_NavigateKillCollect_ThenFollowUp_ThenFactionSelectWithInputLocked()
        {
            var session = Session("new-player-token");
            Missions();
            // The faction choice at the end locks input through this instance and unlocks it
            // again.
            new GameObject("InputLock").AddComponent<InputLock>();
            var ind = new GameObject("IndicatorManager").AddComponent<IndicatorManager>();
            // One texture for each icon field the indicator manager uses when it marks beacons,
            // enemies and objectives.
            foreach (var icon in new[] { "beaconIcon", "enemyIcon", "objectiveIcon" }) ind.SetSerialized(icon, new Texture2D(8, 8));
            var ui = TutUi();
            Ui<TutorialController>("TutorialController");
            // The galaxy map is toggled with the M key while the navigate objective is active.
            var map = Wired<MapController>("GalaxyMap", m => m.mapPanel = Child<RectTransform>("Panel", m.gameObject).gameObject);

            // The ship starts at the origin and beacon1 sits 60 units ahead on z, so full thrust
            // alone carries it to the waypoint.
            var player = new GameObject("PlayerShip") { tag = "Player" }.AddComponent<MouseSteering>();
            var beacon1 = new GameObject("Beacon1").transform;
            beacon1.position = new Vector3(0, 0, 60);
            var beacon2 = new GameObject("Beacon2").transform;
            beacon2.position = new Vector3(500, 0, 0);
            // Stays inactive until the collect objective switches it on.
            var spawner = new GameObject("AsteroidSpawner");
            EnemyAI Enemy(string type)
            {
                var ai = new GameObject(type).AddComponent<EnemyAI>();
                ai.config = ScriptableObject.CreateInstance<AIBehaviorConfig>();
                ai.config.displayName = type;
                return ai;
            }
            // Three drones match the kill objective's target type; the pirate is there to show
            // that other types are not marked.
            var drones = Enumerable.Range(0, 3).Select(_ => Enemy("Trainingsdrohne")).ToList();
            var pirate = Enemy("Pirat");

            var mission = Ui<TutorialMission>("TutorialMission");
            mission.SetSerialized("player", player); mission.SetSerialized("beacon1", beacon1); mission.SetSerialized("beacon2", beacon2);
            mission.SetSerialized("asteroidSpawnerGO", spawner);
            // One frame for the mission's start-up, which switches the asteroid spawner off.
            EngineHost.Frame();
            Assert.False(spawner.activeSelf);

            // navigate_to: Wegpunkt markiert, Ankunft meldet Fortschritt
            mission.StartMission();                         // kleine Schritte: die Mission wartet 5 s Spielzeit aufs Backend
            Assert.True(EngineHost.RunUntil(() => Marked(beacon1.gameObject), 10f, 0.001f));
            // Two frames after a tap let the key be released before the next press.
            Keyboard.current.mKey.Tap(); EngineHost.Frames(2);
            Assert.True(map.IsOpen);
            Keyboard.current.mKey.Tap(); EngineHost.Frames(2);
            Assert.False(map.IsOpen);
            player.SetThrust(1f);
            Assert.True(EngineHost.RunUntil(() => Current?.id == 12));
            player.SetThrust(0f);
            EngineHost.Frame();
            // Completing the navigate objective removes the beacon's marker.
            Assert.False(Marked(beacon1.gameObject));

            // kill_npc: nur Gegner vom target_type markiert, jeder Abschuss meldet Fortschritt
            Assert.True(drones.All(d => Marked(d.gameObject)));
            Assert.False(Marked(pirate.gameObject));
            for (int i = 1; i <= 3; i++)
            {
                drones[i - 1].TakeDamage(1000f);
                // A copy per iteration, so each waiting lambda compares with its own count instead
                // of the loop's final i.
                int n = i;
                // Either the progress equals the kills so far, or the third kill has already moved
                // the mission on to objective 13.
                Assert.True(EngineHost.RunUntil(() => Current?.id == 13 || Current?.progress == n));
            }
            Assert.Equal(13, Current.id);

            // collect: Spawner an, jedes Item zählt
            Assert.True(spawner.activeSelf && Marked(spawner));
            for (int i = 1; i <= 5; i++)
            {
                // Each collected item counts as one; five of them complete the objective.
                mission.OnItemCollected(new GameObject("Ferro"));
                int n = i;
                Assert.True(EngineHost.RunUntil(() => Current?.id != 13 || Current.progress == n));
            }
            // Finishing the collect objective switches the spawner off and marks the tutorial as
            // done in the session.
            Assert.False(spawner.activeSelf);
            Assert.True(session.TutorialDone);

            // Folgemission (navigate_to, step_order 2 → beacon2), danach Fraktionsauswahl
            Assert.True(EngineHost.RunUntil(() => Marked(beacon2.gameObject), 10f, 0.001f));
            // Placing the ship on beacon2 completes the follow-up, which opens faction selection.
            player.transform.position = beacon2.position;
            Assert.True(EngineHost.RunUntil(() => ui.factionPanel.activeSelf, 10f, 0.001f));
            Assert.True(InputLock.Instance.IsLocked);
            // The tutorial-type mission is no longer among the active missions.
            Assert.DoesNotContain(MissionManager.Instance.GetActiveMissions(), m => m.mission_type == "tutorial");

            // Choosing a faction closes the panel and releases the input lock.
            mission.OnFactionSelected();
            Assert.False(ui.factionPanel.activeSelf);
            Assert.False(InputLock.Instance.IsLocked);
        }

        [Fact]
        public void Reload_RaisesCompletedBeforeActivated_MissionCompletedWhenItLeaves_UpdatedLast_KeepsObjectInstances_QuestsFollow()
        {
            var session = Session("new-player-token");
            var mm = Missions();
            var events = new List<string>();
            // Each event appends a tag, so the list shows which events were raised and in what
            // order.
            mm.OnObjectiveActivated += o => events.Add("activated " + o.id);
            mm.OnObjectiveCompleted += o => events.Add("completed " + o.id);
            mm.OnMissionCompleted += m => events.Add("mission " + m.id);
            mm.OnMissionsUpdated += () => events.Add("updated");

            Run(mm.LoadActiveMissions());
            // The first load raises the activation of objective 11 and then one update.
            Assert.Equal(new[] { "activated 11", "updated" }, events);
            Run(mm.LoadActiveMissions());                   // nichts geändert
            // A reload with no changes raises only the update event.
            Assert.Equal(new[] { "activated 11", "updated", "updated" }, events);

            // A reference taken before the progress calls; the test expects later reloads to
            // update this same object instead of replacing it.
            var kill = mm.GetActiveMissions()[0].objectives.Single(o => o.id == 12);
            Run(mm.UpdateProgress(1, 11, 1));
            Run(mm.UpdateProgress(1, 12, 2));
            Assert.Same(kill, mm.GetCurrentObjective());    // gecachte Referenz sieht den neuen Fortschritt
            Assert.Equal(2, kill.progress);
            var q = Assert.Single(session.CurrentQuests);   // Quest: erledigte Objectives / Anzahl, aktuelles Objective
            // The quest counts finished objectives (1 of 3) and takes its description from the
            // current objective.
            Assert.Equal((1, "Grundausbildung", 1, 3, "Zerstöre 3 Trainingsdrohnen."), (q.MissionId, q.Title, q.CurrentProgress, q.RequiredProgress, q.Description));
            Run(mm.UpdateProgress(1, 12, 3));
            events.Clear();
            Run(mm.UpdateProgress(1, 13, 5));
            // Finishing 13 raises its completion, then the mission's completion, then the next
            // mission's activation, and the update comes last.
            Assert.Equal(new[] { "completed 13", "mission 1", "activated 21", "updated" }, events);
            Assert.Equal("Erster Auftrag", mm.GetActiveMissions().Single().name);
            q = Assert.Single(session.CurrentQuests);       // abgeschlossene Mission geht, Folgemission kommt
            // The finished mission leaves the quest list and the follow-up mission, with one
            // objective, takes its place.
            Assert.Equal((2, "Erster Auftrag", 0, 1), (q.MissionId, q.Title, q.CurrentProgress, q.RequiredProgress));
        }

        [Fact]
        public void FailedRequests_KeepTheList_RaiseNothing()
        {
            var session = Session("new-player-token");
            var mm = Missions();
            Run(mm.LoadActiveMissions());
            int raised = 0;
            mm.OnMissionsUpdated += () => raised++;
            mm.OnObjectiveActivated += _ => raised++;

            // Mission 2 is not active yet, so the backend rejects the update.
            Run(mm.UpdateProgress(2, 21, 1));               // Mission nicht aktiv → 404
            session.Token = "unknown-token";
            Run(mm.LoadActiveMissions());                   // 401
            Assert.Equal(0, raised);
            Assert.Equal(11, mm.GetCurrentObjective().id);
            // Each of the two failed requests logs exactly one MissionManager warning.
            Assert.Equal(2, EngineHost.Logs.Count(l => l.StartsWith("[Warning] [MissionManager]")));
        }

        // ── Job 38 ────────────────────────────────────────────

        [Fact]
        public void Highlighter_FramesRegisteredElement_FadesOverlayIn_ClearFadesOutAndHides()
        {
            // The health bar sits at (100, 50) with size 200 x 40.
            var h = Highlighter(Rect("HealthBar", new Vector3(100, 50, 0), new Vector2(200, 40)));
            var (dim, frame, tip) = Parts(h);
            Assert.Equal(0f, dim.alpha);
            // Before any highlight, the frame and tooltip are hidden and the overlay does not
            // block input.
            Assert.False(frame.gameObject.activeSelf || tip.activeSelf || dim.blocksRaycasts);

            h.Highlight("health_bar", "Hülle und Schild");
            Assert.True(frame.gameObject.activeSelf && tip.activeSelf && dim.blocksRaycasts);
            Assert.Equal(new Vector3(100, 50, 0), frame.position);
            // The frame is 16 larger than the target on each axis: 200 + 16 = 216 and 40 + 16 =
            // 56.
            Assert.Equal(new Vector2(216, 56), frame.sizeDelta);
            Assert.Equal("Hülle und Schild", h.GetComponentInChildren<TextMeshProUGUI>(true).text);
            EngineHost.Frames(5);
            Assert.InRange(dim.alpha, 0.01f, 0.54f);          // blendet über fadeDuration ein
            EngineHost.Frames(20);
            // After the fade completes, the overlay rests at alpha 0.55.
            Assert.Equal(0.55f, dim.alpha);

            // Elements can be registered at runtime and highlighted right away.
            h.Register("fuel_bar", Rect("FuelBar", new Vector3(-30, 0, 0), new Vector2(10, 10)));
            h.Highlight("fuel_bar", "Treibstoff");
            Assert.Equal(new Vector3(-30, 0, 0), frame.position);
            // An unknown key hides the frame but keeps the tooltip and the dimmed overlay.
            h.Highlight("radar", "Unbekannt");              // kein Element: Rahmen weg, Overlay bleibt
            EngineHost.Frames(20);
            Assert.False(frame.gameObject.activeSelf);
            Assert.True(tip.activeSelf);
            Assert.Equal(0.55f, dim.alpha);

            h.Highlight("health_bar", "x");
            h.ClearHighlight();
            EngineHost.Frames(5);
            // Clearing fades the overlay first; the frame stays visible until the fade ends.
            Assert.True(frame.gameObject.activeSelf);       // erst nach dem Ausblenden versteckt
            EngineHost.Frames(20);
            Assert.Equal(0f, dim.alpha);
            Assert.False(frame.gameObject.activeSelf || tip.activeSelf || dim.blocksRaycasts);

            // With the overlay removed there is nothing to fade, but Clear still hides the frame
            // and the tooltip.
            h.SetSerialized("dimOverlay", null);            // ohne Overlay versteckt Clear trotzdem
            h.Highlight("health_bar", "x");
            h.ClearHighlight();
            EngineHost.Frames(2);
            Assert.False(frame.gameObject.activeSelf || tip.activeSelf);

            // With no frame assigned, Highlight still shows the tooltip text.
            h.SetSerialized("highlightFrame", null);        // ohne Rahmen: der Tooltip erscheint trotzdem
            h.Highlight("health_bar", "y");
            Assert.True(tip.activeSelf);
        }
    }
}
