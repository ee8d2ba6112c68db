using System;
using UnityEngine;

namespace BrasaVia.Weapons
{
    /// <summary>
    /// Lebenspunkte eines Objekts (Spielerschiff, Drohne, Station).
    /// Projectile ruft TakeDamage auf; TargetLockUI und PlayerHealthBridge hören auf OnHealthChanged.
    /// </summary>
    public class Health : MonoBehaviour
    {
        [Header("Lebenspunkte")]
        [Tooltip("Maximale Lebenspunkte")]
        public float maxHealth = 100f;

        public float CurrentHealth { get; private set; }
        public float MaxHealth     => maxHealth;

        /// <summary>
        /// Wird bei jeder Änderung mit dem neuen Anteil 0..1 (CurrentHealth / MaxHealth) ausgelöst.
        /// </summary>
        public event Action<float> OnHealthChanged;

        private void Awake()
        {
            CurrentHealth = maxHealth;
        }

        /// <summary>
        /// Zieht Schaden ab; die Lebenspunkte fallen nicht unter 0.
        /// </summary>
        public void TakeDamage(float amount)
        {
            CurrentHealth = Mathf.Max(CurrentHealth - amount, 0f);
            OnHealthChanged?.Invoke(GetPercent());
        }

        /// <summary>
        /// Setzt die Lebenspunkte direkt (z.B. aus dem Spielstand der GameSession).
        /// </summary>
        public void SetHealth(float current, float max)
        {
            maxHealth     = max;
            CurrentHealth = Mathf.Clamp(current, 0f, max);
            OnHealthChanged?.Invoke(GetPercent());
        }

        private float GetPercent()
        {
            return maxHealth > 0f ? CurrentHealth / maxHealth : 0f;
        }
    }
}
