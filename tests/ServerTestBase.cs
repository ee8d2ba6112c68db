using System;
using System.Threading.Tasks;
using BrasaVia.Core;
using StandIn.Servers;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// Gemeinsame Grundlage der Netzwerk-Tests: frische Engine, Ersatz-Server auf freien Ports, PlayerPrefs darauf.
    public abstract class ServerTestBase : IDisposable
    {
        protected readonly StandInServers Srv;

        protected ServerTestBase()
        {
            EngineHost.Reset();
            Srv = StandInServers.Start();
            PlayerPrefs.SetString("sc_auth_url", Srv.AuthUrl);
            PlayerPrefs.SetString("sc_master_url", Srv.MasterUrl);
            PlayerPrefs.SetString("sc_chat_url", Srv.ChatUrl);
            PlayerPrefs.SetString("sc_zone_url", Srv.ZoneUrl);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Srv.Dispose();
        }

        protected static GameSession Session(string token)
        {
            var gs = new GameObject("GameSession").AddComponent<GameSession>();
            gs.Token = token;
            return gs;
        }

        /// Läuft Frames, bis die Aufgabe fertig ist (await im Spielcode setzt auf dem Main-Thread fort).
        protected static T Run<T>(Task<T> task) { Run((Task)task); return task.Result; }
        protected static void Run(Task task) => Assert.True(EngineHost.RunUntil(() => task.IsCompleted), "Aufgabe nicht fertig");
    }
}
