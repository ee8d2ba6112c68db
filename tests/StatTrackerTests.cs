/*
 * Tests StatTracker's kill and death counters, playtime and credit tracking, its auto-save cycle,
 * the save on application quit, and SavePositionNow. Ship places a Player-tagged object and calls
 * PlayerSpawner.SpawnPlayer with no prefab set, so the spawner adopts that object as the current
 * ship and StatTracker has a position to read. Saved parses one request body that the test server
 * recorded and reads a single number from it. Auto-saves happen only with a token and after a
 * load, which the second test checks step by step with one-second frames.
 */
using System.Text.Json;
using BrasaVia.Core;
using BrasaVia.Managers;
using UnityEngine;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Statistik, Auto-Save, SavePositionNow und Save beim Beenden (Job 11).
    public class StatTrackerTests : ServerTestBase
    {
        // Schiff mit Tag Player, das PlayerSpawner (ohne Prefab) als CurrentPlayerShip übernimmt.
        static GameObject Ship(Vector3 pos, float yaw)
        {
            var ship = new GameObject("PlayerShip") { tag = "Player" };
            ship.transform.position = pos;
            ship.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            // With no prefab set, SpawnPlayer adopts the existing Player-tagged object.
            new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>().SpawnPlayer();
            return ship;
        }

        static StatTracker Tracker() => new GameObject("StatTracker").AddComponent<StatTracker>();

        float Saved(int index, string field) => JsonDocument.Parse(Srv.Saves[index]).RootElement.GetProperty(field).GetSingle();

        [Fact]
        public void Counters_Credits_Playtime_DeathTakesPosition()
        {
            var gs = Session("");
            gs.Credits = 100;
            Ship(new Vector3(4f, 5f, 6f), 0f);
            var st = Tracker();

            // Two kills, one of them PvP, and one death; the credit changes add up to 100 + 250 -
            // 50 = 300.
            st.OnKill();
            st.OnKill(isPvP: true);
            st.OnDeath();
            st.OnCreditsChanged(250);
            st.OnCreditsChanged(-50);
            // 30 frames of 0.1 s make 3 s of playtime, checked within ±0.05 s.
            EngineHost.Frames(30, 0.1f);

            Assert.Equal((2, 1, 1, 300L), (st.KillsTotal, st.KillsPvP, st.DeathsTotal, gs.Credits));
            // The death stores the ship's position in the session.
            Assert.Equal(new Vector3(4f, 5f, 6f), gs.LastPosition);
            Assert.InRange(st.PlaytimeSeconds, 2.95f, 3.05f);
        }

        [Fact]
        public void AutoSave_OnePerInterval_OnlyWithTokenAfterLoad_AndSaveOnQuit()
        {
            var gs = Session("");
            var ship = Ship(new Vector3(10f, 20f, 30f), 90f);
            Tracker();

            // 35 s with an empty token, so the save due at 30 s is skipped rather than held back.
            EngineHost.Frames(35, 1f);            // Zyklus bei 30 s ohne Token übersprungen
            gs.Token = "veteran-token";
            // Time is now 65 s; the save due at 60 s has a token but no loaded game state, so it
            // is skipped too.
            EngineHost.Frames(30, 1f);            // bei 60 s: Spielstand noch nicht geladen, kein leerer Save
            Assert.Empty(Srv.Saves);
            Assert.True(Run(ServerManager.LoadAsync()));
            // Time is now 85 s; the next save is due at 90 s, so nothing is sent yet.
            EngineHost.Frames(20, 1f);            // nächster Zyklus erst bei 90 s
            Assert.Empty(Srv.Saves);
            Assert.True(EngineHost.RunUntil(() => Srv.Saves.Count == 1, 10f, 1f));
            // Yaw is rounded because it is read back from a quaternion.
            Assert.Equal((10f, 30f, 90f), (Saved(0, "posX"), Saved(0, "posZ"), System.MathF.Round(Saved(0, "rotY"), 3)));

            ship.transform.position = new Vector3(-7f, 0f, 0f);
            // Quitting triggers one more save, which has to carry the ship's new x of -7.
            Application.Quit();
            Assert.True(EngineHost.RunUntil(() => Srv.Saves.Count == 2, 10f, 0.01f));
            Assert.Equal(-7f, Saved(1, "posX"));
        }

        [Theory]
        [InlineData(false, 10f)]   // im Flug: Position vom Schiff
        [InlineData(true, 7f)]     // gedockt: Position der Session bleibt
        public void SavePositionNow_TakesShipPosition_UnlessDocked(bool docked, float expectedX)
        {
            var gs = Session("veteran-token");
            // Marks the game state as loaded, so the save is allowed without a load call.
            gs.IsLoaded = true;
            gs.LastPosition = new Vector3(7f, 0f, 0f);
            gs.IsDocked = docked;
            gs.DockedStationName = "Station Ost";
            Ship(new Vector3(10f, 0f, 0f), 0f);

            // Run waits for the save request to finish before the asserts read the session and the
            // recorded save.
            Run(Tracker().SavePositionNow());

            Assert.Equal(expectedX, gs.LastPosition.x);
            Assert.Equal(expectedX, Saved(0, "posX"));
        }
    }
}
