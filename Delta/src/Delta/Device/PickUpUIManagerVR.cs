/*
 * Tracks which UI object each VR hand is holding, using a per-hand slot array on a scene
 * singleton. PickedUpUI stores the grabbed object in that hand's slot, first releasing it from the
 * other hand if both would hold the same object, then notifies handle components. RemoveUI clears
 * the slot and notifies the release. The query methods read the same slots, so they reflect only
 * calls made through these two methods.
 */
using static Delta.Device.HandControllerBase;
using System.Linq;
using UnityEngine;
using VRUIParts;
using Delta.Ui.Common;

namespace Delta.Device
{
    public class PickUpUIManagerVR : MonoBehaviour
    {

        // シングルトン実装
        public static PickUpUIManagerVR Instance { get; private set; }

        //シングルトン　確認
        void Awake()
        {
            // The first instance becomes the singleton; a later duplicate removes only this
            // component, leaving its GameObject in place.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(this);

            }
        }

        /// <summary> 掴みオブジェクト </summary>
        public GameObject[] pickupObject_ = Enumerable.Repeat<GameObject>(null, 3).ToArray();

        /// <summary> UIを手が掴んでいるかどうか </summary>
        /// <param name="handType"> 手を見分けるために使用 </param>
        /// <returns></returns>
        public bool isUIPickedUp(HandType handType)
        {
            // Indexes by the HandType value cast to int, so that value must lie within the three
            // array slots.
            return null != pickupObject_[(int)handType];
        }

        /// <summary>
        /// カメラUIハンドルを手が掴んでいるかどうか
        /// </summary>
        /// <param name="handType"> 手を見分けるために使用 </param>
        /// <returns></returns>
        public bool isCameraUIPickedUp(HandType handType)
        {
            if (pickupObject_[(int)handType] == null)
            {
                return false;
            }
            // Holding counts as a camera handle only when the held object carries a
            // UiColliderCameraHandle component.
            return null != pickupObject_[(int)handType].GetComponent<UiColliderCameraHandle>();
        }

        /// <summary>
        /// The ui collider takes precedence: when ui is set, vrKey is not examined, even if ui has
        /// no handle component.
        /// </summary>
        public static bool CheckHitUIHandle(UiColliderBase ui, Key vrKey)
        {
            if (ui)
            {
                if (ui.gameObject.GetComponent<UiColliderHandle>())
                {
                    return true;
                }
            }
            else if (vrKey)
            {
                if (vrKey.gameObject.GetComponent<UiColliderHandle>())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// UIを掴んだ際に呼ばれる
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="vrKey"></param>
        /// <param name="handType"></param>
        /// <returns>true:掴めた false:掴めなかった</returns>
        public bool PickedUpUI(UiColliderBase ui, Key vrKey, HandType handType)
        {
            bool result = false;

            // None is rejected before any indexing.
            if (handType == HandType.None)
            {
                return result;
            }

            // Any value other than L is treated as R, so the slot index is always L's or R's.
            handType = (handType == HandType.L ? HandType.L : HandType.R);
            HandType otherHandType = (handType == HandType.L ? HandType.R : HandType.L);

            int num = (int)handType;
            int other = (int)otherHandType;

            if (ui || vrKey)
            {
                if (ui)
                {
                    pickupObject_[num] = ui.gameObject;
                }
                else if (vrKey)
                {
                    pickupObject_[num] = vrKey.gameObject;
                }

                // One object cannot sit in both hands. Grabbing what the other hand holds releases
                // it from that hand first, which also fires the release notification before the
                // pick-up one below.
                if (pickupObject_[num] != null && pickupObject_[num] == pickupObject_[other])
                {
                    RemoveUI(ui, vrKey, otherHandType);
                }

                if (CheckHitUIHandle(ui, vrKey))
                {
                    if (ui)
                    {
                        // As in the slot assignment above, ui wins over vrKey.
                        ui.GetComponent<UiColliderHandle>().ButtonAction_pickedUp((int)handType == (int)HandType.L ? HandType.L : HandType.R);
                    }
                    else if (vrKey)
                    {
                        vrKey.HandleTriggerEnter();
                    }
                }
                // Reports success whenever a ui or key was given, whether or not it had a handle
                // component.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// UIを放した際に呼ばれる
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="vrKey"></param>
        /// <param name="handType"></param>
        /// <returns>true:離せた false:離せなかった</returns>
        public bool RemoveUI(UiColliderBase ui, Key vrKey, HandType handType)
        {
            bool result = false;

            if (handType == HandType.None)
            {
                return result;
            }

            handType = (handType == HandType.L ? HandType.L : HandType.R);

            int num = (int)handType;

            if (ui || vrKey)
            {
                // Clears the slot without comparing the object passed in with what the slot holds.
                pickupObject_[num] = null;
                if (ui)
                {
                    ui.GetComponent<UiColliderHandle>().ButtonAction_remove();
                }
                else if(vrKey)
                {
                    vrKey.HandleTriggerEnter();
                }

                // Success means ui or vrKey was non-null; None, or both null, returns false and
                // leaves the slot untouched.
                result = true;
            }
            return result;
        }
    }
}
