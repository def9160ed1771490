/*
 * Turns touches into movement (axisInput), camera drag (dragInput) and pinch zoom for the non-VR
 * base, and OnUpdate then runs the FPS or TPS update and the movement step. The first touch that
 * begins on the left half of the screen, away from UI, becomes a virtual stick. Its fingerId and
 * start position persist across frames until that finger ends or disappears. Any other lone moving
 * finger drags the camera, and a two-finger pinch zooms only while no stick finger is held.
 */
using UnityEngine;

namespace Delta.Device
{
    /// <summary>
    /// スマートフォンのタッチ操作。画面の左半分のタッチは触れた位置からの差で移動(仮想スティック)、
    /// 右半分のドラッグでカメラを回し、2本指のピンチでズームする
    /// </summary>
    public class MoveControllerSmartphone : MoveControllerNonVR
    {
        /// <summary>スティックを倒し切ったとみなすタッチの移動量(ピクセル)</summary>
        [SerializeField]
        private float stickRange = 100f;

        /// <summary>ジョイスティック以外の操作UI(カメラ撮影中などに隠す)</summary>
        [SerializeField]
        private GameObject[] otherJoyStickUI = new GameObject[0];

        /// <summary>
        /// -1 means no stick finger. A non-negative value is the tracked fingerId.
        /// </summary>
        private int stickFingerId_ = -1;
        private Vector2 stickStartPos_ = Vector2.zero;
        /// <summary>
        /// -1 means there was no pinch last frame, so the first two-finger frame only records the
        /// distance.
        /// </summary>
        private float prevPinchDistance_ = -1f;

        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (controllType == ControllType.Fps)
            {
                FpsTypeUpdate();
            }
            else
            {
                TpsTypeUpdate();
            }
            MoveUpdate();
        }

        protected override void InputUpdate()
        {
            // Inputs are reset every frame, so a released stick or a stopped drag yields zero
            // instead of the last value.
            OnMoveInput = false;
            axisInput = dragInput = Vector2.zero;
            // Drag is scaled by the speed of the current view mode.
            float speed = controllType == ControllType.Fps ? fpsSpeed : tpsSpeed;

            bool stickFound = false;
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                bool ended = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                if (touch.fingerId == stickFingerId_)
                {
                    if (ended)
                    {
                        // An ending stick touch is skipped without setting stickFound, so the
                        // stick is released below in the same frame.
                        continue;
                    }
                    stickFound = true;
                    // Example: with stickRange 100, a finger 50 px right of and 200 px above its
                    // start gives (0.5, 2). This is clamped to length 1, about (0.24, 0.97).
                    axisInput = Vector2.ClampMagnitude((touch.position - stickStartPos_) / stickRange, 1f);
                    OnMoveInput = axisInput != Vector2.zero;
                }
                else if (stickFingerId_ < 0 && touch.phase == TouchPhase.Began && touch.position.x < Screen.width * 0.5f && !onGUI)
                {
                    // A stick is claimed only when none is held, the touch just began on the left
                    // half, and the pointer is not over UI. axisInput stays zero on this first
                    // frame.
                    stickFingerId_ = touch.fingerId;
                    stickStartPos_ = touch.position;
                    stickFound = true;
                }
                else if (Input.touchCount == 1 && touch.phase == TouchPhase.Moved && !onGUI)
                {
                    // Requires exactly one touch, so while the stick finger is down a second
                    // finger does not turn the camera. deltaPosition is this frame's movement in
                    // pixels.
                    dragInput = touch.deltaPosition * speed;
                }
            }
            if (!stickFound)
            {
                // The stick finger was lifted or is no longer reported, so a new touch may claim
                // the stick.
                stickFingerId_ = -1;
            }
            // Touch input never runs.
            moveMgr.IsRun = false;
        }

        protected override void ZoomUpdate()
        {
            var current = cameraModeMgr.CurrentCameraModeInstance;
            // A pinch needs exactly two touches and no stick finger. Resetting the distance makes
            // the next pinch start without a jump.
            if (current == null || Input.touchCount != 2 || stickFingerId_ >= 0)
            {
                prevPinchDistance_ = -1f;
                return;
            }
            float distance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            if (prevPinchDistance_ >= 0f)
            {
                // Dividing by screen height makes the value independent of resolution. Example: on
                // a 1080 px screen, fingers spreading from 300 to 354 px give 0.05.
                float amount = (distance - prevPinchDistance_) / Screen.height;
                // The static camera gets an analog amount. Other modes only get a zoom-in or
                // zoom-out flag on the current mode instance.
                if (CameraModeManager.CurrentCameraMode == CameraMode.StaticCamera)
                {
                    ZoomInput = amount * zoomSensitivity;
                }
                else if (amount > 0)
                {
                    current.zoomIn = true;
                }
                else if (amount < 0)
                {
                    current.zoomOut = true;
                }
            }
            // Stored every frame, so amount is the change since the previous frame.
            prevPinchDistance_ = distance;
        }

        /// <summary>
        /// ジョイスティック以外の操作UIを隠す
        /// </summary>
        public void HideOtherJoyStickUI()
        {
            SetActiveOtherJoyStickUI(false);
        }

        /// <summary>
        /// ジョイスティック以外の操作UIを表示する
        /// </summary>
        public void ShowOtherJoyStickUI()
        {
            SetActiveOtherJoyStickUI(true);
        }

        private void SetActiveOtherJoyStickUI(bool isActive)
        {
            foreach (var ui in otherJoyStickUI)
            {
                if (ui != null)
                {
                    ui.SetActive(isActive);
                }
            }
        }
    }
}
