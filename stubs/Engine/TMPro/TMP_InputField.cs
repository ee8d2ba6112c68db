// Stand-in: TextMeshPro-Eingabefeld (TMP_InputField); onSubmit feuert, wenn der Host eine Eingabe abschickt.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = "";
        [field: NonSerialized] public UnityEvent<string> onSubmit { get; set; } = new UnityEvent<string>();
        public void ActivateInputField() { }
        /// <summary>Host-Aktion: der Spieler drückt Enter im Feld.</summary>
        public void Submit() { if (Usable) onSubmit.Invoke(text); }
    }
}
