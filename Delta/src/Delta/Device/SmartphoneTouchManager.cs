/*
 * Turns Unity touches, plus the left mouse button as a touch with fingerId 99999, into a list of
 * tracked CTouchData entries and reports Add, Update and Remove events to delegates registered per
 * event type. Nothing runs by itself: an owner must call LateUpdate once per frame. LateUpdate
 * matches incoming touches to entries by fingerId, ends entries whose finger vanished or finished,
 * renumbers the survivors and appends new fingers. The raycast helpers cast from
 * DeviceTypeManager's camera through a screen position, usually an entry's latest position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Device
{
    public class SmartphoneTouchManager
    {
        private List<CTouchData> touchList_;

        public delegate void TouchManagerEvent(eEventType eve, CTouchData dat, int listIdx);

        /// <summary>
        /// One multicast delegate per event type, indexed by the enum value; NUM only sizes the
        /// array.
        /// </summary>
        private TouchManagerEvent[] touchEventList_ = new TouchManagerEvent[(int)eEventType.NUM];

        private bool isTouchUpdateEnable_;
        /// <summary>
        /// When false, LateUpdate reads no input, so every tracked touch ends on that frame.
        /// </summary>
        public bool IsTouchUpdateEnable { get => isTouchUpdateEnable_; set => isTouchUpdateEnable_ = value; }

        public enum eEventType
        {
            Add,
            Remove,
            Update,
            NUM
        }

        /// <summary>
        /// datIdx_ is the entry's position in the list, or -1 once reset; datIdxTemp_ keeps the
        /// position it had before the reset so the Remove event can report it.
        /// </summary>
        public class CTouchData
        {
            public Touch datTouch_;
            public float datHoldTime_;
            public float datTouchTime_;
            public Vector2 datFirstPos_;
            public Vector2 datRayPos_ = new Vector2();
            public Vector2 datDiffPos_;
            public int datIdx_;
            public int datIdxTemp_;

            public bool IsTouchCancel => datTouch_.phase == TouchPhase.Canceled;

            public bool IsTouchMove => datTouch_.phase == TouchPhase.Moved;

            public bool IsEnableTouch => 0 <= datIdx_;

            public CTouchData()
            {
                Reset();
            }

            public CTouchData(Touch dat, int idx = 0)
            {
                datTouch_ = dat;
                datHoldTime_ = 0;
                datTouchTime_ = 0;
                datFirstPos_ = dat.position;
                datRayPos_ = datFirstPos_;
                datDiffPos_ = Vector2.zero;
                datIdx_ = idx;
                // -1 here means the entry has never been reset.
                datIdxTemp_ = -1;
            }

            public void Reset()
            {
                // The index is saved before it is cleared, for the Remove event.
                datIdxTemp_ = datIdx_;
                datTouch_ = new Touch();
                datHoldTime_ = 0;
                datTouchTime_ = 0;
                datIdx_ = -1;
                // The Ended phase makes IsEnable false, which is what makes LateUpdate drop the
                // entry.
                datTouch_.phase = TouchPhase.Ended;
                datDiffPos_ = Vector2.zero;
            }

            public void Update(float delta, Touch th)
            {
                // Difference from the previous frame's position, computed before datTouch_ is
                // replaced.
                datDiffPos_ = th.position - datTouch_.position;

                datTouchTime_ += delta;
                datTouch_ = th;
                datRayPos_ = datTouch_.position;
            }

            public void SetTouch(Touch dat)
            {

            }

            public bool IsEnable()
            {
                return IsEnable(datTouch_);
            }
            public static bool IsEnable(Touch dat)
            {
                // Ended and Canceled both count as finished.
                return (dat.phase == TouchPhase.Ended || dat.phase == TouchPhase.Canceled) ? false : true;
            }
            public bool IsTouch(Touch dat)
            {
                return dat.fingerId == datTouch_.fingerId;
            }
            public bool IsTouch(uint idx)
            {
                return idx == datTouch_.fingerId;
            }
        };

        public SmartphoneTouchManager()
        {
            touchList_ = new List<CTouchData>();
            isTouchUpdateEnable_ = true;
            pcTouchData_ = new Touch();
        }
        public CTouchData LastTouchData()
        {
            if (touchList_.Count >= 1)
            {
                // Returns the most recently appended entry, or null when nothing is tracked.
                return touchList_[touchList_.Count - 1];
            }
            return null;
        }
        public void LateUpdate()
        {
            // Stays empty when updates are disabled.
            List<Touch> touchData = new List<Touch>();

            if (IsTouchUpdateEnable)
            {
                touchData = new List<Touch>(Input.touches);

                // Add Mouse.
                List<Touch> pcTouch = new List<Touch>();
                if (Input.GetMouseButtonDown(0))
                {
                    pcTouchData_.phase = TouchPhase.Began;
                    // 99999 sets the mouse apart from real finger ids, so it can be matched across
                    // frames like a finger.
                    pcTouchData_.fingerId = 99999;
                    pcTouchData_.position = Input.mousePosition;
                    pcTouch.Add(pcTouchData_);
                }
                else if (Input.GetMouseButton(0))
                {
                    Vector3 mousePos = Input.mousePosition;
                    // Movement is stored as previous minus current position, and the phase is
                    // Moved when the mouse moved and Stationary otherwise.
                    pcTouchData_.deltaPosition = pcTouchData_.position - (Vector2)mousePos;
                    pcTouchData_.phase = pcTouchData_.deltaPosition.sqrMagnitude > 0.0f ? TouchPhase.Moved : TouchPhase.Stationary;
                    pcTouchData_.fingerId = 99999;
                    pcTouchData_.position = mousePos;
                    pcTouch.Add(pcTouchData_);
                }
                // On the release frame neither branch adds a touch, so the tracked mouse entry is
                // not found below and ends.
                if (0 < pcTouch.Count) { touchData.AddRange(pcTouch.ToArray()); }
            }

            // temp follows the foreach position and rises in both branches, so touchList_[temp] is
            // the current entry.
            int temp = 0;
            List<int> removeList = new List<int>();
            foreach (CTouchData touch in touchList_)
            {
                int idx = touchData.FindIndex(
                  delegate (Touch e)
                  { return e.fingerId == touch.datTouch_.fingerId; }
                );
                if (0 <= idx)
                {
                    if (touchData[idx].phase != TouchPhase.Canceled
                      && touchData[idx].phase != TouchPhase.Ended)
                    {
                        // Update Touch.
                        touch.Update(Time.deltaTime, touchData[idx]);
                        temp++;
                        continue;
                    }
                }

                // End Touch.
                removeList.Add(touchList_[temp].datTouch_.fingerId);
                // The finger id was recorded just above, so the last loop will not add it back as
                // new this frame; Reset then marks the entry for removal.
                touchList_[temp].Reset();
                temp++;
            }

            // Second pass renumbers the survivors contiguously. Example: with entries A, B and C
            // where B was reset, A gets Update with index 0, B gets Remove with index 1 and is
            // dropped, and C gets Update with index 1.
            temp = 0;
            for (int i = 0; i < touchList_.Count; i++)
            {
                CTouchData touch = touchList_[i];
                touch.datIdx_ = temp;
                if (!touch.IsEnable())
                {
                    //----- Call Touch Event -----//
                    CallTouchEvent(eEventType.Remove, touch, touch.datIdxTemp_);
                    touchList_.RemoveAt(i);
                    // Step back so the entry shifted into slot i is not skipped.
                    i--;
                    continue;
                }

                //----- Call Touch Event -----//
                CallTouchEvent(eEventType.Update, touch, touch.datIdx_);
                temp++;
            }

            // Search New Touch List
            foreach (Touch touch in touchData)
            {
                // Fingers ended this frame are skipped even if they are still present in the
                // input.
                if (removeList.FindIndex(delegate (int e)
                                                      { return e == touch.fingerId; }
                                        ) < 0
                   )
                {
                    // Only finger ids not already tracked become new entries; each is appended
                    // with its list position as index and announced with Add.
                    if (touchList_.FindIndex(
                      delegate (CTouchData e)
                      { return e.IsTouch(touch); }
                    ) < 0
                        )
                    {
                        //============================//
                        // Add New Touch!.
                        //============================//
                        touchList_.Add(new CTouchData(touch, touchList_.Count));
                        //----- Call Touch Event -----//
                        CallTouchEvent(eEventType.Add, touchList_[touchList_.Count - 1], touchList_.Count - 1);
                    }
                }
            }
        }

        public void SetTouchEvent(eEventType eve, bool isRemove, TouchManagerEvent func)
        {
            // NUM is not a real event and is ignored.
            if (eEventType.NUM == eve) { return; }

            if (isRemove)
            {
                // isRemove true unsubscribes func; false subscribes it.
                touchEventList_[(int)eve] -= func;
            }
            else
            {
                touchEventList_[(int)eve] += func;
            }
        }

        private void CallTouchEvent(eEventType eve, CTouchData dat, int listIdx)
        {
            // With no subscribers the delegate is null and the call is skipped.
            if (eEventType.NUM == eve || null == touchEventList_[(int)eve]) { return; }

            touchEventList_[(int)eve](eve, dat, listIdx);
        }

        public bool RaycastTouchScreen(Vector2 pos, out RaycastHit hit, float dist = 100.0f, int mask = 0)
        {
            hit = new RaycastHit();
            var camera = DeviceTypeManager.getInstance.Camera_;
            // A missing camera or a distance under 1 returns false with an empty hit.
            if (null == camera || dist < 1.0f) { return false; }

            Ray ray = camera.ScreenPointToRay(pos);
            // ~mask inverts the layers, so mask lists the layers to exclude; the default 0 casts
            // against every layer.
            return 0.0f < dist ? Physics.Raycast(ray, out hit, dist, ~mask) : false;
        }
        public RaycastHit[] RaycastTouchScreen(Vector2 pos, float dist = 100.0f, int mask = 0)
        {
            var camera = DeviceTypeManager.getInstance.Camera_;
            // Returns null rather than an empty array. The list-returning overload below treats
            // null as no hits.
            if (null == camera || dist < 1.0f) { return null; }

            Ray ray = camera.ScreenPointToRay(pos);
            // Remembers the ray origin for the list overload's rayPos_ output.
            rayLastPos_ = ray.origin;

            List<RaycastHit> hits = new List<RaycastHit>(Physics.RaycastAll(ray, dist, ~mask));
            for (int i = 0; i < hits.Count; i++)
            {
                // Hits on MeshColliders are dropped; i-- keeps the next element from being skipped
                // after RemoveAt.
                if (hits[i].collider as MeshCollider)
                {
                    hits.RemoveAt(i);
                    i--;
                }
            }

            return hits.ToArray();
        }

        public bool RaycastTouchScreen(ref CTouchData touch, out RaycastHit hit, float dist = 100.0f, int mask = 0)
        {
            hit = new RaycastHit();
            if (DeviceTypeManager.getInstance.Camera_ == null || dist < 1.0f) { return false; }

            // Casts from datRayPos_, the position stored at the entry's latest Update.
            if (RaycastTouchScreen(touch.datRayPos_, out hit, dist, mask)) { return true; }
            return false;
        }

        public bool RaycastTouchScreen(ref CTouchData touch, out List<RaycastHit> hits, out Vector3 rayPos_, float dist = 100.0f, int mask = 0)
        {
            hits = new List<RaycastHit>(RaycastTouchScreen(touch.datRayPos_, dist, mask) ?? new RaycastHit[0]);
            // rayLastPos_ is the origin stored by the most recent cast that reached a camera; if
            // this cast stopped early, it still holds the earlier origin.
            rayPos_ = this.rayLastPos_;
            return 0 < hits.Count;
        }

        private Vector3 rayLastPos_;

        /// <summary>
        /// Kept across frames so the held mouse can compute movement from the previous frame's
        /// position.
        /// </summary>
        private Touch pcTouchData_;
    }
}
