using System;

namespace BrasaVia.Data
{
    /// <summary>
    /// Sektor-Daten vom Server
    /// </summary>
    [Serializable]
    public class SectorData
    {
        public int id;
        public string sectorKey;        // "alpha-prime", "restricted-1"
        public string displayName;      // "Alpha Prime"
        public string description;

        /// <summary>
        /// Sektor-Typ: "home_world" = nicht eroberbar, "conquerable" = PvP-Zone.
        /// Server liefert ausschliesslich diese Strings.
        /// Die Namenskonvention (player-N-home etc.) ist Vergangenheit.
        /// </summary>
        public string sectorType;
        /// <summary>
        /// Null means neutral. The owning faction may differ from homeFactionId.
        /// </summary>
        public int? controllingFaction; // null = neutral
        public int? homeFactionId;      // Heimatfraktion (0=neutral), null = eroberbar

        // Weltposition auf der Strategiekarte
        public float mapX;
        public float mapY;

        public int difficultyTier;
        public float resourceDensity;

        public bool hasStation;
        public bool hasActiveEvent;

        public int currentPlayers;
        public int maxPlayers;

        /// <summary>Skybox-Asset-Key für diesen Sektor (z.B. "skybox_alpha_prime")</summary>
        public string skyboxAsset;

        /// <summary>Convenience: true wenn Heimatwelt (nicht eroberbar).</summary>
        public bool IsHomeWorld => homeFactionId.HasValue;

        /// <summary>Convenience: true wenn eroberbar (PvP-Zone).</summary>
        public bool IsConquerable => !homeFactionId.HasValue;
    }
}
