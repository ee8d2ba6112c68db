using System;
using System.Collections;
using System.Threading.Tasks;
using BrasaVia.Core;
using UnityEngine;
using UnityEngine.Networking;
using BrasaVia.UI;

namespace BrasaVia.Network
{
    /// <summary>
    /// Überwacht die Verbindungen zu Master, Zone und Chat.
    /// Bei Verlust: DisconnectPopup mit Reconnect-Versuch.
    /// </summary>
    public class ConnectionMonitor : MonoBehaviour
    {
        public static ConnectionMonitor Instance { get; private set; }

        static string MasterStatusUrl => PlayerPrefs.GetString("sc_master_url", "https://master.example") + "/status";

        [Header("Einstellungen")]
        [Tooltip("Master-Status alle N Sekunden abfragen")]
        [SerializeField] float masterPollInterval = 10f;
        [Tooltip("WorldState gilt als veraltet nach N Sekunden (Zone silent)")]
        [SerializeField] float worldStateSilenceThreshold = 8f;

        [Header("References")]
        [Tooltip("DisconnectPopup aus PersistentUI")]
        [SerializeField] DisconnectPopup disconnectPopup;

        // Interner Zustand
        bool _popupShown;
        // Zone verloren (Überwachung gestoppt) und noch nicht wieder verbunden
        bool _zoneLost;
        Coroutine _masterPollCoroutine;
        Coroutine _silenceWatchCoroutine;

        // ── Lifecycle ────────────────────────────────────────────────

        void Awake()
        {
            // Unlike ChatClient this one does not call DontDestroyOnLoad, so it lives only as long
            // as its scene keeps it.
            if (Instance != null) { Destroy(gameObject); return; }
            Instance = this;
        }

        void OnEnable()
        {
            // Subscriptions happen only if the clients exist when this is enabled; a client
            // created later is never hooked up until the next OnEnable.
            if (ZoneClient.Instance != null)
            {
                ZoneClient.Instance.OnConnected    += OnZoneConnected;
                ZoneClient.Instance.OnDisconnected += OnZoneDisconnected;
            }
            if (ChatClient.Instance != null)
                ChatClient.Instance.OnDisconnected += OnChatDisconnected;
        }

        void OnDisable()
        {
            if (ZoneClient.Instance != null)
            {
                ZoneClient.Instance.OnConnected    -= OnZoneConnected;
                ZoneClient.Instance.OnDisconnected -= OnZoneDisconnected;
            }
            if (ChatClient.Instance != null)
                ChatClient.Instance.OnDisconnected -= OnChatDisconnected;

            // Stops reconnect coroutines as well, not just the two monitoring loops.
            StopAllCoroutines();
        }

        // ── Zone-Events ───────────────────────────────────────────────

        void OnZoneConnected()
        {
            Debug.Log("[ConnectionMonitor] Zone verbunden — starte Überwachung.");
            // Clearing the flag here re-arms the popup; apart from a failed reconnect and the chat
            // reconnect click it is never reset, so only one popup shows per zone connection.
            _popupShown = false;
            _zoneLost = false;

            // Restarting both loops keeps a single instance of each even if Connected fires
            // repeatedly.
            if (_masterPollCoroutine != null) StopCoroutine(_masterPollCoroutine);
            _masterPollCoroutine = StartCoroutine(MasterPollLoop());

            if (_silenceWatchCoroutine != null) StopCoroutine(_silenceWatchCoroutine);
            _silenceWatchCoroutine = StartCoroutine(SilenceWatchLoop());
        }

        void OnZoneDisconnected()
        {
            Debug.LogWarning("[ConnectionMonitor] Zone-Disconnect erkannt (TCP-Drop).");
            StopMonitoring();
            ShowDisconnect("Verbindung zur Spielzone unterbrochen.", TryReconnectZone);
        }

        void OnChatDisconnected()
        {
            Debug.LogWarning("[ConnectionMonitor] Chat-Disconnect erkannt.");
            // A chat drop is reported only when no zone popup is already up, since ShowDisconnect
            // would ignore it anyway.
            if (!_popupShown)
                ShowDisconnect("Chat-Verbindung unterbrochen.", TryReconnectChat);
        }

        // ── Master-Polling ────────────────────────────────────────────

        IEnumerator MasterPollLoop()
        {
            while (true)
            {
                yield return new WaitForSeconds(masterPollInterval);

                string zoneId = GameSession.Instance?.ZoneId;
                // Without a zone id there is nothing to look up, so the poll is skipped but the
                // loop keeps running.
                if (string.IsNullOrEmpty(zoneId)) continue;

                // The request is disposed at the end of each loop pass, including when continue is
                // taken.
                using var req = UnityWebRequest.Get(MasterStatusUrl);
                // A 5 second timeout keeps one hung request from delaying the next poll beyond
                // interval plus five seconds.
                req.timeout = 5;
                yield return req.SendWebRequest();

                if (req.result != UnityWebRequest.Result.Success)
                {
                    // Master selbst nicht erreichbar — nicht sofort panikieren.
                    // Die Zone-TCP-Verbindung ist unser primärer Indikator.
                    continue;
                }

                string json = req.downloadHandler.text;
                if (IsZoneOfflineInResponse(json, zoneId))
                {
                    Debug.LogWarning($"[ConnectionMonitor] Zone '{zoneId}' laut Master offline.");
                    // Monitoring stops before the popup so the silence watch cannot raise a second
                    // reason for the same outage.
                    StopMonitoring();
                    ShowDisconnect("Zone-Server nicht erreichbar.\nBitte kurz warten.", TryReconnectZone);
                }
            }
        }

        // ── Silence-Watch ─────────────────────────────────────────────

        IEnumerator SilenceWatchLoop()
        {
            // Kurz warten bis WorldState-Pings eintreffen
            yield return new WaitForSeconds(5f);

            while (true)
            {
                // With a 2 second check and an 8 second threshold, silence is detected between 8
                // and about 10 seconds after the last update.
                yield return new WaitForSeconds(2f);

                var zone = ZoneClient.Instance;
                // Ends the watch if the zone client is gone; it restarts only on the next zone
                // connect.
                if (zone == null) yield break;

                float age = zone.WorldStateAgeSeconds;
                if (age > worldStateSilenceThreshold)
                {
                    Debug.LogWarning($"[ConnectionMonitor] Kein WorldState seit {age:F1}s — Zone nicht erreichbar.");
                    StopMonitoring();
                    ShowDisconnect("Verbindung zur Spielzone instabil.\nKeine Daten vom Server.", TryReconnectZone);
                }
            }
        }

        // ── Reconnect-Versuche ────────────────────────────────────────

        void TryReconnectZone()
        {
            var session = GameSession.Instance;
            if (session == null) return;

            Debug.Log("[ConnectionMonitor] Versuche Zone-Reconnect...");
            StartCoroutine(ReconnectZoneCoroutine(session.CurrentSectorKey));
            // Ein Klick bringt jede unterbrochene Verbindung zurück, auch die ohne eigenes Popup.
            if (ChatClient.Instance != null && !ChatClient.Instance.IsConnected)
                StartCoroutine(ReconnectChatCoroutine(session.Token));
        }

        IEnumerator ReconnectZoneCoroutine(string sectorKey)
        {
            var zone = ZoneClient.Instance;
            if (zone == null) yield break;

            Task<bool> task = zone.ConnectAsync(sectorKey);
            // Waits by polling each frame so the coroutine never blocks the main thread; reading
            // Result afterwards does not block.
            yield return new WaitUntil(() => task.IsCompleted);

            if (!task.Result)
            {
                Debug.LogWarning("[ConnectionMonitor] Zone-Reconnect fehlgeschlagen.");
                // The earlier popup was closed by the reconnect click, so the flag is cleared for
                // this one; passing null offers no retry button.
                _popupShown = false;
                ShowDisconnect("Reconnect fehlgeschlagen.\nBitte Spiel neu starten.", null);
            }
        }

        void TryReconnectChat()
        {
            var session = GameSession.Instance;
            if (session == null) return;

            Debug.Log("[ConnectionMonitor] Versuche Chat-Reconnect...");
            // Der Klick hat das Popup geschlossen: spätere Abbrüche zeigen wieder eines.
            _popupShown = false;
            StartCoroutine(ReconnectChatCoroutine(session.Token));
            if (_zoneLost) StartCoroutine(ReconnectZoneCoroutine(session.CurrentSectorKey));
        }

        IEnumerator ReconnectChatCoroutine(string token)
        {
            var chat = ChatClient.Instance;
            if (chat == null) yield break;

            Task task = chat.ConnectAsync(token);
            yield return new WaitUntil(() => task.IsCompleted);
        }

        // ── Popup ─────────────────────────────────────────────────────

        void ShowDisconnect(string reason, Action onReconnect)
        {
            // Only the first reason is shown until OnZoneConnected (or a failed reconnect, or the
            // chat reconnect click) clears the flag; later disconnect reports are dropped.
            if (_popupShown) return;
            _popupShown = true;

            // A missing popup reference still sets the flag, so disconnects are then suppressed
            // silently.
            disconnectPopup?.Show(reason, onReconnect);
        }

        void StopMonitoring()
        {
            // Die Überwachung endet nur, wenn die Zone verloren ist.
            _zoneLost = true;
            if (_masterPollCoroutine != null) { StopCoroutine(_masterPollCoroutine); _masterPollCoroutine = null; }
            if (_silenceWatchCoroutine != null) { StopCoroutine(_silenceWatchCoroutine); _silenceWatchCoroutine = null; }
        }

        // ── Helper ────────────────────────────────────────────────────

        static bool IsZoneOfflineInResponse(string json, string zoneId)
        {
            // Minimal-Parse ohne JsonUtility (Array-Format macht es schwer)
            string marker = "\"zoneId\":\"" + zoneId + "\"";
            // The marker needs the exact compact form "zoneId":"id" with no spaces; any other
            // formatting reads as online.
            int idx = json.IndexOf(marker, StringComparison.Ordinal);
            if (idx < 0) return false;
            // Im Umkreis von 200 Zeichen nach "status":"offline" suchen
            // The window ends at the zone's own closing brace, so a neighbouring zone's status
            // never matches; a status field placed before zoneId or further than 200 characters
            // away is missed.
            int close = json.IndexOf('}', idx);
            int end = Math.Min(idx + 200, close < 0 ? json.Length : close);
            string snippet = json.Substring(idx, end - idx);
            return snippet.Contains("\"status\":\"offline\"");
        }
    }
}
