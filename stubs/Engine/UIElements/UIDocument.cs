// Stand-in: UI Toolkit UIDocument und VisualTreeAsset; der Baum entsteht aus einer echten UXML-Datei (System.Xml).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : Object
    {
        private XElement _uxml;

        /// <summary>Lädt eine UXML-Datei (relativ: zum Arbeitsverzeichnis, sonst zum Programmverzeichnis).</summary>
        public static VisualTreeAsset Load(string path)
        {
            if (!File.Exists(path) && !Path.IsPathRooted(path)) path = Path.Combine(AppContext.BaseDirectory, path);
            return new VisualTreeAsset { _uxml = XDocument.Load(path).Root, name = Path.GetFileNameWithoutExtension(path) };
        }

        /// <summary>Baut einen neuen Baum aus der UXML: ein Wurzelelement mit den Elementen der Datei.</summary>
        internal VisualElement CloneTree()
        {
            var root = new VisualElement();
            AddChildren(root, _uxml);
            return root;
        }

        private static void AddChildren(VisualElement parent, XElement x)
        {
            foreach (var c in x.Elements())
            {
                // Style sheets and Template declarations are skipped, whereas Unity applies the
                // referenced style sheets when it clones a tree.
                if (c.Name.LocalName == "Style" || c.Name.LocalName == "Template") continue;
                var e = Create(c);
                parent.Add(e);
                AddChildren(e, c);
            }
        }

        private static VisualElement Create(XElement x)
        {
            string A(string n) => (string)x.Attribute(n);
            float F(string n, float d) => A(n) != null ? float.Parse(A(n), CultureInfo.InvariantCulture) : d;
            VisualElement e;
            switch (x.Name.LocalName)
            {
                case "Label": e = new Label { text = A("text") ?? "" }; break;
                case "Button": e = new Button { text = A("text") ?? "" }; break;
                case "Toggle": var t = new Toggle(); t.SetValueWithoutNotify(A("value") == "true"); e = t; break;
                case "TextField": var tf = new TextField(); tf.SetValueWithoutNotify(A("value") ?? ""); e = tf; break;
                case "Slider":
                    var s = new Slider { lowValue = F("low-value", 0f), highValue = F("high-value", 10f) };
                    s.SetValueWithoutNotify(F("value", s.lowValue)); e = s; break;
                case "SliderInt":
                    var si = new SliderInt { lowValue = (int)F("low-value", 0f), highValue = (int)F("high-value", 10f) };
                    si.SetValueWithoutNotify((int)F("value", si.lowValue)); e = si; break;
                case "DropdownField":
                    var d = new DropdownField();
                    if (A("choices") != null) d.choices = A("choices").Split(',').Select(p => p.Trim()).ToList();
                    if (A("index") != null) d.SetValueWithoutNotify(d.choices.ElementAtOrDefault(int.Parse(A("index"), CultureInfo.InvariantCulture)));
                    else d.SetValueWithoutNotify(A("value"));
                    e = d; break;
                // Any other tag, ScrollView or Instance included, becomes a plain VisualElement,
                // unlike Unity, which builds the matching control.
                default: e = new VisualElement(); break;
            }
            e.name = A("name");
            foreach (var cls in (A("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(cls);
            // Only display is read from inline styles; Unity applies every inline style property.
            foreach (var decl in (A("style") ?? "").Split(';'))
            {
                var kv = decl.Split(':');
                if (kv.Length == 2 && kv[0].Trim() == "display")
                    e.style.display = kv[1].Trim() == "none" ? DisplayStyle.None : DisplayStyle.Flex;
            }
            return e;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        private VisualTreeAsset _asset;
        [NonSerialized] private VisualElement _root;

        public VisualTreeAsset visualTreeAsset { get => _asset; set { _asset = value; _root = null; } }

        /// <summary>Der aus visualTreeAsset gebaute Baum; bei jedem Einschalten neu gebaut, wie in Unity.</summary>
        public VisualElement rootVisualElement
        {
            get
            {
                if (_root == null)
                {
                    _root = new VisualElement { name = gameObject.name + "-container" };
                    // The cloned tree arrives wrapped in one extra plain element, whereas Unity's
                    // UIDocument clones the asset's elements straight into its root.
                    if (_asset != null) _root.Add(_asset.CloneTree());
                }
                return _root;
            }
        }

        private void OnEnable() => _root = null;
    }
}
