/*
 * Builds one slot per equipped weapon from GameSession whenever the game state becomes Playing,
 * and lets the number keys 1–9 switch the matching weapon on or off. Subscribing to
 * GameStateManager.OnStateChanged is tried in both OnEnable and Start, so it still works when the
 * manager appears after OnEnable, and a flag prevents double registration. Each frame, Update
 * reads the keys, flips IsEnabled on the loadout and copies it into GameSession, then hands each
 * slot its weapon to redraw.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using BrasaVia.Core;
using BrasaVia.Weapons;
using System.Collections.Generic;

namespace BrasaVia.UI
{
    /// <summary>
    /// Zeigt alle Waffen als hexagonale Slots an.
    /// Features:
    /// - Aktivierung/Deaktivierung per 1-9 Tasten
    /// - Slot-Anzeige wird jeden Frame aktualisiert
    /// - Farben für aktive, inaktive Waffen und leere Munition
    /// </summary>
    public class WeaponSlotsUI : MonoBehaviour
    {
        [Header("UI References")]
        [Tooltip("Container für Weapon Slots (Vertical Layout Group)")]
        public Transform weaponSlotsContainer;
        
        [Tooltip("Prefab für einzelnen Weapon Slot (hexagonales Design)")]
        public GameObject weaponSlotPrefab;
        
        [Header("Visual Settings")]
        [Tooltip("Farbe für aktive Waffen (leuchtend)")]
        public Color activeColor = new Color(1f, 0.8f, 0.2f);
        
        [Tooltip("Farbe für inaktive Waffen (gedimmt)")]
        public Color inactiveColor = new Color(0.3f, 0.3f, 0.3f);
        
        [Tooltip("Farbe für leere Munition (Warnung)")]
        public Color emptyAmmoColor = new Color(0.9f, 0.2f, 0.2f);
        
        /// <summary>
        /// Slot i always displays _weapons[i]; the two lists are paired by index.
        /// </summary>
        private List<WeaponSlot> _weaponSlots = new List<WeaponSlot>();
        /// <summary>
        /// Holds the list object passed to Initialize, not a copy, so later changes to that list
        /// show up in RefreshSlots.
        /// </summary>
        private List<GameSession.WeaponLoadout> _weapons;
        /// <summary>
        /// True while the handler is registered. It guards both subscribe attempts and OnDisable.
        /// </summary>
        private bool _stateSubscribed;

        private void OnEnable()
        {
            TrySubscribeToStateManager();
        }

        private void Start()
        {
            // Zweiter Anlauf, falls der GameStateManager in OnEnable noch nicht bereit war
            TrySubscribeToStateManager();
        }

        private void OnDisable()
        {
            if (_stateSubscribed && GameStateManager.Instance != null)
            {
                // Clearing the flag lets the next OnEnable register again.
                GameStateManager.Instance.OnStateChanged -= OnGameStateChanged;
                _stateSubscribed = false;
            }
        }

        private void TrySubscribeToStateManager()
        {
            if (_stateSubscribed) return;
            GameStateManager mgr = GameStateManager.Instance;
            if (mgr == null) return;

            mgr.OnStateChanged += OnGameStateChanged;
            _stateSubscribed = true;

            // Falls wir schon in Playing sind → sofort initialisieren
            if (mgr.CurrentState == GameStateManager.GameState.Playing)
                TryInitialize();
        }

        private void OnGameStateChanged(GameStateManager.GameState _, GameStateManager.GameState next)
        {
            // Only the new state matters. Entering Playing again rebuilds all slots through
            // Initialize.
            if (next == GameStateManager.GameState.Playing)
                TryInitialize();
        }

        private void TryInitialize()
        {
            GameSession session = GameSession.Instance;
            // When the session has no weapons, nothing is built or cleared.
            if (session == null || session.EquippedWeapons == null || session.EquippedWeapons.Count == 0)
            {
                Debug.LogWarning("[WeaponSlotsUI] GameSession oder EquippedWeapons nicht verfügbar beim Playing-State.");
                return;
            }
            Initialize(session.EquippedWeapons);
        }
        
        /// <summary>
        /// Initialisiert die Waffen-Slots mit der aktuellen Ausrüstung.
        /// </summary>
        private void Initialize(List<GameSession.WeaponLoadout> weapons)
        {
            _weapons = weapons;
            
            if (weapons == null || weapons.Count == 0)
            {
                Debug.LogWarning("[WeaponSlotsUI] Keine Waffen in GameSession gefunden!");
                return;
            }
            
            // Cleanup alte Slots
            ClearSlots();
            
            // Erstelle Slot für jede Waffe
            for (int i = 0; i < weapons.Count; i++)
            {
                // The loop index becomes the slot's index, which is the key number minus one.
                CreateWeaponSlot(weapons[i], i);
            }
            
            Debug.Log($"[WeaponSlotsUI] {weapons.Count} Waffen-Slots initialisiert.");
        }
        
        /// <summary>
        /// Erstellt einen einzelnen Weapon-Slot in der UI.
        /// </summary>
        private void CreateWeaponSlot(GameSession.WeaponLoadout weapon, int index)
        {
            // The same check applies to every weapon, so either all weapons get a slot or none do,
            // which keeps the index pairing with _weapons intact.
            if (weaponSlotPrefab == null || weaponSlotsContainer == null)
            {
                Debug.LogError("[WeaponSlotsUI] Prefab oder Container nicht zugewiesen!");
                return;
            }
            
            // Created as a child of the container so that its layout group positions the slot.
            GameObject slotGO = Instantiate(weaponSlotPrefab, weaponSlotsContainer);
            WeaponSlot slot = slotGO.GetComponent<WeaponSlot>();
            
            if (slot == null)
            {
                // A prefab without a WeaponSlot still works, because the component is added at
                // runtime.
                slot = slotGO.AddComponent<WeaponSlot>();
            }
            
            // Passes this component along so the slot can refer back to it.
            slot.Initialize(weapon, index, this);
            _weaponSlots.Add(slot);
        }
        
        /// <summary>
        /// Löscht alle aktuellen Weapon-Slots.
        /// </summary>
        private void ClearSlots()
        {
            foreach (WeaponSlot slot in _weaponSlots)
            {
                // Destroy takes effect at the end of the frame, but the list is emptied now, so
                // the new slots are indexed from 0.
                if (slot != null && slot.gameObject != null)
                    Destroy(slot.gameObject);
            }
            _weaponSlots.Clear();
        }
        
        /// <summary>
        /// Update - Prüft Tastatureingaben für Waffen-Aktivierung.
        /// </summary>
        private void Update()
        {
            Keyboard kb = Keyboard.current;
            // Without a keyboard device, both toggling and the slot refresh at the end are skipped
            // this frame.
            if (kb == null) return;
            
            // Waffe 1 (Taste 1)
            if (kb.digit1Key.wasPressedThisFrame)
                ToggleWeaponSlot(0);
            
            // Waffe 2 (Taste 2)
            if (kb.digit2Key.wasPressedThisFrame)
                ToggleWeaponSlot(1);
            
            // Waffe 3 (Taste 3)
            if (kb.digit3Key.wasPressedThisFrame)
                ToggleWeaponSlot(2);
            
            // Waffe 4 (Taste 4)
            if (kb.digit4Key.wasPressedThisFrame)
                ToggleWeaponSlot(3);
            
            // Waffe 5 (Taste 5)
            if (kb.digit5Key.wasPressedThisFrame)
                ToggleWeaponSlot(4);
            
            // Waffe 6 (Taste 6)
            if (kb.digit6Key.wasPressedThisFrame)
                ToggleWeaponSlot(5);
            
            // Waffe 7 (Taste 7)
            if (kb.digit7Key.wasPressedThisFrame)
                ToggleWeaponSlot(6);
            
            // Waffe 8 (Taste 8)
            if (kb.digit8Key.wasPressedThisFrame)
                ToggleWeaponSlot(7);
            
            // Waffe 9 (Taste 9)
            if (kb.digit9Key.wasPressedThisFrame)
                ToggleWeaponSlot(8);
            
            // Aktualisiere Visuals aller Slots
            RefreshSlots();
        }
        
        /// <summary>
        /// Aktualisiert die visuelle Darstellung aller Slots.
        /// </summary>
        private void RefreshSlots()
        {
            // Before the first Initialize there is nothing to draw.
            if (_weapons == null) return;
            
            for (int i = 0; i < _weaponSlots.Count; i++)
            {
                // Guards against there being more slots than weapons.
                if (i < _weapons.Count)
                {
                    _weaponSlots[i].UpdateDisplay(_weapons[i]);
                }
            }
        }
        
        /// <summary>
        /// Wechselt den Aktivierungsstatus einer Waffe.
        /// </summary>
        public void ToggleWeaponSlot(int slotIndex)
        {
            // Keys without a weapon are ignored: with three weapons, key 4 (index 3) returns here.
            if (_weapons == null || slotIndex < 0 || slotIndex >= _weapons.Count)
                return;
            
            GameSession.WeaponLoadout weapon = _weapons[slotIndex];
            weapon.IsEnabled = !weapon.IsEnabled;
            
            // Synchronisiere mit GameSession
            GameSession session = GameSession.Instance;
            if (session != null && session.EquippedWeapons != null)
            {
                // Writes the new state into the session's list at the same index.
                session.EquippedWeapons[slotIndex].IsEnabled = weapon.IsEnabled;
            }
            
            // slotIndex + 1 shows the key number the player pressed.
            Debug.Log($"[WeaponSlotsUI] Slot {slotIndex + 1}: {(weapon.IsEnabled ? "AKTIVIERT" : "DEAKTIVIERT")}");
        }
    }
}
