// Stand-in: UnityEngine.InputSystem — Tastatur und Maus, deren Tasten der Host pro Frame setzt (Press/Release/Tap).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        Space, Tab, Escape, LeftAlt, F, M, N,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9
    }

    /// <summary>Eingabezustand aller Tasten: was der Host setzt, gilt ab dem nächsten Frame.</summary>
    internal static class InputState
    {
        internal static readonly List<ButtonControl> Buttons = new List<ButtonControl>();
        internal static void NewFrame()
        {
            foreach (var b in Buttons) b.Advance();
            Mouse.current.Advance();
        }
        internal static void ResetAll()
        {
            foreach (var b in Buttons) b.Clear();
            Mouse.current.Clear();
        }
    }

    public class ButtonControl
    {
        private bool _requested, _down, _wasDown, _tap;
        internal ButtonControl() { InputState.Buttons.Add(this); }
        public bool isPressed => _down;
        public bool wasPressedThisFrame => _down && !_wasDown;
        public bool wasReleasedThisFrame => !_down && _wasDown;
        /// <summary>Host: Taste gedrückt halten (ab dem nächsten Frame).</summary>
        public void Press() => _requested = true;
        /// <summary>Host: Taste loslassen (ab dem nächsten Frame).</summary>
        public void Release() => _requested = false;
        /// <summary>Host: Taste für genau einen Frame drücken.</summary>
        public void Tap() { _requested = true; _tap = true; }
        internal void Advance()
        {
            _wasDown = _down;
            _down = _requested;
            if (_tap) { _tap = false; _requested = false; }
        }
        internal void Clear() { _requested = _down = _wasDown = _tap = false; }
    }

    public class Vector2Control
    {
        internal Vector2 Value;
        public Vector2 ReadValue() => Value;
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, ButtonControl> _keys = new Dictionary<Key, ButtonControl>();
        public static Keyboard current { get; } = new Keyboard();
        private Keyboard() { foreach (Key k in Enum.GetValues(typeof(Key))) _keys[k] = new ButtonControl(); }
        public ButtonControl this[Key key] => _keys[key];
        public ButtonControl spaceKey => _keys[Key.Space];
        public ButtonControl tabKey => _keys[Key.Tab];
        public ButtonControl escapeKey => _keys[Key.Escape];
        public ButtonControl fKey => _keys[Key.F];
        public ButtonControl mKey => _keys[Key.M];
        public ButtonControl nKey => _keys[Key.N];
        public ButtonControl digit1Key => _keys[Key.Digit1]; public ButtonControl digit2Key => _keys[Key.Digit2]; public ButtonControl digit3Key => _keys[Key.Digit3];
        public ButtonControl digit4Key => _keys[Key.Digit4]; public ButtonControl digit5Key => _keys[Key.Digit5]; public ButtonControl digit6Key => _keys[Key.Digit6];
        public ButtonControl digit7Key => _keys[Key.Digit7]; public ButtonControl digit8Key => _keys[Key.Digit8]; public ButtonControl digit9Key => _keys[Key.Digit9];
    }

    public class Mouse
    {
        private Vector2 _nextDelta, _nextScroll;
        public static Mouse current { get; } = new Mouse();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        /// <summary>Host: Mausposition in Bildschirmpixeln.</summary>
        public void SetPosition(Vector2 p) => position.Value = p;
        /// <summary>Host: Mausbewegung für den nächsten Frame.</summary>
        public void SetDelta(Vector2 d) => _nextDelta = d;
        /// <summary>Host: Mausrad für den nächsten Frame.</summary>
        public void SetScroll(Vector2 s) => _nextScroll = s;
        internal void Advance() { delta.Value = _nextDelta; scroll.Value = _nextScroll; _nextDelta = _nextScroll = Vector2.zero; }
        internal void Clear() { _nextDelta = _nextScroll = Vector2.zero; delta.Value = scroll.Value = Vector2.zero; position.Value = new Vector2(Screen.width / 2f, Screen.height / 2f); }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>Stand-in des UI-Eingabemoduls: nur als Komponente vorhanden.</summary>
    public class InputSystemUIInputModule : MonoBehaviour { }
}
