// Ersatz für die vier Spielserver (Backend, Master, Chat, Zone): startet sie auf 127.0.0.1,
// für Läufe (Program) und für Tests im selben Prozess auf freien Ports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace StandIn.Servers
{
    public sealed class StandInServers : IDisposable
    {
        readonly List<WebApplication> _apps = new List<WebApplication>();
        readonly Backend _backend;
        readonly ChatServer _chat;
        readonly ZoneServer _zone;

        /// <summary>Werte für PlayerPrefs sc_auth_url / sc_master_url / sc_chat_url / sc_zone_url.</summary>
        public string AuthUrl { get; }
        public string MasterUrl { get; }
        public string ChatUrl { get; }
        public string ZoneUrl { get; }

        /// <summary>Rohe Bodies aller angenommenen Saves, Feedbacks und Bug Reports, in Reihenfolge.</summary>
        public IReadOnlyList<string> Saves => _backend.Saves;
        public IReadOnlyList<string> Feedback => _backend.Feedback;
        public IReadOnlyList<string> BugReports => _backend.BugReports;

        StandInServers(int authPort, int masterPort, int chatPort, int zonePort, string seedFile)
        {
            var seed = JsonNode.Parse(File.ReadAllText(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            _backend = new Backend(seed);
            _zone = new ZoneServer(seed["zones"].AsArray(), zonePort);
            _chat = new ChatServer(_backend.User);

            AuthUrl = "http://127.0.0.1:" + Web(authPort, _backend.Map);
            MasterUrl = "http://127.0.0.1:" + Web(masterPort,
                app => app.MapGet("/status", () => Results.Text(_zone.StatusJson(), "application/json")));
            ChatUrl = "ws://127.0.0.1:" + Web(chatPort, _chat.Map) + "/ws";
            ZoneUrl = "tcp://127.0.0.1:" + _zone.Port;
        }

        /// <summary>Startet alle vier; Port 0 = ein freier Port.</summary>
        public static StandInServers Start(int authPort = 0, int masterPort = 0, int chatPort = 0, int zonePort = 0, string seedFile = null)
        {
            StandInServers servers = null;
            WithoutContext(() => { servers = new StandInServers(authPort, masterPort, chatPort, zonePort, seedFile); WarmUp(servers); });
            return servers;
        }

        // Der erste Aufruf im Prozess kostet JIT-Zeit (0,2-0,8 s); einmal vorab, damit Spielcode, der in
        // Frames auf Antworten wartet, sie nicht sieht.
        static bool _warm;
        static void WarmUp(StandInServers s)
        {
            if (_warm) return;
            _warm = true;
            using var http = new System.Net.Http.HttpClient();
            var req = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, s.AuthUrl + "/api/missions/active");
            req.Headers.TryAddWithoutValidation("Authorization", "Bearer -");
            http.SendAsync(req).GetAwaiter().GetResult();
            http.PostAsync(s.AuthUrl + "/api/feedback", new System.Net.Http.StringContent("")).GetAwaiter().GetResult();
            http.GetStringAsync(s.MasterUrl + "/status").GetAwaiter().GetResult();
            using var ws = new System.Net.WebSockets.ClientWebSocket();
            try { ws.ConnectAsync(new Uri(s.ChatUrl + "?token=-"), default).GetAwaiter().GetResult(); } catch (Exception) { } // 401
        }

        // Die Server laufen auf dem Thread-Pool, nie im SynchronizationContext des Aufrufers (die Engine
        // pumpt ihren nur in Frames; ein blockierendes Warten darauf hinge).
        static void WithoutContext(Action act)
        {
            var saved = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try { act(); }
            finally { System.Threading.SynchronizationContext.SetSynchronizationContext(saved); }
        }

        /// <summary>Zone (null = alle) nicht mehr bedienen: Master meldet sie offline, neue Joins scheitern;
        /// dropConnections trennt verbundene Clients.</summary>
        public void StopZone(string zoneId = null, bool dropConnections = true) => _zone.Stop(zoneId, dropConnections);
        /// <summary>Zone bleibt verbunden und online, sendet aber keine WorldStates mehr.</summary>
        public void SilenceZone(string zoneId = null) => _zone.Silence(zoneId);
        /// <summary>Zone wieder normal bedienen (online, WorldStates).</summary>
        public void StartZone(string zoneId = null) => _zone.Resume(zoneId);
        /// <summary>Zone-Id, in der ein Sektor liegt.</summary>
        public string ZoneFor(string sectorKey) => _zone.ZoneFor(sectorKey);
        /// <summary>Bricht alle Chat-Verbindungen ab (wie ein Serverausfall).</summary>
        public void DropChat() => _chat.DropAll();

        int Web(int port, Action<WebApplication> map)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            var app = builder.Build();
            map(app);
            System.Threading.Tasks.Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            _apps.Add(app);
            return new Uri(app.Urls.First()).Port;
        }

        public void Dispose() => WithoutContext(() =>
        {
            _chat.DropAll();
            _zone.Dispose();
            foreach (var app in _apps)
            {
                System.Threading.Tasks.Task.Run(() => app.StopAsync(new System.Threading.CancellationTokenSource(1000).Token)).GetAwaiter().GetResult();
                ((IDisposable)app).Dispose();
            }
        });
    }

    static class Program
    {
        // Aufruf: Servers [authPort masterPort chatPort zonePort [seed.json]] — läuft bis Ctrl+C / kill.
        static void Main(string[] args)
        {
            int Port(int i, int fallback) => args.Length > i ? int.Parse(args[i]) : fallback;
            using var servers = StandInServers.Start(Port(0, 5080), Port(1, 5081), Port(2, 5082), Port(3, 5083),
                args.Length > 4 ? args[4] : null);
            Console.WriteLine("sc_auth_url=" + servers.AuthUrl);
            Console.WriteLine("sc_master_url=" + servers.MasterUrl);
            Console.WriteLine("sc_chat_url=" + servers.ChatUrl);
            Console.WriteLine("sc_zone_url=" + servers.ZoneUrl);
            var quit = new System.Threading.ManualResetEventSlim();
            using var term = System.Runtime.InteropServices.PosixSignalRegistration.Create(
                System.Runtime.InteropServices.PosixSignal.SIGTERM, ctx => { ctx.Cancel = true; quit.Set(); });
            using var interrupt = System.Runtime.InteropServices.PosixSignalRegistration.Create(
                System.Runtime.InteropServices.PosixSignal.SIGINT, ctx => { ctx.Cancel = true; quit.Set(); });
            quit.Wait();
        }
    }
}
