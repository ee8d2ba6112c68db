/*
 * Builds combat scenes from bare GameObjects and checks target locking and its UI, the player's
 * WeaponSystem, Projectile hit detection and lifetime, and enemy AI fire and death. Each test
 * starts from EngineHost.Reset. Body gives every object a name, tag, layer and sphere collider.
 * Ammo, Armed, Drone and Enemy add the components under test, setting private fields through
 * SetSerialized. Ammo with speed 0 leaves projectiles where they spawn, so Shots can count fired
 * rounds and their positions. The expectations take 60 frames as one second of game time, so 70
 * frames are about 1.17 s.
 */
using BrasaVia.Core;
using BrasaVia.Enemys;
using BrasaVia.Managers;
using BrasaVia.Ship;
using BrasaVia.UI;
using BrasaVia.Utility;
using BrasaVia.Weapons;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Zielerfassung (Job 20), Waffen und Projektile (Job 21), Gegner-KI (Job 22).
    public class CombatTests
    {
        public CombatTests() => EngineHost.Reset();

        internal static GameObject Body(string name, string tag, int layer, Vector3 pos)
        {
            // The player ship goes on layer 6, and enemies go on layer 7, the layer named 'Enemy'
            // in the projectile masks.
            var go = new GameObject(name) { tag = tag, layer = layer };
            go.transform.position = pos;
            // A radius of 2 gives each body a collider that projectiles can hit.
            go.AddComponent<SphereCollider>().radius = 2f;
            return go;
        }

        static AmmunitionData Ammo(float damage, float speed, float fireRate, AmmunitionType type = AmmunitionType.Kinetic)
        {
            var a = ScriptableObject.CreateInstance<AmmunitionData>();
            // The prefab carries a Projectile, which is what Shots lists after firing.
            a.projectilePrefab = EngineHost.CreatePrefab("Bolt");
            a.projectilePrefab.AddComponent<Projectile>();
            (a.damage, a.projectileSpeed, a.fireRate, a.type) = (damage, speed, fireRate, type);
            return a;
        }

        // Spielerschiff im Ursprung, Nase +Z; der Primär-Slot feuert aus der Schiffsmitte auf den Enemy-Layer.
        static WeaponSystem Armed(AmmunitionData ammo, bool enabled = true)
        {
            var ship = Body("PlayerShip", "Player", 6, Vector3.zero);
            ship.AddComponent<MouseSteering>();
            var ws = ship.AddComponent<WeaponSystem>();
            // The only muzzle is the ship's own transform, so shots start at the origin and their
            // position shows the fire direction.
            ws.SetSerialized("primaryWeapon", new WeaponSystem.WeaponSlot { ammo = ammo, muzzles = new[] { ship.transform }, enabled = enabled });
            ws.SetSerialized("projectileTargetMask", (LayerMask)LayerMask.GetMask("Enemy"));
            return ws;
        }

        static (GameObject, Health) Drone(Vector3 pos)
        {
            var go = Body("Drone", "Enemy", 7, pos);
            go.AddComponent<Targetable>();
            var hp = go.AddComponent<Health>();
            go.AddComponent<EnemyAI>();
            return (go, hp);
        }

        static EnemyAI Enemy(Vector3 pos, params EnemyWeapon.WeaponSlot[] slots)
        {
            var ai = Body("Enemy", "Enemy", 7, pos).AddComponent<EnemyAI>();
            ai.config = ScriptableObject.CreateInstance<AIBehaviorConfig>(); // attackRange 150
            ai.gameObject.AddComponent<EnemyWeapon>().SetSerialized("slots", slots);
            return ai;
        }

        static TargetingSystem Targeting() => new GameObject("TargetingSystem").AddComponent<TargetingSystem>();
        static Projectile[] Shots() => Object.FindObjectsByType<Projectile>(FindObjectsSortMode.None);

        // ── Job 20 ────────────────────────────────────────────

        [Fact]
        public void Tab_LocksNearestTargetable_PanelAndRingFollow_EscapeAndDeathClearBoth()
        {
            new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            new GameObject("PlayerShip").AddComponent<MouseSteering>();
            Ui<PersistentUIManager>("PersistentUI"); // legt TargetingSystem und TargetBracket an
            var targeting = TargetingSystem.Instance;
            var ui = Ui<TargetLockUI>("TargetLock");
            ui.targetPanel = new GameObject("Panel");
            (ui.targetNameText, ui.targetHealthText, ui.distanceText) = (Ui<TextMeshProUGUI>("N"), Ui<TextMeshProUGUI>("H"), Ui<TextMeshProUGUI>("D"));
            var (drone, hp) = Drone(new Vector3(0, 0, 50));
            var station = new GameObject("Station");
            station.transform.position = new Vector3(0, 0, 200);
            station.AddComponent<Targetable>().targetType = TargetType.Station;
            var inputLock = Ui<InputLock>("InputLock");
            // With the input lock held, Tab must neither lock a target nor show the panel.
            inputLock.Lock();
            Tap(Keyboard.current.tabKey); // gesperrt: ignoriert
            Assert.False(targeting.HasTarget || ui.targetPanel.activeSelf);
            inputLock.Unlock();

            Color Ring() => GameObject.Find("ActiveTargetRing").GetComponent<LineRenderer>().material.GetColor("_Color");
            // The drone at 50 is nearer than the station at 200, so the first Tab locks it. Its
            // health reads current/max and the distance reads in metres.
            Tap(Keyboard.current.tabKey);
            Assert.Same(drone.transform, targeting.CurrentTarget);
            Assert.Equal(("Drone", "100/100", "50m"), (ui.targetNameText.text, ui.targetHealthText.text, ui.distanceText.text));
            Assert.True(ui.targetPanel.activeSelf && Ring().r > 1f); // feindlich: roter Ring

            // A second Tab moves to the station, whose health text stays empty.
            Tap(Keyboard.current.tabKey);
            Assert.Equal(("Station", ""), (ui.targetNameText.text, ui.targetHealthText.text));
            Assert.True(Ring().g > 1f && !targeting.IsCombatTarget()); // neutral: grün, kein Kampfziel

            Tap(Keyboard.current.escapeKey);
            // Escape must clear the lock, hide the panel and remove the ActiveTargetRing object.
            Assert.False(targeting.HasTarget || ui.targetPanel.activeSelf || GameObject.Find("ActiveTargetRing") != null);

            Tap(Keyboard.current.tabKey);
            hp.TakeDamage(40f);
            Assert.Equal("60/100", ui.targetHealthText.text);
            // 40 and then 60 damage bring the drone from 100 to 0. Two frames allow its removal,
            // after which the lock, panel and ring must all be gone.
            hp.TakeDamage(60f); // Drohne stirbt
            EngineHost.Frames(2);
            Assert.False(targeting.HasTarget || ui.targetPanel.activeSelf || GameObject.Find("ActiveTargetRing") != null);
        }

        // ── Job 21 ────────────────────────────────────────────

        [Fact]
        public void WeaponSystem_AutoFiresAtLockedEnemy_ProjectilesLowerItsHealth()
        {
            // The TargetingSystem lets Tab lock the drone later. Until then, ten frames must spawn
            // no projectile.
            Targeting();
            var ammo = Ammo(10f, 600f, 0.2f);
            // With 3 rounds at 10 damage each, 90 frames are enough to fire and land all of them:
            // ammo drops to 0 and health goes 100 − 3 × 10 = 70.
            ammo.startAmount = 3;
            var ws = Armed(ammo);
            var (drone, hp) = Drone(new Vector3(0, 0, 100));
            EngineHost.Frames(10);
            Assert.Empty(Shots()); // ohne Ziel kein Feuer

            Keyboard.current.tabKey.Tap();
            EngineHost.Frames(90);

            Assert.Same(drone.transform, ws.CurrentTarget);
            Assert.Equal((0, 70f, 0), (ws.PrimaryAmmo, hp.CurrentHealth, Shots().Length)); // Projektile nach dem Treffer zerstört
        }

        [Fact]
        public void Burst_FiresBurstCountShots_ThenPausesForBurstCooldown()
        {
            var ammo = Ammo(1f, 0f, 0.1f); // Geschwindigkeit 0: Projektile bleiben liegen und lassen sich zählen
            (ammo.burstCount, ammo.burstCooldown) = (3, 0.5f);
            Armed(ammo);
            var (drone, _) = Drone(new Vector3(0, 0, 100));
            Targeting().SetTarget(drone.transform);

            // 45 frames are 0.75 s, enough for one burst of three at 0.1 s spacing but not for the
            // second burst. The next 45 frames add that burst, for 6.
            EngineHost.Frames(45);
            Assert.Equal(3, Shots().Length);
            EngineHost.Frames(45);
            Assert.Equal(6, Shots().Length);
        }

        [Fact]
        public void EnergyWeapon_CostsHalfTheDamageInEnergy_NotAmmo_AndStopsWhenEmpty()
        {
            // A 0.01 s fire rate lets the weapon fire as fast as frames allow, so 30 frames drain
            // the energy. No further shot may follow.
            var ws = Armed(Ammo(40f, 0f, 0.01f, AmmunitionType.Energy));
            var (drone, _) = Drone(new Vector3(0, 0, 100));
            Targeting().SetTarget(drone.transform);

            EngineHost.Frames(30);

            Assert.Equal((5, 100), (Shots().Length, ws.PrimaryAmmo)); // 100 Energie / 20 pro Schuss, Munition unberührt
            // The remaining energy must be below one shot's cost.
            Assert.True(ws.CurrentEnergy < 20f);
        }

        [Theory]
        [InlineData(0f, 100f, 1)]   // vor der Nase, in Reichweite
        [InlineData(0f, 400f, 0)]   // außer Reichweite (300)
        [InlineData(100f, 10f, 0)]  // außerhalb des Feuerwinkels (30°)
        public void OutOfRangeOrAngle_NoShot_NoAmmoSpent(float x, float z, int shots)
        {
            // A 10 s fire rate allows one shot within the three frames, so PrimaryAmmo falls from
            // 100 by exactly the shot count. For example, (100, 10) lies about 84° off the nose,
            // outside the cone.
            var ws = Armed(Ammo(1f, 0f, 10f));
            var (drone, _) = Drone(new Vector3(x, 0, z));
            Targeting().SetTarget(drone.transform);
            EngineHost.Frames(3);
            Assert.Equal((shots, 100 - shots), (Shots().Length, ws.PrimaryAmmo));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Aim_LeadsAMovingTarget_OrFollowsTheCameraWhileFreeAimHeld(bool freeAim)
        {
            // The slot starts disabled, so the drone's motion can build up over ten frames before
            // the first shot. Speed 300 over the 150 distance gives the 0.5 s flight time used for
            // the lead.
            var ws = Armed(Ammo(1f, 300f, 10f), enabled: false);
            if (freeAim)
            {
                var cam = new GameObject("Camera").AddComponent<FollowCamera>();
                cam.transform.position = new Vector3(0, 30, 0);
                ws.gameObject.AddComponent<FreeAimController>().followCamera = cam;
                // Holding left Alt with a FreeAimController present switches aiming to the camera,
                // which sits 30 above the ship.
                Keyboard.current[Key.LeftAlt].Press();
            }
            var (drone, _) = Drone(new Vector3(0, 0, 150));
            Targeting().SetTarget(drone.transform);
            for (int i = 0; i < 10; i++) // Ziel fliegt mit 30/s nach +X
            {
                // 0.5 per frame at 60 frames per second is 30 per second, and after ten frames the
                // drone is at x = 5.
                drone.transform.position += new Vector3(0.5f, 0, 0);
                EngineHost.Frame();
            }

            ws.SetPrimaryEnabled(true);
            EngineHost.Frames(3);

            // The single shot started at the origin, so its normalised position is its flight
            // direction.
            Vector3 dir = Assert.Single(Shots()).transform.position.normalized;
            // Vorhalt: Flugzeit 150/300 = 0.5 s → 15 vor dem Ziel bei x = 5; Free Aim: Punkt 300 voraus, 30 höher
            Vector3 expected = freeAim ? new Vector3(0, 30, 300).normalized : new Vector3(20, 0, 150).normalized;
            Assert.True((expected - dir).magnitude < 0.01f, $"{dir} statt {expected}");
        }

        [Theory]
        [InlineData(7, 90f)]  // Enemy-Layer in der Maske: getroffen, obwohl nur 0.2 dick und 100 pro Frame
        [InlineData(8, 100f)] // Asteroid-Layer: fliegt durch
        public void Projectile_RaycastsEachFramesPath_HitsOnlyMaskLayers_ElseExpiresAfter5s(int layer, float health)
        {
            var wall = new GameObject("Wall") { layer = layer };
            wall.transform.position = new Vector3(0, 0, 50);
            wall.AddComponent<BoxCollider>().size = new Vector3(10, 10, 0.2f);
            var hp = wall.AddComponent<Health>();
            new GameObject("Bolt").AddComponent<Projectile>().Initialize(10f, 6000f, LayerMask.GetMask("Enemy"), Vector3.forward);

            EngineHost.Frames(2);
            // On the Enemy layer the bolt deals 10 and is destroyed. On layer 8 it passes through,
            // and the next 300 frames, about 5 s, must outlast its lifetime.
            Assert.Equal((health, layer == 7 ? 0 : 1), (hp.CurrentHealth, Shots().Length));
            EngineHost.Frames(300);
            Assert.Empty(Shots());
        }

        // ── Job 22 ────────────────────────────────────────────

        [Fact]
        public void EnemyAI_FiresAtPlayerInAttackRange_DamageScaled_HitShowsInHealthShieldBar()
        {
            // The session HP starts at 200/200. The asserts expect a hit on the player's Health to
            // reach the session through PlayerHealthBridge and then the bar's text.
            var gs = new GameObject("Session").AddComponent<GameSession>();
            (gs.CurrentHP, gs.MaxHP) = (200f, 200f);
            var player = Body("PlayerShip", "Player", 6, Vector3.zero);
            var hp = player.AddComponent<Health>();
            player.AddComponent<PlayerHealthBridge>();
            var bar = Ui<HealthShieldBar>("HUD");
            bar.healthText = Ui<TextMeshProUGUI>("HP");
            // The 10 s fire rate gives one shot in 60 frames. 10 damage × 1.5 = 15, so 200 − 15 =
            // 185.
            var ai = Enemy(new Vector3(0, 0, 100), new EnemyWeapon.WeaponSlot { ammo = Ammo(10f, 600f, 10f) });
            ai.config.damageModifier = 1.5f;

            EngineHost.Frames(60);

            Assert.Equal((185f, 185f), (hp.CurrentHealth, gs.CurrentHP));
            Assert.Equal("185 / 200", bar.healthText.text);
        }

        [Fact]
        public void EnemyWeapon_OnlyInAttackRange_SlotsKeepOwnCooldowns_MuzzlesTakeTurns_MountAsFallback()
        {
            // The player starts at 200, outside the 150 attack range, so the first frames must
            // stay silent.
            var player = Body("PlayerShip", "Player", 6, new Vector3(0, 0, 200));
            var muzzles = new[] { new GameObject("M1").transform, new GameObject("M2").transform };
            muzzles[0].position = new Vector3(-1, 0, 0);
            muzzles[1].position = new Vector3(1, 0, 0);
            var ai = Enemy(Vector3.zero,
                new EnemyWeapon.WeaponSlot { ammo = Ammo(1f, 0f, 0.5f), muzzles = muzzles },
                new EnemyWeapon.WeaponSlot { ammo = Ammo(1f, 0f, 1f) });
            var mount = new GameObject("Mount").transform;
            mount.position = new Vector3(0, 5, 0);
            ai.weaponMounts = new[] { mount };

            EngineHost.Frames(10);
            Assert.Empty(Shots()); // 200 > attackRange 150

            player.transform.position = new Vector3(0, 0, 100);
            EngineHost.Frames(70); // ~1.17 s: Slot 1 bei 0 / 0.5 / 1.0, Slot 2 bei 0 / 1.0

            int At(Transform t) => System.Array.FindAll(Shots(), p => p.transform.position == t.position).Length;
            // Slot 1 fires three times and alternates muzzles M1, M2, M1, giving 2 and 1. Slot 2
            // fires twice from the mount.
            Assert.Equal((2, 1, 2), (At(muzzles[0]), At(muzzles[1]), At(mount)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EnemyDeath_ByProjectile_ViaHealthOrOwnHull_RaisesOnDiedOnce_CountsKill_Destroys(bool withHealth)
        {
            var stats = Ui<StatTracker>("StatTracker");
            var ai = Enemy(new Vector3(0, 0, 50));
            // maxHealth 15 against 10-damage bolts means the second bolt kills, whether the damage
            // lands on the added Health or on the AI's own value. OnDied must still fire only
            // once.
            ai.maxHealth = 15f;
            if (withHealth) ai.gameObject.AddComponent<Health>().SetHealth(15f, 15f);
            int died = 0;
            ai.OnDied += e => { Assert.Same(ai, e); died++; };
            EngineHost.Frame();

            for (int i = 0; i < 3; i++)
                new GameObject("Bolt").AddComponent<Projectile>().Initialize(10f, 600f, LayerMask.GetMask("Enemy"), Vector3.forward);
            EngineHost.Frames(10);

            Assert.Equal((1, 1), (died, stats.KillsTotal));
            // Unity's overloaded == makes a destroyed component compare equal to null.
            Assert.True(ai == null);
        }
    }
}
