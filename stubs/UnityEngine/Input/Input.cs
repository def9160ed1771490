// Part of the plain engine stand-in (assembly UnityEngine): stands in for the engine's Input.
// There is no device here: the state is what StandInInput sets (from a test or the driver).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held_ = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down_ = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up_ = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes_ = new Dictionary<string, float>();
        internal static readonly List<Touch> touches_ = new List<Touch>();

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }

        public static bool GetKey(KeyCode key) => held_.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down_.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up_.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName)
        {
            return axes_.TryGetValue(axisName, out var v) ? v : 0f;
        }

        public static void ResetInputAxes()
        {
            axes_.Clear();
            held_.Clear();
            down_.Clear();
            up_.Clear();
        }

        public static int touchCount => touches_.Count;
        public static Touch[] touches => touches_.ToArray();
        public static Touch GetTouch(int index) => touches_[index];
    }

    /// <summary>
    /// Stand-in only: sets the input state the engine would read from devices. A key press or
    /// release is seen by GetKeyDown/GetKeyUp until EndFrame, which the driver calls after each
    /// frame.
    /// </summary>
    public static class StandInInput
    {
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
            {
                if (Input.held_.Add(key))
                {
                    Input.down_.Add(key);
                }
            }
            else if (Input.held_.Remove(key))
            {
                Input.up_.Add(key);
            }
        }

        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;
        public static void SetScrollDelta(Vector2 delta) => Input.mouseScrollDelta = delta;
        public static void SetAxis(string axisName, float value) => Input.axes_[axisName] = value;

        public static void SetTouches(params Touch[] touches)
        {
            Input.touches_.Clear();
            Input.touches_.AddRange(touches);
        }

        public static void EndFrame()
        {
            Input.down_.Clear();
            Input.up_.Clear();
        }
    }
}
