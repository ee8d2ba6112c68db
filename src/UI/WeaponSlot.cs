using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrasaVia.Core;

namespace BrasaVia.UI
{
    /// <summary>
    /// Einzelner Waffen-Slot in WeaponSlotsUI.
    /// Zeigt Name, Taste und Munition der Waffe; Farbe nach aktiv/inaktiv/leerer Munition
    /// (Farben kommen vom Besitzer). Klick → Waffe über den Besitzer umschalten.
    ///
    /// Prefab-Kinder (per Name gesucht, fehlende werden ignoriert):
    ///   BG (Image), KeyLabel, NameLabel, AmmoLabel (TMP_Text)
    /// </summary>
    public class WeaponSlot : MonoBehaviour
    {
        private WeaponSlotsUI _owner;
        private int _index;

        private Image _bg;
        private TMP_Text _keyLabel;
        private TMP_Text _nameLabel;
        private TMP_Text _ammoLabel;

        /// <summary>
        /// Verknüpft den Slot mit Waffe, Index (Taste = Index + 1) und Besitzer.
        /// </summary>
        public void Initialize(GameSession.WeaponLoadout weapon, int index, WeaponSlotsUI owner)
        {
            _owner = owner;
            _index = index;

            _bg        = transform.Find("BG")       ?.GetComponent<Image>();
            _keyLabel  = transform.Find("KeyLabel") ?.GetComponent<TMP_Text>();
            _nameLabel = transform.Find("NameLabel")?.GetComponent<TMP_Text>();
            _ammoLabel = transform.Find("AmmoLabel")?.GetComponent<TMP_Text>();

            if (_keyLabel != null) _keyLabel.text = (index + 1).ToString();

            // Klick auf den Slot schaltet wie die Zifferntaste
            var btn = GetComponent<Button>();
            if (btn == null) btn = gameObject.AddComponent<Button>();
            btn.onClick.AddListener(() => _owner.ToggleWeaponSlot(_index));

            UpdateDisplay(weapon);
        }

        /// <summary>
        /// Aktualisiert Name, Munition und Farbe.
        /// </summary>
        public void UpdateDisplay(GameSession.WeaponLoadout weapon)
        {
            if (_nameLabel != null) _nameLabel.text = weapon.WeaponName;

            // AmmoMax 0 oder weniger = unbegrenzt (Energiewaffe)
            bool unlimited = weapon.AmmoMax <= 0;
            if (_ammoLabel != null)
                _ammoLabel.text = unlimited ? "∞" : $"{weapon.AmmoCurrent}/{weapon.AmmoMax}";

            if (_bg != null)
            {
                // Leere Munition warnt vor aktiv/inaktiv
                if (!unlimited && weapon.AmmoCurrent <= 0)
                    _bg.color = _owner.emptyAmmoColor;
                else
                    _bg.color = weapon.IsEnabled ? _owner.activeColor : _owner.inactiveColor;
            }
        }
    }
}
