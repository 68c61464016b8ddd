// Stand-in for UnityEngine.Input: keys, buttons and axes as the host sets them through EngineHost
// (SetKey / SetButton / SetAxis), and the on-screen keyboard it shows while it types (SetKeyboard). A gamepad's
// button "Joystick Button N" is also its key JoystickButtonN; the gamepad is reported attached once one of its
// buttons was pressed. Unity's default axes Horizontal and Vertical are the arrow keys. No accelerometer, touch
// screen or mouse is attached.
namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKey(KeyCode key) { return EngineHost.keys.Get(key); }
        public static bool GetKeyDown(KeyCode key) { return EngineHost.keys.Down(key); }
        public static bool GetKeyUp(KeyCode key) { return EngineHost.keys.Up(key); }

        public static bool GetButton(string buttonName) { return EngineHost.buttons.Get(buttonName) || EngineHost.keys.Get(Key(buttonName)); }
        public static bool GetButtonDown(string buttonName) { return EngineHost.buttons.Down(buttonName) || EngineHost.keys.Down(Key(buttonName)); }
        public static bool GetButtonUp(string buttonName) { return EngineHost.buttons.Up(buttonName) || EngineHost.keys.Up(Key(buttonName)); }

        static KeyCode Key(string buttonName)
        {
            int n;
            return buttonName.StartsWith("Joystick Button ") && int.TryParse(buttonName.Substring(16), out n) ? KeyCode.JoystickButton0 + n : KeyCode.None;
        }

        public static float GetAxisRaw(string axisName)
        {
            float v;
            if (EngineHost.axes.TryGetValue(axisName, out v)) return v;
            if (axisName == "Horizontal") return (GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) ? 1 : 0);
            if (axisName == "Vertical") return (GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.DownArrow) ? 1 : 0);
            return 0;
        }
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static int touchCount { get { return 0; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static string[] GetJoystickNames() { return EngineHost.gamepadUsed ? new[] { "Gamepad" } : new string[0]; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19
    }

    /// <summary>The on-screen keyboard: visible while the host types (EngineHost.SetKeyboard).</summary>
    public class TouchScreenKeyboard
    {
        public static bool visible { get; internal set; }
    }
}
