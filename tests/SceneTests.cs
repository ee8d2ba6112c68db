/*
 * Tests SceneLoader's scene switching, the state sequence that a sector load drives through the
 * GameStateManager, the loading overlay, and two computed properties of session quest and training
 * types. Scenes are registered with the engine host as factories that each create one root object,
 * so a test can check which scenes are loaded or look for their roots. Systems from Parts supplies
 * the session, the state machine and, when asked, the sector loader, and records each later state
 * change in seen. The expected order after a sector load is SpawningObjects, InitializingSystems,
 * Ready, Playing. SectorLoaderTests runs the same sequence against a live zone connection.
 */
using System;
using BrasaVia.Core;
using BrasaVia.Interstellar;
using BrasaVia.Managers;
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
    /// Session, Zustände, Szenenwechsel und Sektor-Aufbau (Jobs 7, 8, 9).
    public class SceneTests
    {
        /// <summary>
        /// SceneLoader's loading flag is cleared as well, so a load left running by an earlier test
        /// cannot cause this test's first Load to be ignored.
        /// </summary>
        public SceneTests() { EngineHost.Reset(); SceneLoader.ResetLoadingFlag(); }

        static void Scenes(params string[] names)
        {
            // Loading a scene named X creates an object named XRoot, e.g. MainMenu creates
            // MainMenuRoot, which the load test later expects to be gone.
            foreach (var n in names) EngineHost.DefineScene(n, () => new GameObject(n + "Root"));
        }

        static bool Loaded(string name) => SceneManager.GetSceneByName(name).isLoaded;

        [Fact]
        public void Load_SavesPosition_SwapsScenes_LoadsUiScene_AndPlays()
        {
            // Starting in LoadingSector with the sector loader present is what makes a sector
            // scene load step the states on to Playing.
            var (gs, _, seen) = Systems(null, State.LoadingSector, true);
            gs.CurrentSectorKey = "tutorial";
            new GameObject("StatTracker").AddComponent<StatTracker>();
            Scenes("PersistentUI", "MainMenu", "TutorialUI", "Hangar");
            var prefab = EngineHost.CreatePrefab("Fighter");
            // The sector scene holds a spawner with a fallback prefab, so loading it spawns a ship
            // into that scene.
            EngineHost.DefineScene("TutorialSektor", () => new GameObject("Spawner").AddComponent<PlayerSpawner>().SetSerialized("playerShipPrefab", prefab));
            EngineHost.LoadScene("PersistentUI");
            EngineHost.LoadScene("MainMenu");
            var ship = new GameObject("Ship");
            ship.transform.position = new Vector3(1, 2, 3);
            // The property setter is reached through reflection to put a ship at (1, 2, 3), so the
            // loader has a position to store in the session before the old scenes unload.
            typeof(PlayerSpawner).GetProperty("CurrentPlayerShip").SetValue(null, ship);

            SceneLoader.Load("TutorialSektor");
            // This call comes while the first load is still running, so Hangar never loads.
            SceneLoader.Load("Hangar"); // läuft schon ein Load → verworfen

            Assert.True(EngineHost.RunUntil(() => seen.Contains(State.Playing)));
            // Exactly four state changes are recorded, in this order, with nothing in between.
            Assert.Equal(new[] { State.SpawningObjects, State.InitializingSystems, State.Ready, State.Playing }, seen);
            Assert.Equal("TutorialSektor", SceneManager.GetActiveScene().name);
            Assert.True(Loaded("TutorialUI") && Loaded("PersistentUI"));
            // MainMenu has been unloaded, Hangar was rejected, and Boot is not loaded at any
            // point.
            Assert.False(Loaded("MainMenu") || Loaded("Hangar") || Loaded("Boot"));
            Assert.Null(GameObject.Find("MainMenuRoot"));
            Assert.Equal("TutorialSektor", PlayerSpawner.CurrentPlayerShip.scene.name); // Szene schon aktiv bei Start
            Assert.Equal(new Vector3(1, 2, 3), gs.LastPosition); // vor dem Entladen gesichert
            Assert.False(SceneLoader.IsLoading);
        }

        /// <summary>
        /// Rows: alpha-prime maps to AlphaPrime; sector-7 has no scene of its own and gets Game;
        /// Nebula-9 loads Nebula through a registration made under the key nebula-9; the last row
        /// loads Game while not in LoadingSector.
        /// </summary>
        [Theory]
        [InlineData("alpha-prime", null, "AlphaPrime", true)]
        [InlineData("sector-7", null, "Game", true)]
        [InlineData("Nebula-9", "Nebula", "Nebula", true)]
        [InlineData("sector-7", null, "Game", false)]
        public void LoadSector_PicksScene_AndTriggersSectorOnlyWhileLoadingSector(
            string sector, string registered, string expected, bool loadingSector)
        {
            var (_, gsm, seen) = Systems(null, loadingSector ? State.LoadingSector : State.WaitingForLogin, true);
            Scenes("PersistentUI", "AlphaPrime", "Game", "Nebula");
            EngineHost.LoadScene("PersistentUI");
            // Registered with a lowercase key while the sector is loaded as Nebula-9, so the row
            // passes only if the match ignores letter case.
            if (registered != null) SceneLoader.RegisterSectorScene("nebula-9", registered);

            SceneLoader.LoadSector(sector);

            Assert.True(EngineHost.RunUntil(() => !SceneLoader.IsLoading && SceneManager.GetActiveScene().name == expected));
            // Extra frames give the state machine time to move on, so an unchanged state in the
            // non-loading row shows that the sector load never started.
            EngineHost.Frames(10);
            Assert.Equal(loadingSector ? State.Playing : State.WaitingForLogin, gsm.CurrentState);
            // 4 is the four states from SpawningObjects to Playing; 0 means no state change was
            // raised.
            Assert.Equal(loadingSector ? 4 : 0, seen.Count);
        }

        [Fact]
        public void LoadAsync_ReplacesAllScenes_OneLoadAtATime()
        {
            Scenes("MainMenu", "Hangar", "Game");
            EngineHost.LoadScene("MainMenu");
            // A MonoBehaviour is needed only to run the coroutines, and StatTracker serves as that
            // host.
            var runner = new GameObject("Runner").AddComponent<StatTracker>();

            runner.StartCoroutine(SceneLoader.LoadAsync("Hangar"));
            // Both the second coroutine and the Load call below start while Hangar is still
            // loading, so neither one loads Game.
            runner.StartCoroutine(SceneLoader.LoadAsync("Game")); // verworfen
            SceneLoader.Load("Game");                              // verworfen

            Assert.True(EngineHost.RunUntil(() => Loaded("Hangar") && !SceneLoader.IsLoading));
            EngineHost.Frames(5);
            // Loading Hangar replaced MainMenu instead of adding to it.
            Assert.False(Loaded("MainMenu") || Loaded("Game"));
        }

        // ── Job 7: Lade-Overlay ──────────────────────────────────────────────

        [Fact]
        public void LoadingScreen_ShowsEachStep_AndHidesAfterReady()
        {
            var (gs, gsm, _) = Systems(null, State.LoadingSector, true);
            gs.CurrentSectorKey = "alpha-prime";
            var go = new GameObject("LoadingScreen");
            // Created inactive so all references are set before the controller wakes up; it is
            // activated only once the state is already LoadingSector.
            go.SetActive(false);
            var ctrl = go.AddComponent<LoadingScreenController>();
            var group = go.AddComponent<CanvasGroup>();
            var fill = new GameObject("Fill").AddComponent<Image>();
            var status = new GameObject("Status").AddComponent<TextMeshProUGUI>();
            var sub = new GameObject("Sub").AddComponent<TextMeshProUGUI>();
            ctrl.SetSerialized("canvasGroup", group); ctrl.SetSerialized("progressFill", fill);
            ctrl.SetSerialized("statusText", status); ctrl.SetSerialized("subText", sub);
            go.SetActive(true); // mitten im Laden aktiviert → zeigt den aktuellen Schritt

            EngineHost.Frames(30);
            Assert.Equal(1f, group.alpha);
            Assert.True(group.blocksRaycasts);
            // LoadingSector shows the sector text at fill 0.30, with the session's sector key as
            // subtext.
            Assert.Equal(("Lade Sektor...", 0.30f, "alpha-prime"), (status.text, fill.fillAmount, sub.text));

            gsm.TransitionTo(State.InitializingSystems, "test");
            EngineHost.Frames(30);
            Assert.Equal(("Initialisiere Systeme...", 0.85f, "alpha-prime"), (status.text, fill.fillAmount, sub.text));
            // InitializingSystems raises the fill to 0.85 and turns the bar green.
            Assert.Equal(new Color(0.2f, 0.8f, 0.2f), fill.color);

            gsm.TransitionTo(State.Ready, "test");
            EngineHost.Frames(10);
            // Ready fills the bar and clears the subtext, but the overlay stays fully visible for
            // a hold period before it fades.
            Assert.Equal(("Bereit!", 1f, ""), (status.text, fill.fillAmount, sub.text));
            Assert.Equal(1f, group.alpha);
            // The fade to alpha 0 must finish within 5 s, after which the overlay stops blocking
            // raycasts.
            Assert.True(EngineHost.RunUntil(() => group.alpha == 0f, 5f));
            Assert.False(group.blocksRaycasts);

            gsm.TransitionTo(State.Authenticating, "test"); // neuer Ladeschritt → wieder sichtbar
            Assert.True(EngineHost.RunUntil(() => group.alpha == 1f, 5f));
            gsm.TransitionTo(State.Ready, "test");
            // A new loading state during the hold after Ready cancels the pending fade, so alpha
            // stays 1 through 120 frames.
            gsm.TransitionTo(State.LoadingSector, "test");  // neuer Load in der Haltezeit: kein Ausblenden
            EngineHost.Frames(120);
            Assert.Equal(1f, group.alpha);
            gsm.TransitionTo(State.Playing, "test");        // kein Ladezustand → sofort ausblenden
            EngineHost.Frames(30);
            // Playing is not a loading state, so the overlay is hidden right away instead of after
            // a hold.
            Assert.Equal(0f, group.alpha);
        }

        // ── Regeln der Session-Typen ─────────────────────────────────────────

        [Theory]
        [InlineData(3, 3, true)]
        [InlineData(2, 3, false)]
        [InlineData(0, 0, false)]
        public void Quest_IsCompleted_FromProgress(int current, int required, bool done) =>
            Assert.Equal(done, new GameSession.ActiveQuest { CurrentProgress = current, RequiredProgress = required }.IsCompleted);

        /// <summary>
        /// Rows: from 30 s ago to 30 s ahead is half done (0.5); ended 1 s ago gives 1 and
        /// complete; starting in 10 s gives 0.
        /// </summary>
        [Theory]
        [InlineData(-30, 30, 0.5f, false)]
        [InlineData(-60, -1, 1f, true)]
        [InlineData(10, 70, 0f, false)]
        public void SkillTraining_ProgressAndCompletion_FromStartAndEnd(int startSec, int endSec, float progress, bool complete)
        {
            var now = DateTime.UtcNow;
            var t = new GameSession.ActiveSkillTraining { StartTime = now.AddSeconds(startSec), EndTime = now.AddSeconds(endSec) };
            // Two decimals leave room for the clock moving on between building the object and
            // reading Progress.
            Assert.Equal(progress, t.Progress, 2);
            Assert.Equal(complete, t.IsComplete);
        }
    }

    /// Job 9: Sektor-Aufbau mit Zone-Verbindung (gegen den Zone-Stand-in).
    public class SectorLoaderTests : ServerTestBase
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)] // Zone abgeschaltet: Beitritt scheitert, gespielt wird trotzdem
        public void TriggerSectorLoad_StepsToPlaying_AndJoinsTheSectorsZone(bool zoneUp)
        {
            // With the zone stopped, joining fails, but the states must still reach Playing.
            if (!zoneUp) Srv.StopZone();
            var (gs, gsm, seen) = Systems(null, State.LoadingSector, true);
            gs.CurrentSectorKey = "sector-7";
            new GameObject("ZoneClient").AddComponent<BrasaVia.Network.ZoneClient>();

            SectorLoader.Instance.TriggerSectorLoad();

            // Only the first step happens right inside TriggerSectorLoad; the others follow over
            // later frames.
            Assert.Equal(new[] { State.SpawningObjects }, seen);
            Assert.True(EngineHost.RunUntil(() => gsm.CurrentState == State.Playing));
            Assert.Equal(new[] { State.SpawningObjects, State.InitializingSystems, State.Ready, State.Playing }, seen);
            // ZoneId is the zone that the server assigns to sector-7, or stays null when the join
            // failed.
            Assert.Equal(zoneUp ? Srv.ZoneFor("sector-7") : null, gs.ZoneId);
            Assert.Equal("sector-7", gs.SpawnSectorId); // Saves nennen den geladenen Sektor
        }
    }
}
