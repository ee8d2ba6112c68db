/*
 * Builds a row of toggle slots for the ship's primary and secondary weapons and the asteroid
 * scanner, and keeps them in step with those systems. Slots are rebuilt whenever the game state
 * manager reports the Playing state, or right away on subscription if it is already Playing. Each
 * rebuild destroys the old slot objects, finds the systems if they are not assigned, instantiates
 * one prefab per available system and writes each slot's on/off flag back to its system. A click
 * or a digit key from 1 to 4 flips a slot's flag, which ApplyToSystem passes to the bound system
 * and ApplyVisual shows as colors. Every frame, RefreshSlots rewrites the ammo or status text and
 * the cooldown overlay from the systems.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using BrasaVia.Weapons;
using BrasaVia.Core;

namespace BrasaVia.UI
{
    /// <summary>
    /// Schiffs-Leiste am unteren Bildschirmrand.
    /// Zeigt alle aktiven Waffen-Slots und Geräte als quadratische Icons.
    /// Tap → Slot aktivieren/deaktivieren. Tastenkürzel 1/2/3/4 möglich.
    ///
    /// SETUP im Unity Editor:
    /// 1. Leeres GameObject "ShipHotbar" unter dem Canvas anlegen
    /// 2. RectTransform → Anchor Bottom-Center, Pivot (0.5, 0)
    /// 3. Progressiv ausbaubar: einfach NEUE Slot-Arten im AddSlot-Aufruf in BuildSlots() ergänzen
    /// </summary>
    public class ShipHotbar : MonoBehaviour
    {
        // ========== INSPEKTOR ==========
        [Header("UI-Referenzen")]
        [Tooltip("Container für Waffen-Slots (HorizontalLayoutGroup)")]
        public RectTransform weaponsContainer;

        [Tooltip("Container für Modul-Slots (HorizontalLayoutGroup)")]
        public RectTransform modulesContainer;

        [Tooltip("Quadratisches Slot-Prefab")]
        public GameObject slotPrefab;

        [Header("Farben")]
        public Color colorActive = new Color(0.2f, 0.8f, 0.2f, 1f);
        /// <summary>
        /// ApplyVisual picks these colors by isActive, but only on build and on toggle, not every
        /// frame.
        /// </summary>
        public Color colorInactive = new Color(0.25f, 0.25f, 0.25f, 1f);
        public Color colorBorderActive = new Color(0f, 1f, 0.5f, 1f);
        public Color colorBorderInactive = new Color(0.15f, 0.15f, 0.15f, 1f);

        [Header("System-Referenzen (optional, werden auto-gefunden)")]
        public WeaponSystem weaponSystem;
        /// <summary>
        /// If this is left empty, RebuildSlots looks up the first instance in the scene.
        /// </summary>
        public AsteroidScanner asteroidScanner;

        // ========== INTERN ==========
        private readonly List<HotbarSlot> _slots = new List<HotbarSlot>();
        /// <summary>
        /// Prevents a second subscription, since both OnEnable and Start try to subscribe.
        /// </summary>
        private bool _stateSubscribed;

        private enum SlotType { PrimaryWeapon, SecondaryWeapon, Scanner }

        /// <summary>
        /// Per-slot view state. The child Image and text references stay null when the prefab lacks
        /// a child with the matching name.
        /// </summary>
        private class HotbarSlot
        {
            public SlotType type;
            public GameObject go;
            public Image bg;
            public Image border;
            public Image cooldownOverlay;
            public TMP_Text keyLabel;
            public TMP_Text nameLabel;
            public TMP_Text ammoLabel;
            /// <summary>
            /// Mirrors whether the bound system is switched on; ToggleSlot flips it and passes the
            /// new value to the system.
            /// </summary>
            public bool isActive = true;
        }

        // ========== LIFECYCLE ==========
        // Abonnement sowohl in OnEnable als auch in Start versuchen, da der
        // GameStateManager beim ersten OnEnable evtl. noch nicht verfügbar ist.
        private void OnEnable() { TrySubscribeToStateManager(); }
        private void Start()     { TrySubscribeToStateManager(); }

        private void OnDisable()
        {
            // Removes only a subscription that was actually made; re-enabling subscribes again
            // through OnEnable.
            if (_stateSubscribed && GameStateManager.Instance != null)
            {
                GameStateManager.Instance.OnStateChanged -= OnGameStateChanged;
                _stateSubscribed = false;
            }
        }

        private void TrySubscribeToStateManager()
        {
            if (_stateSubscribed) return;
            var gsm = GameStateManager.Instance;
            // With no manager yet, this returns without setting the flag, so Start can try again.
            if (gsm == null) return;
            gsm.OnStateChanged += OnGameStateChanged;
            _stateSubscribed = true;
            // A manager that is already in Playing raises no change event for that state, so the
            // slots are built now.
            if (gsm.CurrentState == GameStateManager.GameState.Playing)
                RebuildSlots();
        }

        private void OnGameStateChanged(GameStateManager.GameState oldState, GameStateManager.GameState newState)
        {
            // Only entering Playing triggers a rebuild; other states leave the existing slots in
            // place.
            if (newState == GameStateManager.GameState.Playing)
                RebuildSlots();
        }

        private void RebuildSlots()
        {
            // Old slots are destroyed and the list emptied first, so rebuilds never add slots on
            // top of old ones.
            foreach (var s in _slots)
                if (s?.go != null) Destroy(s.go);
            _slots.Clear();

            if (weaponSystem == null)
                weaponSystem = FindFirstObjectByType<WeaponSystem>();
            if (asteroidScanner == null)
                asteroidScanner = FindFirstObjectByType<AsteroidScanner>();

            BuildSlots();

            // Writes each slot's starting flag, which was read from its system, back to that
            // system.
            foreach (var slot in _slots)
                ApplyToSystem(slot);
        }

        // ========== UPDATE ==========
        private void Update()
        {
            // Hotkeys run before the refresh, so a toggle this frame already shows in the labels,
            // for example the scanner switching to AUS.
            HandleHotkeys();
            RefreshSlots();
        }

        // ========== AUFBAU ==========
        private void BuildSlots()
        {
            // Without a prefab no slots are built, and the empty list makes every hotkey a no-op.
            if (slotPrefab == null) return;

            // Waffen-Slots
            if (weaponSystem != null && weaponsContainer != null)
            {
                // Starting flags come from the weapon system instead of defaulting to on.
                bool pEnabled = weaponSystem.PrimaryEnabled;
                bool sEnabled = weaponSystem.SecondaryEnabled;
                // The order of _slots decides the hotkeys: primary is index 0, secondary 1, and
                // the scanner 2, or 0 when no weapon slots were built.
                AddSlot(SlotType.PrimaryWeapon,   weaponsContainer, "1", "Primär",   pEnabled);
                AddSlot(SlotType.SecondaryWeapon, weaponsContainer, "2", "Sekundär", sEnabled);
            }

            // Geräte-Slots — NEUEN Slot hier ergänzen, dann progressiv ausbaubar
            if (modulesContainer != null && asteroidScanner != null)
            {
                AddSlot(SlotType.Scanner, modulesContainer, "3", "Scanner", asteroidScanner.enabled);
            }
        }

        private void AddSlot(SlotType type, RectTransform container, string key, string label, bool initialActive = true)
        {
            var go   = Instantiate(slotPrefab, container);
            var slot = new HotbarSlot { type = type, go = go, isActive = initialActive };

            // Children are found by exact name; a missing child leaves its field null, and every
            // later use checks for null.
            slot.bg            = go.transform.Find("BG")           ?.GetComponent<Image>();
            slot.border        = go.transform.Find("Border")       ?.GetComponent<Image>();
            slot.cooldownOverlay = go.transform.Find("CooldownOverlay")?.GetComponent<Image>();
            slot.keyLabel      = go.transform.Find("KeyLabel")     ?.GetComponent<TMP_Text>();
            slot.nameLabel     = go.transform.Find("NameLabel")    ?.GetComponent<TMP_Text>();
            slot.ammoLabel     = go.transform.Find("AmmoLabel")    ?.GetComponent<TMP_Text>();

            if (slot.keyLabel  != null) slot.keyLabel.text  = key;
            if (slot.nameLabel != null) slot.nameLabel.text = label;

            var btn = go.GetComponent<Button>();
            // Adds a Button when the prefab has none, so every slot can be clicked.
            if (btn == null) btn = go.AddComponent<Button>();
            var capturedSlot = slot;
            btn.onClick.AddListener(() => ToggleSlot(capturedSlot));

            _slots.Add(slot);
            // Colors the slot for its starting state.
            ApplyVisual(slot);
        }

        // ========== TOGGLE ==========
        private void ToggleSlot(HotbarSlot slot)
        {
            // The flag changes first, so both the system and the colors read the new value.
            slot.isActive = !slot.isActive;
            ApplyToSystem(slot);
            ApplyVisual(slot);
        }

        private void ApplyToSystem(HotbarSlot slot)
        {
            switch (slot.type)
            {
                case SlotType.PrimaryWeapon:
                    weaponSystem?.SetPrimaryEnabled(slot.isActive);
                    break;
                case SlotType.SecondaryWeapon:
                    weaponSystem?.SetSecondaryEnabled(slot.isActive);
                    break;
                case SlotType.Scanner:
                    // The scanner is switched by enabling or disabling its component.
                    if (asteroidScanner != null)
                        asteroidScanner.enabled = slot.isActive;
                    break;
            }
        }

        // ========== TASTENKÜRZEL ==========
        private void HandleHotkeys()
        {
            // With no keyboard present, hotkeys are skipped, but clicks still work.
            if (Keyboard.current == null) return;

            if (Keyboard.current.digit1Key.wasPressedThisFrame) ToggleByIndex(0);
            if (Keyboard.current.digit2Key.wasPressedThisFrame) ToggleByIndex(1);
            if (Keyboard.current.digit3Key.wasPressedThisFrame) ToggleByIndex(2);
            if (Keyboard.current.digit4Key.wasPressedThisFrame) ToggleByIndex(3);
        }

        private void ToggleByIndex(int index)
        {
            // Indices beyond the built slots are ignored, so digit 4 does nothing while at most
            // three slots exist.
            if (index < _slots.Count)
                ToggleSlot(_slots[index]);
        }

        // ========== LAUFENDE AKTUALISIERUNG ==========
        private void RefreshSlots()
        {
            foreach (var slot in _slots)
            {
                // These defaults apply when the bound system is missing: an empty label and a
                // hidden overlay.
                float cooldownFill = 0f;
                string ammoStr = "";

                switch (slot.type)
                {
                    case SlotType.PrimaryWeapon:
                        if (weaponSystem != null)
                        {
                            int max = weaponSystem.PrimaryMaxAmmo;
                            // A maximum of zero or less shows ∞; otherwise the label reads
                            // current/max, for example 7/20.
                            ammoStr = max > 0 ? $"{weaponSystem.PrimaryAmmo}/{max}" : "∞";
                            // The remaining cooldown is divided by 0.5 and clamped, so 0.25 gives
                            // half fill and 0.8 gives full fill.
                            cooldownFill = weaponSystem.PrimaryCooldown > 0f
                                ? Mathf.Clamp01(weaponSystem.PrimaryCooldown / 0.5f) : 0f;
                        }
                        break;

                    case SlotType.SecondaryWeapon:
                        if (weaponSystem != null)
                        {
                            int max = weaponSystem.SecondaryMaxAmmo;
                            ammoStr = max > 0 ? $"{weaponSystem.SecondaryAmmo}/{max}" : "∞";
                            cooldownFill = weaponSystem.SecondaryCooldown > 0f
                                ? Mathf.Clamp01(weaponSystem.SecondaryCooldown / 0.5f) : 0f;
                        }
                        break;

                    case SlotType.Scanner:
                        if (asteroidScanner != null)
                        {
                            float cd = asteroidScanner.CooldownRemaining;
                            // Shows the remaining time with one decimal, such as 2.3s, during
                            // cooldown; otherwise it shows Bereit when the slot is on and AUS when
                            // it is off.
                            ammoStr = cd > 0f ? $"{cd:F1}s" : (slot.isActive ? "Bereit" : "AUS");
                            cooldownFill = asteroidScanner.CooldownPercent;
                        }
                        break;
                }

                if (slot.ammoLabel != null)
                    slot.ammoLabel.text = ammoStr;

                if (slot.cooldownOverlay != null)
                {
                    slot.cooldownOverlay.fillAmount = cooldownFill;
                    // The overlay is shown only above a fill of 0.01 and hidden at or below it.
                    slot.cooldownOverlay.gameObject.SetActive(cooldownFill > 0.01f);
                }
            }
        }

        // ========== VISUELLES ==========
        private void ApplyVisual(HotbarSlot slot)
        {
            // Missing background or border images are skipped, and the other one is still colored.
            if (slot.bg != null)
                slot.bg.color = slot.isActive ? colorActive : colorInactive;
            if (slot.border != null)
                slot.border.color = slot.isActive ? colorBorderActive : colorBorderInactive;
        }
    }
}
