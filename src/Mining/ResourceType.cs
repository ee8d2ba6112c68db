namespace BrasaVia.Mining
{
    /// <summary>
    /// Rohstoff eines Asteroiden. None = leerer Asteroid.
    /// Die drei Mineralien entsprechen den Zählern der GameSession (MineralsFerro/Tylonite/Void).
    /// </summary>
    public enum ResourceType
    {
        None,
        Ferro,
        Tylonite,
        Void
    }
}
