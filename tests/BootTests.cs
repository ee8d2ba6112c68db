/*
 * Drives the boot path as a player meets it. GameBoot.Boot brings up the persistent singletons and
 * scene components. A session token plus a click on PlayButton moves the game state from
 * WaitingForLogin to Playing. The chat status and the zone disconnect popup then react to the test
 * server Srv. Waits use EngineHost.RunUntil instead of fixed frame counts, because login, zone and
 * chat handshakes take an unknown number of frames. The last test starts Example.dll as a child
 * process and checks the version label it reports on standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using BrasaVia.Core;
using BrasaVia.Dialogue;
using BrasaVia.Enemys;
using BrasaVia.Interstellar;
using BrasaVia.Managers;
using BrasaVia.Network;
using BrasaVia.UI;
using BrasaVia.Utility;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// Jobs 1 und 2: der Start über das Beispiel, wie der Spieler ihn erlebt; nach Play Chat und Verbindungs-Popup.
    public class BootTests : ServerTestBase
    {
        [Fact]
        public void Boot_BringsUpPersistentSystems_AndPlayReachesPlayingAtSavedPosition()
        {
            // Boot must leave the state machine waiting for login, and every singleton and scene
            // component checked below must already exist before any token is set.
            GameBoot.Boot();
            Assert.Equal(GameStateManager.GameState.WaitingForLogin, GameStateManager.Instance.CurrentState);
            Assert.NotNull(GameSession.Instance);
            Assert.NotNull(PersistentUIManager.Instance);
            Assert.NotNull(StatTracker.Instance);
            Assert.NotNull(ZoneClient.Instance);
            Assert.NotNull(MissionManager.Instance);
            Assert.NotNull(DialogueManager.Instance);
            Assert.NotNull(InputLock.Instance);
            Assert.NotNull(IndicatorManager.Instance);
            Assert.NotNull(SectorLoader.Instance);
            Assert.NotNull(UnityEngine.Object.FindFirstObjectByType<ChatClient>());
            Assert.NotNull(UnityEngine.Object.FindFirstObjectByType<ConnectionMonitor>());
            Assert.NotNull(UnityEngine.Object.FindFirstObjectByType<LoadingScreenController>());
            // The label must begin with 'v', the same form the last test checks in full as
            // 'v1.2.3'.
            Assert.StartsWith("v", GameObject.Find("VersionLabel").GetComponent<TMPro.TMP_Text>().text);

            // The token is set before the click. The asserts below expect the saved position and
            // zone of this veteran account.
            GameSession.Instance.Token = "veteran-token";
            GameObject.Find("PlayButton").GetComponent<UnityEngine.UI.Button>().Click();
            // RunUntil's boolean result is asserted, so a state that never reaches Playing fails
            // here.
            Assert.True(EngineHost.RunUntil(() => GameStateManager.Instance.CurrentState == GameStateManager.GameState.Playing));
            var ship = GameObject.FindWithTag("Player");
            // Assert.Equal compares the vectors exactly, so the Player-tagged ship must stand on
            // this position, not merely near it.
            Assert.Equal(new Vector3(120.5f, -4f, 880.25f), ship.transform.position);
            Assert.Equal("zone-2", GameSession.Instance.ZoneId);
        }

        [Fact]
        public void Play_ConnectsTheChatWindow_ZoneDropShowsTheDisconnectPopup()
        {
            GameBoot.Boot();
            GameSession.Instance.Token = "veteran-token";
            GameObject.Find("PlayButton").GetComponent<UnityEngine.UI.Button>().Click();
            // Both conditions are polled together with a 30 s budget, because the chat status can
            // turn 'Verbunden [OK]' before or after the state reaches Playing.
            Assert.True(EngineHost.RunUntil(() => GameStateManager.Instance.CurrentState == GameStateManager.GameState.Playing
                && GameObject.Find("ChatStatus")?.GetComponent<TMPro.TMP_Text>().text == "Verbunden [OK]", 30f));

            // Stopping the zone on the server must open the disconnect popup, which is recognised
            // by its ReasonText and ReconnectButton objects.
            Srv.StopZone();
            Assert.True(EngineHost.RunUntil(() => GameObject.Find("ReasonText") != null));
            Assert.Equal("Verbindung zur Spielzone unterbrochen.", GameObject.Find("ReasonText").GetComponent<TMPro.TMP_Text>().text);
            Assert.NotNull(GameObject.Find("ReconnectButton"));
        }

        [Fact]
        public void Tutorial_FromPlay_PickupsAndFactionButton_EndUnlocked()
        {
            GameBoot.Boot();
            // This account is expected to enter the tutorial. Its clicks go through Program.Handle
            // text commands rather than direct Button.Click calls.
            GameSession.Instance.Token = "new-player-token";
            Program.Handle("click PlayButton");
            Assert.True(EngineHost.RunUntil(() => GameObject.Find("SkipButton") != null, 30f));
            Program.Handle("click SkipButton");
            // kleine Schritte: die Mission wartet je 5 s Spielzeit aufs Backend
            static bool Until(Func<bool> cond) => EngineHost.RunUntil(cond, 30f, 0.001f);
            var ship = GameObject.FindWithTag("Player").transform;
            MissionManager.ObjectiveData Current() => MissionManager.Instance.GetCurrentObjective();

            // Moving the ship onto Beacon1 must make objective 12 current.
            ship.position = GameObject.Find("Beacon1").transform.position;
            Assert.True(Until(() => Current()?.id == 12));
            for (int i = 1; i <= 3; i++)                    // je Abschuss eine Meldung, wie im Flug nacheinander
            {
                GameObject.Find($"Trainingsdrohne-{i}").GetComponent<EnemyAI>().TakeDamage(1000f);
                // The wait also ends once the objective is no longer 12, because the last kill can
                // finish it before progress 3 is seen. A null objective ends the wait as well,
                // since null?.id != 12 is true.
                Assert.True(Until(() => Current()?.id != 12 || Current().progress == i));
            }
            Assert.True(Until(() => Current()?.id == 13));
            for (int i = 1; i <= 5; i++)                    // die fünf Erz-Items im Asteroidenfeld
            {
                Program.Handle($"click Ferro-Erz-{i}");
                Assert.True(Until(() => Current()?.id != 13 || Current().progress == i));
            }
            Assert.True(Until(() => Current()?.id == 21));  // Folgemission

            ship.position = GameObject.Find("Beacon2").transform.position;
            // At Beacon2 the input lock must hold while the faction choice is up. The click must
            // both release it and mark the tutorial done.
            Assert.True(Until(() => GameObject.Find("FactionButton") != null));
            Assert.True(InputLock.Instance.IsLocked);
            Program.Handle("click FactionButton");
            Assert.False(InputLock.Instance.IsLocked);
            Assert.True(GameSession.Instance.TutorialDone);
        }

        /// <summary>
        /// A known channel adds a coloured tag after the version, while an unknown one leaves the
        /// bare version.
        /// </summary>
        [Theory]
        [InlineData("Beta", "v1.2.3 <color=#FFB300>[BETA]</color>")]
        [InlineData("nightly", "v1.2.3")]   // unbekannter Kanal: kein Label, kein Tag
        public void Start_ShowsVersionFromFile_AndChannelTag(string channel, string label)
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // The file content has a leading space and a trailing newline, so the expected
            // 'v1.2.3' shows the version is read trimmed.
            File.WriteAllText(Path.Combine(dir, "version.txt"), " 1.2.3\n");
            var psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Example.dll")}\" -channel {channel}")
            { RedirectStandardInput = true, RedirectStandardOutput = true };
            // version.txt sits beside Game_Data, in its parent directory. SC_AUTH_URL points the
            // child process at the test server.
            psi.Environment["UNITY_DATA_PATH"] = Path.Combine(dir, "Game_Data");
            psi.Environment["SC_AUTH_URL"] = Srv.AuthUrl;
            using var p = Process.Start(psi);
            p.StandardInput.WriteLine("text VersionLabel");
            p.StandardInput.WriteLine("quit");
            // Reading stdout asynchronously before WaitForExit keeps a full output pipe from
            // blocking the child. The 30 s limit fails the test if 'quit' is not honoured.
            var output = p.StandardOutput.ReadToEndAsync();
            Assert.True(p.WaitForExit(30000));
            // The match includes the '[Host]' prefix and the line end, so extra text after the
            // label fails it.
            Assert.Contains($"[Host] VersionLabel: {label}\n", output.Result);
        }
    }
}
