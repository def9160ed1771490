/*
 * Drives two CrossPlatformInput virtual axes from a draggable on-screen knob. The axes are
 * registered while the component is enabled. Each drag moves the knob toward the pointer, clamped
 * to a circle of radius MovementRange around startPos, and writes the knob's offset divided by
 * MovementRange to the axes, giving values from -1 to 1. Pointer down switches DeviceTypeManager's
 * raycaster off and pointer up switches it back on; the overloads taking a Vector2 or nothing
 * repeat this for callers without an EventSystem event.
 */
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;

namespace Delta.Device
{
    public class SmartphoneJoystick : MonoBehaviour, IPointerDownHandler,IDragHandler,IPointerUpHandler
    {
        public int MovementRange = 100;
        public string horizontalAxisName = "Horizontal";
        public string verticalAxisName = "Vertical";
        public Vector3 startPos;
        public Vector3 initPos;
        CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis; // Reference to the joystick in the cross platform input
        CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis; // Reference to the joystick in the cross platform input

        void OnEnable()
        {
            CreateVirtualAxes();
        }

        private void Start()
        {
            // startPos is the knob's rest position and the centre of the drag circle; it stays
            // zero until Start.
            startPos = transform.position;
            initPos = startPos;
        }

        // 仮想化したアナログスティックの軸
        void UpdateVirtualAxes(Vector3 value)
        {
            // Leftだと右にマウスカーソルを進めた際に左に進んでいってしまうのでマイナスにしてる

            Vector3 axis = startPos - value;
            //LeftではY軸を逆にしないとカーソルを上げた際に下にカーソルが下がってしまったのでここで修正

            axis.y = -axis.y;

            axis /= MovementRange;

            // Net result: horizontal = (value.x - startPos.x) / MovementRange and vertical =
            // (value.y - startPos.y) / MovementRange. Example: startPos (200,200), value (300,200)
            // and range 100 give horizontal 1 and vertical 0.
            m_HorizontalVirtualAxis.Update(-axis.x);
            m_VerticalVirtualAxis.Update(axis.y);

        }


        void CreateVirtualAxes()
        {
            // 横軸・縦軸の使用を開始し、使用できる軸に横軸と縦軸を登録
            m_HorizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
            CrossPlatformInputManager.RegisterVirtualAxis(m_HorizontalVirtualAxis);
            m_VerticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
            CrossPlatformInputManager.RegisterVirtualAxis(m_VerticalVirtualAxis);
        }

        // ドラッグした時の処理
        public void OnDrag(PointerEventData data)
        {

            Vector3 pos = Vector3.zero;
            Vector2 vec = data.position - (Vector2)startPos;

            // Example: startPos (200,200) and pointer (350,200) give vec (150,0), which is longer
            // than 100, so the knob stops at (300,200).
            if (vec.magnitude > MovementRange)
            {
                pos = (Vector3)vec.normalized * MovementRange;
            }
            else
            {
                pos = (Vector3)vec;
            }

            transform.position = new Vector3(startPos.x + pos.x, 
                startPos.y + pos.y, 
                startPos.z + pos.z);

            UpdateVirtualAxes(transform.position);
        }

        // 指を離した時の処理
        public void OnPointerUp(PointerEventData data)
        {
            // Snapping back to startPos drives both axes to zero.
            transform.position = startPos;
            UpdateVirtualAxes(startPos);
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.ActiveRayCaster(true);
        }
        //指を押し続けたら（デバッグ用）
        public void  OnPointerDown(PointerEventData data)
        {
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.ActiveRayCaster(false);

        }
        private void OnDisable()
        {
            // Removing the axes on disable lets a later OnEnable register the same names again.
            m_HorizontalVirtualAxis.Remove();
            m_VerticalVirtualAxis.Remove();
        }
        public void OnDrag(Vector2 touchPos)
        {
            Vector3 pos = Vector3.zero;
            Vector2 vec = touchPos - (Vector2)startPos;

            if (vec.magnitude > MovementRange)
            {
                pos = (Vector3)vec.normalized * MovementRange;
            }
            else
            {
                pos = (Vector3)vec;
            }

            transform.position = new Vector3(startPos.x + pos.x,
                startPos.y + pos.y,
                startPos.z + pos.z);

            UpdateVirtualAxes(transform.position);
        }

        // 指を離した時の処理
        public void OnPointerUp()
        {
            // Evaluating at startPos zeros both axes.
            UpdateVirtualAxes(startPos);
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.ActiveRayCaster(true);
        }
        //指を押し続けたら（デバッグ用）
        public void OnPointerDown()
        {
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.ActiveRayCaster(false);

        }
    }
}
