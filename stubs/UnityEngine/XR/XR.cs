// Part of the plain engine stand-in: XR settings and input devices. The stand-in has no headset: no device is present,
// loading a device by name records it and enabling XR keeps the flag.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye = 0, RightEye = 1, CenterEye = 2, Head = 3, LeftHand = 4, RightHand = 5, GameController = 6, TrackingReference = 7, HardwareTracker = 8 }
    public enum InputDeviceRole : uint { Unknown = 0, Generic = 1, LeftHanded = 2, RightHanded = 3, GameController = 4, TrackingReference = 5, HardwareTracker = 6, LegacyController = 7 }

    [Flags]
    public enum InputDeviceCharacteristics : uint { None = 0, HeadMounted = 1, Camera = 2, HeldInHand = 4, HandTracking = 8, EyeTracking = 16, TrackedDevice = 32, Controller = 64, TrackingReference = 128, Left = 256, Right = 512, Simulated6DOF = 1024 }

    public static class XRSettings
    {
        static string s_loaded = "";
        static bool s_enabled;

        public enum StereoRenderingMode { MultiPass = 0, SinglePass = 1, SinglePassInstanced = 2, SinglePassMultiview = 3 }

        public static bool enabled { get { return s_enabled; } set { s_enabled = value && s_loaded.Length > 0; } }
        public static bool isDeviceActive { get { return false; } }
        public static string loadedDeviceName { get { return s_loaded; } }
        /// <summary>
        /// Always just "None" here; Unity lists the XR devices included at build time.
        /// </summary>
        public static string[] supportedDevices { get { return new[] { "None" }; } }
        public static bool showDeviceView { get; set; } = true;
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        public static float renderViewportScale { get; set; } = 1f;
        public static int eyeTextureWidth { get { return 0; } }
        public static int eyeTextureHeight { get { return 0; } }
        public static StereoRenderingMode stereoRenderingMode { get { return StereoRenderingMode.MultiPass; } }

        /// <summary>
        /// The name takes effect at once, and a null or "None" name clears it and turns XR off;
        /// Unity loads the device at the end of the frame, so loadedDeviceName changes only then.
        /// </summary>
        public static void LoadDeviceByName(string deviceName) { s_loaded = deviceName == null || deviceName == "None" ? "" : deviceName; if (s_loaded.Length == 0) s_enabled = false; }
        public static void LoadDeviceByName(string[] prioritizedDeviceNameList) { LoadDeviceByName(prioritizedDeviceNameList != null && prioritizedDeviceNameList.Length > 0 ? prioritizedDeviceNameList[0] : null); }
    }

    public static class XRDevice
    {
        public static bool isPresent { get { return false; } }
        public static string model { get { return ""; } }
        public static float refreshRate { get { return 0f; } }
        public static float fovZoomFactor { get; set; } = 1f;
    }

    public struct InputFeatureUsage<T>
    {
        public string name { get; }
        public InputFeatureUsage(string usageName) { name = usageName; }
    }

    public static class CommonUsages
    {
        public static InputFeatureUsage<bool> primaryButton = new InputFeatureUsage<bool>("PrimaryButton");
        public static InputFeatureUsage<bool> secondaryButton = new InputFeatureUsage<bool>("SecondaryButton");
        public static InputFeatureUsage<bool> triggerButton = new InputFeatureUsage<bool>("TriggerButton");
        public static InputFeatureUsage<bool> gripButton = new InputFeatureUsage<bool>("GripButton");
        public static InputFeatureUsage<bool> menuButton = new InputFeatureUsage<bool>("MenuButton");
        public static InputFeatureUsage<bool> primary2DAxisClick = new InputFeatureUsage<bool>("Primary2DAxisClick");
        public static InputFeatureUsage<bool> primary2DAxisTouch = new InputFeatureUsage<bool>("Primary2DAxisTouch");
        public static InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("Trigger");
        public static InputFeatureUsage<float> grip = new InputFeatureUsage<float>("Grip");
        public static InputFeatureUsage<Vector2> primary2DAxis = new InputFeatureUsage<Vector2>("Primary2DAxis");
        public static InputFeatureUsage<Vector3> devicePosition = new InputFeatureUsage<Vector3>("DevicePosition");
        public static InputFeatureUsage<Quaternion> deviceRotation = new InputFeatureUsage<Quaternion>("DeviceRotation");
        public static InputFeatureUsage<bool> isTracked = new InputFeatureUsage<bool>("IsTracked");
    }

    public struct InputDevice : IEquatable<InputDevice>
    {
        public bool isValid { get { return false; } }
        public string name { get { return null; } }
        public string manufacturer { get { return null; } }
        public InputDeviceRole role { get { return InputDeviceRole.Unknown; } }
        public InputDeviceCharacteristics characteristics { get { return InputDeviceCharacteristics.None; } }
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) { value = false; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) { value = 0f; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) { value = Vector2.zero; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Vector3> usage, out Vector3 value) { value = Vector3.zero; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Quaternion> usage, out Quaternion value) { value = Quaternion.identity; return false; }
        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f) { return false; }
        public void StopHaptics() { }
        /// <summary>
        /// Any two devices compare equal here and all share hash code 0; Unity compares the
        /// devices' identifiers.
        /// </summary>
        public bool Equals(InputDevice other) { return true; }
        public override bool Equals(object obj) { return obj is InputDevice; }
        public override int GetHashCode() { return 0; }
    }

    public static class InputDevices
    {
        public static event Action<InputDevice> deviceConnected;
        public static event Action<InputDevice> deviceDisconnected;
        public static InputDevice GetDeviceAtXRNode(XRNode node) { return default(InputDevice); }
        public static void GetDevices(List<InputDevice> inputDevices) { inputDevices.Clear(); }
        public static void GetDevicesAtXRNode(XRNode node, List<InputDevice> inputDevices) { inputDevices.Clear(); }
        public static void GetDevicesWithRole(InputDeviceRole role, List<InputDevice> inputDevices) { inputDevices.Clear(); }
        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices) { inputDevices.Clear(); }
    }

    public static class InputTracking
    {
        public static Vector3 GetLocalPosition(XRNode node) { return Vector3.zero; }
        public static Quaternion GetLocalRotation(XRNode node) { return Quaternion.identity; }
        public static void Recenter() { }
        public static bool disablePositionalTracking { get; set; }
    }
}
