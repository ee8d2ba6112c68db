namespace BrasaVia.Enemys
{
    /// <summary>
    /// Grundverhalten einer Gegner-KI.
    /// </summary>
    public enum AIPersonality
    {
    }
}
