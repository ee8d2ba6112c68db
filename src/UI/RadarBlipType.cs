namespace BrasaVia.UI
{
    /// <summary>
    /// Art eines Radar-Blips (bestimmt Farbe/Icon in RadarUI und SectorMapController).
    /// </summary>
    public enum RadarBlipType
    {
        Enemy,
        Friendly,
        Station,
        Asteroid,
        Item
    }
}
