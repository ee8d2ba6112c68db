/*
 * Fires projectiles for an enemy from a list of weapon slots, each driven by an AmmunitionData
 * asset. A caller passes a world direction to FireWeapon. Each enabled slot that has a prefab
 * checks its own cooldown, and FireSlot then spawns a Projectile and initialises it with scaled
 * damage and the player target mask. The muzzle comes from the slot's own muzzles first, then from
 * EnemyAI.weaponMounts, then from the enemy's transform. Until Start has run, _ai is null, so
 * damage is not scaled and the target mask may still be empty.
 */
using System;
using UnityEngine;
using BrasaVia.Enemys;

namespace BrasaVia.Weapons
{
    /// <summary>
    /// Waffensystem für Gegner-Flugzeuge.
    ///
    /// Feuer-Punkte: muzzles[] des Slots, sonst weaponMounts[] aus EnemyAI, sonst transform.
    ///
    /// WICHTIG: Jeder Slot braucht ein AmmunitionData-Asset mit projectilePrefab!
    /// Ohne feuert der Slot nicht.
    /// </summary>
    [RequireComponent(typeof(EnemyAI))]
    public class EnemyWeapon : MonoBehaviour
    {
        [Serializable]
        public class WeaponSlot
        {
            [Tooltip("Munitions-Asset aus dem Data-Ordner (enthält Prefab, Schaden, Speed, Sounds usw.)")]
            public AmmunitionData ammo;
            /// <summary>
            /// Runtime-only state kept per slot. NonSerialized keeps it out of the asset, so it
            /// starts at 0 each session. NextFireTime is the earliest Time.time for the next shot,
            /// and MuzzleIndex is the round-robin counter that ResolveMuzzle uses.
            /// </summary>
            [NonSerialized] public float NextFireTime;
            [NonSerialized] public int MuzzleIndex;
            [Tooltip("Slot aktiv / deaktiviert")]
            public bool enabled = true;
            [Tooltip("Feuer-Punkte. Leer = weaponMounts[] aus EnemyAI oder transform.")]
            public Transform[] muzzles = Array.Empty<Transform>();
        }

        [Header("Waffen-Slots")]
        [SerializeField]
        private WeaponSlot[] slots = { new WeaponSlot() };

        // ── Aktive Ziel-Ebene ─────────────────────────────────────

        [Header("Target-Layer")]
        [Tooltip("Layer den Projektile treffen sollen. Leer = automatisch 'Player'-Layer.")]
        [SerializeField]
        private LayerMask playerTargetMask;

        private EnemyAI _ai;

        // ── Unity Callbacks ──────────────────────────────────

        private void Start()
        {
            _ai = GetComponent<EnemyAI>();

            // A mask value of 0 means no layer was chosen in the inspector, so the Player layer is
            // looked up by name. If that layer doesn't exist, the mask stays 0 and only a warning
            // is logged.
            if (playerTargetMask.value == 0)
            {
                playerTargetMask = LayerMask.GetMask("Player");
                if (playerTargetMask.value == 0)
                {
                    Debug.LogWarning("[EnemyWeapon] Layer 'Player' nicht gefunden – playerTargetMask ist leer!");
                }
            }

            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i].ammo == null)
                {
                    Debug.LogWarning($"[EnemyWeapon] {gameObject.name} Slot[{i}]: keine AmmunitionData zugewiesen!");
                }
                else if (slots[i].ammo?.projectilePrefab == null)
                {
                    Debug.LogWarning($"[EnemyWeapon] {gameObject.name} Slot[{i}]: AmmunitionData '{slots[i].ammo?.name}' hat kein projectilePrefab!");
                }
            }

            Debug.Log($"[EnemyWeapon] {gameObject.name}: {EnabledSlotCount()} aktive Waffen-Slots bereit.");
        }

        // ── Feuerlogik ────────────────────────────────────────

        /// <summary>
        /// Feuert alle aktiven Slots.
        /// <paramref name="direction"/> = Mündungsrichtung (weltweit, normalisiert).
        /// Schaden wird mit <c>config.damageModifier</c> der EnemyAI skaliert.
        /// </summary>
        public void FireWeapon(Vector3 direction)
        {
            // Read once per call. It falls back to 1 when there is no EnemyAI or no config, which
            // leaves damage unscaled.
            float damageScale = _ai?.config?.damageModifier ?? 1f;

            foreach (var slot in slots)
            {
                if (!slot.enabled || slot.ammo == null)
                {
                    continue;
                }
                if (slot.ammo.projectilePrefab == null)
                {
                    continue;
                }
                // fireRate is the number of seconds between shots. A value of 0 or less turns the
                // cooldown off, so the slot fires on every call. Example: with fireRate 0.5, a
                // shot at Time.time 10 blocks the slot until 10.5.
                if (slot.ammo.fireRate > 0f && Time.time < slot.NextFireTime)
                {
                    continue;
                }
                slot.NextFireTime = Time.time + slot.ammo.fireRate;

                FireSlot(slot, direction, damageScale);
            }
        }

        private void FireSlot(WeaponSlot slot, Vector3 direction, float damageScale)
        {
            Transform muzzle = ResolveMuzzle(slot);
            // Only damage is scaled. For example, base damage 10 with a scale of 1.5 gives 15.
            // Speed is taken from the ammo unchanged.
            float dmg = slot.ammo.damage * damageScale;

            GameObject proj = Instantiate(
                slot.ammo.projectilePrefab,
                muzzle.position,
                Quaternion.LookRotation(direction));

            Projectile projScript = proj.GetComponent<Projectile>();
            if (projScript != null)
            {
                projScript.Initialize(dmg, slot.ammo.projectileSpeed, playerTargetMask, direction);
            }
            else
            {
                Debug.LogWarning($"[EnemyWeapon] AmmunitionData '{slot.ammo.name}': projectilePrefab hat keine Projectile-Komponente!");
            }
        }

        /// <summary>
        /// Ermittelt den Mündungspunkt: muzzles[] des Slots → weaponMounts[] aus EnemyAI → transform.
        /// </summary>
        private Transform ResolveMuzzle(WeaponSlot slot)
        {
            if (slot.muzzles.Length > 0)
            {
                // Cycles through the slot's own muzzles. With three muzzles, successive shots use
                // indices 0, 1, 2, 0 and so on.
                Transform m = slot.muzzles[slot.MuzzleIndex % slot.muzzles.Length];
                slot.MuzzleIndex++;
                return m;
            }

            Transform[] mounts = _ai?.weaponMounts;
            if (mounts != null && mounts.Length > 0)
            {
                // Mounts are shared, so each slot picks one by its position in slots instead of
                // rotating. With two mounts, slot 0 and slot 2 both fire from mount 0, and slot 1
                // fires from mount 1.
                int idx = Array.IndexOf(slots, slot);
                return mounts[idx % mounts.Length];
            }

            return transform;
        }

        // ── Helpers ───────────────────────────────────────────

        public int EnabledSlotCount()
        {
            int count = 0;
            foreach (var slot in slots)
            {
                if (slot.enabled)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
