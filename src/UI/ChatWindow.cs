/*
 * Shows a chat panel that collects incoming messages from the shared ChatClient into per-tab
 * histories and sends typed text to a channel string built from the selected send channel. Start
 * reads the player's user, faction and sector from GameSession, wires the buttons, hooks the
 * client's events and connects when a token exists. OnChatConnected then subscribes to the sector
 * and faction channels. Each incoming message is filed into one or more tabs plus the Logbuch tab,
 * and it is drawn immediately only when it belongs to the tab currently shown. Switching tabs
 * destroys the drawn rows and redraws them from that tab's history.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrasaVia.Network;
using BrasaVia.Core;

namespace BrasaVia.UI
{
    /// <summary>
    /// Chat-Fenster mit Kanal-Buttons (Flotte, Sektor, Offen, Flüstern),
    /// Tabs (System, Geschwader, Staffel, Logbuch) und Status-Zeile.
    ///
    ///  Prefab "ChatMessageItem":
    ///  └── (TextMeshProUGUI als Root oder Child)
    ///      Umbruch wird beim Anzeigen erzwungen, kein „…".
    ///      ContentSizeFitter sorgt dafür, dass der Scroll korrekt scrollt.
    /// </summary>
    public class ChatWindow : MonoBehaviour
    {
        // ══════════════════════════════════════════════════════════════
        // STYLING
        // ══════════════════════════════════════════════════════════════

        [Header("Farben")]
        public Color colorFleet   = new Color(0.25f, 0.85f, 0.25f);
        public Color colorSector  = new Color(0.85f, 0.85f, 0.25f);
        public Color colorOpen    = new Color(0.85f, 0.55f, 0.25f);
        public Color colorWhisper = new Color(0.75f, 0.30f, 0.95f);
        public Color colorGroup   = new Color(0.30f, 0.75f, 0.95f);
        public Color colorSystem  = new Color(0.55f, 0.55f, 0.55f);

        [Header("Einstellungen")]
        public int maxHistoryPerTab = 100;

        // ══════════════════════════════════════════════════════════════
        // PRIVATE STATE
        // ══════════════════════════════════════════════════════════════

        private ChatTab    _activeTab;
        private SendChannel _sendCh = SendChannel.Sector;

        /// <summary>
        /// One list per tab, created up front so AddToHistory can index without a missing-key
        /// check. The same DisplayMsg instance can sit in several lists at once, for example in
        /// System and in Logbuch.
        /// </summary>
        private readonly Dictionary<ChatTab, List<DisplayMsg>> _history = new()
        {
            { ChatTab.System,     new() },
            { ChatTab.Geschwader, new() },
            { ChatTab.Staffel,    new() },
            { ChatTab.Logbuch,    new() },
        };

        /// <summary>
        /// Row objects currently instantiated under messageContent for the active tab.
        /// RebuildDisplay destroys and clears them, and AppendMessage adds to them.
        /// </summary>
        private readonly List<GameObject> _displayed = new();
        private int    _myUserId;
        private int    _factionId;
        /// <summary>
        /// Fallback sector used until a session supplies one. Start copies the session's key even
        /// when it is empty, while OnChatConnected only replaces it with a non-empty key.
        /// </summary>
        private string _sectorKey    = "alpha-prime";
        /// <summary>
        /// An empty string means no group channel is set. TargetTabs then never routes anything to
        /// the Geschwader or Staffel tab.
        /// </summary>
        private string _squadronCh   = "";
        private string _wingCh       = "";

        // ══════════════════════════════════════════════════════════════
        // INSPECTOR-REFERENZEN
        // ══════════════════════════════════════════════════════════════

        [Header("Message-Bereich")]
        public ScrollRect    messageScrollRect;
        public Transform     messageContent;
        public GameObject    messagePrefab;

        [Header("Input")]
        public TMP_InputField messageInput;
        /// <summary>Whisper-Empfänger-ID, nur im Flüster-Kanal sichtbar</summary>
        public TMP_InputField    whisperTargetInput;
        public Button            sendButton;

        [Header("Kanal-Buttons (links)")]
        public Button btnFleet;
        public Button btnSector;
        public Button btnOpen;
        public Button btnWhisper;

        [Header("Tab-Buttons (unten)")]
        public Button tabSystem;
        public Button tabGeschwader;
        public Button tabStaffel;
        public Button tabLogbuch;

        [Header("Status-Zeile")]
        public TextMeshProUGUI statusLabel;

        // ══════════════════════════════════════════════════════════════
        // LIFECYCLE
        // ══════════════════════════════════════════════════════════════

        void Start()
        {
            // ─────────────────────────────────────────────────────────────
            // GameSession-Daten im Start() lesen (NICHT in Awake — Singleton
            // wird wahrscheinlich von einem anderen Script erzeugt, das NACH
            // Awake() aber VOR Start() läuft)
            // ─────────────────────────────────────────────────────────────
            var sess = GameSession.Instance;
            if (sess != null)
            {
                _myUserId = sess.UserId;
                _factionId = sess.FactionId;
                _sectorKey = sess.CurrentSectorKey;
                Debug.Log($"[ChatWindow] Session-Daten geladen: UserId={_myUserId}, FactionId={_factionId}, SectorKey='{_sectorKey}'");
            }
            else
            {
                Debug.LogWarning("[ChatWindow] GameSession.Instance ist NULL! Chat hat keine Spieler-/Sektor-Info!");
            }
            // Listeners are added here exactly once, so calling SetupButtons again would register
            // every handler twice.
            SetupButtons();

            // VerticalLayoutGroup steuert die Breite der Nachrichten,
            // Höhe bleibt dem ContentSizeFitter überlassen.
            if (messageContent != null)
            {
                // Only when the content object carries a VerticalLayoutGroup: the group sets each
                // row's width, while each row's height comes from the ContentSizeFitter added in
                // AppendMessage.
                var layoutGroup = messageContent.GetComponent<VerticalLayoutGroup>();
                if (layoutGroup != null)
                {
                    layoutGroup.childControlWidth  = true;
                    layoutGroup.childControlHeight = false;
                    layoutGroup.childForceExpandHeight = false;
                }
            }

            var client = ChatClient.Instance;
            if (client != null)
            {
                // Handlers are attached before the IsConnected check and before ConnectAsync, so a
                // connect event raised during the attempt still reaches OnChatConnected.
                client.OnMessageReceived += OnMsg;
                client.OnConnected       += OnChatConnected;

                if (client.IsConnected)
                {
                    // The client was already connected before this window started, so no
                    // OnConnected event will arrive and the subscriptions are made by calling the
                    // handler directly.
                    OnChatConnected();
                }
                else if (sess != null && !string.IsNullOrEmpty(sess.Token))
                {
                    SetStatus("Verbinde …");
                    // Without a session token no connection attempt is made, and the status line
                    // is not set on this path.
                    client.ConnectAsync(sess.Token);
                }

                client.OnDisconnected += OnChatDisconnected;
            }
            else
            {
                Debug.LogWarning("[ChatWindow] ChatClient.Instance ist NULL! Chat nicht verfügbar.");
                SetStatus("Chat offline");
            }

            // Called after the client setup so the first draw uses the System history, and so
            // SetSendChannel hides the whisper target field and marks the Sector button.
            SwitchTab(ChatTab.System);
            SetSendChannel(SendChannel.Sector);

            // Zeige Warnung wenn statusLabel nicht zugewiesen ist
            if (statusLabel == null)
            {
                Debug.LogError("[ChatWindow] ⚠️ statusLabel ist NICHT zugewiesen im Inspector! Status wird NICHT angezeigt!");
            }

            // Runs last, when System is already the active tab, so the notice is drawn at once as
            // well as stored in the System and Logbuch tabs.
            AppendSystemNotice("BrasaVia Chat – bereit.");
        }

        void OnDestroy()
        {
            // Removes the three handlers added in Start so the client no longer calls into this
            // destroyed component.
            if (ChatClient.Instance != null)
            {
                ChatClient.Instance.OnMessageReceived -= OnMsg;
                ChatClient.Instance.OnConnected       -= OnChatConnected;
                ChatClient.Instance.OnDisconnected    -= OnChatDisconnected;
            }
        }

        private void OnChatDisconnected() => SetStatus("Getrennt …");

        /// <summary>
        /// Re-reads the session because the session may have been filled in after Start ran. A
        /// reconnect raises this handler again and repeats the subscriptions.
        /// </summary>
        private void OnChatConnected()
        {
            // GameSession-Daten NEU laden falls sie beim ersten Mal noch nicht verfügbar waren
            var sess = GameSession.Instance;
            if (sess != null)
            {
                _myUserId  = sess.UserId;
                _factionId = sess.FactionId;
                if (!string.IsNullOrEmpty(sess.CurrentSectorKey))
                {
                    _sectorKey = sess.CurrentSectorKey;
                }
            }

            SetStatus("Verbunden [OK]");
            Debug.Log($"[ChatWindow] Chat verbunden — UserId={_myUserId}, FactionId={_factionId}, Sector='{_sectorKey}'");

            // Sektor + Fraktion abonnieren
            if (!string.IsNullOrEmpty(_sectorKey))
            {
                // Subscribes to the same "sector:" and "faction:" channel strings that Send
                // builds. A faction id of 0 or less means no faction channel is joined.
                ChatClient.Instance?.SubscribeAsync($"sector:{_sectorKey}");
            }

            if (_factionId > 0)
            {
                ChatClient.Instance?.SubscribeAsync($"faction:{_factionId}");
            }
        }

        // ══════════════════════════════════════════════════════════════
        // BUTTON SETUP
        // ══════════════════════════════════════════════════════════════

        private void SetupButtons()
        {
            sendButton?.onClick.AddListener(Send);
            // Enter in the input field submits the text through the same Send path as the button,
            // and the submitted string argument is ignored.
            messageInput?.onSubmit.AddListener(_ => Send());   // Enter-Taste

            btnFleet?.onClick.AddListener(()  => SetSendChannel(SendChannel.Fleet));
            btnSector?.onClick.AddListener(() => SetSendChannel(SendChannel.Sector));
            btnOpen?.onClick.AddListener(()   => SetSendChannel(SendChannel.Open));
            btnWhisper?.onClick.AddListener(()=> SetSendChannel(SendChannel.Whisper));

            tabSystem?.onClick.AddListener(()     => SwitchTab(ChatTab.System));
            tabGeschwader?.onClick.AddListener(() => SwitchTab(ChatTab.Geschwader));
            tabStaffel?.onClick.AddListener(()    => SwitchTab(ChatTab.Staffel));
            tabLogbuch?.onClick.AddListener(()    => SwitchTab(ChatTab.Logbuch));
        }

        // ══════════════════════════════════════════════════════════════
        // TAB SWITCHING
        // ══════════════════════════════════════════════════════════════

        public void SwitchTab(ChatTab tab)
        {
            // The tab is set before RebuildDisplay, because RebuildDisplay reads _activeTab to
            // pick which history to draw.
            _activeTab = tab;
            RebuildDisplay();
            RefreshTabColors();
        }

        private void RefreshTabColors()
        {
            HighlightTab(tabSystem,     _activeTab == ChatTab.System);
            HighlightTab(tabGeschwader, _activeTab == ChatTab.Geschwader);
            HighlightTab(tabStaffel,    _activeTab == ChatTab.Staffel);
            HighlightTab(tabLogbuch,    _activeTab == ChatTab.Logbuch);
        }

        private static void HighlightTab(Button btn, bool on)
        {
            if (btn == null) return;
            // ColorBlock is a struct, so it is copied, changed and assigned back, and that
            // assignment is what updates the button.
            var c = btn.colors;
            c.normalColor = on
                ? new Color(0.20f, 0.30f, 0.50f)   // Btn aktiv
                : new Color(0.08f, 0.10f, 0.18f);  // normal
            btn.colors = c;
        }

        private void SetSendChannel(SendChannel ch)
        {
            // Only the channel selection changes here; the target channel string is worked out
            // fresh on every Send from the current faction and sector values.
            _sendCh = ch;
            // Whisper-Eingabefeld einblenden wenn Whisper-Kanal
            if (whisperTargetInput != null)
                whisperTargetInput.gameObject.SetActive(ch == SendChannel.Whisper);

            HighlightChannel(btnFleet,   ch == SendChannel.Fleet);
            HighlightChannel(btnSector,  ch == SendChannel.Sector);
            HighlightChannel(btnOpen,    ch == SendChannel.Open);
            HighlightChannel(btnWhisper, ch == SendChannel.Whisper);
        }

        private static void HighlightChannel(Button btn, bool on)
        {
            if (btn == null) return;
            var c = btn.colors;
            c.normalColor = on
                ? new Color(0.20f, 0.55f, 0.20f)
                : new Color(0.08f, 0.13f, 0.08f);
            btn.colors = c;
        }

        // ══════════════════════════════════════════════════════════════
        // SENDEN
        // ══════════════════════════════════════════════════════════════

        private void Send()
        {
            if (messageInput == null) return;
            // Text that is only whitespace trims to empty and is dropped without any notice.
            string text = messageInput.text.Trim();
            if (string.IsNullOrEmpty(text)) return;

            var client = ChatClient.Instance;
            // The notice goes only to the local System and Logbuch tabs, and the input text is
            // kept so it can be sent again.
            if (client == null || !client.IsConnected)
            {
                AppendSystemNotice("Nicht verbunden.");
                return;
            }

            string channel;
            switch (_sendCh)
            {
                case SendChannel.Fleet:
                    // If no faction id was ever loaded this sends to "faction:0".
                    channel = $"faction:{_factionId}";
                    break;

                case SendChannel.Sector:
                // Open and Sector both send to the current sector channel, so they differ only in
                // which button is highlighted.
                case SendChannel.Open:
                    channel = $"sector:{_sectorKey}";
                    break;

                case SendChannel.Whisper:
                    // The target is used exactly as typed, so a target of "42" gives the channel
                    // "whisper:42".
                    string target = whisperTargetInput?.text?.Trim() ?? "";
                    if (string.IsNullOrEmpty(target))
                    {
                        AppendSystemNotice("Flüstern: Ziel-ID eingeben.");
                        return;
                    }

                    channel = $"whisper:{target}";
                    break;

                default:
                    channel = $"sector:{_sectorKey}";
                    break;
            }

            Debug.Log($"[ChatWindow] Sende Nachricht: Channel='{channel}', Text='{text}'");
            client.SendMessageAsync(channel, text);
            // The field is cleared and focused again only after the send call, so a failed early
            // return above leaves the typed text in place.
            messageInput.text = "";
            messageInput.ActivateInputField();
        }

        // ══════════════════════════════════════════════════════════════
        // EINGEHENDE NACHRICHTEN
        // ══════════════════════════════════════════════════════════════

        private void OnMsg(ChatMessageData data)
        {
            // Disconnect-Meldung → Status-Zeile
            if (data.IsSystemDisconnect)
            {
                // A disconnect notice only updates the status line and is stored in no tab.
                SetStatus("Getrennt …");
                return;
            }

            // Label and color are taken from the raw message once, and the resulting DisplayMsg is
            // shared by every tab it is filed into.
            var dm = new DisplayMsg
            {
                Label      = ChannelLabel(data),
                SenderName = data.SenderName,
                Content    = data.Content,
                Color      = ChannelColor(data),
                IsSystem   = data.IsSystem,
            };

            // In die passenden Tabs einsortieren
            var targets = TargetTabs(data);

            // Each target tab gets the message in its history, and the message is drawn only if
            // that tab is the one on screen.
            foreach (var t in targets)
            {
                AddToHistory(t, dm);
                if (t == _activeTab)
                {
                    AppendMessage(dm);
                }
            }

            // Immer ins Logbuch
            AddToHistory(ChatTab.Logbuch, dm);
            // The Logbuch copy is drawn only when Logbuch is on screen and was not already drawn
            // in the loop above, so no row appears twice.
            if (_activeTab == ChatTab.Logbuch && !targets.Contains(ChatTab.Logbuch))
            {
                AppendMessage(dm);
            }
        }

        /// <summary>
        /// A message on "faction:3" goes to System. A message on a channel equal to _squadronCh,
        /// such as "group:7", goes to Geschwader, and to Staffel as well if _wingCh is also
        /// "group:7". Any other channel falls back to System.
        /// </summary>
        private List<ChatTab> TargetTabs(ChatMessageData d)
        {
            var tabs = new List<ChatTab>();

            // System-Nachrichten immer ins System-Tab
            if (d.IsSystem) 
            {
                tabs.Add(ChatTab.System);
                return tabs;
            }

            // Faction/Sektor/Whisper Nachrichten müssen in System-Tab sichtbar sein
            if (d.Channel.StartsWith("faction:") ||
                d.Channel.StartsWith("sector:")  ||
                d.Channel == "global"            ||
                d.IsWhisper)
            {
                tabs.Add(ChatTab.System);
            }

            // Geschwader-Chat
            if (!string.IsNullOrEmpty(_squadronCh) && d.Channel == _squadronCh)
                tabs.Add(ChatTab.Geschwader);

            // Staffel-Chat
            if (!string.IsNullOrEmpty(_wingCh)    && d.Channel == _wingCh)
                tabs.Add(ChatTab.Staffel);

            // Falls noch keine Ziel-Tabs, setze mindestens System
            if (tabs.Count == 0)
                tabs.Add(ChatTab.System);

            return tabs;
        }

        /// <summary>
        /// Order matters: the system and whisper flags win over the channel prefix, so a system
        /// message on a "sector:" channel is still grey.
        /// </summary>
        private Color ChannelColor(ChatMessageData d)
        {
            if (d.IsSystem)       return colorSystem;
            if (d.IsWhisper)      return colorWhisper;
            if (d.Channel.StartsWith("faction:")) return colorFleet;
            if (d.Channel.StartsWith("sector:"))  return colorSector;
            if (d.Channel.StartsWith("group:"))   return colorGroup;
            return Color.white;
        }

        private string ChannelLabel(ChatMessageData d)
        {
            if (d.IsSystem)       return "System";
            // The direction arrow depends only on whether the channel text contains "sent".
            if (d.IsWhisper)      return (d.Channel.Contains("sent")) ? "→ Flüster" : "← Flüster";
            if (d.Channel.StartsWith("faction:")) return "Flotte";
            if (d.Channel.StartsWith("sector:"))  return "Sektor";
            if (d.Channel.StartsWith("group:"))   return "Gruppe";
            if (d.Channel == "global")             return "Global";
            // Unknown channels are labelled with their raw channel name.
            return d.Channel;
        }

        // ══════════════════════════════════════════════════════════════
        // RENDERING
        // ══════════════════════════════════════════════════════════════

        private void RebuildDisplay()
        {
            // Alle Prefab-Objekte zerstören
            foreach (var go in _displayed) Destroy(go);
            // After Destroy the list is emptied, so it again holds only rows that exist.
            _displayed.Clear();

            // History für aktiven Tab einzeichnen
            if (!_history.TryGetValue(_activeTab, out var msgs)) return;
            foreach (var dm in msgs)
                AppendMessage(dm);
        }

        private void AppendMessage(DisplayMsg dm)
        {
            if (messagePrefab == null || messageContent == null) return;

            // A new row is parented under the content object. With a VerticalLayoutGroup present
            // it is placed after the existing rows.
            var go = Instantiate(messagePrefab, messageContent);

            var txt = go.GetComponentInChildren<TextMeshProUGUI>();
            if (txt != null)
            {
                // TMP-RectTransform auf volle Größe mit Padding setzen.
                RectTransform textRect = txt.rectTransform;
                // Anchors at 0,0 and 1,1 make the text fill its row. The offsets then inset it by
                // 5 px left and right and 2 px top and bottom.
                textRect.anchorMin = Vector2.zero;        // 0,0
                textRect.anchorMax = Vector2.one;         // 1,1
                textRect.offsetMin = new Vector2(5, 2);   // Linke/Untere Ecke: +5px Padding
                textRect.offsetMax = new Vector2(-5, -2); // Rechte/Obere Ecke: -5px Padding

                // Explizite Settings für Wrap (nicht Prefab vertrauen!)
                txt.textWrappingMode = TextWrappingModes.Normal;        // ← Umbruch ERZWINGEN
                // Wrapping together with Overflow mode lets long text grow the row's height
                // instead of being cut off.
                txt.overflowMode     = TextOverflowModes.Overflow;        // ← Kein "…"
                txt.alignment        = TextAlignmentOptions.TopLeft;

                // Absender-Name in Gold hervorheben
                string clrHex = ColorUtility.ToHtmlStringRGB(dm.Color);
                // ToHtmlStringRGB drops alpha and writes six hex digits. For example, colorSystem
                // 0.55,0.55,0.55 becomes 8C8C8C.
                string gld = ColorUtility.ToHtmlStringRGB(new Color(0.95f, 0.9f, 0.5f));
                
                string label   = EscapeRichText(dm.Label);
                string sender  = EscapeRichText(dm.SenderName);
                // Label, sender and content are escaped before being placed inside the color tags,
                // so a '<' in a name or message cannot open or close a tag.
                string content = EscapeRichText(dm.Content);

                // System-Nachrichten: nur Content, kein Label-Prefix.
                txt.text = dm.IsSystem
                    ? $"<color=#{clrHex}>{content}</color>"
                    : $"<color=#{clrHex}>[{label}]</color> <color=#{gld}>{sender}</color>: {content}";
            }
            else
            {
                Debug.LogWarning("[ChatWindow] ChatMessageItem Prefab hat kein TextMeshProUGUI Child!");
            }

            // ContentSizeFitter, damit die Höhe des Eintrags dem Text folgt.
            if (go.GetComponent<ContentSizeFitter>() == null)
            {
                // The fitter is added only if the prefab has none. Preferred vertical size lets
                // the row follow the wrapped text height while the layout group controls the
                // width.
                var fitter = go.AddComponent<ContentSizeFitter>();
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;  // vertikal expandieren
                fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            }

            // The row is tracked even when no text component was found, so RebuildDisplay still
            // destroys it.
            _displayed.Add(go);

            // Chat-Auto-Scroll zum Ende
            if (messageScrollRect != null)
            {
                // The canvas update comes first so the scroll view knows the new content height.
                // Setting the position to the bottom then shows the newest row.
                Canvas.ForceUpdateCanvases();  // Layout aktualisieren, bevor gescrollt wird
                messageScrollRect.verticalNormalizedPosition = 0f;  // 0 = unten
            }
        }

        /// <summary>
        /// Local notices skip TargetTabs and go straight into System and Logbuch, and they are
        /// drawn only when one of those two tabs is active.
        /// </summary>
        private void AppendSystemNotice(string text)
        {
            var dm = new DisplayMsg
            {
                Label      = "System",
                SenderName = "System",
                Content    = text,
                Color      = colorSystem,
                IsSystem   = true,
            };
            AddToHistory(ChatTab.System, dm);
            AddToHistory(ChatTab.Logbuch, dm);
            // If another tab is on screen, the notice appears only after switching to System or
            // Logbuch.
            if (_activeTab == ChatTab.System || _activeTab == ChatTab.Logbuch)
                AppendMessage(dm);
        }

        private void AddToHistory(ChatTab tab, DisplayMsg dm)
        {
            // All four tabs are added in the field initializer, so this lookup always finds a
            // list.
            var list = _history[tab];
            list.Add(dm);
            // Only one entry is dropped per add, so a list stays at most maxHistoryPerTab long.
            // With 100, the 101st message removes the oldest one; with 0, every added entry is
            // removed at once.
            if (list.Count > maxHistoryPerTab)
                list.RemoveAt(0);
        }

        // ══════════════════════════════════════════════════════════════
        // HELFER
        // ══════════════════════════════════════════════════════════════

        private void SetStatus(string msg)
        {
            if (statusLabel != null) statusLabel.text = msg;
        }

        /// <summary>Text wörtlich anzeigen: jedes '<' wird als Zeichen statt als Rich-Text-Tag dargestellt.</summary>
        private static string EscapeRichText(string s)
        {
            // Null becomes an empty string, and an empty string is returned as it is.
            if (string.IsNullOrEmpty(s)) return s ?? "";
            // For example, "a<b" becomes "a<noparse><</noparse>b", which TextMeshPro shows as
            // "a<b".
            return s.Replace("<", "<noparse><</noparse>");
        }

        /// <summary>Gilden-/Geschwader-Chat-Kanal aktivieren</summary>
        public void SetSquadronChannel(string groupId)
        {
            // The previous group channel is left before the new one is joined. Both squadron and
            // wing channels use the "group:" prefix, so their messages get the Gruppe label and
            // colour.
            if (!string.IsNullOrEmpty(_squadronCh))
                ChatClient.Instance?.UnsubscribeAsync(_squadronCh);
            _squadronCh = $"group:{groupId}";
            ChatClient.Instance?.SubscribeAsync(_squadronCh);
        }

        /// <summary>Flotten-/Staffel-Chat-Kanal aktivieren</summary>
        public void SetWingChannel(string wingId)
        {
            if (!string.IsNullOrEmpty(_wingCh))
                ChatClient.Instance?.UnsubscribeAsync(_wingCh);
            // An empty wingId still produces "group:", which is non-empty, so TargetTabs would
            // match messages on that exact channel.
            _wingCh = $"group:{wingId}";
            ChatClient.Instance?.SubscribeAsync(_wingCh);
        }

        /// <summary>Sektor wechseln (von außen aufrufbar)</summary>
        public void SetSector(string sectorKey)
        {
            // The old sector channel is left and the new one is joined even when sectorKey is
            // empty or null, which gives "sector:". Send uses the new key from then on.
            if (!string.IsNullOrEmpty(_sectorKey))
                ChatClient.Instance?.UnsubscribeAsync($"sector:{_sectorKey}");
            _sectorKey = sectorKey;
            ChatClient.Instance?.SubscribeAsync($"sector:{_sectorKey}");
        }
    }
}
