// Stand-in: Unity Localization (LocalizedString, LocalizeStringEvent) ohne String-Tabellen: der Text der aktiven Sprache ist direkt gesetzt.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        /// <summary>Der Text, den die String-Tabelle für die aktive Sprache liefern würde (Formatstring, z.B. "Willkommen, {0}!").</summary>
        public string DefaultText { get; set; } = "";
        public IList<object> Arguments { get; set; }

        public string GetLocalizedString()
            => Arguments == null || Arguments.Count == 0 ? DefaultText : string.Format(DefaultText, Arguments.ToArray());
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference { get; set; } = new LocalizedString();

        /// <summary>Formatiert den String mit seinen Arguments und schreibt ihn in den Text seines GameObjects.</summary>
        public void RefreshString()
        {
            var target = GetComponent<TMP_Text>();
            if (target != null) target.text = StringReference.GetLocalizedString();
        }
    }
}
