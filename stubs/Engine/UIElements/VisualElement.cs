// Stand-in: UI Toolkit Grundlagen (VisualElement, Events, Style, Klassen, Q<T>) als reine Zustandshalter ohne Layout/Rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex = 0, None = 1 }

    /// <summary>
    /// Holds only a value, unlike Unity's StyleEnum, which also carries a StyleKeyword such as Null
    /// or Initial.
    /// </summary>
    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value { get; set; }
        public StyleEnum(T v) { value = v; }
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
    }

    public abstract class EventBase { }
    public class ClickEvent : EventBase { }
    public class ChangeEvent<T> : EventBase
    {
        public T newValue { get; set; }
    }
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class VisualElement
    {
        private sealed class InlineStyle : IStyle { public StyleEnum<DisplayStyle> display { get; set; } }

        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly HashSet<string> _classes = new HashSet<string>();
        private readonly List<(Delegate callback, Action<EventBase> invoke)> _callbacks = new List<(Delegate, Action<EventBase>)>();

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public IStyle style { get; } = new InlineStyle();
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent?.enabledInHierarchy ?? true);
        /// <summary>Nicht per display:none verborgen, auch nicht über einen Vorfahren.</summary>
        internal bool displayedInHierarchy => style.display.value != DisplayStyle.None && (parent?.displayedInHierarchy ?? true);

        public void Add(VisualElement child)
        {
            child.parent?._children.Remove(child);
            child.parent = this;
            _children.Add(child);
        }

        /// <summary>Erstes Element (dieses oder ein Nachfahre, in Baumreihenfolge) vom Typ T mit diesem Namen (null: beliebig).</summary>
        public T Q<T>(string name = null) where T : VisualElement
        {
            if (this is T self && (name == null || this.name == name)) return self;
            foreach (var c in _children)
            {
                var found = c.Q<T>(name);
                if (found != null) return found;
            }
            return null;
        }

        public void AddToClassList(string className) => _classes.Add(className);
        public void RemoveFromClassList(string className) => _classes.Remove(className);
        public bool ClassListContains(string className) => _classes.Contains(className);
        public void SetEnabled(bool value) => enabledSelf = value;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase
        {
            if (!_callbacks.Exists(c => Equals(c.callback, callback)))
                _callbacks.Add((callback, e => { if (e is TEventType t) callback(t); }));
        }
        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase
            => _callbacks.RemoveAll(c => Equals(c.callback, callback));

        /// <summary>Schickt ein Ereignis an die für seinen Typ angemeldeten Callbacks dieses Elements.</summary>
        internal void SendEvent(EventBase e)
        {
            // Runs only this element's own callbacks, at once and with no propagation to
            // ancestors, unlike Unity, whose SendEvent queues the event for the panel to dispatch
            // through trickle-down and bubble-up phases.
            foreach (var c in _callbacks.ToArray()) c.invoke(e);
        }
    }
}
