/*
 * Boots the session and state machine against the test server, loads the main-menu UXML into a
 * UIDocument with its controller, and then operates it like a user: clicking named buttons,
 * setting field values and polling labels and display styles. Play is checked with missing,
 * unknown, new-player and veteran tokens. Settings are checked for tab switching, apply,
 * persistence across a simulated restart, discard on close and reset. The feedback and bug-report
 * forms are checked for validation, the JSON sent to the backend and an unreachable backend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using BrasaVia.Core;
using BrasaVia.Settings;
using BrasaVia.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;
using static Tests.Parts;
using State = BrasaVia.Core.GameStateManager.GameState;

namespace Tests
{
    /// Hauptmenü aus der UXML (Job 4): Play, Einstellungen, Feedback und Bug Report.
    public class MainMenuUITests : ServerTestBase
    {
        /// <summary>
        /// StartMenu sets _menu and _root, and the simulated restart replaces them, so Q always
        /// queries the current document.
        /// </summary>
        private GameObject _menu;
        private VisualElement _root;

        // Boot wie im Spiel: Session und Zustandsmaschine, dann das Menü-Objekt mit seinem UIDocument.
        private (GameSession, GameStateManager) Boot(string token)
        {
            var (gs, gsm, _) = Systems(token);
            StartMenu();
            return (gs, gsm);
        }

        private void StartMenu()
        {
            _menu = new GameObject("MainMenuUI");
            var doc = _menu.AddComponent<UIDocument>();
            // The UXML is read from the UI folder under the test output directory, so the file
            // must be there at run time.
            doc.visualTreeAsset = VisualTreeAsset.Load(Path.Combine(AppContext.BaseDirectory, "UI", "MainMenu.uxml"));
            _menu.AddComponent<MainMenuUIController>();
            _root = doc.rootVisualElement;
        }

        private T Q<T>(string name) where T : VisualElement => _root.Q<T>(name);
        private void Click(string name) => Q<Button>(name).Click();
        private string Text(string name) => Q<Label>(name).text;
        /// <summary>
        /// Visibility is read from the inline display style the controller sets, not from computed
        /// layout.
        /// </summary>
        private bool Shown(string name) => Q<VisualElement>(name).style.display.value == DisplayStyle.Flex;

        /// <summary>
        /// Empty and unknown tokens end in an error text with Play enabled again. The new player
        /// goes to TutorialSektor with sector key tutorial, and the veteran goes to Game with
        /// sector-7.
        /// </summary>
        [Theory]
        [InlineData("", "Nicht angemeldet. Bitte über Launcher anmelden.", null)]
        [InlineData("unknown-token", "Anmeldung fehlgeschlagen. Bitte Launcher neu starten.", null)]
        [InlineData("new-player-token", "Spiel wird geladen…", "TutorialSektor")]
        [InlineData("veteran-token", "Spiel wird geladen…", "Game")] // letzter Sektor sector-7: prozedural
        public void Play_ChecksToken_ThenLoadsTutorialOrLastSector(string token, string message, string scene)
        {
            // Each target scene is defined with a root object, so loading it succeeds and the
            // active scene name can be checked.
            foreach (var n in new[] { "TutorialSektor", "TutorialUI", "Game" })
                EngineHost.DefineScene(n, () => new GameObject(n + "Root"));
            var (_, gsm) = Boot(token);
            Assert.Equal("Willkommen, Commander!", Text("UsernameLabel"));
            Assert.False(Shown("SettingsPanel") || Shown("FeedbackPanel") || Shown("BugReportPanel"));

            Click("PlayButton");

            if (scene == null)
            {
                // The failure text arrives asynchronously, so the label is polled for up to five
                // seconds.
                Assert.True(EngineHost.RunUntil(() => Text("FeedbackLabel") == message, 5f));
                Assert.True(Q<Button>("PlayButton").enabledSelf); // nach dem Fehler wieder drückbar
                Assert.Equal(State.WaitingForLogin, gsm.CurrentState);
                Assert.False(SceneLoader.IsLoading);
            }
            else
            {
                // On success the wait covers both the active scene and the end of loading. The
                // button stays disabled and the state remains LoadingSector.
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == scene && !SceneLoader.IsLoading, 5f));
                Assert.Equal(message, Text("FeedbackLabel"));
                Assert.False(Q<Button>("PlayButton").enabledSelf);
                Assert.Equal(State.LoadingSector, gsm.CurrentState);
                Assert.Equal(scene == "Game" ? "sector-7" : "tutorial", GameSession.Instance.CurrentSectorKey); // Zone des Sektors
            }
        }

        [Fact]
        public void Settings_OpenOnGraphics_TabsSwitch_ApplyStoresForNextStart_ResetRestoresDefaults()
        {
            Boot("new-player-token");
            Click("SettingsButton");
            Assert.True(Shown("SettingsPanel") && Shown("TabContentGraphics") && !Shown("TabContentSound"));
            Assert.True(Q<Button>("TabGraphics").ClassListContains("tab-active"));
            Assert.Equal(new List<string> { "Low", "Medium", "High", "Ultra" }, Q<DropdownField>("QualityDropdown").choices);

            Click("TabSound");
            Assert.True(Shown("TabContentSound") && !Shown("TabContentGraphics"));
            Assert.True(Q<Button>("TabSound").ClassListContains("tab-active"));
            Assert.False(Q<Button>("TabGraphics").ClassListContains("tab-active"));

            // These values are only staged; the engine changes after ApplyButton. The volume label
            // already shows 50% for 0.5.
            Q<DropdownField>("QualityDropdown").index = 0;
            Q<Toggle>("FullscreenToggle").value = false;
            Q<Toggle>("VSyncToggle").value = false;
            Q<SliderInt>("FPSSlider").value = 144;
            Q<Slider>("MasterVolumeSlider").value = 0.5f;
            Q<Toggle>("InvertYToggle").value = true;
            Assert.Equal("50%", Text("MasterVolumeValueLabel"));
            Click("ApplyButton");

            // Angewendet, was die Engine kennt.
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.False(Screen.fullScreen);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(144, Application.targetFrameRate);
            Assert.Equal(0.5f, AudioListener.volume);

            // Neuer Start: PlayerPrefs frisch aus der Datei, neues Menü liest die gespeicherten Werte.
            UnityEngine.Object.Destroy(_menu);
            EngineHost.Frame();
            // Assigning the path, even unchanged, stands in for the restart before a new menu
            // reads the saved values.
            PlayerPrefs.FilePath = PlayerPrefs.FilePath;
            StartMenu();
            Click("SettingsButton");
            Assert.Equal("Low", Q<DropdownField>("QualityDropdown").value);
            Assert.False(Q<Toggle>("FullscreenToggle").value);
            Assert.Equal(144, Q<SliderInt>("FPSSlider").value);
            Assert.Equal("144", Text("FPSValueLabel"));
            Assert.Equal("50%", Text("MasterVolumeValueLabel"));
            Assert.True(Q<Toggle>("InvertYToggle").value);

            // Nicht übernommene Änderungen verfallen beim Schließen.
            Q<SliderInt>("FPSSlider").value = 30;
            Click("CloseSettingsButton");
            Assert.False(Shown("SettingsPanel"));
            Click("SettingsButton");
            // Reopening shows the stored 144, not the discarded 30.
            Assert.Equal(144, Q<SliderInt>("FPSSlider").value);

            // Reset both fills in the defaults and applies them at once. Quality index 2 is High
            // in the Low, Medium, High, Ultra list, with 60 FPS and volume 1.
            Click("ResetDefaultsButton");
            Assert.Equal("High", Q<DropdownField>("QualityDropdown").value);
            Assert.True(Q<Toggle>("FullscreenToggle").value && Q<Toggle>("VSyncToggle").value);
            Assert.Equal(60, Q<SliderInt>("FPSSlider").value);
            Assert.Equal("100%", Text("MasterVolumeValueLabel"));
            Assert.False(Q<Toggle>("InvertYToggle").value);
            Assert.Equal((60, 1f, 2), (Application.targetFrameRate, AudioListener.volume, QualitySettings.GetQualityLevel()));
        }

        /// <summary>
        /// Both forms share one flow. The flag selects the bug-report element names and JSON keys.
        /// </summary>
        [Theory]
        [InlineData(false, "FeedbackButton", "FeedbackSubjectField", "FeedbackMessageField", "SendFeedbackButton",
            "⚠️ Bitte Betreff eingeben!", "⚠️ Bitte Nachricht eingeben!", "✅ Feedback gesendet! Danke!")]
        [InlineData(true, "BugReportButton", "BugTitleField", "BugDescriptionField", "SendBugReportButton",
            "⚠️ Bitte Titel eingeben!", "⚠️ Bitte Beschreibung eingeben!", "✅ Bug Report gesendet! Danke!")]
        public void FeedbackForms_RefuseEmptyFields_SendToBackend_SayThanksAndClose(bool bug, string open, string first,
            string second, string send, string noFirst, string noSecond, string thanks)
        {
            var (gs, _) = Boot("veteran-token");
            gs.Username = "Pilotin";
            gs.UserId = 42;
            string panel = bug ? "BugReportPanel" : "FeedbackPanel", status = bug ? "BugReportStatusLabel" : "FeedbackStatusLabel";
            // The count before sending locates the new entry at index before.
            var received = bug ? Srv.BugReports : Srv.Feedback;
            int before = received.Count;

            Click(open);
            Assert.True(Shown(panel));
            Click(send);
            Assert.Equal(noFirst, Text(status));
            Q<TextField>(first).value = "Absturz am Tor";
            // A whitespace-only second field counts as empty.
            Q<TextField>(second).value = "   ";
            Click(send);
            Assert.Equal(noSecond, Text(status));
            Q<TextField>(second).value = "Nach dem Sprung friert alles ein.";
            Click(send);

            Assert.True(EngineHost.RunUntil(() => Text(status) == thanks, 5f));
            // After the thanks message the send button is enabled again.
            Assert.True(Q<Button>(send).enabledSelf);
            var json = JsonDocument.Parse(received[before]).RootElement;
            Assert.Equal(before + 1, received.Count);
            Assert.Equal((42, "Pilotin"), (json.GetProperty("user_id").GetInt32(), json.GetProperty("username").GetString()));
            Assert.Equal("Absturz am Tor", json.GetProperty(bug ? "title" : "subject").GetString());
            Assert.Equal("Nach dem Sprung friert alles ein.", json.GetProperty(bug ? "description" : "message").GetString());
            // The field the form does not fill here is sent with its default: severity for a bug
            // report, category for feedback.
            Assert.Equal(bug ? "Mittel (Merkbarer Bug)" : "Feature Request", json.GetProperty(bug ? "severity" : "category").GetString());
            Assert.True(Shown(panel)); // Dank bleibt 2 s stehen
            Assert.True(EngineHost.RunUntil(() => !Shown(panel), 5f));
        }

        [Fact]
        public void Feedback_BackendUnreachable_SaysSoAndKeepsFormOpen()
        {
            Boot("veteran-token");
            // Points the backend base URL at a local port, where the request is expected to fail.
            PlayerPrefs.SetString("sc_auth_url", "http://127.0.0.1:1");
            Click("FeedbackButton");
            Q<TextField>("FeedbackSubjectField").value = "Idee";
            Q<TextField>("FeedbackMessageField").value = "Mehr Sterne";
            Click("SendFeedbackButton");

            Assert.True(EngineHost.RunUntil(() => Text("FeedbackStatusLabel") == "❌ Fehler beim Senden. Bitte später versuchen.", 10f));
            Assert.True(Shown("FeedbackPanel") && Q<Button>("SendFeedbackButton").enabledSelf);
            // The entered values survive the failure, so the form can be sent again.
            Assert.Equal("Idee", Q<TextField>("FeedbackSubjectField").value);
        }
    }
}
