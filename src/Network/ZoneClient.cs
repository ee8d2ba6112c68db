using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrasaVia.Core;
using UnityEngine;

namespace BrasaVia.Network
{
    /// <summary>
    /// TCP-Verbindung zum Zone-Server des aktuellen Sektors.
    /// Zeilenprotokoll: "JOIN &lt;sectorKey&gt;" → "ZONE &lt;zoneId&gt;", danach jede Sekunde "STATE ..." (WorldState).
    /// ConnectionMonitor hört auf OnConnected/OnDisconnected und prüft WorldStateAgeSeconds.
    /// </summary>
    public class ZoneClient : MonoBehaviour
    {
        public static ZoneClient Instance { get; private set; }

        TcpClient _tcp;
        CancellationTokenSource _cts;
        // Zeitpunkt des letzten WorldStates (UTC-Ticks); Echtzeit, da der Server in Echtzeit sendet.
        long _lastWorldStateTicks;
        readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();

        static string ZoneUrl => PlayerPrefs.GetString("sc_zone_url", "tcp://zone.example:7777");

        /// <summary>Sekunden seit dem letzten WorldState (seit dem Beitritt, solange noch keiner kam).</summary>
        public float WorldStateAgeSeconds =>
            (float)TimeSpan.FromTicks(DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastWorldStateTicks)).TotalSeconds;

        // Events
        public event Action OnConnected;
        public event Action OnDisconnected;

        // ── Lifecycle ─────────────────────────────────────────────

        void Awake()
        {
            if (Instance != null) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        void Update()
        {
            // Events auf dem Main-Thread auslösen, egal wo der Socket-Code weiterlief.
            while (_events.TryDequeue(out var raise))
                raise();
        }

        void OnDestroy()
        {
            Disconnect();
            if (Instance == this) Instance = null;
        }

        // ── Connect / Disconnect ──────────────────────────────────

        /// <summary>Tritt der Zone des Sektors bei. true, wenn die Zone ihre Zone-ID gemeldet hat.</summary>
        public async Task<bool> ConnectAsync(string sectorKey)
        {
            // Eine alte Verbindung wird ersetzt, ohne OnDisconnected auszulösen.
            Disconnect();
            var cts = new CancellationTokenSource();
            var tcp = new TcpClient();
            _cts = cts;
            _tcp = tcp;

            try
            {
                var uri = new Uri(ZoneUrl);
                Debug.Log($"[ZoneClient] Verbinde zu {uri.Host}:{uri.Port} (Sektor {sectorKey})");
                cts.CancelAfter(TimeSpan.FromSeconds(10));
                await tcp.ConnectAsync(uri.Host, uri.Port, cts.Token);

                var stream = tcp.GetStream();
                var join = Encoding.UTF8.GetBytes("JOIN " + sectorKey + "\n");
                await stream.WriteAsync(join, 0, join.Length, cts.Token);

                var reader = new StreamReader(stream, Encoding.UTF8);
                string answer = await reader.ReadLineAsync(cts.Token);
                if (answer == null || !answer.StartsWith("ZONE "))
                    throw new IOException("Zone hat den Beitritt abgelehnt: " + (answer ?? "Verbindung geschlossen"));
                // Ab hier gilt kein Verbindungs-Timeout mehr.
                cts.CancelAfter(Timeout.InfiniteTimeSpan);

                string zoneId = answer.Substring(5).Trim();
                if (GameSession.Instance != null) GameSession.Instance.ZoneId = zoneId;
                Interlocked.Exchange(ref _lastWorldStateTicks, DateTime.UtcNow.Ticks);
                Debug.Log($"[ZoneClient] Verbunden mit Zone '{zoneId}'.");
                _events.Enqueue(() => OnConnected?.Invoke());
                _ = ReceiveLoopAsync(reader, cts);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[ZoneClient] Verbindung fehlgeschlagen: " + e.Message);
                if (_tcp == tcp) Disconnect();
                return false;
            }
        }

        void Disconnect()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            _tcp?.Close();
            _tcp = null;
        }

        // ── Receive-Loop ──────────────────────────────────────────

        async Task ReceiveLoopAsync(StreamReader reader, CancellationTokenSource cts)
        {
            try
            {
                string line;
                while ((line = await reader.ReadLineAsync(cts.Token)) != null)
                {
                    if (line.StartsWith("STATE"))
                        Interlocked.Exchange(ref _lastWorldStateTicks, DateTime.UtcNow.Ticks);
                }
            }
            catch (Exception) { }

            // Eigenes Disconnect (oder neue Verbindung) meldet keinen Abbruch.
            if (cts.IsCancellationRequested) return;
            Debug.Log("[ZoneClient] Zone-Verbindung getrennt.");
            _events.Enqueue(() => OnDisconnected?.Invoke());
        }
    }
}
