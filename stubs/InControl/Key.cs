// Stands in for InControl's Key and Mouse controls (the values the game names), read from the engine stand-in's Input.
using UnityEngine;

namespace InControl
{
    public enum Key
    {
        A, B, C, D, E, F, G, H, I, K, L, M, O, P, Q, R, S, U, V, W, X, Z,
        Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8,
        F1, F2, F3, F4, F5, F10, F11,
        Backquote, Control, Delete, Escape, LeftBracket, RightBracket, PageDown, PageUp, Period, Return, Space, Tab
    }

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
            if (key >= Key.Key1 && key <= Key.Key8) return KeyCode.Alpha1 + (key - Key.Key1);
            if (key >= Key.F1 && key <= Key.F5) return KeyCode.F1 + (key - Key.F1);
            if (key == Key.F10 || key == Key.F11) return KeyCode.F10 + (key - Key.F10);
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
