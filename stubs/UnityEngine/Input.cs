// Part of the engine stand-in: keyboard, axes, mouse and touch input set by the host, and the
// input-system Gamepad list (empty unless the host adds one).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Members here are numbered from zero, unlike Unity's fixed KeyCode values, so int casts to or
    /// from KeyCode differ.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_HostKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Previous = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static readonly HashSet<int> s_Mouse = new HashSet<int>();
        internal static readonly List<Touch> s_Touches = new List<Touch>();
        static List<Touch> s_FrameTouches = new List<Touch>();

        // Called once a frame: what the host set becomes this frame's input.
        internal static void NextFrame()
        {
            s_Previous = s_Held;
            s_Held = new HashSet<KeyCode>(s_HostKeys);
            s_FrameTouches = new List<Touch>(s_Touches);
            s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
        }
        internal static void Reset()
        {
            s_HostKeys.Clear(); s_Held.Clear(); s_Previous.Clear(); s_Axes.Clear(); s_Mouse.Clear(); s_Touches.Clear(); s_FrameTouches.Clear();
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Held.Contains(key) && !s_Previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Held.Contains(key) && s_Previous.Contains(key);
        /// <summary>
        /// An axis that was never set gives 0 here, unlike Unity, which throws for an axis that is
        /// not set up.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetMouseButton(int button) => s_Mouse.Contains(button);
        public static int touchCount => s_FrameTouches.Count;
        public static Touch GetTouch(int index) => s_FrameTouches[index];
        /// <summary>
        /// Always zero in this stub, unlike Unity, which gives the pointer's pixel position.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;
    }
}

namespace UnityEngine.InputSystem
{
    public class AxisControl
    {
        public float value;
        public float ReadValue() => value;
    }
    public class StickControl
    {
        public AxisControl x = new AxisControl(), y = new AxisControl();
    }
    public class ButtonControl
    {
        public bool isPressed, wasPressedThisFrame, wasReleasedThisFrame;
    }

    public class Gamepad
    {
        public static readonly List<Gamepad> all = new List<Gamepad>();
        public StickControl leftStick = new StickControl(), rightStick = new StickControl();
        public ButtonControl leftShoulder = new ButtonControl(), rightShoulder = new ButtonControl();
    }
}
