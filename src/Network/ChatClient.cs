/*
 * Keeps one persistent WebSocket chat connection and turns its traffic into main-thread events.
 * ConnectAsync opens the socket with the token in the query string and starts a background receive
 * loop. That loop parses text frames by regex field extraction and queues ChatMessageData, which
 * Update drains and raises as OnMessageReceived. Subscribe, unsubscribe and send actions are
 * hand-built JSON passed through one semaphore. When the loop ends it queues a disconnect marker
 * and raises OnDisconnected, unless a newer socket has replaced the one it read from.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BrasaVia.Network
{
    public class ChatClient : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; ParseIncoming routes parsed messages through it, so
        /// they are dropped while it is null.
        /// </summary>
        public static ChatClient Instance { get; private set; }

        ClientWebSocket _ws;
        CancellationTokenSource _cts;
        /// <summary>
        /// Filled by the receive loop and emptied in Update, so OnMessageReceived handlers run
        /// inside Unity's frame loop.
        /// </summary>
        readonly ConcurrentQueue<ChatMessageData> _incoming = new ConcurrentQueue<ChatMessageData>();
        readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Read from PlayerPrefs on each access, so a changed key takes effect at the next connect;
        /// the default is used when the key is unset.
        /// </summary>
        static string ChatUrl => PlayerPrefs.GetString("sc_chat_url", "wss://chat.example/ws");

        public bool IsConnected =>
            _ws != null && _ws.State == WebSocketState.Open;

        // Events
        public event System.Action<ChatMessageData> OnMessageReceived;
        public event System.Action OnConnected;
        public event System.Action OnDisconnected;

        // ── Lifecycle ─────────────────────────────────────────────

        void Awake()
        {
            // A second copy destroys itself; its OnDestroy then leaves Instance alone because it
            // is not the registered one.
            if (Instance != null) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        void Update()
        {
            while (_incoming.TryDequeue(out var msg))
                OnMessageReceived?.Invoke(msg);
        }

        void OnDestroy()
        {
            Disconnect();
            if (Instance == this) Instance = null;
        }

        // ── Connect / Disconnect ──────────────────────────────────

        public async Task ConnectAsync(string token)
        {
            // Cancels and disposes any previous socket first, so this object holds at most one
            // connection and one active receive loop.
            Disconnect();
            _cts = new CancellationTokenSource();
            _ws = new ClientWebSocket();

            try
            {
                var uri = new Uri(ChatUrl + "?token=" + Uri.EscapeDataString(token));
                Debug.Log($"[ChatClient] Verbinde zu {ChatUrl}");
                await _ws.ConnectAsync(uri, _cts.Token);
                Debug.Log("[ChatClient] Verbunden.");
                OnConnected?.Invoke();
                // Started without awaiting, so ConnectAsync returns once the handshake succeeds;
                // the loop runs until close, cancellation or an error.
                _ = ReceiveLoopAsync();
            }
            catch (Exception e)
            {
                Debug.LogError("[ChatClient] Verbindung fehlgeschlagen: " + e.Message);
                // On failure the failed socket stays in _ws, so IsConnected reports false and
                // sends are skipped until the next ConnectAsync.
                OnDisconnected?.Invoke();
            }
        }

        public void Disconnect()
        {
            // Cancelling before disposing ends a pending ReceiveAsync, and the null checks make
            // repeated calls harmless. OnDisconnected is not raised here; any running receive loop
            // raises it when it exits.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            _ws?.Dispose();
            _ws = null;
        }

        // ── Senden ────────────────────────────────────────────────

        public Task SendMessageAsync(string channel, string content)
            => SendRawAsync("send", channel, content);

        public Task SubscribeAsync(string channel)
            => SendRawAsync("subscribe", channel);

        public Task UnsubscribeAsync(string channel)
            => SendRawAsync("unsubscribe", channel);

        async Task SendRawAsync(string action, string channel, string content = "")
        {
            // Without an open socket the request is dropped silently; send errors are only logged
            // and never rethrown to the caller.
            if (!IsConnected || _cts == null) return;
            try
            {
                // Example: action send, channel global and content hi give
                // {"action":"send","channel":"global","content":"hi"}; subscribe and unsubscribe
                // send an empty content string.
                string json = "{\"action\":" + Esc(action) + ",\"channel\":" + Esc(channel) + ",\"content\":" + Esc(content) + "}";
                var bytes = Encoding.UTF8.GetBytes(json);
                // One send at a time: the socket allows a single outstanding SendAsync, and callers
                // fire subscribe and send without awaiting them.
                await _sendLock.WaitAsync();
                try { await _ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, _cts.Token); }
                finally { _sendLock.Release(); }
            }
            catch (Exception e) { Debug.LogWarning("[ChatClient] SendRaw fehler: " + e.Message); }
        }

        // ── Receive-Loop ──────────────────────────────────────────

        static string Esc(string s)
            => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"";

        async Task ReceiveLoopAsync()
        {
            // Each read fills at most 8192 bytes, and the bytes of every read are decoded and
            // parsed on their own.
            var buf = new byte[8192];
            // Die Schleife merkt sich ihren Socket: ersetzt ConnectAsync ihn, meldet sie keinen Abbruch mehr.
            var ws = _ws;
            try
            {
                while (_ws.State == WebSocketState.Open && _cts != null && !_cts.IsCancellationRequested)
                {
                    var result = await _ws.ReceiveAsync(new ArraySegment<byte>(buf), _cts.Token);
                    // A close frame from the server leaves the loop and falls through to the
                    // disconnect report below.
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        string json = Encoding.UTF8.GetString(buf, 0, result.Count);
                        ParseIncoming(json);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e) { Debug.LogWarning("[ChatClient] Receive-Schleife beendet: " + e.Message); }
            Debug.Log("[ChatClient] Getrennt.");
            // A null _ws means Disconnect ran, which is still reported; a different non-null
            // socket means a newer connection owns the events.
            if (_ws != null && _ws != ws) return;
            // The marker travels through the queue, so OnMessageReceived listeners see the drop
            // after the messages queued before it.
            _incoming.Enqueue(new ChatMessageData { IsSystemDisconnect = true });
            OnDisconnected?.Invoke();
        }

        /// <summary>
        /// Only frames whose type is message or system are queued, and any other type is ignored;
        /// an exception is logged and the frame is dropped.
        /// </summary>
        static void ParseIncoming(string json)
        {
            if (Instance == null) return;
            try
            {
                string type = GetJsonString(json, "type");
                if (type == "message")
                {
                    Instance._incoming.Enqueue(new ChatMessageData
                    {
                        Channel   = GetJsonString(json, "channel"),
                        SenderId  = GetJsonInt(json, "senderId"),
                        SenderName= GetJsonString(json, "senderName"),
                        Content   = GetJsonString(json, "content"),
                        Timestamp = GetJsonString(json, "timestamp"),
                        IsWhisper = GetJsonBool(json, "isWhisper")
                    });
                }
                else if (type == "system")
                {
                    Instance._incoming.Enqueue(new ChatMessageData
                    {
                        Channel    = "system",
                        SenderName = "System",
                        Content    = GetJsonString(json, "content"),
                        IsSystem   = true
                    });
                }
            }
            catch (Exception e) { Debug.LogWarning("[ChatClient] JSON parse fehler: " + e.Message); }
        }

        // Minimalistisches JSON-Feldextrakt ohne externe Library
        static string GetJsonString(string json, string key)
        {
            // Captures the first quoted value after the key and allows backslash escapes inside
            // it; a missing key or a non-string value yields an empty string.
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*\"((?:[^\\\\\"]|\\\\.)*)\"");
            // Escapes are resolved in one pass, so an escaped backslash followed by n stays a backslash and an n;
            // other escapes stay as written.
            return m.Success ? Regex.Replace(m.Groups[1].Value, "\\\\(.)", e => e.Groups[1].Value switch { "n" => "\n", "r" => "\r", "\"" => "\"", "\\" => "\\", _ => e.Value }) : "";
        }
        static int GetJsonInt(string json, string key)
        {
            // Example: "senderId": -42 gives -42; a quoted number, a missing key or a value beyond
            // int range gives 0.
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*(-?\\d+)");
            return m.Success && int.TryParse(m.Groups[1].Value, out var v) ? v : 0;
        }
        static bool GetJsonBool(string json, string key)
        {
            // Only an unquoted literal true gives true; false, a missing key or a quoted string
            // all give false.
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*(true|false)");
            return m.Success && m.Groups[1].Value == "true";
        }
    }

    // ── Datenstruktur für empfangene Nachrichten ──────────────────

    public class ChatMessageData
    {
        /// <summary>
        /// Strings default to empty, so consumers never see null for fields a message leaves out.
        /// </summary>
        public string Channel    { get; set; } = "";
        public int    SenderId   { get; set; }
        public string SenderName { get; set; } = "";
        public string Content    { get; set; } = "";
        public string Timestamp  { get; set; } = "";
        public bool   IsWhisper  { get; set; }
        public bool   IsSystem   { get; set; }
        /// <summary>
        /// Set only on the marker the receive loop queues when a connection ends; its other fields
        /// keep their defaults.
        /// </summary>
        public bool   IsSystemDisconnect { get; set; }
    }
}
