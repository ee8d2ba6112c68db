using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaVia.Core;
using StandIn.Servers;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using State = BrasaVia.Core.GameStateManager.GameState;

namespace Tests
{
    /// Gemeinsame Grundlage der Netzwerk-Tests: frische Engine, Ersatz-Server auf freien Ports, PlayerPrefs darauf.
    public abstract class ServerTestBase : IDisposable
    {
        protected readonly StandInServers Srv;

        protected ServerTestBase()
        {
            EngineHost.Reset();
            SceneLoader.ResetLoadingFlag();     // ein Ladevorgang des vorigen Tests endet mit dessen Szene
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

        /// Läuft Frames, bis die Aufgabe fertig ist (await im Spielcode setzt auf dem Main-Thread fort).
        protected static T Run<T>(Task<T> task) { Run((Task)task); return task.Result; }
        protected static void Run(Task task) => Assert.True(EngineHost.RunUntil(() => task.IsCompleted), "Aufgabe nicht fertig");
    }

    /// Kleine Bausteine, die alle Testdateien teilen (per `using static Tests.Parts`).
    public static class Parts
    {
        internal static T Ui<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        internal static GameSession Session(string token = null)
        {
            var gs = Ui<GameSession>("GameSession");
            if (token != null) gs.Token = token;
            return gs;
        }

        /// Was die Boot-Szene hält: Session, Zustandsmaschine (im Zustand `state`), auf Wunsch der Sektor-Lader.
        internal static (GameSession, GameStateManager, List<State>) Systems(string token, State state = State.WaitingForLogin, bool sectorLoader = false)
        {
            var gs = Session(token);
            var gsm = gs.gameObject.AddComponent<GameStateManager>();
            if (sectorLoader) gs.gameObject.AddComponent<BrasaVia.Interstellar.SectorLoader>();
            gsm.TransitionTo(state, "test");
            var seen = new List<State>();
            gsm.OnStateChanged += (_, n) => seen.Add(n);
            return (gs, gsm, seen);
        }

        internal static GameObject Child(string name, GameObject parent, bool active = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }
        internal static T Child<T>(string name, GameObject parent) where T : Component => Child(name, parent).AddComponent<T>();

        /// Ein Objekt inaktiv anlegen, verkabeln (wie im Inspector), dann aktivieren: Awake sieht die Felder.
        internal static T Wired<T>(string name, Action<T> wire) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var c = go.AddComponent<T>();
            wire(c);
            go.SetActive(true);
            return c;
        }

        internal static void Tap(ButtonControl key) { key.Tap(); EngineHost.Frames(2); } // losgelassen vor dem nächsten Druck
    }
}
