/*
 * Lets a VR hand carry a panel: on pick-up it stores the target's pose in the hand's local space,
 * and LateUpdate puts the target back at that pose relative to the hand each frame until release.
 */
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;

namespace Delta.Ui.Common
{
    /// <summary>
    /// VR の手でつかんで動かすパネルの取っ手。つかまれている間、target(設定がなければ親)を
    /// つかんだときの手との位置関係のまま手に付いて動かす
    /// </summary>
    public class UiColliderHandle : UiColliderBase
    {
        /// <summary>動かすパネル</summary>
        [SerializeField]
        private Transform target = null;

        private Transform hand;
        private Vector3 localPosition;
        private Quaternion localRotation;

        /// <summary>
        /// Falls back to the parent, then to this object.
        /// </summary>
        private Transform Target { get { return target != null ? target : (transform.parent != null ? transform.parent : transform); } }

        /// <summary>
        /// 手につかまれたとき
        /// </summary>
        public virtual void ButtonAction_pickedUp(HandControllerBase.HandType handType)
        {
            HandControllerBase handController = SingletonMonoBehaviour<DeviceTypeManager>.Instance.GetHand(handType);
            hand = handController ? handController.transform : null;
            if (hand)
            {
                // Example: a panel 0.3 ahead of the hand along its forward axis stays 0.3 ahead
                // however the hand turns. With no hand found, nothing follows.
                localPosition = hand.InverseTransformPoint(Target.position);
                localRotation = Quaternion.Inverse(hand.rotation) * Target.rotation;
            }
        }

        /// <summary>
        /// 手から離されたとき
        /// </summary>
        public virtual void ButtonAction_remove()
        {
            // The target stays where it was left.
            hand = null;
        }

        private void LateUpdate()
        {
            if (hand)
            {
                Target.position = hand.TransformPoint(localPosition);
                Target.rotation = hand.rotation * localRotation;
            }
        }
    }
}
