/*
 * Gives one touch API over device touches and, in the editor, the mouse. Outside the editor, each
 * query reads Input.GetTouch directly. In the editor the mouse acts as a touch, and holding Left
 * Control adds an emulated touch 0 kept in touchInfo0_. Update must refresh touchInfo0_ every
 * frame before the getters are read. With Left Shift also held, that touch mirrors the mouse
 * around the point where it started, so touch 0 and the mouse at index 1 behave like a two-finger
 * gesture.
 */
using UnityEngine;

namespace Delta.Core.Utility
{
    public class TouchUtility
    {
        public enum TouchState
        {
            /// <summary>
            /// 99 lies outside the TouchPhase values, so None never collides with a real phase. The
            /// other members reuse TouchPhase values, so a phase can be cast straight to
            /// TouchState.
            /// </summary>
            None = 99,
            Began = TouchPhase.Began,
            Moved = TouchPhase.Moved,
            Stationary = TouchPhase.Stationary,
            Ended = TouchPhase.Ended,
            Canceled = TouchPhase.Canceled
        }

        public struct TouchInfo
        {
            public TouchState state;
            public Vector3 position;
            public Vector3 basePosition;
            public Vector3 deltaPosition;

            public TouchInfo(TouchState state, Vector3 position, Vector3 deltaPosition)
            {
                this.state = state;
                this.position = position;
                // basePosition starts equal to position and serves as the centre for the Shift
                // mirroring in Update.
                this.basePosition = position;
                this.deltaPosition = deltaPosition;
            }
        }

        static private TouchInfo touchInfo0_ = new TouchInfo(TouchState.None, Vector3.zero, Vector3.zero);
        static private TouchInfo touchInfo1_ = new TouchInfo(TouchState.None, Vector3.zero, Vector3.zero);

        /// <summary>
        /// Only the editor does work here; on devices the getters read Input.GetTouch directly.
        /// </summary>
        static public void Update()
        {
            if (Application.isEditor)
            {
                // An emulated touch begins only when Control is held, no emulated touch exists
                // yet, and the raw mouse reports a state. It then starts as Moved, with its base
                // at the mouse position and a zero delta.
                if (Input.GetKey(KeyCode.LeftControl) && touchInfo0_.state == TouchState.None)
                {
                    touchInfo0_.state = GetTouchState(0, true);
                    if (touchInfo0_.state != TouchState.None)
                    {
                        touchInfo0_.state = TouchState.Moved;
                        touchInfo0_.position = GetTouchPosition(0, true);

                        touchInfo0_.basePosition = touchInfo0_.position;
                        touchInfo0_.deltaPosition = Vector3.zero;
                    }
                }

                if (Input.GetKey(KeyCode.LeftControl))
                {
                    if (touchInfo0_.state != TouchState.None)
                    {
                        var pos = GetTouchPosition(0, true);

                        if (Input.GetKey(KeyCode.LeftShift))
                        {
                            // Mirrors the mouse through basePosition and negates the delta: a base
                            // of (100,100) and a mouse at (130,120) give a position of (70,80),
                            // moving in the opposite direction.
                            touchInfo0_.position = touchInfo0_.basePosition - (pos - touchInfo0_.basePosition);
                            touchInfo0_.deltaPosition = GetTouchDeltaPosition(0, true) * (-1f);
                        }
                        else
                        {
                            // Without Shift, this reduces to the mouse position itself.
                            touchInfo0_.position = touchInfo0_.basePosition + (pos - touchInfo0_.basePosition);
                            touchInfo0_.deltaPosition = GetTouchDeltaPosition(0, true);
                        }
                    }
                }
                else
                {
                    // Releasing Control clears the emulated touch, so the next press starts a
                    // fresh one at the new mouse position.
                    touchInfo0_.state = TouchState.None;
                    touchInfo0_.deltaPosition = Vector3.zero;
                }
            }
        }

        static public int GetTouchCount()
        {
            if (Application.isEditor == true)
            {
                // The editor count is 0 to 2: one for Control, and one while the left mouse button
                // is pressed, held or released this frame.
                int n = 0;

                if (Input.GetKey(KeyCode.LeftControl) == true)
                {
                    n++;
                }
                if (Input.GetMouseButtonDown(0) == true)
                {
                    n++;
                }
                else if (Input.GetMouseButton(0) == true)
                {
                    n++;
                }
                else if (Input.GetMouseButtonUp(0) == true)
                {
                    n++;
                }
                return n;
            }
            else
            {
                return Input.touchCount;
            }
        }

        static public TouchState GetTouchState(int index, bool raw = false)
        {
            if (Application.isEditor == true)
            {
                // Non-raw queries for index 0 with Control held return the emulated state. Raw
                // queries and all other indexes fall through to the mouse, which Update relies on
                // to read the real mouse.
                if (!raw && index == 0 && Input.GetKey(KeyCode.LeftControl) == true)
                {
                    return touchInfo0_.state;
                }
                else if (Input.GetMouseButtonDown(0) == true)
                {
                    return TouchState.Began;
                }
                else if (Input.GetMouseButton(0) == true)
                {
                    return TouchState.Moved;
                }
                else if (Input.GetMouseButtonUp(0) == true)
                {
                    return TouchState.Ended;
                }
            }
            else
            {
                // On devices, an index beyond touchCount returns None rather than reading a
                // missing touch.
                if (Input.touchCount > index)
                {
                    return (TouchState)Input.GetTouch(index).phase;
                }
            }
            return TouchState.None;
        }

        static public Vector3 GetTouchPosition(int index, bool raw = false)
        {
            if (Application.isEditor)
            {
                if (!raw && index == 0 && Input.GetKey(KeyCode.LeftControl) == true)
                {
                    return touchInfo0_.position;
                }
                else if (GetTouchState(index, raw) != TouchState.None)
                {
                    return Input.mousePosition;
                }
            }
            else
            {
                if (Input.touchCount > index)
                {
                    var touch = Input.GetTouch(index);
                    // Touch.position is two-dimensional, so z is 0 here.
                    return new Vector3(touch.position.x, touch.position.y, 0f);
                }
            }
            return Vector3.zero;
        }

        static public Vector3 GetTouchDeltaPosition(int index, bool raw = false)
        {
            if (Application.isEditor == true)
            {
                if (!raw && index == 0 && Input.GetKey(KeyCode.LeftControl) == true)
                {
                    return touchInfo0_.deltaPosition;
                }
                else if (GetTouchState(index, raw) != TouchState.None)
                {
                    // In the editor, the delta comes from the Mouse X and Mouse Y axes multiplied
                    // by 35, not from a difference between positions.
                    return new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"), 0f) * 35f;
                }
            }
            else
            {
                if (Input.touchCount > index)
                {
                    return Input.GetTouch(index).deltaPosition;
                }
            }
            return Vector3.zero;
        }
    }
}
