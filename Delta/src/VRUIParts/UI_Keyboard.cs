using UnityEngine;
using UnityEngine.UI;

namespace VRUIParts
{
    /// <summary>
    /// The on-screen keyboard for VR: shown in front of the user, typing into an input field or into the
    /// web view.
    /// </summary>
    public class UI_Keyboard : MonoBehaviour
    {
        /// <summary>
        /// Distance in front of the camera the keyboard is placed at.
        /// </summary>
        private const float FRONT_DISTANCE = 0.6f;
        /// <summary>
        /// How far below eye height the keyboard is placed.
        /// </summary>
        private const float FRONT_DOWN = 0.3f;

        private static UI_Keyboard instance_;

        private InputField target_;
        private bool forWebView_;

        public static UI_Keyboard Instance
        {
            get
            {
                if (instance_ == null)
                {
                    instance_ = FindObjectOfType<UI_Keyboard>();
                    if (instance_ == null)
                    {
                        instance_ = new GameObject("UI_Keyboard").AddComponent<UI_Keyboard>();
                    }
                }
                return instance_;
            }
        }

        private void Awake()
        {
            if (instance_ == null)
            {
                instance_ = this;
            }
        }

        private void OnDestroy()
        {
            if (instance_ == this)
            {
                instance_ = null;
            }
        }

        /// <summary>
        /// Places the keyboard in front of the main camera, level and facing it.
        /// </summary>
        public void SetVRKeyboardFront()
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return;
            }
            Vector3 forward = camera.transform.forward;
            forward.y = 0.0f;
            if (forward.sqrMagnitude < 0.0001f)
            {
                forward = Vector3.forward;
            }
            forward.Normalize();
            transform.position = camera.transform.position + forward * FRONT_DISTANCE + Vector3.down * FRONT_DOWN;
            transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        }

        /// <summary>
        /// Shows the keyboard typing into the input field, or into the web view when forWebView is set.
        /// </summary>
        public void Activate(InputField target, bool forWebView)
        {
            target_ = target;
            forWebView_ = forWebView;
            gameObject.SetActive(true);
        }
    }
}
