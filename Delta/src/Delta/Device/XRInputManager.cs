/*
 * Polls the left- and right-hand XR controllers once per frame. Each frame the last snapshot
 * becomes previous and a fresh read of the trigger, menu, primary button and primary stick becomes
 * current. The Down and Up queries compare these two snapshots, so each is true on exactly one
 * frame per change and reflects this component's last Update. Velocity and angular velocity are
 * read live from the device on every call instead. A hand with no valid device reads as all false
 * with a zero stick.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.XR;

namespace Delta.Device
{
    /// <summary>
    /// XR のコントローラーの入力。毎フレーム左右の手のボタンとスティックを読み、
    /// 押した・離したフレームを判定する
    /// </summary>
    public class XRInputManager : SingletonMonoBehaviour<XRInputManager>
    {
        /// <summary>スティックを倒したとみなす大きさ</summary>
        private const float stickThreshold = 0.5f;

        /// <summary>
        /// Looked up by feature name rather than through CommonUsages. A device lacking the feature
        /// leaves the returned value zero.
        /// </summary>
        private static readonly InputFeatureUsage<Vector3> deviceVelocity = new InputFeatureUsage<Vector3>("DeviceVelocity");
        private static readonly InputFeatureUsage<Vector3> deviceAngularVelocity = new InputFeatureUsage<Vector3>("DeviceAngularVelocity");

        /// <summary>
        /// 1 つの手の 1 フレームの入力
        /// </summary>
        private struct HandInput
        {
            public bool trigger;
            public bool menu;
            public bool primary;
            public Vector2 stick;
        }

        /// <summary>
        /// Keyed by hand role. A missing key reads as the default struct: all false and a zero
        /// stick.
        /// </summary>
        private readonly Dictionary<InputDeviceRole, HandInput> current = new Dictionary<InputDeviceRole, HandInput>();
        private readonly Dictionary<InputDeviceRole, HandInput> previous = new Dictionary<InputDeviceRole, HandInput>();
        /// <summary>
        /// Reused as the output list of every device lookup.
        /// </summary>
        private readonly List<InputDevice> devices = new List<InputDevice>();

        private static readonly InputDeviceRole[] roles = { InputDeviceRole.LeftHanded, InputDeviceRole.RightHanded };

        private void Update()
        {
            foreach (InputDeviceRole role in roles)
            {
                HandInput input;
                current.TryGetValue(role, out input);
                // On the first frame previous is the default, so a button already held at startup
                // counts as a press.
                previous[role] = input;
                current[role] = Read(role);
            }
        }

        private HandInput Read(InputDeviceRole role)
        {
            var input = new HandInput();
            InputDevice device;
            if (!TryGetDevice(role, out device))
            {
                // No valid device for this hand, so it reads as nothing pressed.
                return input;
            }
            // A failed read leaves its field false or zero.
            device.TryGetFeatureValue(CommonUsages.triggerButton, out input.trigger);
            device.TryGetFeatureValue(CommonUsages.menuButton, out input.menu);
            device.TryGetFeatureValue(CommonUsages.primaryButton, out input.primary);
            device.TryGetFeatureValue(CommonUsages.primary2DAxis, out input.stick);
            return input;
        }

        private bool TryGetDevice(InputDeviceRole role, out InputDevice device)
        {
            // The first valid device with this role is used, and any others are ignored.
            InputDevices.GetDevicesWithRole(role, devices);
            foreach (InputDevice d in devices)
            {
                if (d.isValid)
                {
                    device = d;
                    return true;
                }
            }
            device = default(InputDevice);
            return false;
        }

        private HandInput Current(InputDeviceRole role)
        {
            HandInput input;
            current.TryGetValue(role, out input);
            return input;
        }

        private HandInput Previous(InputDeviceRole role)
        {
            HandInput input;
            previous.TryGetValue(role, out input);
            return input;
        }

        public bool GetTriggerDown(InputDeviceRole role)
        {
            // Example: previous false and current true gives true. On the next frame both are
            // true, so it gives false.
            return Current(role).trigger && !Previous(role).trigger;
        }

        public bool GetTriggerUp(InputDeviceRole role)
        {
            // True only on the frame the trigger goes from held to released.
            return !Current(role).trigger && Previous(role).trigger;
        }

        public bool GetDeviceMenuDown(InputDeviceRole role)
        {
            return Current(role).menu && !Previous(role).menu;
        }

        public bool GetPrimaryDown(InputDeviceRole role)
        {
            return Current(role).primary && !Previous(role).primary;
        }

        /// <summary>
        /// スティックの値
        /// </summary>
        public Vector2 GetPadStickValue(InputDeviceRole role)
        {
            return Current(role).stick;
        }

        /// <summary>
        /// 倒していたスティックを戻したフレームか
        /// </summary>
        public bool GetPadStickUp(InputDeviceRole role)
        {
            // Direction does not matter, only magnitude. Example with threshold 0.5: previous 0.8
            // and current 0.2 gives true; previous 0.4 gives false.
            return Current(role).stick.magnitude < stickThreshold && Previous(role).stick.magnitude >= stickThreshold;
        }

        /// <summary>
        /// コントローラーの速度(トラッキング空間)
        /// </summary>
        public Vector3 GetVelocity(InputDeviceRole role)
        {
            Vector3 value = Vector3.zero;
            InputDevice device;
            // The device is looked up on every call, not taken from the snapshot.
            if (TryGetDevice(role, out device))
            {
                device.TryGetFeatureValue(deviceVelocity, out value);
            }
            return value;
        }

        /// <summary>
        /// コントローラーの角速度(トラッキング空間)
        /// </summary>
        public Vector3 GetAngularVelocity(InputDeviceRole role)
        {
            Vector3 value = Vector3.zero;
            InputDevice device;
            if (TryGetDevice(role, out device))
            {
                device.TryGetFeatureValue(deviceAngularVelocity, out value);
            }
            return value;
        }
    }
}
