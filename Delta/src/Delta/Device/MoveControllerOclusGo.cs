/*
 * Teleport-style VR movement using an Archline arc. MoveNav casts the arc from the transform given
 * to SetMoveNavTransform; when it lands on a plane far enough away, the move marker turns toward
 * the point and the point becomes moveMgr's target. MoveTarget then hides the arc and moves this
 * object to the position JumpAvter returns. Each frame OnUpdate calls SetVRAvatarRotation(0) and,
 * on devices declared before OculusQuest2, copies the marker's rotation to the avatar.
 */
using Delta.Avatar;
using Delta.VtClient;
using UnityEngine;
using UnityEngine.XR;

namespace Delta.Device {
    public class MoveControllerOclusGo : MoveController {

        Archline line;
        Transform lineOrigin;

        /// <summary>
        /// Reuses an Archline already on the object, else adds one.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (GetComponent<Archline>())
            {
                line = GetComponent<Archline>();
            }
            else
            {
                line = gameObject.AddComponent<Archline>();
            }
        }

        protected override void OnUpdate()
        {
            SetVRAvatarRotation(0);
            // Compares enum values by declaration order.
            if ((int)DeviceTypeManager.Instance.device < (int)DeviceTypeManager.Device.OculusQuest2)
            {
                if (!moveMgr || !moveMgr.AvatarPosObject)
                {
                    return;
                }

                moveMgr.AvatarPosObject.transform.localEulerAngles = moveMgr.MovePos.transform.localEulerAngles;
            }
        }

        public void SetMoveNavTransform(Transform t)
        {
            lineOrigin = t;
        }

        public void MoveNav()
        {
            // Without an origin nothing happens, not even showing the arc.
            if (!lineOrigin)
            {
                return;
            }

            line.SetlineActive(true);

            Archline.MovePoint point = line.ObmitUpdate(lineOrigin.position, lineOrigin.forward);

            if (!point.onPlane)
            {
                return;
            }

            // Points within 0.1 units of the avatar are ignored, which also keeps LookRotation
            // from getting a near-zero direction.
            if ((MoveManager.Instance.AvatarPosTransform.position - point.pos).magnitude < 0.1f)
            {
                return;
            }

            Quaternion move_rot = Quaternion.LookRotation(point.pos - MoveManager.Instance.AvatarPosTransform.position);

            // Only yaw is kept, so the marker never tilts toward slopes.
            moveMgr.MovePos.localEulerAngles = new Vector3(0, move_rot.eulerAngles.y, 0);

            moveMgr.SetTarget(point.pos, Quaternion.identity, null);
        }

        public void MoveTarget()
        {
            if (UserInfoManager.Instance.IsAvatarParam())
            {
                UserInfoManager.Instance.SetAnimationParameter(moveMgr.MoveDirParam, 0);    //アニメーション用の数値を0にする
            }
            line.SetlineActive(false);



            transform.position = MoveManager.Instance.JumpAvter().position;
        }

        /// <summary>
        /// Turns the rig by r degrees and passes the same angle on.
        /// </summary>
        public void TurnHeadCenter(float r)
        {
            transform.Rotate(0, r, 0);
            SetVRAvatarRotation(r);
        }

        public override void DeviceCameraSetting()
        {
            MoveTarget();
        }
    }
}
