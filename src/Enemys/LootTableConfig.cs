using UnityEngine;

namespace BrasaVia.Enemys
{
    /// <summary>
    /// Loot-Tabelle eines Gegners (Referenz in AIBehaviorConfig).
    /// </summary>
    [CreateAssetMenu(fileName = "NewLootTable", menuName = "BrasaVia/Loot Table Config", order = 11)]
    public class LootTableConfig : ScriptableObject
    {
    }
}
