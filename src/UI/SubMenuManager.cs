using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BrasaVia.UI
{
    /// <summary>
    /// Eintrag eines dynamischen Submenus (am MenuButton im Inspector gepflegt):
    /// Beschriftung des SubBar-Buttons und das Panel, das er öffnet.
    /// </summary>
    [Serializable]
    public class SubMenuItem
    {
        [Tooltip("Text des SubBar-Buttons")]
        public string label;

        [Tooltip("Panel das bei Klick angezeigt wird")]
        public GameObject panel;
    }

    /// <summary>
    /// Erzeugt die SubBar des Full-Screen-Menüs dynamisch:
    /// ein Button pro SubMenuItem, Klick zeigt das Panel dieses Items (nur eines sichtbar).
    /// </summary>
    public class SubMenuManager : MonoBehaviour
    {
        [Header("SubBar")]
        [Tooltip("Container der SubBar (wird ein-/ausgeblendet, Buttons landen hier)")]
        public Transform subBarContainer;

        [Tooltip("Prefab für einen SubBar-Button (Button + TMP_Text als Child)")]
        public GameObject subButtonPrefab;

        private readonly List<GameObject> _buttons = new List<GameObject>();
        private SubMenuItem[] _items = new SubMenuItem[0];

        /// <summary>
        /// Füllt die SubBar mit den Items des Buttons (alte Buttons werden entfernt).
        /// </summary>
        public void PopulateSubBar(SubMenuItem[] items, MenuButton owner)
        {
            ClearSubBar();
            _items = items;

            if (subButtonPrefab == null || subBarContainer == null)
            {
                Debug.LogError("[SubMenuManager] subButtonPrefab oder subBarContainer nicht zugewiesen!");
                return;
            }

            foreach (var item in items)
            {
                var go = Instantiate(subButtonPrefab, subBarContainer);
                // SubBar ist beim Befüllen noch ausgeblendet → inaktive Kinder mitsuchen
                var txt = go.GetComponentInChildren<TMP_Text>(true);
                if (txt != null) txt.text = item.label;

                // Lokale Kopie für die Closure
                var captured = item;
                go.GetComponent<Button>()?.onClick.AddListener(() => ShowItemPanel(captured));
                _buttons.Add(go);
            }

            Debug.Log($"[SubMenuManager] SubBar für {owner?.buttonType} mit {items.Length} Items gefüllt.");
        }

        /// <summary>
        /// Blendet die SubBar ein/aus.
        /// </summary>
        public void SetSubBarVisible(bool visible)
        {
            if (subBarContainer != null)
                subBarContainer.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Entfernt alle SubBar-Buttons und versteckt die Panels der bisherigen Items.
        /// </summary>
        public void ClearSubBar()
        {
            foreach (var go in _buttons)
                if (go != null) Destroy(go);
            _buttons.Clear();

            foreach (var item in _items)
                if (item?.panel != null) item.panel.SetActive(false);
            _items = new SubMenuItem[0];
        }

        /// <summary>
        /// Zeigt nur das Panel dieses Items.
        /// </summary>
        private void ShowItemPanel(SubMenuItem item)
        {
            foreach (var other in _items)
                if (other?.panel != null) other.panel.SetActive(other == item);
        }
    }
}
