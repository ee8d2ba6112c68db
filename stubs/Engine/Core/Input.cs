// Stand-in: UnityEngine.InputSystem — Tastatur und Maus, deren Tasten der Host pro Frame setzt (Press/Release/Tap).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
        F1 = 94, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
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
        internal static void EndFrame() { }
        internal static void ResetAll()
        {
            foreach (var b in Buttons) b.Clear();
            Mouse.current.Clear();
        }
    }

    public abstract class InputControl<TValue> where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class ButtonControl : InputControl<float>
    {
        private bool _requested, _down, _wasDown, _tap;
        internal ButtonControl() { InputState.Buttons.Add(this); }
        public bool isPressed => _down;
        public bool wasPressedThisFrame => _down && !_wasDown;
        public bool wasReleasedThisFrame => !_down && _wasDown;
        public override float ReadValue() => _down ? 1f : 0f;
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

    public class KeyControl : ButtonControl { public Key keyCode { get; internal set; } }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 Value;
        public override Vector2 ReadValue() => Value;
        public float x => Value.x;
        public float y => Value.y;
    }

    public abstract class InputDevice { public bool enabled => true; }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; } = new Keyboard();
        private Keyboard() { foreach (Key k in Enum.GetValues(typeof(Key))) _keys[k] = new KeyControl { keyCode = k }; }
        public KeyControl this[Key key] => _keys[key];
        public KeyControl anyKey => _keys[Key.None];
        public KeyControl spaceKey => _keys[Key.Space];
        public KeyControl enterKey => _keys[Key.Enter];
        public KeyControl tabKey => _keys[Key.Tab];
        public KeyControl escapeKey => _keys[Key.Escape];
        public KeyControl leftShiftKey => _keys[Key.LeftShift];
        public KeyControl leftCtrlKey => _keys[Key.LeftCtrl];
        public KeyControl backquoteKey => _keys[Key.Backquote];
        public KeyControl aKey => _keys[Key.A]; public KeyControl bKey => _keys[Key.B]; public KeyControl cKey => _keys[Key.C];
        public KeyControl dKey => _keys[Key.D]; public KeyControl eKey => _keys[Key.E]; public KeyControl fKey => _keys[Key.F];
        public KeyControl gKey => _keys[Key.G]; public KeyControl hKey => _keys[Key.H]; public KeyControl iKey => _keys[Key.I];
        public KeyControl jKey => _keys[Key.J]; public KeyControl kKey => _keys[Key.K]; public KeyControl lKey => _keys[Key.L];
        public KeyControl mKey => _keys[Key.M]; public KeyControl nKey => _keys[Key.N]; public KeyControl oKey => _keys[Key.O];
        public KeyControl pKey => _keys[Key.P]; public KeyControl qKey => _keys[Key.Q]; public KeyControl rKey => _keys[Key.R];
        public KeyControl sKey => _keys[Key.S]; public KeyControl tKey => _keys[Key.T]; public KeyControl uKey => _keys[Key.U];
        public KeyControl vKey => _keys[Key.V]; public KeyControl wKey => _keys[Key.W]; public KeyControl xKey => _keys[Key.X];
        public KeyControl yKey => _keys[Key.Y]; public KeyControl zKey => _keys[Key.Z];
        public KeyControl digit1Key => _keys[Key.Digit1]; public KeyControl digit2Key => _keys[Key.Digit2]; public KeyControl digit3Key => _keys[Key.Digit3];
        public KeyControl digit4Key => _keys[Key.Digit4]; public KeyControl digit5Key => _keys[Key.Digit5]; public KeyControl digit6Key => _keys[Key.Digit6];
        public KeyControl digit7Key => _keys[Key.Digit7]; public KeyControl digit8Key => _keys[Key.Digit8]; public KeyControl digit9Key => _keys[Key.Digit9];
        public KeyControl digit0Key => _keys[Key.Digit0];
    }

    public class Mouse : InputDevice
    {
        private Vector2 _nextDelta, _nextScroll;
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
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
        public void WarpCursorPosition(Vector2 p) => position.Value = p;
        internal void Advance() { delta.Value = _nextDelta; scroll.Value = _nextScroll; _nextDelta = _nextScroll = Vector2.zero; }
        internal void Clear() { _nextDelta = _nextScroll = Vector2.zero; delta.Value = scroll.Value = Vector2.zero; position.Value = new Vector2(Screen.width / 2f, Screen.height / 2f); }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>Stand-in des UI-Eingabemoduls: nur als Komponente vorhanden.</summary>
    public class InputSystemUIInputModule : MonoBehaviour { }
}
