namespace BrasaVia.Core
{
    /// <summary>
    /// Build-Informationen (werden automatisch von CI/CD gesetzt)
    /// WICHTIG: Diese Datei wird bei jedem Build überschrieben!
    /// </summary>
    public static class BuildInfo
    {
        // Diese Werte werden beim Build-Prozess dynamisch gesetzt
        public const string Version = "0.6.110";
        public const string BuildNumber = "1781857633";
        public const string BuildDate = "2026-06-19 08:27:13";
        public const string GitCommit = "5aed287a";
        public const string GitBranch = "main";
        public const string UnityVersion = "6000.3.10f1";

        /// <summary>
        /// Kompakte Version für UI-Anzeige
        /// Beispiel: "v0.3.28 (Build 1713456789)"
        /// </summary>
        public static string FullVersion => $"v{Version} (Build {BuildNumber})";

        /// <summary>
        /// Detaillierte Version mit Git-Info
        /// Beispiel: "v0.3.28+1713456789 (abc123, main)"
        /// </summary>
        public static string DetailedVersion => $"v{Version}+{BuildNumber} ({GitCommit}, {GitBranch})";
    }
}
