using UnityEngine;

namespace BrasaVia.UI
{
    /// <summary>
    /// Tabs des Chat-Fensters (unten).
    /// </summary>
    public enum ChatTab
    {
        System,
        Geschwader,
        Staffel,
        Logbuch
    }

    /// <summary>
    /// Kanal, in den das Chat-Fenster sendet (Kanal-Buttons links).
    /// </summary>
    public enum SendChannel
    {
        Fleet,
        Sector,
        Open,
        Whisper
    }

    /// <summary>
    /// Eine angezeigte Chat-Zeile (Verlauf pro Tab).
    /// </summary>
    public class DisplayMsg
    {
        public string Label;
        public string SenderName;
        public string Content;
        public Color  Color;
        public bool   IsSystem;
    }
}
