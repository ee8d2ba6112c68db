/*
 * Assembles a ChatWindow by hand with the fields its prefab provides, then checks it with or
 * without a ChatClient connected to the chat test server. Connected sets faction and sector on the
 * session, adds the client and waits until both channel joins appear as lines. The tests then
 * cover sending per channel button, literal display of rich-text input, whisper validation, the
 * disconnect status and per-tab history while offline. Lines renders one frame and reads the text
 * of every message item under messageContent.
 */
using System.Linq;
using BrasaVia.Network;
using BrasaVia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Chat-Fenster gegen den Chat-Ersatzserver (Job 15).
    public class ChatWindowTests : ServerTestBase
    {
        // Fenster wie im Prefab: Nachrichtenliste, Eingaben, Kanal- und Tab-Buttons, Statuszeile.
        static ChatWindow Window(int maxHistory = 100)
        {
            var root = new GameObject("Chat");
            // With the root inactive, Unity defers Awake and OnEnable of the added ChatWindow
            // until SetActive(true), by which time every reference below is assigned.
            root.SetActive(false);
            var w = root.AddComponent<ChatWindow>();
            w.maxHistoryPerTab = maxHistory;
            w.messageContent = Child("Content", root).transform;
            w.messagePrefab = EngineHost.CreatePrefab("ChatMessageItem");
            // Each message item needs a TextMeshProUGUI child, because Lines reads it through
            // GetComponentInChildren.
            Child<TextMeshProUGUI>("Text", w.messagePrefab);
            w.messageInput = Child<TMP_InputField>("Input", root);
            w.whisperTargetInput = Child<TMP_InputField>("WhisperTarget", root);
            w.sendButton = Child<Button>("Send", root);
            (w.btnFleet, w.btnSector, w.btnOpen, w.btnWhisper) = (Child<Button>("Fleet", root), Child<Button>("Sector", root), Child<Button>("Open", root), Child<Button>("Whisper", root));
            (w.tabSystem, w.tabGeschwader, w.tabStaffel, w.tabLogbuch) = (Child<Button>("TSys", root), Child<Button>("TGes", root), Child<Button>("TSta", root), Child<Button>("TLog", root));
            w.statusLabel = Child<TextMeshProUGUI>("Status", root);
            root.SetActive(true);
            EngineHost.Frame();
            return w;
        }

        static string[] Lines(ChatWindow w)
        {
            EngineHost.Frame();
            // Enumerating a Transform yields its direct children in order, so each entry is one
            // message item.
            return w.messageContent.Cast<Transform>().Select(t => t.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();
        }

        static void Say(ChatWindow w, Button channel, string text)
        {
            channel.Click();
            w.messageInput.text = text;
            w.messageInput.Submit();
        }

        ChatWindow Connected()
        {
            var gs = Session("veteran-token");
            (gs.FactionId, gs.CurrentSectorKey) = (2, "sector-7");
            new GameObject("ChatClient").AddComponent<ChatClient>();
            var w = Window();
            // Exactly two join notices means both subscriptions are confirmed before a test sends
            // anything.
            Assert.True(EngineHost.RunUntil(() => Lines(w).Count(l => l.Contains("betreten")) == 2));
            return w;
        }

        [Fact]
        public void Connects_SubscribesSectorAndFaction_SendsToSector_ShowsTextLiterally_DropShowsStatus()
        {
            var w = Connected();
            Assert.Equal("Verbunden [OK]", w.statusLabel.text);
            Assert.Contains(Lines(w), l => l.Contains("Kanal 'sector:sector-7' betreten."));
            Assert.Contains(Lines(w), l => l.Contains("Kanal 'faction:2' betreten."));

            // The expected line is trimmed and has its '<' wrapped in noparse, so TextMeshPro
            // prints the tag literally. The input must also be emptied after a connected send.
            Say(w, w.btnSector, "  Hallo <b>Welt  ");
            Assert.Equal("", w.messageInput.text);
            Assert.True(EngineHost.RunUntil(() => Lines(w).Any(l => l.Contains("[Sektor]"))));
            Assert.EndsWith(": Hallo <noparse><</noparse>b>Welt", Lines(w).Single(l => l.Contains("[Sektor]")));

            Srv.DropChat();
            Assert.True(EngineHost.RunUntil(() => w.statusLabel.text == "Getrennt …"));
        }

        [Theory]
        [InlineData("Fleet", "[Flotte]")]
        [InlineData("Open", "[Sektor]")]
        public void Send_GoesToTheChannelOfTheButton(string button, string label)
        {
            var w = Connected();
            // The Open button is expected to post to the sector channel too, so its line carries
            // '[Sektor]'.
            Say(w, button == "Fleet" ? w.btnFleet : w.btnOpen, "Moin");
            Assert.True(EngineHost.RunUntil(() => Lines(w).Any(l => l.Contains(label) && l.EndsWith(": Moin"))));
        }

        [Fact]
        public void Whisper_WithoutTarget_SendsNothing_KeepsTextAndAsksForTarget()
        {
            var w = Connected();
            Assert.False(w.whisperTargetInput.gameObject.activeSelf);

            // With the target field hidden and empty, a whisper must reveal that field, keep the
            // typed text and add a prompt as the newest line.
            Say(w, w.btnWhisper, "psst");
            Assert.True(w.whisperTargetInput.gameObject.activeSelf);
            Assert.Equal("psst", w.messageInput.text);
            Assert.Contains("Flüstern: Ziel-ID eingeben.", Lines(w).Last());
        }

        [Fact]
        public void WithoutClient_Offline_NotConnectedNotice_TabsKeepTheirOwnHistory_TrimmedToMax()
        {
            // maxHistory 2 caps each tab, so two sends are enough to fill one. With no client the
            // status reads 'Chat offline'.
            var w = Window(maxHistory: 2);
            Assert.Equal("Chat offline", w.statusLabel.text);

            Say(w, w.btnSector, "eins");
            Say(w, w.btnSector, "zwei");
            // Offline, the input keeps the unsent text instead of being cleared.
            Assert.Equal("zwei", w.messageInput.text);

            w.tabGeschwader.Click();
            // The Geschwader tab got nothing, while Logbuch and System each hold exactly two
            // lines. Both System lines are the 'Nicht verbunden.' notice.
            Assert.Empty(Lines(w));
            w.tabLogbuch.Click();
            Assert.Equal(2, Lines(w).Length);
            w.tabSystem.Click();
            var lines = Lines(w);
            Assert.Equal(2, lines.Length);
            Assert.All(lines, l => Assert.Contains("Nicht verbunden.", l));
        }
    }
}
