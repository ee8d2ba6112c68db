/*
 * Singleton MonoBehaviour that attaches HUDIndicator on-screen and off-screen components to game
 * objects and styles their icons and arrows from textures and sizes set in the Inspector. Each
 * public Add method checks its object and icon, then picks a color (the caller's or a fixed
 * default) and a size. It hands these to one of two private builders, AddOffScreenOnly or
 * AddBothIndicators. The builders reuse components that are already present, so calling an Add
 * method again on the same object restyles it instead of stacking duplicates. Both builders also
 * attach IndicatorAutoRemove, whose OnDestroy calls RemoveIndicator on this manager through
 * Instance.
 */
using UnityEngine;
using HUDIndicator;

namespace BrasaVia.UI
{
    public class IndicatorManager : MonoBehaviour
    {
        /// <summary>
        /// Backing field for Instance, set either by Awake for the surviving manager or lazily by
        /// the getter.
        /// </summary>
        private static IndicatorManager instance;
        
        public static IndicatorManager Instance
        {
            get
            {
                // The lazy lookup lets callers that run before this Awake still reach a manager
                // placed in the scene. It stays null if none exists, which is why callers such as
                // IndicatorAutoRemove check for null.
                if (instance == null)
                    instance = FindFirstObjectByType<IndicatorManager>();
                return instance;
            }
        }

        /// <summary>
        /// Each Add method aborts when its texture is left unassigned here, so an empty slot
        /// disables that kind of indicator.
        /// </summary>
        [Header("Icon Textures")]
        [Tooltip("Icon für Tutorial Beacons (OnScreen)")]
        [SerializeField] private Texture beaconIcon;
        
        [Tooltip("Icon für Feinde/Drohnen (OffScreen)")]
        [SerializeField] private Texture enemyIcon;
        
        [Tooltip("Icon für sammelbare Items (OnScreen)")]
        [SerializeField] private Texture itemIcon;
        
        [Tooltip("Icon für Ziele/Gates (OffScreen)")]
        [SerializeField] private Texture objectiveIcon;
        
        [Tooltip("Icon für Verbündete (OffScreen)")]
        [SerializeField] private Texture allyIcon;

        /// <summary>
        /// defaultIconSize is used for items, enemies and allies, and importantIconSize for
        /// beacons, drones and objectives. arrowSize sets both the width and the height of every
        /// arrow these builders configure.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private float defaultIconSize = 32f;
        [SerializeField] private float importantIconSize = 40f;
        [SerializeField] private float arrowSize = 16f;
        
        [Header("Arrow Textures")]
        [Tooltip("Pfeil-Texture für OffScreen Indicators")]
        [SerializeField] private Texture arrowTexture;

        private void Awake()
        {
            // Keeps the first manager. A later copy destroys its whole GameObject and returns
            // before it can overwrite instance, and the kept manager survives scene loads.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        
        // ============ OFFSCREEN ONLY (für Waypoints, Items etc.) ============
        private void AddOffScreenOnly(GameObject obj, Texture icon, Color color, float iconSize, float yOffset = 0f, bool showLabel = false)
        {
            // With yOffset 0, which every public method here passes, the components go directly on
            // obj. Otherwise they go on a child named IndicatorPivot placed yOffset up, and that
            // child is reused if it already exists.
            GameObject targetObj = obj;
            if (yOffset != 0f)
            {
                Transform existing = obj.transform.Find("IndicatorPivot");
                if (existing != null)
                {
                    targetObj = existing.gameObject;
                }
                else
                {
                    targetObj = new GameObject("IndicatorPivot");
                    targetObj.transform.SetParent(obj.transform, false);
                    // SetParent with worldPositionStays false makes this localPosition relative to
                    // obj; for example, yOffset 2 puts the pivot 2 units along obj's local up
                    // axis.
                    targetObj.transform.localPosition = new Vector3(0, yOffset, 0);
                }
            }
            
            // Reusing an existing component lets repeated calls restyle the indicator rather than
            // add a second one.
            IndicatorOffScreen offscreen = targetObj.GetComponent<IndicatorOffScreen>();
            if (offscreen == null)
                offscreen = targetObj.AddComponent<IndicatorOffScreen>();

            // Style objects are created only when missing, so the assignments below never write
            // into a null style.
            if (offscreen.style == null) offscreen.style = new IndicatorIconStyle();
            if (offscreen.arrowStyle == null) offscreen.arrowStyle = new IndicatorArrowStyle();
            
            offscreen.style.texture = icon;
            offscreen.style.color = color;
            offscreen.style.width = iconSize;
            offscreen.style.height = iconSize;
            
            // Off-screen-only indicators always show an arrow, using the shared arrow texture,
            // tinted like the icon and given a fixed margin of 8.
            offscreen.showArrow = true;
            offscreen.arrowStyle.texture = arrowTexture;
            offscreen.arrowStyle.color = color;
            offscreen.arrowStyle.width = arrowSize;
            offscreen.arrowStyle.height = arrowSize;
            offscreen.arrowStyle.margin = 8f;
            
            offscreen.visible = true;
            
            // Nur Label hinzufügen wenn explizit gewünscht
            if (showLabel && obj.GetComponent<WorldspaceLabel>() == null)
            {
                // The label goes on obj itself, not on the pivot, and is added at most once.
                obj.AddComponent<WorldspaceLabel>();
            }

            // The auto-remove hook is added at most once, so destroying obj leads to a single
            // RemoveIndicator call while a manager exists.
            if (obj.GetComponent<IndicatorAutoRemove>() == null)
            {
                obj.AddComponent<IndicatorAutoRemove>();
            }
        }

        // ============ BEIDE ANZEIGEN (OnScreen + OffScreen) ============
        private void AddBothIndicators(GameObject obj, Texture icon, Color color, float iconSize, bool showArrow = true, float yOffset = 0f, bool showLabel = false)
        {
            // Pivot selection works the same as in AddOffScreenOnly. Both components below land on
            // the same target, so RemoveIndicator can clear them together.
            GameObject targetObj = obj;
            if (yOffset != 0f)
            {
                Transform existing = obj.transform.Find("IndicatorPivot");
                if (existing != null)
                {
                    targetObj = existing.gameObject;
                }
                else
                {
                    targetObj = new GameObject("IndicatorPivot");
                    targetObj.transform.SetParent(obj.transform, false);
                    targetObj.transform.localPosition = new Vector3(0, yOffset, 0);
                }
            }
            
            // The on-screen component gets the same icon, color and size as the off-screen one
            // configured below.
            IndicatorOnScreen onscreen = targetObj.GetComponent<IndicatorOnScreen>();
            if (onscreen == null)
                onscreen = targetObj.AddComponent<IndicatorOnScreen>();

            if (onscreen.style == null) onscreen.style = new IndicatorIconStyle();
            onscreen.style.texture = icon;
            onscreen.style.color = color;
            onscreen.style.width = iconSize;
            onscreen.style.height = iconSize;
            onscreen.visible = true;

            IndicatorOffScreen offscreen = targetObj.GetComponent<IndicatorOffScreen>();
            if (offscreen == null)
                offscreen = targetObj.AddComponent<IndicatorOffScreen>();

            if (offscreen.style == null) offscreen.style = new IndicatorIconStyle();
            if (offscreen.arrowStyle == null) offscreen.arrowStyle = new IndicatorArrowStyle();
            
            offscreen.style.texture = icon;
            offscreen.style.color = color;
            offscreen.style.width = iconSize;
            offscreen.style.height = iconSize;
            
            // When showArrow is false, the arrow style keeps whatever values it had before and
            // only this flag hides it.
            offscreen.showArrow = showArrow;
            if (showArrow)
            {
                offscreen.arrowStyle.texture = arrowTexture;
                offscreen.arrowStyle.color = color;
                offscreen.arrowStyle.width = arrowSize;
                offscreen.arrowStyle.height = arrowSize;
                offscreen.arrowStyle.margin = 8f;
            }

            offscreen.visible = true;
            
            // Nur Label hinzufügen wenn explizit gewünscht (für Tutorial-Relevanz)
            if (showLabel && obj.GetComponent<WorldspaceLabel>() == null)
            {
                obj.AddComponent<WorldspaceLabel>();
            }

            if (obj.GetComponent<IndicatorAutoRemove>() == null)
            {
                obj.AddComponent<IndicatorAutoRemove>();
            }
        }

        // ============ PUBLIC METHODS ============
        
        public void AddBeaconIndicator(GameObject beacon, Color? color = null)
        {
            // Logs on entry and again on abort, so a missing beacon or an unassigned beaconIcon
            // shows up in the console with both names.
            Debug.Log($"[IndicatorManager] AddBeaconIndicator: beacon={beacon?.name ?? "NULL"}, beaconIcon={beaconIcon?.name ?? "NULL"}");
            if (beacon == null || beaconIcon == null)
            {
                Debug.LogWarning($"[IndicatorManager] AddBeaconIndicator abgebrochen: beacon={beacon?.name ?? "NULL"}, icon={beaconIcon?.name ?? "NULL"}");
                return;
            }
            // Beacons use importantIconSize, an arrow, no label, and cyan unless the caller passes
            // a color.
            AddBothIndicators(beacon, beaconIcon, color ?? Color.cyan, importantIconSize, true, 0f, false);
            Debug.Log($"[IndicatorManager] Indicator hinzugefügt zu: {beacon.name}");
        }
        
        public void AddDroneIndicator(GameObject drone, Color? color = null)
        {
            if (drone == null || enemyIcon == null)
            {
                Debug.LogWarning($"[IndicatorManager] AddDroneIndicator abgebrochen: drone={drone?.name ?? "NULL"}, icon={enemyIcon?.name ?? "NULL"}");
                return;
            }
            // Drones reuse enemyIcon but, unlike AddEnemyIndicator, also get an on-screen icon,
            // the larger size and a lighter red default.
            AddBothIndicators(drone, enemyIcon, color ?? new Color(1f, 0.3f, 0.3f), importantIconSize, true, 0f, false);
            Debug.Log($"[IndicatorManager] Drone Indicator hinzugefügt zu: {drone.name}");
        }
        
        // OffScreen für Items (kein Label, kleinerer Icon)
        public void AddItemIndicator(GameObject item, Color? color = null)
        {
            if (item == null || itemIcon == null)
            {
                Debug.LogWarning("Item oder Icon ist null");
                return;
            }
            // Items are off-screen only, at defaultIconSize, and yellow by default.
            AddOffScreenOnly(item, itemIcon, color ?? Color.yellow, defaultIconSize, 0f, false);
        }
        
        // OnScreen + OffScreen für Objectives (mit Label, großer Icon)
        public void AddObjectiveIndicator(GameObject objective, Color? color = null)
        {
            if (objective == null || objectiveIcon == null)
            {
                Debug.LogWarning("Objective oder Icon ist null");
                return;
            }
            // Objectives are the only case in this class that requests a WorldspaceLabel.
            AddBothIndicators(objective, objectiveIcon, color ?? Color.green, importantIconSize, true, 0f, true);
        }
        
        public void AddEnemyIndicator(GameObject enemy)
        {
            // Returns silently when the object or enemyIcon is missing, without the warning the
            // other Add methods log. The color is fixed.
            if (enemy == null || enemyIcon == null) return;
            AddOffScreenOnly(enemy, enemyIcon, new Color(1f, 0.2f, 0.2f), defaultIconSize, 0f, false);
        }
        
        public void AddAllyIndicator(GameObject ally)
        {
            if (ally == null || allyIcon == null) return;
            // Allies get both indicators at defaultIconSize in a fixed green, with no color
            // parameter.
            AddBothIndicators(ally, allyIcon, new Color(0.2f, 1f, 0.2f), defaultIconSize, true, 0f, false);
        }

        public void RemoveIndicator(GameObject obj)
        {
            if (obj == null) return;
            // When a pivot exists it holds the components, so destroying the pivot object removes
            // both indicators at once. The early return then skips the direct lookup on obj.
            Transform pivot = obj.transform.Find("IndicatorPivot");
            if (pivot != null)
            {
                Destroy(pivot.gameObject);
                return;
            }
            // Without a pivot the components sit on obj itself and are destroyed one by one.
            // Unity's Destroy takes effect at the end of the frame, so they still exist for the
            // rest of this one.
            IndicatorOnScreen onscreen = obj.GetComponent<IndicatorOnScreen>();
            if (onscreen != null) Destroy(onscreen);
            IndicatorOffScreen offscreen = obj.GetComponent<IndicatorOffScreen>();
            if (offscreen != null) Destroy(offscreen);
        }
        
        public void SetIndicatorVisible(GameObject obj, bool visible)
        {
            if (obj == null) return;
            // Looks up components on obj itself, not on an IndicatorPivot child, and updates each
            // component only if it is present.
            IndicatorOnScreen onscreen = obj.GetComponent<IndicatorOnScreen>();
            if (onscreen != null) onscreen.visible = visible;
            IndicatorOffScreen offscreen = obj.GetComponent<IndicatorOffScreen>();
            if (offscreen != null) offscreen.visible = visible;
        }
        
        public void SetIndicatorColor(GameObject obj, Color color)
        {
            if (obj == null) return;
            IndicatorOnScreen onscreen = obj.GetComponent<IndicatorOnScreen>();
            // The off-screen arrow is recolored too, so it stays matched to the icon as the Add
            // methods set it.
            if (onscreen != null) onscreen.style.color = color;
            IndicatorOffScreen offscreen = obj.GetComponent<IndicatorOffScreen>();
            if (offscreen != null)
            {
                offscreen.style.color = color;
                offscreen.arrowStyle.color = color;
            }
        }
    }
}
