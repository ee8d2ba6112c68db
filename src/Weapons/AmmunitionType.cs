namespace BrasaVia.Weapons
{
    /// <summary>
    /// Art der Munition: Kinetic verbraucht Munitionsvorrat, Energy verbraucht Schiffsenergie.
    /// </summary>
    public enum AmmunitionType
    {
        Kinetic,
        Energy
    }
}
