using System;
using UnityEngine;
using BrasaVia.Managers;
using BrasaVia.Weapons;

namespace BrasaVia.Enemys
{
    /// <summary>
    /// Gegner-KI: feuert mit ihrer EnemyWeapon auf den Spieler, sobald er innerhalb von
    /// config.attackRange ist.
    /// Lebenspunkte: über die Health-Komponente, falls vorhanden (Projectile trifft dann Health),
    /// sonst über maxHealth dieser Komponente.
    /// Bei 0 Lebenspunkten: OnDied, Kill im StatTracker, Objekt wird zerstört.
    /// </summary>
    public class EnemyAI : MonoBehaviour
    {
        [Header("Verhalten")]
        [Tooltip("AI-Konfiguration (Reichweiten, Schaden-Multiplikator, ...)")]
        public AIBehaviorConfig config;

        [Header("Waffen")]
        [Tooltip("Feuer-Punkte für EnemyWeapon-Slots ohne eigene Mündungen")]
        public Transform[] weaponMounts = Array.Empty<Transform>();

        [Header("Hülle")]
        [Tooltip("Lebenspunkte, wenn keine Health-Komponente am Gegner ist")]
        public float maxHealth = 100f;

        /// <summary>Wird einmal beim Tod ausgelöst (vor dem Zerstören).</summary>
        public event Action<EnemyAI> OnDied;

        private float       _currentHealth;
        private EnemyWeapon _weapon;
        private Transform   _player;
        private bool        _dead;

        private void Start()
        {
            _currentHealth = maxHealth;
            _weapon = GetComponent<EnemyWeapon>();
            var health = GetComponent<Health>();
            if (health != null)
                health.OnHealthChanged += OnHealthChanged;
        }

        private void Update()
        {
            if (_dead || config == null || _weapon == null) return;

            if (_player == null)
            {
                GameObject playerGo = GameObject.FindWithTag("Player");
                if (playerGo == null) return;
                _player = playerGo.transform;
            }

            // Angriff nur innerhalb der Angriffsreichweite
            Vector3 toPlayer = _player.position - transform.position;
            if (toPlayer.magnitude > config.attackRange) return;

            _weapon.FireWeapon(toPlayer.normalized);
        }

        /// <summary>
        /// Schaden (vom Projectile, wenn der Gegner keine Health-Komponente hat).
        /// </summary>
        public void TakeDamage(float amount)
        {
            _currentHealth -= amount;
            if (_currentHealth <= 0f) Die();
        }

        private void OnHealthChanged(float percent)
        {
            if (percent <= 0f) Die();
        }

        private void Die()
        {
            if (_dead) return;
            _dead = true;

            Debug.Log($"[EnemyAI] {gameObject.name} zerstört.");
            OnDied?.Invoke(this);
            StatTracker.Instance?.OnKill();
            Destroy(gameObject);
        }
    }
}
