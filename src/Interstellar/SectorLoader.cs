using System.Collections;
using System.Threading.Tasks;
using BrasaVia.Core;
using BrasaVia.Network;
using UnityEngine;

namespace BrasaVia.Interstellar
{
    /// <summary>
    /// Baut einen Sektor nach dem Szenen-Load auf und führt die Zustände
    /// SpawningObjects → InitializingSystems → Ready → Playing durch.
    /// Verbindet dabei den ZoneClient mit dem aktuellen Sektor.
    ///
    /// Wird von SceneLoadHelper getriggert (einmal pro Szenen-Load im LoadingSector-State).
    /// </summary>
    public class SectorLoader : MonoBehaviour
    {
        public static SectorLoader Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>Startet den Sektor-Aufbau für GameSession.CurrentSectorKey.</summary>
        public void TriggerSectorLoad()
        {
            StartCoroutine(LoadSectorRoutine());
        }

        private IEnumerator LoadSectorRoutine()
        {
            var gsm = GameStateManager.Instance;
            string sectorKey = GameSession.Instance?.CurrentSectorKey;
            // Der geladene Sektor ist der, den Saves ab jetzt nennen.
            if (!string.IsNullOrEmpty(sectorKey)) GameSession.Instance.SpawnSectorId = sectorKey;

            // 1. Szenen-Objekte spawnen (PlayerSpawner.Start läuft im nächsten Frame)
            gsm?.TransitionTo(GameStateManager.GameState.SpawningObjects, $"Sektor '{sectorKey}'");
            yield return null;

            // 2. Systeme: Zone-Verbindung für den Sektor
            gsm?.TransitionTo(GameStateManager.GameState.InitializingSystems, "Zone verbinden");
            if (ZoneClient.Instance != null)
            {
                Task<bool> connectTask = ZoneClient.Instance.ConnectAsync(sectorKey);
                yield return new WaitUntil(() => connectTask.IsCompleted);
                if (!connectTask.Result)
                    Debug.LogWarning($"[SectorLoader] Zone-Verbindung für '{sectorKey}' fehlgeschlagen.");
            }

            // 3. Bereit — einen Frame anzeigen, dann spielen
            gsm?.TransitionTo(GameStateManager.GameState.Ready, "Sektor geladen");
            yield return null;
            gsm?.TransitionTo(GameStateManager.GameState.Playing, "Sektor bereit");
        }
    }
}
