// Stands in for the engine (UnityEngine): Input, the keyboard and mouse state, fed by the start
// between frames (SetKey, SetMouseButton, SetMousePosition, SetScroll) and read by the game.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> previous = new HashSet<KeyCode>();
        static Vector2 scroll;

        // The pointer starts in the middle of the screen, away from the edges that scroll the view.
        public static Vector3 mousePosition { get; private set; } = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
        public static Vector2 mouseScrollDelta => scroll;

        // Feeding, used by the start between frames.
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) down.Add(key); else down.Remove(key); }
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetScroll(float delta) => scroll = new Vector2(0, delta);

        // The frame is over: this frame's state becomes the previous one, the scroll is used up.
        internal static void EndFrame()
        {
            previous.Clear();
            previous.UnionWith(down);
            scroll = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !down.Contains(key) && previous.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    }

    // The engine's key codes (values as the engine numbers them).
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
