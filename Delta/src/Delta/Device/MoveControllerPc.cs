/*
 * Reads keyboard and mouse for the non-VR controller. InputUpdate builds axisInput from WASD,
 * arrow keys or the public move flags, eases left-button drags into dragInput, and handles jump
 * and run; ZoomUpdate maps the scroll wheel and I/O keys to zoom. OnUpdate runs these via the
 * base, then the FPS or TPS update, then MoveUpdate.
 */
using UnityEngine;

namespace Delta.Device
{
    public class MoveControllerPc : MoveControllerNonVR
    {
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

        Vector2 prevInputPosition_ = Vector2.zero;
        Vector2 stopInputPosition_ = Vector2.zero;
        SmartphoneTouchManager.CTouchData camRotTouch_;
        bool isInputDown_ = false;
        bool isMoving_ = false;
        /// <summary>
        /// When true these act like the matching held key.
        /// </summary>
        public bool wMove = false;
        public bool aMove = false;
        public bool sMove = false;
        public bool dMove = false;

        protected override void InputUpdate()
        {
            OnMoveInput = false;
            // Cleared each frame; opposite keys cancel, so W+S gives y 0 yet still counts as move
            // input for running.
            axisInput = dragInput = Vector2.zero;

            // 移動ボタン
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) ||
                wMove)
            {
                OnMoveInput = true;
                axisInput.y += 1;
            }
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) ||
                sMove)
            {
                OnMoveInput = true;
                axisInput.y -= 1;
            }
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ||
                aMove)
            {
                OnMoveInput = true;
                axisInput.x -= 1;
            }
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ||
                dMove)
            {
                OnMoveInput = true;
                axisInput.x += 1;
            }

            float leap = 0;
            float speed = 0;
            if (controllType == ControllType.Fps)
            {
                leap = fpsLeap;
                speed = fpsSpeed;
            }
            else if (controllType == ControllType.Tps)
            {
                leap = tpsLeap;
                speed = tpsSpeed;
            }

            // Makes easing frame-rate independent: 0.1 at 60 fps gives about 0.167 per frame; long
            // frames cap it at 1.
            leap *= 100 * Time.deltaTime;
            if (leap > 1)
            {
                leap = 1;
            }
            if (Input.GetMouseButton(0) && !onGUI)
            {
                var inputPosition = (Vector2)Input.mousePosition;

                // First pressed frame starts from the current position, so the view does not jump.
                if (isInputDown_ == false)
                {
                    prevInputPosition_ = inputPosition;
                    isInputDown_ = true;
                }

                // prev chases the mouse by leap each frame. Example: mouse 100 px ahead, leap
                // 0.167, speed 0.1 gives diff 16.7, dragInput 1.67, and prev advances 16.7.
                var diff = (inputPosition - prevInputPosition_) * leap;
                dragInput = diff * speed;
                stopInputPosition_ = inputPosition;
                prevInputPosition_ += diff;
                isMoving_ = true;
            }
            else
            {
                isInputDown_ = false;

                // After release the view keeps gliding toward the release point; when a step would
                // reach it or under 0.01 remains, the rest is applied at once without the speed
                // factor.
                if (isMoving_)
                {
                    var diff = (stopInputPosition_ - prevInputPosition_) * leap;
                    dragInput = diff * speed;

                    var diffMag = diff.magnitude; //イージングをかけた後の位置
                    var diffMag2 = (stopInputPosition_ - prevInputPosition_).magnitude;//イージング掛ける前の位置
                    if (diffMag2 <= diffMag)
                    {
                        dragInput = stopInputPosition_ - prevInputPosition_; //まとめて値を反映させる
                        isMoving_ = false;
                    }
                    else if (Vector2.Distance(stopInputPosition_, prevInputPosition_) < 0.01f)
                    {
                        dragInput = stopInputPosition_ - prevInputPosition_; //まとめて値を反映させる
                        isMoving_ = false;
                    }
                    else
                    {
                        prevInputPosition_ += diff; //少しずつ値を反映させる
                    }
                }
            }


            if (Input.GetKeyDown(KeyCode.Space))
            {
                moveMgr.Jump();
            }

            // Running needs both move input and left Shift held.
            if (OnMoveInput)
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    moveMgr.IsRun = true;
                }
                else
                {
                    moveMgr.IsRun = false;
                }
            }
            else
            {
                moveMgr.IsRun = false;
            }


        }

        protected override void ZoomUpdate()
        {
            var current = cameraModeMgr.CurrentCameraModeInstance;
            if (current == null)
            {
                return;
            }
            var scrollAmount = 0f;

            scrollAmount = Input.GetAxis("Mouse ScrollWheel");

            if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                scrollAmount = 0f;
            }
            var pos = Input.mousePosition;
            if (pos.x < 0 || pos.y < 0 || pos.x > Screen.width || pos.y > Screen.height)
            {
                scrollAmount = 0f;
            }


            if (CameraModeManager.CurrentCameraMode == CameraMode.StaticCamera)
            {
                ZoomInput = scrollAmount * zoomSensitivity;
            }
            else
            {
                if (Input.GetKey(KeyCode.I) || scrollAmount > 0)
                {
                    current.zoomIn = true;
                }
                if (Input.GetKey(KeyCode.O) || scrollAmount < 0)
                {
                    current.zoomOut = true;
                }
            }
        }
    }
}
