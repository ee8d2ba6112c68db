/*
 * Auto-fires two weapon slots, primary and secondary, whenever the TargetingSystem reports a
 * combat target. Each Update regenerates shared energy, counts down each slot's fire and burst
 * cooldowns, and passes every enabled slot to TryAutoFire. TryAutoFire checks cooldowns, range,
 * aim angle and the burst limit, then pays with energy or ammo before FireProjectile spawns the
 * shot, sound and muzzle flash. When there is no valid target, the burst counters reset. Start
 * resolves the TargetingSystem and fills the ammo counts; the public properties expose energy,
 * ammo and cooldown state.
 */
using System;
using UnityEngine;

namespace BrasaVia.Weapons
{
    public class WeaponSystem : MonoBehaviour
    {
        [Header("Weapon Slots")]
        [SerializeField]
        private WeaponSlot primaryWeapon;
        [SerializeField]
        private WeaponSlot secondaryWeapon;

        [Header("Energy Settings")]
        [SerializeField]
        private float maxEnergy = 100f;
        [SerializeField]
        private float energyRegenRate = 20f;

        [Header("Target Settings")]
        [SerializeField]
        private LayerMask projectileTargetMask;

        [Serializable]
        public class WeaponSlot
        {
            public AmmunitionData ammo;
            public Transform[] muzzles;
            /// <summary>
            /// Slots start disabled unless the inspector or SetPrimaryEnabled/SetSecondaryEnabled
            /// turns them on. Update never offers a disabled slot to TryAutoFire.
            /// </summary>
            public bool enabled = false;

            /// <summary>
            /// Runtime state that is hidden in the inspector but still serialized. fireCooldown and
            /// burstCooldownTimer count down in Update, Start sets currentAmmo from
            /// ammo.startAmount, and burstShotsFired counts the shots in the current burst.
            /// </summary>
            [HideInInspector] public int currentMuzzleIndex = 0;
            [HideInInspector] public float fireCooldown = 0f;
            [HideInInspector] public int currentAmmo = 0;
            [HideInInspector] public int burstShotsFired = 0;
            [HideInInspector] public float burstCooldownTimer = 0f;
        }

        private TargetingSystem _targeting;
        private FreeAimController _freeAim;
        private float _currentEnergy;

        private void Start()
        {
            _targeting = TargetingSystem.Instance;

            // Fallback: Find TargetingSystem in scene if Singleton instance is null
            if (_targeting == null)
            {
                // The scene-wide search runs only when the singleton instance isn't set.
                _targeting = FindFirstObjectByType<TargetingSystem>();
            }

            if (_targeting == null)
            {
                Debug.LogError("[WeaponSystem] TargetingSystem.Instance nicht gefunden!");
                Debug.LogError("[WeaponSystem] Vermutlich fehlt PersistentGameUI in der Scene oder wurde nicht geladen.");
                Debug.LogError("[WeaponSystem] LÖSUNG: Starte das Spiel aus Boot.unity, nicht direkt aus dieser Scene!");
            }

            _freeAim = GetComponent<FreeAimController>();
            // Energy starts full. Ammo is set only for slots that have an AmmunitionData; other
            // slots keep currentAmmo at 0.
            _currentEnergy = maxEnergy;

            if (primaryWeapon?.ammo != null)
            {
                primaryWeapon.currentAmmo = primaryWeapon.ammo.startAmount;
                Debug.Log($"PRIMARY Weapon: {primaryWeapon.ammo.name} - BurstCount: {primaryWeapon.ammo.burstCount}, FireRate: {primaryWeapon.ammo.fireRate}, Enabled: {primaryWeapon.enabled}");
            }

            if (secondaryWeapon?.ammo != null)
            {
                secondaryWeapon.currentAmmo = secondaryWeapon.ammo.startAmount;
                Debug.Log($"SECONDARY Weapon: {secondaryWeapon.ammo.name} - BurstCount: {secondaryWeapon.ammo.burstCount}, FireRate: {secondaryWeapon.ammo.fireRate}, Enabled: {secondaryWeapon.enabled}");
            }
        }

        private void Update()
        {
            if (_currentEnergy < maxEnergy)
            {
                // Mathf.Min caps regeneration at maxEnergy. For example, 95 + 20 × 0.5 s = 105,
                // which is capped to 100.
                _currentEnergy = Mathf.Min(_currentEnergy + energyRegenRate * Time.deltaTime, maxEnergy);
            }

            if (primaryWeapon != null)
            {
                // Cooldowns only count down while they are positive, so they can end slightly
                // below zero. TryAutoFire treats any value of 0 or less as ready.
                if (primaryWeapon.fireCooldown > 0f)
                {
                    primaryWeapon.fireCooldown -= Time.deltaTime;
                }

                if (primaryWeapon.burstCooldownTimer > 0f)
                {
                    primaryWeapon.burstCooldownTimer -= Time.deltaTime;
                }
            }

            if (secondaryWeapon != null)
            {
                if (secondaryWeapon.fireCooldown > 0f)
                {
                    secondaryWeapon.fireCooldown -= Time.deltaTime;
                }

                if (secondaryWeapon.burstCooldownTimer > 0f)
                {
                    secondaryWeapon.burstCooldownTimer -= Time.deltaTime;
                }
            }

            // TryAutoFire calls _targeting without a null check, so it must only be reached
            // through this branch.
            if (_targeting != null && _targeting.HasTarget && _targeting.IsCombatTarget())
            {
                if (primaryWeapon != null && primaryWeapon.enabled)
                {
                    // Energy-type ammo draws from the shared energy pool. Any other type draws
                    // from the slot's own currentAmmo count.
                    bool useEnergy = primaryWeapon.ammo?.type == AmmunitionType.Energy;
                    TryAutoFire(primaryWeapon, useEnergy);
                }

                if (secondaryWeapon != null && secondaryWeapon.enabled)
                {
                    bool useEnergy = secondaryWeapon.ammo?.type == AmmunitionType.Energy;
                    TryAutoFire(secondaryWeapon, useEnergy);
                }
            }
            else
            {
                // Drop any pending bursts when there's no valid target, otherwise
                // the slot can resume mid-burst on a random frame.
                if (primaryWeapon != null)
                {
                    primaryWeapon.burstShotsFired = 0;
                }
                if (secondaryWeapon != null)
                {
                    secondaryWeapon.burstShotsFired = 0;
                }
            }
        }

        private void TryAutoFire(WeaponSlot slot, bool useEnergy)
        {
            if (slot?.ammo == null)
            {
                return;
            }

            if (slot.fireCooldown > 0f)
            {
                return;
            }

            if (slot.burstCooldownTimer > 0f)
            {
                return;
            }

            // Both limits come from the ammo asset. The target must be within maxRange and within
            // maxFireAngle, as measured by the TargetingSystem.
            if (_targeting.GetTargetDistance() > slot.ammo.maxRange)
            {
                return;
            }

            if (!_targeting.IsTargetInAngle(slot.ammo.maxFireAngle))
            {
                return;
            }

            // A full burst is detected on the next ready call after its last shot. With burstCount
            // 3, shots 1 to 3 fire; the fourth call starts burstCooldown and resets the counter
            // without firing. A burstCount of 0 means no burst limit, so only fireRate applies.
            if (slot.ammo.burstCount > 0 && slot.burstShotsFired >= slot.ammo.burstCount)
            {
                string slotName = slot == primaryWeapon ? "PRIMARY" : "SECONDARY";
                Debug.Log($"[{slotName}] Burst Complete! {slot.burstShotsFired} shots fired. Cooldown: {slot.ammo.burstCooldown}s");
                slot.burstCooldownTimer = slot.ammo.burstCooldown;
                slot.burstShotsFired = 0;
                return;
            }

            if (useEnergy)
            {
                // The energy cost is half the ammo's damage; for example, damage 20 costs 10
                // energy. If there isn't enough energy, the shot is skipped and nothing is paid.
                float energyCost = slot.ammo.damage * 0.5f;
                if (_currentEnergy < energyCost)
                {
                    return;
                }
                _currentEnergy -= energyCost;
            }
            else
            {
                if (slot.currentAmmo <= 0)
                {
                    return;
                }
                slot.currentAmmo--;
            }

            FireProjectile(slot);
            slot.burstShotsFired++;
        }

        private void FireProjectile(WeaponSlot slot)
        {
            if (slot.muzzles == null || slot.muzzles.Length == 0)
            {
                return;
            }

            string slotName = slot == primaryWeapon ? "PRIMARY" : "SECONDARY";
            Debug.Log($"[{slotName}] Fire! Burst: {slot.burstShotsFired}/{slot.ammo.burstCount}, FireRate: {slot.ammo.fireRate}, Enabled: {slot.enabled}");
            // fireRate works as the number of seconds between shots. Update counts this cooldown
            // down.
            slot.fireCooldown = slot.ammo.fireRate;

            Transform muzzle = slot.muzzles[slot.currentMuzzleIndex];
            // Muzzles alternate round-robin; two muzzles give 0, 1, 0, 1 and so on.
            slot.currentMuzzleIndex = (slot.currentMuzzleIndex + 1) % slot.muzzles.Length;

            if (slot.ammo.projectilePrefab != null)
            {
                GameObject proj = Instantiate(slot.ammo.projectilePrefab, muzzle.position, muzzle.rotation);
                Projectile projScript = proj.GetComponent<Projectile>();
                if (projScript != null)
                {
                    // Aim order: first the free-aim point at maxRange if free aim is active, then
                    // a lead position predicted from the target and the projectile speed,
                    // otherwise the muzzle's forward axis.
                    Vector3 dir = muzzle.forward;
                    if (_freeAim != null && _freeAim.IsActive)
                    {
                        dir = (_freeAim.GetAimWorldPoint(slot.ammo.maxRange) - muzzle.position).normalized;
                    }
                    else if (_targeting.CurrentTarget != null)
                    {
                        dir = (_targeting.GetPredictedTargetPosition(muzzle.position, slot.ammo.projectileSpeed) - muzzle.position).normalized;
                    }
                    // Damage is passed straight from the ammo asset without scaling. Only layers
                    // in projectileTargetMask are hit.
                    projScript.Initialize(slot.ammo.damage, slot.ammo.projectileSpeed, projectileTargetMask, dir);
                }
            }

            if (slot.ammo.fireSound != null)
            {
                // A temporary object at the muzzle plays the shot as fully 3D sound with a random
                // pitch within pitchRange. It is destroyed once the clip length has passed.
                GameObject soundObj = new GameObject("WeaponSound");
                soundObj.transform.position = muzzle.position;
                AudioSource audio = soundObj.AddComponent<AudioSource>();
                audio.clip = slot.ammo.fireSound;
                audio.volume = slot.ammo.soundVolume;
                audio.pitch = UnityEngine.Random.Range(slot.ammo.pitchRange.x, slot.ammo.pitchRange.y);
                audio.spatialBlend = 1f;
                audio.Play();
                Destroy(soundObj, slot.ammo.fireSound.length);
            }

            if (slot.ammo.muzzleFlashPrefab != null)
            {
                // The flash is parented to the muzzle so it moves with it, and it is removed after
                // 0.2 seconds.
                GameObject flash = Instantiate(slot.ammo.muzzleFlashPrefab, muzzle.position, muzzle.rotation, muzzle);
                Destroy(flash, 0.2f);
            }
        }

        public Transform CurrentTarget { get { return _targeting?.CurrentTarget; } }
        public bool HasTarget { get { return _targeting?.HasTarget ?? false; } }
        public float CurrentEnergy { get { return _currentEnergy; } }
        public float MaxEnergy { get { return maxEnergy; } }
        /// <summary>
        /// A fraction of maxEnergy; for example, 50 of 100 gives 0.5.
        /// </summary>
        public float EnergyPercent { get { return _currentEnergy / maxEnergy; } }
        /// <summary>
        /// A missing slot or ammo asset returns 0 or false instead of throwing.
        /// </summary>
        public int PrimaryAmmo { get { return primaryWeapon?.currentAmmo ?? 0; } }
        public int PrimaryMaxAmmo { get { return primaryWeapon?.ammo?.maxCapacity ?? 0; } }
        public float PrimaryCooldown { get { return primaryWeapon?.fireCooldown ?? 0f; } }
        public bool PrimaryEnabled { get { return primaryWeapon?.enabled ?? false; } }
        public int SecondaryAmmo { get { return secondaryWeapon?.currentAmmo ?? 0; } }
        public int SecondaryMaxAmmo { get { return secondaryWeapon?.ammo?.maxCapacity ?? 0; } }
        public float SecondaryCooldown { get { return secondaryWeapon?.fireCooldown ?? 0f; } }
        public bool SecondaryEnabled { get { return secondaryWeapon?.enabled ?? false; } }

        /// <summary>
        /// Changes only whether Update offers the slot to TryAutoFire. Cooldowns, ammo and burst
        /// count keep their values.
        /// </summary>
        public void SetPrimaryEnabled(bool enabled)
        {
            primaryWeapon.enabled = enabled;
        }

        public void SetSecondaryEnabled(bool enabled)
        {
            secondaryWeapon.enabled = enabled;
        }
    }
}
