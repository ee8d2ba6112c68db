/*
 * Tests how the player spawner chooses a ship prefab and a spawn position, links the spawned ship
 * to the camera, and despawns it, and how the ship database looks ships up. Each test makes
 * prefabs with different uniform scales, so the spawned instance's localScale shows which prefab
 * was used. The prefab is chosen by session ship id first, then by ship class, then by the
 * spawner's own fallback prefab, and last by an object already in the scene tagged Player. Spawn
 * positions follow a fixed order of sources, and the undock position is used for one spawn only.
 */
using System.Collections.Generic;
using BrasaVia.Core;
using BrasaVia.Data;
using UnityEngine;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Schiff-Spawn (Job 12) und Schiffs-Datenbank (Job 13).
    public class PlayerSpawnerTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test case, including each InlineData row, so this
        /// reset runs before each of them.
        /// </summary>
        public PlayerSpawnerTests() => EngineHost.Reset();

        // Schiff-Prefab; die Skalierung verrät nach dem Spawn, welches Prefab genommen wurde.
        static GameObject Ship(string name, float scale)
        {
            var p = EngineHost.CreatePrefab(name);
            // The scale is the only marker read back after a spawn, e.g. spawning the prefab from
            // Ship("B", 3f) gives a ship with localScale (3, 3, 3).
            p.transform.localScale = Vector3.one * scale;
            return p;
        }

        /// <summary>
        /// Passing null for defaultShip lets a failed id or class lookup return nothing, which is
        /// what lets the spawner tests reach the fallback prefab and the scene ship.
        /// </summary>
        static ShipDatabase Db(GameObject defaultShip, params (int id, GameObject prefab, string cls)[] ships)
        {
            var db = ScriptableObject.CreateInstance<ShipDatabase>();
            foreach (var s in ships) db.ships.Add(new ShipEntry { shipId = s.id, prefab = s.prefab, shipClass = s.cls });
            db.defaultShipPrefab = defaultShip;
            return db;
        }

        static PlayerSpawner Spawner(ShipDatabase db, GameObject fallback)
        {
            var sp = new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>();
            // Writes the spawner's serialized fields by name, the way the Inspector would; either
            // value may be null, and the tests rely on that to switch prefab sources off.
            sp.SetSerialized("shipDatabase", db);
            sp.SetSerialized("playerShipPrefab", fallback);
            return sp;
        }


        [Fact]
        public void Start_SpawnsSessionShip_AtSavedPosition_WithHealthAndCameraLinks()
        {
            var gs = Session();
            // Id 2 matches the single database entry, so the Fighter prefab carrying a
            // FreeAimController is the one spawned.
            gs.ActiveShipId = 2;
            gs.LastPosition = new Vector3(10, 0, 5);
            gs.LastRotationY = 90f;
            // A MainCamera-tagged camera with a FollowCamera gives the spawner a target to link;
            // the last two asserts check both directions of that link.
            var cam = new GameObject("Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            var follow = cam.AddComponent<FollowCamera>();
            var prefab = Ship("Fighter", 1f);
            prefab.AddComponent<FreeAimController>();
            Spawner(Db(null, (2, prefab, "Fighter")), null);

            // No explicit SpawnPlayer call: one frame lets the spawner's Start run, and the spawn
            // happens there.
            EngineHost.Frame();

            var ship = PlayerSpawner.CurrentPlayerShip;
            Assert.NotNull(ship);
            // The spawned ship is renamed PlayerShip, tagged Player and placed on layer 6.
            Assert.Equal(("PlayerShip", "Player", 6), (ship.name, ship.tag, ship.layer));
            Assert.Equal(new Vector3(10, 0, 5), ship.transform.position);
            // The yaw is compared to 3 decimals because eulerAngles is read back from a quaternion
            // and can differ slightly from 90.
            Assert.Equal(90f, ship.transform.eulerAngles.y, 3);
            Assert.NotNull(ship.GetComponent<BrasaVia.Weapons.Health>());
            Assert.NotNull(ship.GetComponent<BrasaVia.Ship.PlayerHealthBridge>());
            Assert.Same(ship.transform, follow.target);
            Assert.Same(follow, ship.GetComponent<FreeAimController>().followCamera);

            PlayerSpawner.DespawnPlayer();
            // Destroy takes effect at the end of a frame, so a frame must run before the destroyed
            // ship compares equal to null.
            EngineHost.Frame();
            // Uses Unity's overloaded ==, which reports a destroyed object as null; Assert.Null
            // would still see the live C# reference.
            Assert.True(ship == null);
            Assert.Null(PlayerSpawner.CurrentPlayerShip);
        }

        /// <summary>
        /// Row trace: id 2 matches prefab A (scale 2); id 9 is unknown, so class Frigate picks B
        /// (scale 3); id 0 with class Nope finds nothing and takes the fallback (scale 4); with no
        /// fallback either, the scene object is kept, marked by scale 0.
        /// </summary>
        [Theory]
        [InlineData(2, "", true, 2f)]           // Schiff-ID
        [InlineData(9, "Frigate", true, 3f)]    // unbekannte ID → Klasse
        [InlineData(0, "Nope", true, 4f)]       // → Fallback-Prefab
        [InlineData(0, "", false, 0f)]          // → vorhandenes Player-Objekt
        public void SpawnPlayer_PicksPrefab_ByIdThenClassThenFallbackThenSceneShip(int id, string cls, bool fallback, float scale)
        {
            var gs = Session();
            gs.ActiveShipId = id;
            gs.CurrentShipClass = cls;
            // Present in every row, but only the last row, where no prefab is found, may return
            // it.
            var scenePlayer = new GameObject("ScenePlayer") { tag = "Player" };
            var sp = Spawner(Db(null, (2, Ship("A", 2f), "Fighter"), (3, Ship("B", 3f), "Frigate")),
                             fallback ? Ship("Fallback", 4f) : null);

            sp.SpawnPlayer();

            var ship = PlayerSpawner.CurrentPlayerShip;
            if (scale == 0f)
            {
                Assert.Same(scenePlayer, ship);
                // An adopted scene ship gets no Health component added.
                Assert.Null(ship.GetComponent<BrasaVia.Weapons.Health>());
            }
            else
            {
                Assert.NotSame(scenePlayer, ship);
                Assert.Equal(Vector3.one * scale, ship.transform.localScale);
            }
        }

        /// <summary>
        /// Each row leaves out all sources that rank above firstSource, e.g. row 2 sets only the
        /// PlayerSpawn object and SpawnX, so x = 3 is expected; row 4 sets none and gets the
        /// default (0, 0, -200).
        /// </summary>
        [Theory]
        [InlineData(0, 1f, 0f)]     // Abdock-Position (einmalig)
        [InlineData(1, 2f, 0f)]     // gespeicherte Position
        [InlineData(2, 3f, 0f)]     // PlayerSpawn-Objekt der Szene
        [InlineData(3, 4f, 0f)]     // Server SpawnX/Y/Z
        [InlineData(4, 0f, -200f)]  // Default
        public void SpawnPlayer_PicksPosition_ByPriority(int firstSource, float x, float z)
        {
            var gs = Session();
            // The <= checks add every lower-ranked source as well, so the position must come from
            // the highest-ranked source present.
            if (firstSource <= 0) gs.UndockPosition = new Vector3(1, 0, 0);
            if (firstSource <= 1) gs.LastPosition = new Vector3(2, 0, 0);
            if (firstSource <= 2) new GameObject("SpawnPoint") { tag = "PlayerSpawn" }.transform.position = new Vector3(3, 0, 0);
            if (firstSource <= 3) gs.SpawnX = 4f;
            // No database, so the fallback prefab is always used and only the position varies.
            var sp = Spawner(null, Ship("Fallback", 1f));

            sp.SpawnPlayer();
            var first = PlayerSpawner.CurrentPlayerShip;
            Assert.Equal(new Vector3(x, 0, z), first.transform.position);

            // Zweiter Spawn: altes Schiff weg, Abdock-Position verbraucht
            sp.SpawnPlayer();
            // Lets the first ship's destruction complete before it is compared with null.
            EngineHost.Frame();
            Assert.True(first == null);
            Assert.Null(gs.UndockPosition);
            // After the undock position is used up, the next source is LastPosition with x = 2;
            // every other row spawns at the same place as before.
            Assert.Equal(new Vector3(firstSource == 0 ? 2f : x, 0, z), PlayerSpawner.CurrentPlayerShip.transform.position);
        }

        // ── Job 13 ───────────────────────────────────────────────────────────

        [Theory]
        [InlineData(2, null, "A")]        // ID
        [InlineData(7, null, "Default")]  // unbekannte ID
        [InlineData(3, null, "Default")]  // Eintrag ohne Prefab wird übersprungen
        [InlineData(0, null, "Default")]  // ID 0 gilt als nicht gesetzt
        [InlineData(0, "Fighter", "A")]   // Klasse
        [InlineData(0, "Corvette", "C")]  // Klasse ohne gültige ID
        [InlineData(0, "Frigate", "Default")]
        [InlineData(0, "Titan", "Default")]
        public void ShipDatabase_LooksUpByIdAndClass_ElseDefault(int id, string cls, string expected)
        {
            // Entry id 3 has no prefab and entry C has id 0, so these rows show that an empty
            // prefab is skipped, id 0 counts as unset, and a class lookup can still find C.
            var db = Db(Ship("Default", 1f),
                (2, Ship("A", 1f), "Fighter"), (3, null, "Frigate"), (0, Ship("C", 1f), "Corvette"));

            // A null class means the row tests the id lookup; otherwise only the class lookup
            // runs.
            var prefab = cls == null ? db.GetShipById(id) : db.GetShipByClass(cls);

            // Frigate and Titan both end at Default: Frigate's only entry has no prefab and Titan
            // has no entry.
            Assert.Equal(expected, prefab.name);
        }
    }
}
