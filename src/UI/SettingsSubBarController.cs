/*
 * Implements a tab bar in which each button shows its own panel and hides all the others, coloring
 * the chosen button active and the rest inactive. Each enable hides every panel, wires the button
 * clicks to ShowPanel and then opens the first entry. Disabling removes those click handlers
 * again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrasaVia.UI
{
    /// <summary>
    /// Steuert die Settings-SubBar: je Button ein Panel, nur das aktive Panel ist sichtbar.
    /// </summary>
    public class SettingsSubBarController : MonoBehaviour
    {
        [Serializable]
        public class SubBarEntry
        {
            [Tooltip("SubBar-Button")]
            public Button button;
            [Tooltip("Panel das angezeigt werden soll wenn dieser Button aktiv ist")]
            public GameObject panel;
        }

        [Header("Einträge (Button → Panel)")]
        public SubBarEntry[] entries = Array.Empty<SubBarEntry>();

        [Header("Button-Farben")]
        public Color activeColor = new Color(1f, 0.5f, 0f);
        public Color inactiveColor = new Color(0.2f, 0.2f, 0.2f);

        /// <summary>Aktuell sichtbarer Panel-Index (-1 wenn unbekannt).</summary>
        private int _activeIndex = -1;

        /// <summary>
        /// Every time the object is enabled, the selection resets to the first entry; the previous
        /// choice is not kept.
        /// </summary>
        private void OnEnable()
        {
            // Alle Panels ausblenden.
            foreach (var e in entries)
            {
                if (e.panel != null) e.panel.SetActive(false);
            }

            // Click-Handler anhaengen
            for (int i = 0; i < entries.Length; i++)
            {
                // The copy is needed because the lambda captures a variable. Capturing i would
                // make every button call ShowPanel(entries.Length), which the range check rejects.
                int idx = i;
                entries[i].button?.onClick.AddListener(() => ShowPanel(idx));
            }

            // Erstes Panel anzeigen (Default)
            if (entries.Length > 0)
                ShowPanel(0);
        }

        /// <summary>
        /// Pairs with AddListener in OnEnable so handlers do not pile up across enables.
        /// RemoveAllListeners leaves persistent listeners set in the inspector in place.
        /// </summary>
        private void OnDisable()
        {
            foreach (var e in entries)
            {
                e.button?.onClick.RemoveAllListeners();
            }
        }

        /// <summary>Zeigt Panel an Index, blendet alle anderen aus.</summary>
        public void ShowPanel(int index)
        {
            // An out-of-range index changes nothing, _activeIndex included.
            if (index < 0 || index >= entries.Length) return;

            for (int i = 0; i < entries.Length; i++)
            {
                var e = entries[i];
                bool isTarget = (i == index);

                if (e.panel != null) e.panel.SetActive(isTarget);
                SetButtonColor(e.button, isTarget ? activeColor : inactiveColor);
            }

            _activeIndex = index;
        }

        /// <summary>Index des aktuell sichtbaren Panels (-1 wenn unbekannt).</summary>
        public int ActiveIndex => _activeIndex;

        /// <summary>
        /// Colors only an Image on the button's own GameObject; a button without one keeps its
        /// look.
        /// </summary>
        private static void SetButtonColor(Button btn, Color color)
        {
            if (btn == null) return;
            var img = btn.GetComponent<Image>();
            if (img != null) img.color = color;
        }
    }
}
