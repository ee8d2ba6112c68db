/*
 * Stores per-enemy tuning values as a ScriptableObject asset, so several enemies can share one set
 * of settings made in the editor. The fields cover identity, personality and movement, perception
 * radii, combat multipliers, patrol settings and an optional loot table. The class has no methods;
 * it holds only what the inspector sets.
 */
using UnityEngine;

namespace BrasaVia.Enemys
{
    /// <summary>
    /// The asset appears under the BrasaVia submenu of Unity's Create menu, with NewAIBehavior as
    /// the default file name. The order value sets its position within that menu.
    /// </summary>
    [CreateAssetMenu(fileName = "NewAIBehavior", menuName = "BrasaVia/AI Behavior Config", order = 10)]
    public class AIBehaviorConfig : ScriptableObject
    {
        [Header("Identifikation")]
        [Tooltip("Anzeigename für Editor und Debug-Logs")]
        public string displayName = "Unknown Enemy";
        [Tooltip("Feind-Typ für XP/Loot-Kalkulationen")]
        public EnemyTier tier = EnemyTier.Normal;

        [Header("Persönlichkeit")]
        public AIPersonality personality;
        public MovementStyle movementStyle;
        [Tooltip("HP-Prozent (0–1) ab dem der Feind flieht (0 = flieht nie)")]
        [Range(0f, 1f)]
        public float fleeAtHpPercent;
        [Tooltip("Ruft Verstärkung wenn angegriffen (callsForHelp=true)")]
        public bool callsForHelp;

        [Header("Wahrnehmung")]
        [Tooltip("Radius in dem der Spieler erkannt wird")]
        public float detectionRange = 300f;
        [Tooltip("Radius bis zu dem der Feind angreift (muss ≤ detectionRange)")]
        public float attackRange = 150f;
        [Tooltip("Radius bis zu dem der Feind verfolgt bevor er aufgibt")]
        public float chaseAbandonRange = 600f;
        [Tooltip("Radius für Hilferuf (nur wenn callsForHelp=true)")]
        public float helpCallRadius = 400f;

        [Header("Kampf")]
        [Tooltip("Feuerrate-Multiplikator (1.0 = normal, 2.0 = doppelt so schnell)")]
        public float fireRateModifier = 1f;
        [Tooltip("Schaden-Multiplikator")]
        public float damageModifier = 1f;
        [Tooltip("Bewegungsgeschwindigkeit-Multiplikator")]
        public float speedModifier = 1f;

        [Header("Patrouille")]
        [Tooltip("Radius um den Spawn-Punkt für Patrouillen-Wegpunkte")]
        public float patrolRadius = 200f;
        [Tooltip("Wartezeit (Sekunden) an jedem Wegpunkt")]
        public float patrolWaitTime = 2f;

        [Header("Loot")]
        [Tooltip("Loot-Tabelle nach dem Tod (optional)")]
        public LootTableConfig lootTable;
    }
}
