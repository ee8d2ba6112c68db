namespace BrasaVia.Enemys
{
    /// <summary>
    /// Feind-Stufe für XP/Loot-Kalkulationen.
    /// </summary>
    public enum EnemyTier
    {
        Normal
    }
}
