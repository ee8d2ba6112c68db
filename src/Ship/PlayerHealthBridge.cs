using UnityEngine;
using BrasaVia.Core;
using BrasaVia.Weapons;

namespace BrasaVia.Ship
{
    /// <summary>
    /// Verbindet die Health-Komponente des Spielerschiffs mit GameSession.CurrentHP/MaxHP.
    /// Treffer am Schiff landen in der Session (→ HealthShieldBar), Änderungen an der Session
    /// (z.B. nach dem Laden vom Server) landen im Schiff.
    /// Wird vom PlayerSpawner zusammen mit Health auf das Schiff gesetzt.
    /// </summary>
    public class PlayerHealthBridge : MonoBehaviour
    {
        private Health _health;

        private void Start()
        {
            _health = GetComponent<Health>();
            _health.OnHealthChanged += OnHealthChanged;

            // Werte aus der Session übernehmen, sonst die Werte des Schiffs in die Session schreiben
            var session = GameSession.Instance;
            if (session != null && session.MaxHP > 0f)
                _health.SetHealth(session.CurrentHP, session.MaxHP);
            else
                WriteToSession();
        }

        private void Update()
        {
            var session = GameSession.Instance;
            if (session == null || session.MaxHP <= 0f) return;

            // Session wurde von außen geändert (Laden, Reparatur) → ins Schiff übernehmen
            if (session.CurrentHP != _health.CurrentHealth || session.MaxHP != _health.MaxHealth)
                _health.SetHealth(session.CurrentHP, session.MaxHP);
        }

        private void OnHealthChanged(float percent)
        {
            WriteToSession();
        }

        private void WriteToSession()
        {
            var session = GameSession.Instance;
            if (session == null) return;

            session.CurrentHP = _health.CurrentHealth;
            session.MaxHP     = _health.MaxHealth;
        }
    }
}
