/*
 * Moves the avatar through a jump along a quarter sine curve that rises from the start height to a
 * peak, scaled to the avatar's size. OptimizeJumpHeight must run before Jump: until it does, the
 * optimized values are zero and the jump ends on its first frame. Jump records the start height
 * and the remaining time, and each call to Processing writes the height change for this frame into
 * movePosition.y, counting the timer down. The jump ends when the timer runs out, when the
 * controller reports a hit, or when StopJump is called.
 */
using Delta.Core.Utility;
using System;
using UnityEngine;

namespace Delta.Avatar
{
    [Serializable]
    public class AvatarJumpProcess : IAvatarMovementProcess
    {
        [Range(0f, 3f)]
        public float jumpHeight = 1.5f;

        [Range(0f, 1f)]
        public float jumpTime = 0.5f;

        // AvatarMove参照用
        private float optimizedJumpHeight;
        private float optimizedJumpTime;

        // 継続ジャンプ時間
        private float lastJumpTime;

        // ジャンプ開始時の地面の座標
        private float jumpStartPosY;

        // ジャンプ中判定用（IK制御用）
        private bool isJumping;

        //ジャンプ高さ値
        public float OptimizedJumpHeight => optimizedJumpHeight;

        //ジャンプ時間値
        public float OptimizedJumpTime => optimizedJumpTime;

        public bool IsJumping => isJumping;

        //ジャンプパラメータ変更（GMRデータで使用）
        public void SetJumpParams(float height, float time)
        {
            // Only the raw values change here; they take effect at the next OptimizeJumpHeight
            // call.
            jumpHeight = height;
            jumpTime = time;
        }

        #region Interface Methode

        public void Processing(ref Vector3 movePosition, object avatarPosY, IKController iKController, bool isControllerHit)
        {
            if (!isJumping)
                return;

            // A controller hit sends the jump straight to its final height and ends it.
            if (isControllerHit)
                lastJumpTime = 0f;

            if (lastJumpTime <= 0)
            {
                // The height stays at the peak because the curve ends at sin 90°; it does not come
                // back down.
                movePosition.y = optimizedJumpHeight;
                isJumping = false;
            }
            else
            {
                // Elapsed fraction × 90° gives the angle. For example, with time 0.5, height 1.5
                // and 0.25 s left, the angle is 45° and the height is 0.707 × 1.5 ≈ 1.06.
                movePosition.y = Mathf.Sin((optimizedJumpTime - lastJumpTime) / optimizedJumpTime * 90 * Mathf.Deg2Rad) * optimizedJumpHeight;

                // Foot IK is switched off for this frame only while the avatar is still rising.
                if (iKController != null)
                    iKController.onceDisableFootIK = true;
            }

            // The absolute target height becomes a change from the current avatar Y; avatarPosY
            // must be a boxed float.
            movePosition.y = jumpStartPosY + movePosition.y - (float)avatarPosY;
            lastJumpTime -= Time.deltaTime;
        }

        #endregion

        //ジャンプ開始地点の最終高さ
        public void Jump(float posY)
        {
            lastJumpTime = optimizedJumpTime;
            jumpStartPosY = posY;
            isJumping = true;
        }

        public void StopJump()
        {
            isJumping = false;
        }

        // ジャンプ値の補正
        public void OptimizeJumpHeight(float defaultAvatarHeight, float avatarHeight)
        {
            // For example, a default height of 1.5 and an avatar of 1.8 give a ratio of 1.2, so a
            // jump of 1.5 becomes 1.8 and a time of 0.5 becomes 0.6.
            float heightRatio = avatarHeight / defaultAvatarHeight;
            optimizedJumpHeight = jumpHeight * heightRatio;
            optimizedJumpTime = jumpTime * heightRatio;

            //※ジャンプ高パイク仕様
            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                // With the Pike project id, only the height is halved; the duration keeps its
                // scaled value.
                optimizedJumpHeight = optimizedJumpHeight / 2;
            }
        }
    }
}
