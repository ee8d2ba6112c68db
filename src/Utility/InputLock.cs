using UnityEngine;

namespace BrasaVia.Utility
{
    /// <summary>
    /// Sperrt die Spieler-Eingabe (Steuerung, Zielerfassung), z.B. während der Fraktionsauswahl.
    /// MouseSteering und TargetingSystem fragen IsLocked ab.
    /// </summary>
    public class InputLock : MonoBehaviour
    {
        public static InputLock Instance { get; private set; }

        /// <summary>True, solange die Eingabe gesperrt ist.</summary>
        public bool IsLocked { get; private set; }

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

        public void Lock()
        {
            IsLocked = true;
            Debug.Log("[InputLock] Eingabe gesperrt.");
        }

        public void Unlock()
        {
            IsLocked = false;
            Debug.Log("[InputLock] Eingabe freigegeben.");
        }
    }
}
