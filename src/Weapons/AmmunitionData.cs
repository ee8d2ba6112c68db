/*
 * Holds one ammunition's settings as a ScriptableObject asset made from the Create menu. Every
 * weapon that references the same asset shares these values. The class has no logic of its own and
 * only carries data.
 */
using UnityEngine;

namespace BrasaVia.Weapons
{
    /// <summary>
    /// Munitions-Asset: Projektil, Schaden, Feuerrate, Burst, Reichweite und Sounds.
    /// Wird von WeaponSystem (Spieler) und EnemyWeapon (Gegner) gelesen.
    /// </summary>
    [CreateAssetMenu(fileName = "NewAmmunition", menuName = "BrasaVia/Ammunition Data", order = 20)]
    public class AmmunitionData : ScriptableObject
    {
        [Header("Typ")]
        [Tooltip("Kinetic = Munitionsvorrat, Energy = verbraucht Schiffsenergie (Schaden × 0.5)")]
        public AmmunitionType type = AmmunitionType.Kinetic;

        [Header("Projektil")]
        [Tooltip("Projektil-Prefab mit Projectile-Komponente")]
        public GameObject projectilePrefab;
        [Tooltip("Schaden pro Treffer")]
        public float damage = 10f;
        [Tooltip("Fluggeschwindigkeit (Einheiten/Sekunde)")]
        public float projectileSpeed = 200f;

        /// <summary>
        /// With the default of 0.2 seconds between shots, a weapon fires at most five shots per
        /// second.
        /// </summary>
        [Header("Feuer")]
        [Tooltip("Sekunden zwischen zwei Schüssen")]
        public float fireRate = 0.2f;
        [Tooltip("Schüsse pro Burst (0 = Dauerfeuer)")]
        public int burstCount = 0;
        [Tooltip("Pause nach einem Burst in Sekunden")]
        public float burstCooldown = 1f;
        [Tooltip("Maximale Reichweite")]
        public float maxRange = 300f;
        [Tooltip("Maximaler Winkel zwischen Schiffsnase und Ziel (Grad)")]
        public float maxFireAngle = 30f;

        /// <summary>
        /// Both defaults are 100, so a newly created asset starts with a full supply.
        /// </summary>
        [Header("Vorrat")]
        [Tooltip("Munition beim Start")]
        public int startAmount = 100;
        [Tooltip("Maximale Munition")]
        public int maxCapacity = 100;

        [Header("Effekte")]
        [Tooltip("Mündungsfeuer-Prefab (optional)")]
        public GameObject muzzleFlashPrefab;
        [Tooltip("Schuss-Sound (optional)")]
        public AudioClip fireSound;
        /// <summary>
        /// Range only limits the inspector slider; a value assigned from code is not clamped to
        /// 0..1.
        /// </summary>
        [Range(0f, 1f)]
        public float soundVolume = 1f;
        /// <summary>
        /// The default 0.95..1.05 lets the pitch vary by up to five percent above or below normal.
        /// </summary>
        [Tooltip("Zufällige Tonhöhe zwischen x und y")]
        public Vector2 pitchRange = new Vector2(0.95f, 1.05f);
    }
}
