/*
 * Shows a galaxy map panel whose nodes are rebuilt from the backend's sector list each time it
 * opens, and tracks which sector node is highlighted. Open() shows the panel and starts
 * LoadSectors() without awaiting it. The response is parsed twice: once into SectorData and once
 * into a side list that carries the faction ids. BuildNodes() then replaces all existing nodes
 * with fresh SectorNode instances. SelectSector() moves the highlight to the node with the
 * matching sector id and shows the sector's name, and Awake() destroys any second instance.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaVia.Data;
using BrasaVia.Managers;
using TMPro;
using UnityEngine;

namespace BrasaVia.UI
{
    /// <summary>
    /// Galaxie-Karte (M-Taste / Galaxymap-Button im Radar).
    /// - Lädt beim Öffnen die Sektoren vom Backend und baut pro Sektor einen SectorNode
    /// - Klick auf einen Knoten → SelectSector(): Knoten hervorheben, Sektor-Name anzeigen
    /// </summary>
    public class MapController : MonoBehaviour
    {
        public static MapController Instance { get; private set; }

        [Header("UI References")]
        [Tooltip("Haupt-Panel (wird ein-/ausgeblendet)")]
        public GameObject mapPanel;

        [Tooltip("Container für die Sektor-Knoten")]
        public RectTransform nodeContainer;

        [Tooltip("Prefab eines Sektor-Knotens (SectorNode + Button)")]
        public GameObject sectorNodePrefab;

        [Tooltip("Name des ausgewählten Sektors")]
        public TMP_Text selectedSectorLabel;

        // ── Runtime State ────────────────────────────────────────────────────
        private readonly List<SectorNode> _nodes = new List<SectorNode>();
        private SectorNode _selectedNode;

        /// <summary>
        /// JsonUtility cannot parse a top-level array, so the response is read as an object with a
        /// 'sectors' field.
        /// </summary>
        [System.Serializable] private class SectorListResponse { public SectorData[] sectors; }

        // JsonUtility liest keine int?-Felder: Fraktionen separat lesen (-1 = fehlt/null)
        [System.Serializable] private class SectorFactionList { public SectorFaction[] sectors; }
        /// <summary>
        /// Reads the same 'sectors' array as SectorListResponse, so entry i here belongs to entry i
        /// there.
        /// </summary>
        [System.Serializable] private class SectorFaction { public int homeFactionId = -1; public int controllingFaction = -1; }

        // ── Lifecycle ────────────────────────────────────────────────────────

        void Awake()
        {
            // A second MapController destroys its own GameObject and leaves the existing Instance
            // in place.
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;

            // Initial: Karte versteckt
            if (mapPanel != null) mapPanel.SetActive(false);
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        // ── Public API ───────────────────────────────────────────────────────

        public bool IsOpen => mapPanel != null && mapPanel.activeSelf;

        public void Toggle()
        {
            if (IsOpen) Close();
            else Open();
        }

        public void Open()
        {
            if (mapPanel == null) return;

            // The panel appears before the load finishes, so the previous nodes stay visible until
            // BuildNodes() replaces them.
            mapPanel.SetActive(true);
            // Sektoren bei jedem Öffnen neu laden (Spielerzahlen, Kontrolle ändern sich)
            _ = LoadSectors();
            Debug.Log("[MapController] Galaxie-Karte geöffnet.");
        }

        public void Close()
        {
            if (mapPanel != null) mapPanel.SetActive(false);
            Debug.Log("[MapController] Galaxie-Karte geschlossen.");
        }

        /// <summary>Wählt einen Sektor: Knoten hervorheben und Namen anzeigen.</summary>
        public void SelectSector(SectorData sector)
        {
            if (_selectedNode != null) _selectedNode.SetHighlighted(false);

            // Destroyed Unity objects compare equal to null, which the null check covers. If no
            // node has the id, nothing is highlighted, but the label still updates.
            _selectedNode = _nodes.Find(n => n != null && n.SectorData?.id == sector.id);
            if (_selectedNode != null) _selectedNode.SetHighlighted(true);

            if (selectedSectorLabel != null)
                selectedSectorLabel.text = sector.displayName;

            Debug.Log($"[MapController] Sektor ausgewählt: {sector.displayName} ({sector.sectorKey})");
        }

        // ── Sektoren laden ───────────────────────────────────────────────────

        private async Task LoadSectors()
        {
            string json = await ServerManager.GetAsync("/api/sectors", "MapController");
            // A null response leaves the current nodes and selection unchanged.
            if (json == null) return;

            var data = JsonUtility.FromJson<SectorListResponse>(json);
            var factions = JsonUtility.FromJson<SectorFactionList>(json);
            // A missing list becomes empty, so BuildNodes() still clears the map.
            var sectors = data?.sectors ?? System.Array.Empty<SectorData>();
            for (int i = 0; i < sectors.Length; i++)
            {
                var f = factions.sectors[i];
                // A negative id maps to null, so -1 becomes null and 3 stays 3.
                sectors[i].homeFactionId      = f.homeFactionId >= 0 ? f.homeFactionId : (int?)null;
                sectors[i].controllingFaction = f.controllingFaction >= 0 ? f.controllingFaction : (int?)null;
            }
            BuildNodes(sectors);
        }

        private void BuildNodes(SectorData[] sectors)
        {
            // Alte Knoten löschen
            foreach (var node in _nodes)
                if (node != null) Destroy(node.gameObject);
            _nodes.Clear();
            // Reset here so that SelectSector() does not try to unhighlight a node that was just
            // destroyed.
            _selectedNode = null;

            if (sectorNodePrefab == null)
            {
                Debug.LogError("[MapController] sectorNodePrefab nicht zugewiesen!");
                return;
            }

            foreach (var sector in sectors)
            {
                var nodeObj = Instantiate(sectorNodePrefab, nodeContainer);
                var node = nodeObj.GetComponent<SectorNode>();
                // Each node receives its SectorData here, and SelectSector() later matches nodes
                // by that data's id.
                node.Initialize(sector);
                _nodes.Add(node);
            }

            Debug.Log($"[MapController] {_nodes.Count} Sektoren auf der Karte.");
        }
    }
}
