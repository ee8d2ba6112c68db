/*
 * Plays dialogues through a DialogueManager and a DialoguePanel wired by hand. Text is typed out
 * over frames. A Next click first completes the visible text and then advances, and Skip ends the
 * whole dialogue once the running text is finished. Nodes gives every node the speaker
 * 'Kommandant'. Texts over 20 characters get an empty player response, which the panel labels
 * 'Weiter', and shorter ones get 'Verstanden'. The static start and finish events are unsubscribed
 * in finally, because they outlive the objects each test creates.
 */
using System.Collections.Generic;
using BrasaVia.Core;
using BrasaVia.Dialogue;
using BrasaVia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Dialoge: DialoguePanel + DialogueManager, Quest-Tracker des PersistentUIManager (Job 39).
    public class DialogueTests : ServerTestBase
    {
        static DialoguePanel Panel() => Wired<DialoguePanel>("DialoguePanel", p =>
        {
            p.panelRoot = Child<RectTransform>("Root", p.gameObject).gameObject;
            (p.speakerNameText, p.bodyText) = (Child<TextMeshProUGUI>("Speaker", p.panelRoot), Child<TextMeshProUGUI>("Body", p.panelRoot));
            (p.nextButton, p.skipButton) = (Child<Button>("Next", p.panelRoot), Child<Button>("Skip", p.panelRoot));
            (p.nextButtonLabel, p.skipButtonLabel) = (Child<TextMeshProUGUI>("NextLabel", p.panelRoot), Child<TextMeshProUGUI>("SkipLabel", p.panelRoot));
        });

        static List<DialogueNode> Nodes(params string[] texts)
        {
            var list = new List<DialogueNode>();
            foreach (var t in texts) list.Add(new DialogueNode { speaker_name = "Kommandant", text = t, player_response = t.Length > 20 ? "" : "Verstanden" });
            return list;
        }

        [Fact]
        public void Dialogue_TypewriterNextCompletesThenAdvances_SkipEndsAll_QuestTrackerHiddenAndRestored()
        {
            Session("new-player-token");
            var mm = new GameObject("MissionManager").AddComponent<MissionManager>();
            Run(mm.LoadActiveMissions());                   // ein Objective ist aktiv
            // The quest tracker hangs under the persistent UI, so the test can watch it hide while
            // the dialogue runs and return afterwards.
            var pum = Wired<PersistentUIManager>("PersistentUI", p => p.questTrackerUI = Child<QuestTrackerUI>("QuestTracker", p.gameObject));
            var dm = new GameObject("DialogueManager").AddComponent<DialogueManager>();
            var panel = Panel();
            EngineHost.Frame();
            int started = 0, finished = 0;
            System.Action onStart = () => started++, onFinish = () => finished++;
            DialogueManager.OnDialogueStarted += onStart;
            DialogueManager.OnDialogueFinished += onFinish;
            try
            {
                Assert.False(panel.panelRoot.activeSelf);
                dm.StartDialogue(Nodes("Willkommen an Bord, Rekrut. Wir haben wenig Zeit.", "Kurz.", "Nie gezeigt."));
                EngineHost.Frames(3);
                // After three frames the dialogue must be busy, with the panel shown and the start
                // event raised once.
                Assert.True(dm.IsBusy && panel.panelRoot.activeSelf);
                Assert.Equal(1, started);
                Assert.False(pum.questTrackerUI.gameObject.activeSelf);
                Assert.Equal("Kommandant", panel.speakerNameText.text);
                Assert.Equal("Weiter", panel.nextButtonLabel.text);
                // Only a few characters may be visible after three frames, which shows the text is
                // still being typed.
                Assert.InRange(panel.bodyText.maxVisibleCharacters, 1, 10);

                panel.nextButton.Click();                   // erster Klick: ganzer Text, gleicher Knoten
                EngineHost.Frames(2);
                // maxVisibleCharacters equal to the text length means the whole text is shown.
                Assert.Equal(panel.bodyText.text.Length, panel.bodyText.maxVisibleCharacters);
                Assert.StartsWith("Willkommen", panel.bodyText.text);
                panel.nextButton.Click();                   // zweiter Klick: nächster Knoten
                EngineHost.Frames(2);
                Assert.Equal("Kurz.", panel.bodyText.text);
                Assert.Equal("Verstanden", panel.nextButtonLabel.text);

                panel.skipButton.Click();                   // Ende, sobald der laufende Text fertig getippt ist
                Assert.True(EngineHost.RunUntil(() => !dm.IsBusy));
                Assert.False(panel.panelRoot.activeSelf);
                // The panel keeps 'Kurz.', so the third node was never displayed.
                Assert.Equal("Kurz.", panel.bodyText.text);
                Assert.Equal(1, finished);
                // The finish event fires once, and the tracker returns because an objective was
                // loaded above.
                Assert.True(pum.questTrackerUI.gameObject.activeSelf);
            }
            finally { DialogueManager.OnDialogueStarted -= onStart; DialogueManager.OnDialogueFinished -= onFinish; }
        }

        [Fact]
        public void WhileBusy_NewDialogueIgnored_AfterSkipNextDialoguePlaysToItsEnd()
        {
            var dm = new GameObject("DialogueManager").AddComponent<DialogueManager>();
            var panel = Panel();
            EngineHost.Frame();
            dm.StartDialogue(Nodes("Eins."));
            // This start arrives while 'Eins.' is running and must be dropped.
            dm.StartDialogue(Nodes("Zwei."));
            EngineHost.Frames(2);
            Assert.Equal("Eins.", panel.bodyText.text);
            panel.skipButton.Click();
            Assert.True(EngineHost.RunUntil(() => !dm.IsBusy));

            dm.StartDialogue(Nodes("Drei.", "Vier."));       // Skip gilt nicht weiter
            // Thirty frames finish typing 'Drei.', and the dialogue must stay open, since only
            // Next advances it.
            EngineHost.Frames(30);
            Assert.True(dm.IsBusy);
            Assert.Equal("Drei.", panel.bodyText.text);
            panel.nextButton.Click(); EngineHost.Frames(30);
            Assert.Equal("Vier.", panel.bodyText.text);
            // Next on the last node ends the dialogue and hides the panel.
            panel.nextButton.Click(); EngineHost.Frames(2);
            Assert.False(dm.IsBusy || panel.panelRoot.activeSelf);
        }
    }
}
