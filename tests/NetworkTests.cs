/*
 * Tests the chat client and connection monitoring against the test server Srv. Raw, RawSend and
 * RawReceive act as a second chat participant over a bare WebSocket. Monitor wires the session,
 * zone client, chat client, DisconnectPopup and ConnectionMonitor, then joins the zone and the
 * chat. The monitor tests then stop, silence or drop services. They check which reason the popup
 * shows, that later failures do not replace it, and that Reconnect restores zone and chat and
 * re-arms detection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using BrasaVia.Core;
using BrasaVia.Network;
using BrasaVia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Chat (Job 14) und Verbindungsüberwachung mit ZoneClient und DisconnectPopup (Job 16).
    public class NetworkTests : ServerTestBase
    {
        // ── Chat ─────────────────────────────────────────────────────────

        // Zweiter Chat-Teilnehmer als roher WebSocket (ChatClient ist ein Singleton).
        ClientWebSocket Raw(string token)
        {
            var ws = new ClientWebSocket();
            // The connect is waited on for at most five seconds, and its outcome is not checked
            // here.
            ws.ConnectAsync(new Uri(Srv.ChatUrl + "?token=" + token), CancellationToken.None).Wait(5000);
            return ws;
        }

        /// <summary>
        /// The JSON is built by concatenation, so contentJson must already be a valid JSON value,
        /// such as a quoted and escaped string.
        /// </summary>
        static void RawSend(ClientWebSocket ws, string channel, string contentJson)
            => ws.SendAsync(Encoding.UTF8.GetBytes("{\"action\":\"send\",\"channel\":\"" + channel + "\",\"content\":" + contentJson + "}"),
                WebSocketMessageType.Text, true, CancellationToken.None).Wait(5000);

        static string RawReceive(ClientWebSocket ws)
        {
            // Reads a single frame into 8 KB, so each server message must arrive whole in one
            // receive. The assert fails if nothing comes within five seconds.
            var buf = new byte[8192];
            var r = ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
            Assert.True(r.Wait(5000));
            return Encoding.UTF8.GetString(buf, 0, r.Result.Count);
        }

        [Fact]
        public void Chat_Subscribe_MessagesArriveThroughUpdate_Whisper_Unsubscribe_DisconnectMarker()
        {
            var chat = new GameObject("ChatClient").AddComponent<ChatClient>();
            var got = new List<ChatMessageData>();
            int connects = 0, drops = 0;
            chat.OnMessageReceived += got.Add;
            chat.OnConnected += () => connects++;
            chat.OnDisconnected += () => drops++;

            // Abos ohne await hintereinander direkt bei OnConnected (wie ChatWindow): jedes kommt an
            var channels = new[] { "sector:alpha-prime", "faction:1", "global", "group:7" };
            // The subscriptions are started without awaiting, and each one must still be confirmed
            // by a system message naming its channel.
            chat.OnConnected += () => { foreach (var ch in channels) chat.SubscribeAsync(ch); };
            Run(chat.ConnectAsync("new-player-token"));
            Assert.True(EngineHost.RunUntil(() => got.Count == channels.Length));
            Assert.All(channels, ch => Assert.Contains(got, g => g.IsSystem && g.Content.Contains(ch)));
            got.Clear();

            // Nachricht eines zweiten Spielers; Inhalt mit Anführungszeichen, Zeilenumbruch und "\n" als Text
            var other = Raw("veteran-token");
            // After C# and JSON unescaping, the text holds a real newline and a literal backslash
            // followed by n, which matches the expected content.
            RawSend(other, "sector:alpha-prime", "\"Hallo \\\"Pilot\\\"\\nC:\\\\neu ä\"");
            Assert.True(EngineHost.RunUntil(() => got.Count == 1));
            var m = got[0];
            Assert.Equal(("sector:alpha-prime", 1002, "Veteranin", false), (m.Channel, m.SenderId, m.SenderName, m.IsWhisper));
            Assert.Equal("Hallo \"Pilot\"\nC:\\neu ä", m.Content);
            Assert.NotEqual("", m.Timestamp);

            Run(chat.SendMessageAsync("whisper:1002", "psst"));
            // The recipient sees the whisper on the channel of the sender's id, while the sender's
            // own copy comes back as whisper:sent:1002.
            Assert.Contains("\"channel\":\"whisper:1001\"", RawReceive(other));
            Assert.True(EngineHost.RunUntil(() => got.Count == 2));
            Assert.True(got[1].IsWhisper && got[1].Channel == "whisper:sent:1002");

            // Nach dem Abmelden kommt nur noch das Geflüster an
            Run(chat.UnsubscribeAsync("sector:alpha-prime"));
            Run(chat.SubscribeAsync("sector:beta"));     // seine Bestätigung folgt dem verarbeiteten Abmelden
            Assert.True(EngineHost.RunUntil(() => got.Count == 3));
            RawSend(other, "sector:alpha-prime", "\"weg\"");
            RawSend(other, "whisper:1001", "\"noch da?\"");
            // Waiting for at least four and then checking that the fourth is the whisper proves
            // the message to the unsubscribed sector never arrived.
            Assert.True(EngineHost.RunUntil(() => got.Count >= 4));
            Assert.Equal("noch da?", got[3].Content);

            Srv.DropChat();
            // A server-side drop must raise OnDisconnected once and add a system disconnect
            // message to the stream.
            Assert.True(EngineHost.RunUntil(() => got.Count == 5));
            Assert.True(got[4].IsSystemDisconnect);
            Assert.Equal((1, 1, false), (connects, drops, chat.IsConnected));

            Run(chat.ConnectAsync("new-player-token"));
            Run(chat.ConnectAsync("new-player-token"));  // ersetzt die Verbindung: die alte Schleife meldet keinen Abbruch
            EngineHost.Frames(30);
            // Each connect raises OnConnected, giving 1 + 2 = 3, while drops stays at 1.
            Assert.Equal((3, 1, true), (connects, drops, chat.IsConnected));
            Assert.DoesNotContain(got.Skip(5), g => g.IsSystemDisconnect);
        }

        [Fact]
        public void Chat_RejectedToken_RaisesDisconnected_SendIsDropped()
        {
            var chat = new GameObject("ChatClient").AddComponent<ChatClient>();
            int drops = 0;
            chat.OnDisconnected += () => drops++;

            Run(chat.ConnectAsync("unknown-token"));
            // A send after a rejected connect must not throw; it is dropped.
            Run(chat.SendMessageAsync("sector:alpha-prime", "hallo"));

            Assert.Equal((1, false), (drops, chat.IsConnected));
        }

        // ── Verbindungsüberwachung ──────────────────────────────────────

        sealed class Rig
        {
            public GameSession Session; public ZoneClient Zone; public ChatClient Chat;
            public GameObject Panel; public TextMeshProUGUI Reason; public Button Reconnect;
            public int ZoneConnects;
        }

        // Persistente Systeme wie beim Boot, Popup wie in PersistentUI, dann Beitritt zur Zone des Sektors.
        Rig Monitor(string sector)
        {
            var r = new Rig { Session = Session("veteran-token") };
            r.Session.CurrentSectorKey = sector;
            r.Zone = new GameObject("ZoneClient").AddComponent<ZoneClient>();
            r.Chat = new GameObject("ChatClient").AddComponent<ChatClient>();
            r.Zone.OnConnected += () => r.ZoneConnects++;

            var root = new GameObject("DisconnectPopup");
            // The popup root stays inactive until its fields are set, so DisconnectPopup starts
            // with panel, text and button in place.
            root.SetActive(false);
            r.Panel = new GameObject("Panel");
            r.Panel.transform.SetParent(root.transform);
            r.Reason = new GameObject("Reason").AddComponent<TextMeshProUGUI>();
            r.Reason.transform.SetParent(r.Panel.transform);
            r.Reconnect = new GameObject("Reconnect").AddComponent<Button>();
            r.Reconnect.transform.SetParent(r.Panel.transform);
            var popup = root.AddComponent<DisconnectPopup>();
            popup.popupPanel = r.Panel;
            popup.reasonText = r.Reason;
            popup.reconnectButton = r.Reconnect;
            root.SetActive(true);
            new GameObject("ConnectionMonitor").AddComponent<ConnectionMonitor>().SetSerialized("disconnectPopup", popup);

            Assert.True(Run(r.Zone.ConnectAsync(sector)));
            Run(r.Chat.ConnectAsync("veteran-token"));
            Assert.True(EngineHost.RunUntil(() => r.ZoneConnects == 1));
            // The session's zone id must match the server's mapping for the sector after the join.
            Assert.Equal(Srv.ZoneFor(sector), r.Session.ZoneId);
            Assert.False(r.Panel.activeSelf);
            return r;
        }

        /// <summary>
        /// Polls in 0.1 s steps for up to the given number of seconds.
        /// </summary>
        static bool PopupShown(Rig r, float seconds = 10f) => EngineHost.RunUntil(() => r.Panel.activeSelf, seconds, 0.1f);

        [Theory]
        [InlineData("drop", "Verbindung zur Spielzone unterbrochen.")]
        [InlineData("master", "Zone-Server nicht erreichbar.\nBitte kurz warten.")]
        [InlineData("silent", "Verbindung zur Spielzone instabil.\nKeine Daten vom Server.")]
        public void Monitor_ZoneLost_OnePopup_ReconnectRearms(string cause, string reason)
        {
            var r = Monitor("sector-7");
            // "drop" closes the zone connections. "master" stops the zone but keeps its
            // connections, so only the master status reveals it. "silent" keeps everything open
            // but sends no data.
            if (cause == "drop") Srv.StopZone();
            else if (cause == "master") Srv.StopZone(dropConnections: false);
            else Srv.SilenceZone();

            // The longer limit leaves time for silence to be detected.
            Assert.True(PopupShown(r, 20f));
            Assert.Equal(reason, r.Reason.text);
            Assert.True(r.Reconnect.gameObject.activeSelf);

            // Weitere Meldungen desselben Ausfalls (Drop, Master, Stille, Chat) ersetzen das Popup nicht
            Srv.StopZone();
            Srv.DropChat();
            Assert.True(EngineHost.RunUntil(() => !r.Chat.IsConnected));
            // Thirty simulated seconds pass, and the first reason must still be shown.
            EngineHost.Frames(300, 0.1f);
            Assert.Equal(reason, r.Reason.text);

            Srv.StartZone();
            r.Reconnect.Click();                     // bringt Zone und Chat zurück
            // The panel hides at once on the click, before the reconnect completes.
            Assert.False(r.Panel.activeSelf);
            Assert.True(EngineHost.RunUntil(() => r.ZoneConnects == 2 && r.Chat.IsConnected));

            Srv.StopZone();
            // A failure after a successful reconnect must raise a new popup, so detection is armed
            // again.
            Assert.True(PopupShown(r));
            Assert.Equal("Verbindung zur Spielzone unterbrochen.", r.Reason.text);
        }

        [Fact]
        public void Monitor_MasterStatus_OnlyOwnZoneCounts()
        {
            var r = Monitor("alpha-prime");          // zone-1, in /status vor zone-2
            Srv.StopZone("zone-2", dropConnections: false);
            // About 1.5 s of polling lets the master be asked many times while only zone-2 is
            // down.
            EngineHost.RunUntil(() => r.Panel.activeSelf, 1.5f, 0.1f);   // viele Master-Abfragen
            Assert.False(r.Panel.activeSelf);

            Srv.StopZone("zone-1", dropConnections: false);
            Assert.True(PopupShown(r));
        }

        [Fact]
        public void Monitor_ReconnectFails_FinalPopupWithoutButton()
        {
            var r = Monitor("sector-7");
            Srv.StopZone();
            Assert.True(PopupShown(r));

            r.Reconnect.Click();                     // Zone noch gestoppt: Beitritt abgelehnt
            Assert.True(PopupShown(r));
            Assert.Equal("Reconnect fehlgeschlagen.\nBitte Spiel neu starten.", r.Reason.text);
            // A failed reconnect hides the button, leaving no further retry.
            Assert.False(r.Reconnect.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Monitor_ChatDrop_PopupReconnectsChat_WithOrWithoutTheZoneLostMeanwhile(bool zoneLost)
        {
            var r = Monitor("sector-7");
            Srv.DropChat();
            Assert.True(PopupShown(r));
            Assert.Equal("Chat-Verbindung unterbrochen.", r.Reason.text);
            if (zoneLost)
            {
                Srv.StopZone();                      // zweiter Abbruch: kein eigenes Popup
                Assert.True(EngineHost.RunUntil(() => EngineHost.Logs.Any(l => l.Contains("Zone-Disconnect erkannt"))));
                Assert.Equal("Chat-Verbindung unterbrochen.", r.Reason.text);
                Srv.StartZone();
            }

            r.Reconnect.Click();
            // The zone reconnects a second time only when it was lost; otherwise only the chat
            // reconnects.
            Assert.True(EngineHost.RunUntil(() => r.Chat.IsConnected && r.ZoneConnects == (zoneLost ? 2 : 1)));
            Assert.False(r.Panel.activeSelf);

            Srv.StopZone();                          // ein späterer Ausfall zeigt wieder ein Popup
            Assert.True(PopupShown(r));
        }
    }
}
