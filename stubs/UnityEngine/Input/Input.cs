// Part of the plain engine stand-in (assembly UnityEngine): stands in for the engine's Input.
// There is no device here: the state is what StandInInput sets (from a test or the driver). A press
// or release set while Time.frameCount is F is seen by GetKeyDown/GetKeyUp until frame F+1 ends.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held_ = new HashSet<KeyCode>();
        internal static readonly Dictionary<KeyCode, int> down_ = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<KeyCode, int> up_ = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<string, float> axes_ = new Dictionary<string, float>();
        internal static readonly List<Touch> touches_ = new List<Touch>();

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }

        public static bool GetKey(KeyCode key) => held_.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Recent(down_, key);
        public static bool GetKeyUp(KeyCode key) => Recent(up_, key);

        static bool Recent(Dictionary<KeyCode, int> edges, KeyCode key)
        {
            return edges.TryGetValue(key, out var frame) && Time.frameCount <= frame + 1;
        }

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
    /// Stand-in only: sets the input state the engine would read from devices.
    /// </summary>
    public static class StandInInput
    {
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
            {
                if (Input.held_.Add(key))
                {
                    Input.down_[key] = Time.frameCount;
                }
            }
            else if (Input.held_.Remove(key))
            {
                Input.up_[key] = Time.frameCount;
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
    }
}
