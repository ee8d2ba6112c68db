// Ersatz für den Chat-Server (sc_chat_url, WebSocket ".../ws?token="). Rahmen wie ChatClient:
//   Client: {"action":"subscribe"|"unsubscribe"|"send","channel":"…","content":"…"}
//   Server: {"type":"message","channel","senderId","senderName","timestamp","isWhisper","content"}
//           {"type":"system","content":"…"}
// "send" geht an alle Abonnenten des Kanals; "whisper:ID" an Nutzer ID (Kanal "whisper:<Absender>")
// und an den Absender (Kanal "whisper:sent:ID").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Servers
{
    sealed class ChatServer
    {
        sealed class Conn
        {
            public WebSocket Ws;
            public int UserId;
            public string Name;
            public HashSet<string> Channels = new HashSet<string>();
            public Channel<string> Out = Channel.CreateUnbounded<string>();
        }

        readonly Func<string, (int, string)?> _users;
        readonly List<Conn> _conns = new List<Conn>();
        int _drops;

        public ChatServer(Func<string, (int, string)?> users) => _users = users;

        public void Map(WebApplication app)
        {
            app.UseWebSockets();
            app.Map("/ws", async (HttpContext ctx) =>
            {
                var user = _users(ctx.Request.Query["token"]);
                if (!ctx.WebSockets.IsWebSocketRequest || user == null) { ctx.Response.StatusCode = user == null ? 401 : 400; return; }
                int drops = _drops;
                using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
                var c = new Conn { Ws = ws, UserId = user.Value.Item1, Name = user.Value.Item2 };
                lock (_conns)
                {
                    _conns.Add(c);
                    // Ein DropAll während des Handshakes trifft auch diese Verbindung.
                    if (drops != _drops) ws.Abort();
                }
                var writer = WriteLoop(c);
                try { await ReadLoop(c); }
                catch (Exception) { }
                lock (_conns) _conns.Remove(c);
                c.Out.Writer.TryComplete();
                await writer;
            });
        }

        public void DropAll()
        {
            lock (_conns)
            {
                _drops++;
                foreach (var c in _conns) c.Ws.Abort();
            }
        }

        async Task ReadLoop(Conn c)
        {
            var buf = new byte[8192];
            while (c.Ws.State == WebSocketState.Open)
            {
                var ms = new MemoryStream();
                WebSocketReceiveResult r;
                do
                {
                    r = await c.Ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        await c.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        return;
                    }
                    ms.Write(buf, 0, r.Count);
                } while (!r.EndOfMessage);
                Handle(c, JsonNode.Parse(Encoding.UTF8.GetString(ms.ToArray())));
            }
        }

        async Task WriteLoop(Conn c)
        {
            try
            {
                await foreach (var json in c.Out.Reader.ReadAllAsync())
                    await c.Ws.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception) { }
        }

        void Handle(Conn c, JsonNode frame)
        {
            string action = (string)frame["action"], channel = (string)frame["channel"] ?? "", content = (string)frame["content"] ?? "";
            lock (_conns)
            {
                switch (action)
                {
                    case "subscribe":
                        c.Channels.Add(channel);
                        Send(c, System($"Kanal '{channel}' betreten."));
                        break;
                    case "unsubscribe":
                        c.Channels.Remove(channel);
                        break;
                    case "send" when channel.StartsWith("whisper:"):
                        var targets = _conns.Where(t => "whisper:" + t.UserId == channel).ToList();
                        if (targets.Count == 0) { Send(c, System($"Spieler {channel.Substring(8)} ist nicht online.")); break; }
                        foreach (var t in targets) Send(t, Message(c, "whisper:" + c.UserId, content, true));
                        Send(c, Message(c, "whisper:sent:" + channel.Substring(8), content, true));
                        break;
                    case "send":
                        foreach (var t in _conns.Where(t => t.Channels.Contains(channel)))
                            Send(t, Message(c, channel, content, false));
                        break;
                }
            }
        }

        static void Send(Conn c, string json) => c.Out.Writer.TryWrite(json);

        static string System(string content)
            => new JsonObject { ["type"] = "system", ["content"] = content }.ToJsonString(Backend.Out);

        static string Message(Conn from, string channel, string content, bool whisper) => new JsonObject
        {
            ["type"] = "message", ["channel"] = channel, ["senderId"] = from.UserId, ["senderName"] = from.Name,
            ["timestamp"] = DateTime.UtcNow.ToString("o"), ["isWhisper"] = whisper, ["content"] = content
        }.ToJsonString(Backend.Out);
    }
}
