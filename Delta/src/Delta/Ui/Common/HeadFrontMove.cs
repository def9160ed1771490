/*
 * Places an object in front of a given transform, then holds it fixed relative to the
 * MoveController rig. SetMoveFront flattens the transform's forward direction onto the horizontal
 * plane and puts the object that far ahead, scaled by the rig. It sets the object at a fixed world
 * height, turns it to the transform's yaw, and records its offset and rotation relative to the
 * rig. UpdatePosition reapplies that recorded relation to wherever the rig is now.
 */
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;

namespace Delta.Ui.Common
{
    /// <summary>
    /// メニューを頭の正面に置き、その後はカメラリグに付いて動かす
    /// (Webview 用の HeadFrontMoveWebview と同じ置き方で、他メニューの前面化は呼ばない)
    /// </summary>
    public class HeadFrontMove : MonoBehaviour
    {
        private Vector3 _deltaPosition;
        private Quaternion _deltaRotation;
        private Quaternion _initialRotation;

        /// <summary>
        /// t の水平前方 distance(リグのスケール倍)の位置、高さ height(ワールドの y)に置く
        /// </summary>
        public void SetMoveFront(Transform t, float distance = 1f, float height = 1.5f)
        {
            if (t == null)
            {
                return;
            }

            // If t points straight up or down, the flattened vector normalizes to zero and the
            // object is placed directly above or below t.
            Vector3 forwardVector = new Vector3(t.forward.x, 0.0f, t.forward.z).normalized;  // XZ平面上の前方ベクトル
            // For example, distance 1 with CameraRigScale 2 places the object 2 units ahead of t.
            Vector3 pos = t.position + (forwardVector * distance * SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale);
            pos.y = height;

            transform.position = pos;
            transform.eulerAngles = new Vector3(0, t.eulerAngles.y, 0);
            SetPosition();
        }

        /// <summary>
        /// リグに対する今の位置と向きを覚える
        /// </summary>
        private void SetPosition()
        {
            Transform rigTransform = SingletonMonoBehaviour<MoveController>.Instance.transform;
            _deltaPosition = this.transform.position - rigTransform.position;
            // The offset is kept in world axes, together with the inverse of the rig's rotation at
            // this moment, for use by UpdatePosition.
            _deltaRotation = Quaternion.Inverse(rigTransform.rotation);
            _initialRotation = this.transform.rotation * _deltaRotation;
        }

        /// <summary>
        /// 覚えたリグに対する位置と向きに戻す
        /// </summary>
        public void UpdatePosition()
        {
            Transform rigTransform = SingletonMonoBehaviour<MoveController>.Instance.transform;
            // Multiplying the rig's current rotation by the stored inverse gives only the turn the
            // rig has made since SetPosition, and that turn is applied to the stored world offset.
            this.transform.position = rigTransform.position + rigTransform.rotation * _deltaRotation * _deltaPosition;
            this.transform.rotation = _initialRotation * rigTransform.rotation;
        }
    }
}
