/*
 * Adds VR actions to the controller base; each one moves the avatar through MoveManager and keeps
 * the rig on it. QuickMove takes a horizontal direction from the head, scales a step by the rig
 * scale, and either warps or walks depending on IsVRParallelMovementTypeWarp. Jump forwards to the
 * manager. MoveTarget optionally places the avatar at the aimed MovePos before running the base
 * MoveTarget.
 */
using UnityEngine;

namespace Delta.Device
{
    /// <summary>
    /// VR のコントローラーでの移動。弧で狙った先へのテレポートに加えて、スティックでの
    /// 一歩ずつの移動・回転・ジャンプを行う
    /// </summary>
    public class MoveControllerVr : MoveControllerOclusGo
    {
        /// <summary>
        /// 一歩移動の向き(頭の向きから見て)
        /// </summary>
        public enum QuickMoveType
        {
            Forward,
            Backward,
            Left,
            Right,
        }

        /// <summary>一歩移動の距離</summary>
        [SerializeField]
        private float quickMoveDistance = 1.0f;

        /// <summary>
        /// 頭の向き(水平)に一歩移動する。ワープの設定なら一度に、そうでなければ歩いて移動する
        /// </summary>
        public void QuickMove(QuickMoveType type)
        {
            // No-op before Initialize or without an avatar transform.
            if (!moveMgr || !moveMgr.AvatarPosTransform)
            {
                return;
            }

            // Uses the rig itself when no head is set.
            Transform view = head ? head : transform;
            // Projecting onto the horizontal plane keeps a step level when the head looks up or
            // down. Looking straight up projects to zero, and the step then has no length.
            Vector3 forward = Vector3.ProjectOnPlane(view.forward, Vector3.up).normalized;
            Vector3 right = Vector3.ProjectOnPlane(view.right, Vector3.up).normalized;
            Vector3 dir;
            switch (type)
            {
                case QuickMoveType.Backward:
                    dir = -forward;
                    break;
                case QuickMoveType.Left:
                    dir = -right;
                    break;
                case QuickMoveType.Right:
                    dir = right;
                    break;
                default:
                    dir = forward;
                    break;
            }

            // Example: distance 1 and rig scale 0.5 give a 0.5-unit step.
            Vector3 pos = moveMgr.AvatarPosTransform.position + (dir * quickMoveDistance * CameraRigScale);
            if (IsVRParallelMovementTypeWarp)
            {
                // Warp: the avatar is placed at once, and the rig snaps to where the avatar
                // actually ended up.
                moveMgr.SetTargetAndMove(pos, Quaternion.identity);
                MoveCallBack(moveMgr.AvatarPosTransform.position);
            }
            else
            {
                // Walk: MoveCallBack is handed to the manager, so the rig is set from whatever
                // position it passes back.
                moveMgr.SetTarget(pos, Quaternion.identity, MoveCallBack);
            }
        }

        /// <summary>
        /// ジャンプする
        /// </summary>
        public void Jump()
        {
            if (moveMgr)
            {
                moveMgr.Jump();
            }
        }

        /// <summary>
        /// 弧で狙った先へ移動する。isWalk が false ならアバターをその場所に置いてからリグを合わせ(テレポート)、
        /// true ならアバターは歩いて向かい、リグはいまのアバターの位置に合わせる
        /// </summary>
        public void MoveTarget(bool isWalk)
        {
            // Teleports only when not walking and a MovePos exists. The base MoveTarget runs in
            // every case.
            if (!isWalk && moveMgr && moveMgr.MovePos)
            {
                moveMgr.SetTargetAndMove(moveMgr.MovePos.position, Quaternion.identity);
            }
            MoveTarget();
        }
    }
}
