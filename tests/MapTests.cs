/*
 * Exercises the galaxy map UI against the test backend. Map builds a MapController with a panel, a
 * node container, a selection label and a SectorNode prefab wired by NodeParts, and the tests then
 * look up spawned nodes by their name label. The main test opens the map and waits for four nodes.
 * It then checks ring colours, labels, badges and position, then click selection, which enlarges
 * only the selected ring to 1.2, then a tutorial highlight that pulses and restores the node. The
 * theories initialize a lone node straight from SectorData to pin the background colour per sector
 * type and the ring colour per faction.
 */
using System;
using System.Linq;
using BrasaVia.Data;
using BrasaVia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Galaxie-Karte: MapController + SectorNode (Job 35).
    public class MapTests : ServerTestBase
    {
        /// <summary>
        /// Gives any GameObject the parts a SectorNode reads: a RectTransform and Button on the
        /// root, Image children for background, ring and station icon, and text children for name
        /// and player count. It is used for the map's prefab and for the standalone nodes in the
        /// theories.
        /// </summary>
        static SectorNode NodeParts(GameObject go)
        {
            // The anchoredPosition check casts the node's transform to RectTransform, so this
            // component must be on the root.
            go.AddComponent<RectTransform>();
            go.AddComponent<Button>();
            var n = go.AddComponent<SectorNode>();
            (n.background, n.controlRing, n.stationIcon) = (Child<Image>("Bg", go), Child<Image>("Ring", go), Child<Image>("Station", go));
            (n.nameLabel, n.playerCountLabel) = (Child<TextMeshProUGUI>("Name", go), Child<TextMeshProUGUI>("Players", go));
            return n;
        }

        /// <summary>
        /// The node container is the map panel's own transform, so spawned nodes become children of
        /// the panel. The prefab gets its parts before any instance is made, so every clone carries
        /// wired fields.
        /// </summary>
        static MapController Map() => Wired<MapController>("GalaxyMap", m =>
        {
            m.mapPanel = Child<RectTransform>("Panel", m.gameObject).gameObject;
            m.nodeContainer = (RectTransform)m.mapPanel.transform;
            m.selectedSectorLabel = Child<TextMeshProUGUI>("Selected", m.gameObject);
            m.sectorNodePrefab = EngineHost.CreatePrefab("SectorNode");
            NodeParts(m.sectorNodePrefab);
        });

        /// <summary>
        /// Searches the whole scene rather than the container, and Node uses Single, so a duplicate
        /// or missing name label throws instead of picking one.
        /// </summary>
        static SectorNode[] Nodes() => UnityEngine.Object.FindObjectsByType<SectorNode>(FindObjectsSortMode.None);
        static SectorNode Node(string name) => Nodes().Single(n => n.nameLabel.text == name);

        [Fact]
        public void GalaxyMap_NodesFromBackend_FactionRingsAndBadge_ClickSelects_TutorialBlinkRestores()
        {
            var map = Map();
            Assert.False(map.IsOpen);
            map.Toggle();
            Assert.True(map.IsOpen);
            // Nodes are spawned from the backend response, so the test polls frames until all four
            // sectors exist.
            Assert.True(EngineHost.RunUntil(() => Nodes().Length == 4));

            var s7 = Node("Sektor 7");       // conquerable, von Fraktion 2 kontrolliert, 6 Spieler
            var alpha = Node("Alpha Prime"); // Heimatwelt Fraktion 1
            var free = Node("Sperrgebiet 1");
            // Across these rows and the FactionRing theory, the ring alpha is 0.7 for a sector
            // that is only controlled, 1 for a home world and 0.3 for a neutral one.
            Assert.Equal(new Color(0.2f, 0.5f, 1f, 0.7f), s7.controlRing.color);
            Assert.Equal(new Color(0.7f, 0.7f, 0.7f, 1f), alpha.controlRing.color);
            Assert.Equal(new Color(0.7f, 0.7f, 0.7f, 0.3f), free.controlRing.color);
            Assert.Equal(s7.defaultColor, s7.background.color); // Server liefert nur home_world/conquerable
            Assert.Equal("6/100", s7.playerCountLabel.text);
            Assert.True(s7.playerCountLabel.gameObject.activeSelf && s7.stationIcon.gameObject.activeSelf);
            Assert.False(free.playerCountLabel.gameObject.activeSelf || free.stationIcon.gameObject.activeSelf);
            // The node is placed by anchoredPosition, not by world position.
            Assert.Equal(new Vector2(260, -80), ((RectTransform)s7.transform).anchoredPosition);

            s7.GetComponent<Button>().Click();
            Assert.Equal("Sektor 7", map.selectedSectorLabel.text);
            Assert.Equal(Vector3.one * 1.2f, s7.controlRing.transform.localScale);
            // Selecting a second node must reset the first ring to scale one, so only one node is
            // ever marked as selected.
            alpha.GetComponent<Button>().Click();
            Assert.Equal("Alpha Prime", map.selectedSectorLabel.text);
            Assert.Equal(Vector3.one, s7.controlRing.transform.localScale);
            Assert.Equal(Vector3.one * 1.2f, alpha.controlRing.transform.localScale);

            // After ten frames, the highlight has scaled the node above one and pushed the red
            // channel of the background to 1.
            s7.SetTutorialTarget(true);
            EngineHost.Frames(10);
            Assert.True(s7.transform.localScale.x > 1f);
            Assert.Equal(1f, s7.background.color.r);            // gelb pulsierend
            // Two frames are enough for both scale and colour to snap back, with no fade-out.
            s7.SetTutorialTarget(false);
            EngineHost.Frames(2);
            Assert.Equal(Vector3.one, s7.transform.localScale);
            Assert.Equal(s7.defaultColor, s7.background.color); // wieder das normale Aussehen, nicht gelb

            map.Toggle();
            Assert.False(map.IsOpen);
        }

        [Theory]
        [InlineData("safe", "pveColor")]
        [InlineData("contested", "contestedColor")]
        [InlineData("pvp", "pvpColor")]
        [InlineData("deep_void", "deepVoidColor")]
        [InlineData("conquerable", "defaultColor")]
        public void SectorType_PicksBackgroundColour(string type, string colourField)
        {
            // The colour field is read by reflection, so the InlineData strings must match public
            // Color field names on SectorNode exactly.
            var node = NodeParts(new GameObject("Node"));
            node.Initialize(new SectorData { sectorType = type, displayName = "X" });
            Assert.Equal((Color)typeof(SectorNode).GetField(colourField).GetValue(node), node.background.color);
        }

        [Theory]
        [InlineData(3, 4, 1f, 0.2f, 0.2f, 1f)]        // Heimatfraktion geht vor: Cylon, voll
        [InlineData(null, 4, 1f, 0.8f, 0.2f, 0.7f)]   // nur kontrolliert: Korsaren, halb
        [InlineData(null, null, 0.7f, 0.7f, 0.7f, 0.3f)] // neutral, sehr transparent
        public void FactionRing_HomeBeforeControlling(int? home, int? controlling, float r, float g, float b, float a)
        {
            // In the row with home 3 and controlling 4, the home faction wins and the ring is at
            // full alpha 1. The row with only controlling 4 gives 0.7, and the row with neither
            // gives grey at 0.3.
            var node = NodeParts(new GameObject("Node"));
            node.Initialize(new SectorData { homeFactionId = home, controllingFaction = controlling });
            Assert.Equal(new Color(r, g, b, a), node.controlRing.color);
        }
    }
}
