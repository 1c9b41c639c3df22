// Stand-in for the Unity engine API (not Unity's code): Input, fed by the host, and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's KeyCode has many more members and other values, such as Space as 32 and A as 97.
    /// Here the values count up from zero.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static bool GetMouseButton(int button) => buttons.Contains(button);
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);
        public static bool anyKey => keys.Count > 0 || buttons.Count > 0;
        public static bool anyKeyDown => keysDown.Count > 0 || buttonsDown.Count > 0;
        /// <summary>
        /// An unknown axis gives 0 here, while Unity raises an error for it.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        // Host API: a change of a held state sets this frame's down or up flag.
        public static void SetKey(KeyCode key, bool held)
        {
            if (held ? keys.Add(key) : keys.Remove(key)) (held ? keysDown : keysUp).Add(key);
        }

        public static void SetMouseButton(int button, bool held)
        {
            if (held ? buttons.Add(button) : buttons.Remove(button)) (held ? buttonsDown : buttonsUp).Add(button);
        }

        // Host API: the value lasts for one frame.
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame()
        {
            keysDown.Clear(); keysUp.Clear();
            buttonsDown.Clear(); buttonsUp.Clear();
            axes.Clear();
        }
    }
}
