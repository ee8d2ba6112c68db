/*
 * Serializable data classes for a tutorial step sequence, where each step's type string decides
 * whether content is shown as lore, a UI highlight or mission text.
 */
using System;

namespace BrasaVia.Tutorial
{
    [Serializable]
    public class TutorialStep
    {
        public int    id;
        public int    stepOrder;
        public string type       = "lore";   // "lore" | "ui_highlight" | "mission_text"
        public string content    = "";
        public string targetUI   = "";       // z.B. "health_bar" | "shield_bar" — für ui_highlight
        public string missionKey = "";       // für mission_text

        /// <summary>
        /// These checks compare the type exactly, so a value outside the three known strings makes
        /// all three flags false.
        /// </summary>
        public bool IsLore        => type == "lore";
        public bool IsUIHighlight => type == "ui_highlight";
        public bool IsMissionText => type == "mission_text";
    }

    [Serializable]
    public class TutorialStepList
    {
        public TutorialStep[] steps = Array.Empty<TutorialStep>();
    }
}
