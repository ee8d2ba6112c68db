// Ersatz für die Zone-Server (sc_zone_url, TCP). Zeilenprotokoll (UTF-8, je Zeile '\n'):
//   Client -> Zone: "JOIN <sectorKey>"
//   Zone -> Client: "ZONE <zoneId>"  (oder "ERR offline" und Trennung, wenn die Zone gestoppt ist)
//   Zone -> Client: "STATE <unixMs> <spielerInZone>" jede Sekunde (WorldState), solange nicht stumm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn.Servers
{
    sealed class ZoneServer : IDisposable
    {
        sealed class Zone
        {
            public string Id;
            public HashSet<string> Sectors;
            public bool Stopped, Silent;
            public List<TcpClient> Clients = new List<TcpClient>();
        }

        readonly List<Zone> _zones;
        readonly TcpListener _listener;
        readonly Timer _tick;

        public int Port { get; }

        public ZoneServer(JsonArray zones, int port)
        {
            _zones = zones.Select(z => new Zone
            {
                Id = (string)z["zoneId"],
                Sectors = new HashSet<string>(z["sectors"].AsArray().Select(s => (string)s))
            }).ToList();
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptLoop();
            _tick = new Timer(_ => SendWorldStates(), null, 1000, 1000);
        }

        /// <summary>Unbekannte Sektoren liegen in der ersten Zone.</summary>
        public string ZoneFor(string sectorKey) => Find(sectorKey).Id;
        Zone Find(string sectorKey) => _zones.FirstOrDefault(z => z.Sectors.Contains(sectorKey)) ?? _zones[0];

        // Kompakt, zoneId vor status — die Form, die ConnectionMonitor sucht.
        public string StatusJson()
        {
            lock (_zones)
                return "{\"zones\":[" + string.Join(",", _zones.Select(z =>
                    "{\"zoneId\":\"" + z.Id + "\",\"status\":\"" + (z.Stopped ? "offline" : "online") + "\"}")) + "]}";
        }

        public void Stop(string zoneId, bool drop) => ForZones(zoneId, z =>
        {
            z.Stopped = true;
            if (!drop) return;
            foreach (var c in z.Clients) c.Close();
            z.Clients.Clear();
        });
        public void Silence(string zoneId) => ForZones(zoneId, z => z.Silent = true);
        public void Resume(string zoneId) => ForZones(zoneId, z => z.Stopped = z.Silent = false);

        void ForZones(string zoneId, Action<Zone> act)
        {
            lock (_zones)
                foreach (var z in _zones.Where(z => zoneId == null || z.Id == zoneId)) act(z);
        }

        async Task AcceptLoop()
        {
            try
            {
                while (true) _ = Serve(await _listener.AcceptTcpClientAsync());
            }
            catch (Exception) { } // Listener gestoppt
        }

        async Task Serve(TcpClient client)
        {
            Zone zone = null;
            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                string line = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10));
                if (line == null || !line.StartsWith("JOIN ")) { client.Close(); return; }
                lock (_zones)
                {
                    zone = Find(line.Substring(5).Trim());
                    Write(client, zone.Stopped ? "ERR offline" : "ZONE " + zone.Id);
                    if (zone.Stopped) { client.Close(); return; }
                    zone.Clients.Add(client);
                }
                while (await reader.ReadLineAsync() != null) { } // bis der Client trennt
            }
            catch (Exception) { }
            lock (_zones) zone?.Clients.Remove(client);
            client.Close();
        }

        void SendWorldStates()
        {
            lock (_zones)
                foreach (var z in _zones.Where(z => !z.Silent))
                    foreach (var c in z.Clients.ToList())
                        if (!Write(c, "STATE " + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + " " + z.Clients.Count))
                            z.Clients.Remove(c);
        }

        static bool Write(TcpClient client, string line)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(line + "\n");
                client.GetStream().Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (Exception) { return false; }
        }

        public void Dispose()
        {
            _tick.Dispose();
            _listener.Stop();
            ForZones(null, z => { foreach (var c in z.Clients) c.Close(); z.Clients.Clear(); });
        }
    }
}
