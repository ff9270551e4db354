// Stands in for InControl's Key and Mouse controls (each keyboard key of KeyCode, Control for either; the mouse controls the game names), read from the engine stand-in's Input.
using UnityEngine;

namespace InControl
{
    public enum Key
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9, PadPeriod, PadDivide, PadMultiply, PadMinus, PadPlus, PadEnter, PadEquals,
        Control, LeftShift, RightShift, LeftAlt, RightAlt, LeftCommand, RightCommand, LeftWindows, RightWindows,
        Backquote, Backslash, Backspace, CapsLock, Clear, Comma, Delete, End, Equals, Escape, Home, Insert, LeftBracket, Minus, Numlock,
        PageDown, PageUp, Pause, Period, Quote, Return, RightBracket, ScrollLock, Semicolon, Slash, Space, Tab
    }

    /// <summary>
    /// Only these six controls exist in this stub, whereas InControl's Mouse also has movement axes
    /// and more buttons.
    /// </summary>
    public enum Mouse { LeftButton, RightButton, MiddleButton, Button4, PositiveScrollWheel, NegativeScrollWheel }

    internal static class Controls
    {
        public static bool IsHeld(Key key)
        {
            if (key == Key.Control) return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            return Input.GetKey(CodeFor(key));
        }

        static KeyCode CodeFor(Key key)
        {
            switch (key)
            {
                case Key.Backquote: return KeyCode.BackQuote;
                case Key.Delete: return KeyCode.Delete;
                case Key.Escape: return KeyCode.Escape;
                case Key.LeftBracket: return KeyCode.LeftBracket;
                case Key.RightBracket: return KeyCode.RightBracket;
                case Key.PageDown: return KeyCode.PageDown;
                case Key.PageUp: return KeyCode.PageUp;
                case Key.Period: return KeyCode.Period;
                case Key.Return: return KeyCode.Return;
                case Key.Space: return KeyCode.Space;
                case Key.Tab: return KeyCode.Tab;
            }
            if (key >= Key.Key0 && key <= Key.Key9) return KeyCode.Alpha0 + (key - Key.Key0);
            if (key >= Key.Pad0 && key <= Key.Pad9) return KeyCode.Keypad0 + (key - Key.Pad0);
            if (key >= Key.PadPeriod && key <= Key.PadEquals) return KeyCode.KeypadPeriod + (key - Key.PadPeriod);
            return (KeyCode)System.Enum.Parse(typeof(KeyCode), key.ToString());
        }

        // How far the mouse control is pushed this frame: 1 for a held button, the scroll amount for the wheel.
        public static float ValueOf(Mouse control)
        {
            float scroll = Input.mouseScrollDelta.y;
            switch (control)
            {
                case Mouse.PositiveScrollWheel: return Mathf.Max(0f, scroll);
                case Mouse.NegativeScrollWheel: return Mathf.Max(0f, -scroll);
                default: return Input.GetMouseButton((int)control) ? 1f : 0f;
            }
        }
    }
}
