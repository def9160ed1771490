/*
 * Adds a downward change to a vertical velocity each frame, and the pull grows the longer the
 * avatar keeps falling. The velocity overload of Processing scales the result of CalcGravity by
 * Time.deltaTime, and CalcGravity tracks when the current fall began in lastFallStartTime and
 * totalFallTime. The movement-position overload required by IAvatarMovementProcess does nothing
 * here.
 */
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Avatar
{
    /// <summary>
    /// アバターの滑落処理
    /// </summary>
    public class AvatarGravityProcess : IAvatarMovementProcess
    {
        // アバターの重力係数
        private static readonly float gravityCoefficient = 0.5f;

        // AvatarMove参照用
        private float totalFallTime;

        // 重力値バックアップ
        private float gravity;

        // 最終落下開始時間
        private float lastFallStartTime = -1f;

        public AvatarGravityProcess()
        {
            // Physics.gravity is read once, when the object is built, so later changes to it are
            // not picked up; with a gravity y of -9.81 the base value is -4.905.
            gravity = Physics.gravity.y * gravityCoefficient;
        }

        /// <summary>
        /// 重力加速度
        /// </summary>
        public void Processing(ref Vector3 velocity, object isFalling)
        {
            // isFalling must be a boxed bool, or the cast throws; multiplying by deltaTime turns
            // the per-second value into this frame's change.
            velocity.y += CalcGravity((bool)isFalling) * Time.deltaTime;
        }

        #region Interface Methode

        public void Processing(ref Vector3 movePosition, object param, IKController iKController, bool isControllerHit)
        {
            // 重力処理では使用しない
        }

        #endregion

        /// <summary>
        /// 重力加速度の計算
        /// </summary>
        private float CalcGravity(bool isFalling)
        {
            var gravityRate = 1f;

            if (isFalling)
            {
                // A negative lastFallStartTime means no fall is in progress, so the first falling
                // frame records the start time.
                if (lastFallStartTime < 0f)
                {
                    lastFallStartTime = Time.realtimeSinceStartup;
                }

                totalFallTime = Time.realtimeSinceStartup - lastFallStartTime;
                // The multiplier grows by one per real second of falling: 0.5 s into a fall it is
                // 1.5, giving -4.905 × 1.5 ≈ -7.36 per second.
                gravityRate = gravityRate + totalFallTime;
            }
            else
            {
                // Leaving the fall resets the sentinel, so the next fall starts again from a
                // multiplier of 1.
                lastFallStartTime = -1f;
                totalFallTime = 0f;
            }

            return gravity * gravityRate;
        }
    }
}
