namespace BrasaVia.Enemys
{
    /// <summary>
    /// Flugstil einer Gegner-KI.
    /// </summary>
    public enum MovementStyle
    {
    }
}
