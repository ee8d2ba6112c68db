namespace BrasaVia.Core
{
    /// <summary>
    /// Art eines anvisierbaren Ziels (Targetable) für die UI-Darstellung.
    /// </summary>
    public enum TargetType
    {
        NPC,
        Station,
        Asteroid
    }
}
