using System;

namespace BrasaVia.Dialogue
{
    /// <summary>
    /// Ein Dialog-Knoten: Sprecher, Text und die Antwort des Spielers (Beschriftung des Weiter-Buttons).
    /// </summary>
    [Serializable]
    public class DialogueNode
    {
        public string speaker_name;
        public string speaker_portrait;   // Sprite-Name unter Resources/Portraits (leer = kein Portrait)
        public string text;
        public string player_response;    // leer = "Weiter"
    }
}
