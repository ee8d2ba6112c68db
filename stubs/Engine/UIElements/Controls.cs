// Stand-in: UI Toolkit Steuerelemente (Label, Button, Toggle, Slider, SliderInt, DropdownField, TextField); Änderungen von value feuern ChangeEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Label : TextElement { }

    public class Button : TextElement
    {
        public event Action clicked;
        /// <summary>Host-Aktion: ein Klick des Spielers; wirkt nur auf ein eingeschaltetes, sichtbares Element.</summary>
        public void Click()
        {
            if (!enabledInHierarchy || !displayedInHierarchy) return;
            clicked?.Invoke();
            SendEvent(new ClickEvent());
        }
    }

    public abstract class BaseField<TValueType> : VisualElement
    {
        private TValueType _value;
        public virtual TValueType value
        {
            get => _value;
            set
            {
                var v = Coerce(value);
                if (EqualityComparer<TValueType>.Default.Equals(_value, v)) return;
                _value = v;
                // Sent even while the element belongs to no panel, whereas Unity's BaseField sends
                // a ChangeEvent only when the element is attached to a panel and otherwise just
                // stores the value.
                SendEvent(new ChangeEvent<TValueType> { newValue = v });
            }
        }
        public void SetValueWithoutNotify(TValueType newValue) => _value = Coerce(newValue);
        public void RegisterValueChangedCallback(EventCallback<ChangeEvent<TValueType>> callback) => RegisterCallback(callback);
        protected virtual TValueType Coerce(TValueType v) => v;
    }

    public class Toggle : BaseField<bool> { }

    public class TextField : BaseField<string>
    {
        public TextField() { SetValueWithoutNotify(""); }
    }

    /// <summary>Schieberegler: value bleibt zwischen lowValue und highValue (Unity-Vorgabe 0..10).</summary>
    public abstract class BaseSlider<T> : BaseField<T> where T : IComparable<T>
    {
        public T lowValue { get; set; }
        public T highValue { get; set; }
        protected override T Coerce(T v) => v.CompareTo(lowValue) < 0 ? lowValue : v.CompareTo(highValue) > 0 ? highValue : v;
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() { highValue = 10f; }
    }

    public class SliderInt : BaseSlider<int>
    {
        public SliderInt() { highValue = 10; }
    }

    public class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; } = new List<string>();
        public int index
        {
            get => choices?.IndexOf(value) ?? -1;
            set => this.value = choices != null && value >= 0 && value < choices.Count ? choices[value] : null;
        }
    }
}
