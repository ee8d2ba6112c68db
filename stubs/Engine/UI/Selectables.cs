// Stand-in: UnityEngine.UI Bedienelemente (Button, Slider, Toggle, ScrollRect); ihre Events feuern, wenn der Host klickt/ändert.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Starts as a default struct with every color clear, whereas Unity's Selectable starts
        /// with ColorBlock.defaultColorBlock.
        /// </summary>
        public ColorBlock colors { get; set; }
        public Graphic targetGraphic { get; set; }
        /// <summary>Ob ein Spieler das Element gerade bedienen kann (aktiv, eingeschaltet, interactable).</summary>
        protected bool Usable => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        [field: NonSerialized] public UnityEvent onClick { get; set; } = new UnityEvent();
        /// <summary>Host-Aktion: ein Klick des Spielers, feuert onClick nur wenn interactable und aktiv.</summary>
        public void Click() { if (Usable) onClick.Invoke(); }
    }

    public class Slider : Selectable
    {
        private float _value, _min, _max = 1f;
        [field: NonSerialized] public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();
        public RectTransform fillRect { get; set; }
        public float minValue { get => _min; set { _min = value; Set(_value, true); } }
        public float maxValue { get => _max; set { _max = value; Set(_value, true); } }
        public float value { get => _value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        private void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, _min, _max);
            if (v == _value) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Toggle : Selectable
    {
        private bool _isOn;
        [field: NonSerialized] public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();
        public bool isOn { get => _isOn; set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
    }

    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
}
