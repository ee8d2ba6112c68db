/*
 * Maps ship type IDs and class names to prefabs for spawning. Both queries go through two
 * dictionaries that BuildLookup fills lazily from the inspector list on the first call. Any miss
 * logs a warning and falls back to defaultShipPrefab, which may itself be null.
 */
using UnityEngine;
using System.Collections.Generic;
using BrasaVia.Core;

namespace BrasaVia.Data
{
    /// <summary>
    /// Schiffs-Datenbank: Ordnet allen verfügbaren Schiffen eine eindeutige Ship ID zu.
    /// Wird vom Backend (ship_types.id) und PlayerSpawner genutzt, um das korrekte Schiff-Prefab zu laden.
    /// </summary>
    [CreateAssetMenu(fileName = "ShipDatabase", menuName = "BrasaVia/Ship Database")]
    public class ShipDatabase : ScriptableObject
    {
        [Header("Ship Prefabs")]
        [Tooltip("Alle verfügbaren Schiffe mit ID-Zuordnung")]
        public List<ShipEntry> ships = new List<ShipEntry>();

        [Header("Fallback")]
        [Tooltip("Standard-Schiff falls keine ID gefunden wird")]
        public GameObject defaultShipPrefab;

        /// <summary>
        /// Built once and then reused, so entries added to ships after the first lookup are not
        /// seen.
        /// </summary>
        private Dictionary<int, GameObject> _shipLookup;
        private Dictionary<string, GameObject> _shipClassLookup;

        /// <summary>
        /// Sucht ein Schiff-Prefab anhand der Ship ID.
        /// </summary>
        public GameObject GetShipById(int shipId)
        {
            BuildLookup();

            if (_shipLookup.TryGetValue(shipId, out GameObject prefab))
            {
                return prefab;
            }

            Debug.LogWarning($"[ShipDatabase] Kein Schiff für ID {shipId} gefunden. Nutze Default.");
            return defaultShipPrefab;
        }

        /// <summary>
        /// Sucht ein Schiff-Prefab anhand der Schiffs-Klasse.
        /// </summary>
        public GameObject GetShipByClass(string shipClass)
        {
            BuildLookup();

            if (_shipClassLookup.TryGetValue(shipClass, out GameObject prefab))
            {
                return prefab;
            }

            Debug.LogWarning($"[ShipDatabase] Kein Schiff für Klasse '{shipClass}' gefunden. Nutze Default.");
            return defaultShipPrefab;
        }

        private void BuildLookup()
        {
            // Both dictionaries are assigned together, so checking one is enough.
            if (_shipLookup != null) return; // Schon gebaut

            _shipLookup = new Dictionary<int, GameObject>(ships.Count);
            _shipClassLookup = new Dictionary<string, GameObject>(ships.Count);

            foreach (var ship in ships)
            {
                // Entries without a prefab are left out of both lookups and resolve to the
                // default.
                if (ship.prefab == null) continue;

                // IDs of zero or below are not indexed by ID, though such an entry can still match
                // by class. On duplicate IDs the later entry wins: two entries with ID 3 return
                // the second one's prefab.
                if (ship.shipId > 0)
                    _shipLookup[ship.shipId] = ship.prefab;

                // Class names are matched case-sensitively with the default string comparer, so
                // 'fighter' does not find 'Fighter'. Duplicate class names also resolve to the
                // last entry.
                if (!string.IsNullOrEmpty(ship.shipClass))
                    _shipClassLookup[ship.shipClass] = ship.prefab;
            }
        }
    }

    [System.Serializable]
    public class ShipEntry
    {
        [Tooltip("Ship Type ID aus der Datenbank (ship_types.id)")]
        public int shipId;

        [Tooltip("Das Unity-Prefab für dieses Schiff")]
        public GameObject prefab;

        [Tooltip("Schiffs-Klasse (z.B. 'Fighter', 'Frigate', 'Corvette')")]
        public string shipClass = "";

        [Tooltip("Display-Name für UI (z.B. 'Light Fighter Mk II')")]
        public string displayName = "";
    }
}
