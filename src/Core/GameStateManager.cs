using System;
using UnityEngine;

namespace BrasaVia.Core
{
    /// <summary>
    /// Zentrale Zustandsmaschine des Spiels (Boot → Login → Laden → Spielen).
    /// UI-Komponenten hören auf OnStateChanged (Loading-Screen, HUD, Hotbar ...).
    ///
    /// Setup: Wird beim Boot erstellt und ist DontDestroyOnLoad.
    /// </summary>
    public class GameStateManager : MonoBehaviour
    {
        public enum GameState
        {
            BootingCore,
            WaitingForLogin,
            Authenticating,
            Authenticated,
            LoadingSector,
            SpawningObjects,
            InitializingSystems,
            Ready,
            Playing,
            Docked
        }

        public static GameStateManager Instance { get; private set; }

        public GameState CurrentState { get; private set; } = GameState.BootingCore;

        /// <summary>Wird bei jedem Zustandswechsel gefeuert (alt, neu).</summary>
        public event Action<GameState, GameState> OnStateChanged;

        /// <summary>Sektor der aktuellen Sitzung.</summary>
        public string CurrentSectorKey => GameSession.Instance?.CurrentSectorKey;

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

        /// <summary>Wechselt in einen neuen Zustand und benachrichtigt alle Zuhörer.</summary>
        public void TransitionTo(GameState newState, string reason)
        {
            var oldState = CurrentState;
            CurrentState = newState;
            Debug.Log($"[GameStateManager] {oldState} → {newState} ({reason})");
            OnStateChanged?.Invoke(oldState, newState);
        }
    }
}
