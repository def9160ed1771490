/*
 * Holds the controls of the 3D view canvas and puts the most recently awakened one in the static
 * instance. Zoom is polled: callers pass a handler to ZoomValueChanged, which runs it only when
 * the slider moved since the last poll or setZoomValue. The rotate and move marks are optional.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 商品3D表示のUI: exit and reset buttons, background toggles, the zoom slider and the
    /// rotate / move marks. The open canvas is reachable through instance.
    /// </summary>
    public class Ui3DView : MonoBehaviour
    {
        /// <summary>
        /// A button that also turns its Toggle on when pressed.
        /// </summary>
        public class ToggleButton : UiColliderButton
        {
            public void SetOn()
            {
                // Without a Toggle on the same object a press does nothing more.
                Toggle toggle = GetComponent<Toggle>();
                if (toggle != null)
                {
                    toggle.isOn = true;
                }
            }

            protected override void BtAction()
            {
                // BtAction runs before the actions added with AddAction, so they see the toggle
                // already on; a press never turns it off.
                SetOn();
            }
        }

        public static Ui3DView instance { get; private set; }

        public UiColliderButton button1;
        public UiColliderButton button2;
        public ToggleButton toggle1;
        public ToggleButton toggle2;
        public ToggleButton toggle3;
        /// <summary>ズームのスライダー(Slider付き)</summary>
        public GameObject slider;
        [SerializeField] private GameObject rotMark;
        [SerializeField] private GameObject moveMark;

        /// <summary>
        /// Starts at -1 so the first poll reports any slider value other than -1.
        /// </summary>
        private float lastZoomValue_ = -1f;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            // Clears only while this is still the registered one, so destroying an older copy
            // keeps a newer instance.
            if (instance == this)
            {
                instance = null;
            }
        }

        public float getZoomValue()
        {
            return slider.GetComponent<Slider>().value;
        }

        public void setZoomValue(float value)
        {
            slider.GetComponent<Slider>().value = value;
            // Recording the set value keeps the next poll from reporting this change as a user
            // move.
            lastZoomValue_ = value;
        }

        /// <summary>
        /// スライダーが動かされていれば、その値で zoom を呼ぶ
        /// </summary>
        public void ZoomValueChanged(UnityAction<float> zoom)
        {
            float value = getZoomValue();
            // Example: last value 0.5 and slider at 0.7 calls zoom(0.7) once; a second poll at 0.7
            // does nothing.
            if (value != lastZoomValue_)
            {
                lastZoomValue_ = value;
                zoom(value);
            }
        }

        public void RotOn()
        {
            if (rotMark != null) rotMark.SetActive(true);
        }

        public void RotOff()
        {
            if (rotMark != null) rotMark.SetActive(false);
        }

        public void MoveOn()
        {
            if (moveMark != null) moveMark.SetActive(true);
        }

        public void MoveOff()
        {
            if (moveMark != null) moveMark.SetActive(false);
        }
    }
}
