/*
 * Tests ServerManager.LoadAsync and SaveAsync against the test backend. A load fills the
 * GameSession from the stored player data, and a save built from changed session values appears in
 * the next load. A missing token, a rejected token or an unreachable server makes both calls
 * return false, leaves the session as it was, and sends no save. The token decides which stored
 * player is returned: veteran-token gives a filled profile, new-player-token a fresh one. Run,
 * from ServerTestBase, steps frames until each task completes and returns its result.
 */
using BrasaVia.Core;
using BrasaVia.Managers;
using UnityEngine;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Spielstand laden/speichern gegen das Ersatz-Backend (Job 10).
    public class ServerManagerTests : ServerTestBase
    {
        [Fact]
        public void Load_FillsSession_Save_ChangesNextLoad()
        {
            var gs = Session("veteran-token");
            // A slot-9 entry added before the load: afterwards only slots 0 and 1 remain, which
            // shows the list is replaced rather than appended to.
            gs.EquippedWeapons.Add(new GameSession.WeaponLoadout { SlotIndex = 9 });

            Assert.True(Run(ServerManager.LoadAsync()));
            Assert.Equal((1002, "sector-7", 120.5f, 90f, "Nachtfalke", 820f), (gs.UserId, gs.SpawnSectorId, gs.SpawnX, gs.LastRotationY, gs.CurrentShipName, gs.CurrentHP));
            // The loaded position is also put into LastPosition, so a save sent before any ship
            // spawns still carries the stored coordinates.
            Assert.Equal(new Vector3(120.5f, -4f, 880.25f), gs.LastPosition);                // was ein Save vor dem Spawn sendet
            Assert.Equal(new[] { 0, 1 }, gs.EquippedWeapons.ConvertAll(w => w.SlotIndex));   // Liste ersetzt
            // Cargo is keyed by item id; key 1 holds 40 and key 2 also exists, which is why the
            // later edit removes 2.
            Assert.Equal((40, "Patrouille Sektor 7", 1, 2), (gs.ShipCargo[1], gs.CurrentQuests[0].Title, gs.CurrentQuests[0].CurrentProgress, gs.Skills.Count));
            Assert.Equal(("Waffenkunde", 3), (gs.CurrentSkillTraining.SkillName, gs.CurrentSkillTraining.TargetLevel));

            // Anführungszeichen und Backslash im Sektor überstehen EscapeJson
            gs.SpawnSectorId = "nebel \"7\\b\"";
            // The spawn coordinates on the next load come from this saved LastPosition, e.g. x 1.5
            // and y -2.25.
            gs.LastPosition = new Vector3(1.5f, -2.25f, 3f);
            gs.LastRotationY = 180f;
            gs.CurrentHP = 333f;
            gs.EquippedWeapons[1].AmmoCurrent = 17;
            gs.ShipCargo.Remove(2);
            // After removing key 2 and changing key 1, the reload must return exactly one cargo
            // entry with value 5.
            gs.ShipCargo[1] = 5;
            Assert.True(Run(ServerManager.SaveAsync()));

            // Cleared so the reload has to restore the escaped sector name from the saved data.
            gs.SpawnSectorId = "";
            Assert.True(Run(ServerManager.LoadAsync()));
            Assert.Equal(("nebel \"7\\b\"", 1.5f, -2.25f, 180f, 333f), (gs.SpawnSectorId, gs.SpawnX, gs.SpawnY, gs.LastRotationY, gs.CurrentHP));
            Assert.Equal(17, gs.EquippedWeapons[1].AmmoCurrent);
            Assert.Equal(5, Assert.Single(gs.ShipCargo).Value);
        }

        [Fact]
        public void Load_NewPlayer_MissingValuesTakeDefaults()
        {
            var gs = Session("new-player-token");
            // A leftover training entry, which the load must clear because the new player has
            // none.
            gs.CurrentSkillTraining = new GameSession.ActiveSkillTraining { SkillName = "alt" };

            Assert.True(Run(ServerManager.LoadAsync()));
            // kein lastSectorId → "alpha-prime"; experienceToNext 0 → 1000; kein Training mehr
            Assert.Equal((false, "alpha-prime", 1000L), (gs.TutorialDone, gs.SpawnSectorId, gs.ExperienceToNextLevel));
            Assert.Null(gs.CurrentSkillTraining);
        }

        [Fact]
        public void Load_QuestsAndTutorialDone_FollowTheMissions()
        {
            var gs = Session("new-player-token");
            // A MissionManager in the scene is needed to report objective progress to the backend.
            var mm = new GameObject("MissionManager").AddComponent<MissionManager>();
            Assert.True(Run(ServerManager.LoadAsync()));
            var q = Assert.Single(gs.CurrentQuests);
            Assert.Equal((1, "Grundausbildung", "Fliege zum Navigationsbeacon.", 0, 3), (q.MissionId, q.Title, q.Description, q.CurrentProgress, q.RequiredProgress));

            // Objectives 11, 12 and 13 of mission 1 are brought to 1, 3 and 5, which completes the
            // tutorial mission; then mission 2's first objective is reported.
            foreach (var (mission, objective, progress) in new[] { (1, 11, 1), (1, 12, 3), (1, 13, 5), (2, 21, 1) })
                Run(mm.UpdateProgress(mission, objective, progress));
            Assert.True(Run(ServerManager.LoadAsync()));
            // The tutorial flag comes from the mission state on the backend, so only a fresh load
            // shows it set.
            Assert.True(gs.TutorialDone);
        }

        [Theory]
        [InlineData("", null)]                               // kein Token: nichts wird gesendet
        [InlineData("unknown-token", null)]                  // 401
        [InlineData("veteran-token", "http://127.0.0.1:1")]  // Server nicht erreichbar
        public void NoTokenOrServerError_ReturnsFalse_SessionKept(string token, string url)
        {
            // Port 1 on loopback points the calls at an address where no server listens.
            if (url != null) PlayerPrefs.SetString("sc_auth_url", url);
            var gs = Session(token);
            gs.SpawnSectorId = "keep";
            gs.EquippedWeapons.Add(new GameSession.WeaponLoadout());

            Assert.False(Run(ServerManager.LoadAsync()));
            Assert.False(Run(ServerManager.SaveAsync()));
            Assert.Equal("keep", gs.SpawnSectorId);
            Assert.Single(gs.EquippedWeapons);
            // No save request reached the backend in any row.
            Assert.Empty(Srv.Saves);
        }
    }
}
