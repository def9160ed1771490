/*
 * Places this object in front of a given transform and keeps it fixed relative to the
 * MoveController rig. SetMoveFront positions and orients it, and then SetPosition records its
 * offset and rotation against the rig. UpdatePosition reapplies that record after the rig moves or
 * turns, so SetPosition must run before it. SetMoveFront also asks the common menu and the popup
 * manager to move to the front.
 */
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Webview
{
    public class HeadFrontMoveWebview : MonoBehaviour
    {
        #region define
        private float seppd = 0.1f;
        private float range = 0.001f;
        #endregion

        private Delta.Device.MoveManager moveMgr;

        void Start()
        {
            moveMgr = SingletonMonoBehaviour<Delta.Device.MoveManager>.Instance;
        }

        public void SetMoveFront(Transform t, float distance = 1f, float height = 1.5f)
        {
            moveMgr = SingletonMonoBehaviour<Delta.Device.MoveManager>.Instance;
            if (t == null || moveMgr == null)
            {
                return;
            }

            // Flattening to the XZ plane keeps the placement level even when t looks up or down.
            Vector3 forwardVector = new Vector3(t.forward.x, 0.0f, t.forward.z).normalized;  // XZ平面上の前方ベクトル

            // Example: distance 1 with a CameraRigScale of 2 puts the object 2 units ahead of t
            // along its flattened forward direction.
            Vector3 pos = t.position + (forwardVector * distance * SingletonMonoBehaviour<MoveController>.Instance.CameraRigScale); // XZ平面上でpointDistance離れた場所
            // Height is an absolute world y and is not multiplied by the rig scale.
            pos.y = height;

            transform.position = pos;
            // Only the yaw of t is copied, so the object stays upright.
            transform.eulerAngles = new Vector3(0, t.eulerAngles.y, 0);
            // deltaPoisition deltaRotationとの誤差調整
            SetPosition();
            // 他メニューより前に表示させるように制御のため
            if (MenuSingleton<CommonMenu>.Instance)
            {
                MenuSingleton<CommonMenu>.Instance.SetCommonMenueFront();
            }
            if (PopupManager.Instance)
            {
                PopupManager.Instance.SetPopupMenueFront();
            }
        }

        Vector3 _deltaPosition;
        Quaternion _deltaRotation;
        Quaternion _initialRotation;

        //Webview位置初期化
        public void SetPosition()
        {
            Transform rigTransform = SingletonMonoBehaviour<MoveController>.Instance.transform;
            _deltaPosition = this.transform.position - rigTransform.position;
            // Stores the inverse of the rig's current rotation, so UpdatePosition can rotate the
            // stored offset by however far the rig has turned since.
            _deltaRotation = Quaternion.Inverse(rigTransform.rotation);
            _initialRotation = this.transform.rotation * _deltaRotation;
        }

        //Webview位置を設定
        public void UpdatePosition()
        {
            Transform rigTransform = SingletonMonoBehaviour<MoveController>.Instance.transform;
            // rig.rotation * _deltaRotation is how far the rig has turned since SetPosition; if
            // the rig has not moved, this restores exactly the stored position.
            this.transform.position = rigTransform.position + rigTransform.rotation * _deltaRotation * _deltaPosition;
            this.transform.rotation = _initialRotation * rigTransform.rotation;
        }
    }
}
