/*
 * Each frame, Update compares HolderID with the last holder it saw and clears HolderInfoChanged
 * when the holder changes. It then asks the IsHolder check whether this client holds the object.
 * As holder it raises OnHolderUpdate (unless NoNeedTryHold is set) and, with SyncFlag set, the
 * static OnSyncTransform so the pose can be sent. As a non-holder it eases toward the pose that
 * RecieveTransform stored. Received velocities go straight to the Rigidbody found in Awake.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Synchronisation of a gimmick that one client holds. While this client is the holder it
    /// raises OnHolderUpdate every frame, and OnSyncTransform while the transform is synced
    /// (SyncFlag); OnHolderChanged follows received holder info. The other clients move the
    /// object towards the received transform (at once when NotLerp).
    /// </summary>
    public class IW_HolderSynchronize : IW_GimmickSynchronize
    {
        //--------------------------------------------------------------
        public delegate void HolderUpdateDelegate(IW_HolderSynchronize sync);
        public delegate void HolderChangedDelegate(IW_GimmickSynchronize sync);

        public event HolderUpdateDelegate OnHolderUpdate;       //ホルダ中の毎フレーム
        public event HolderChangedDelegate OnHolderChanged;     //ホルダが替わった

        // ホルダ中、位置の送信（クライアントが設定）
        public static event HolderUpdateDelegate OnSyncTransform;

        /// <summary>
        /// At 60 fps, t = 10 × 0.0167 ≈ 0.17, so each frame closes about a sixth of the remaining
        /// gap. Below 10 fps (deltaTime of 0.1 or more) t clamps to 1 and the object snaps to the
        /// target.
        /// </summary>
        const float LERP_RATE = 10f;    //受信位置へ寄せる速さ（毎秒）

        //--------------------------------------------------------------
        // ホルダを取る必要がない（Localなギミック）。購読側が自分で更新する
        public bool NoNeedTryHold { get; set; } = false;

        public bool SyncFlag { get; set; } = false;             //位置を同期する
        public bool NotLerp { get; set; } = false;              //受信位置へ即座に合わせる
        public bool HolderInfoChanged { get; set; } = false;    //今のホルダでホルダ情報を送った
        public Rigidbody HolderRigidBody { get; private set; } = null;

        /// <summary>
        /// Starts at 0, so the first frame with a nonzero HolderID counts as a holder change.
        /// </summary>
        ulong lastHolder_ = 0;
        /// <summary>
        /// Stays false until the first RecieveTransform, so a non-holder never moves toward the
        /// default zero position and all-zero rotation held below.
        /// </summary>
        bool hasTarget_ = false;
        Vector3 targetPos_;
        Quaternion targetRot_;

        //--------------------------------------------------------------
        public static IW_HolderSynchronize AddHolderSynchronize(GameObject obj)
        {
            // Reuses an existing component, so repeated calls on one object never stack
            // duplicates.
            var sync = obj.GetComponent<IW_HolderSynchronize>();
            if (sync == null)
            {
                sync = obj.AddComponent<IW_HolderSynchronize>();
            }
            return sync;
        }

        //--------------------------------------------------------------
        protected override void Awake()
        {
            // Null when the object has no Rigidbody; RecieveTransformVelocity then does nothing.
            HolderRigidBody = GetComponent<Rigidbody>();
            base.Awake();
        }

        //--------------------------------------------------------------
        protected override void AddOwnTypes()
        {
            AddActionType(IW_GimmickActionType.HOLDER_INFO);
            AddActionType(IW_GimmickActionType.HOLDER_TRANSFORM);
            AddActionType(IW_GimmickActionType.HOLDER_TRANSFORM2);
        }

        //--------------------------------------------------------------
        public void EnableSyncTransform()
        {
            SyncFlag = true;
        }

        //--------------------------------------------------------------
        private void Update()
        {
            // A new holder starts with HolderInfoChanged false, meaning it has not yet sent holder
            // info.
            if (lastHolder_ != HolderID)
            {
                lastHolder_ = HolderID;
                HolderInfoChanged = false;
            }
            // With no IsHolder check set, every client is treated as a non-holder.
            bool holder = IsHolder != null && IsHolder(this);
            if (!NoNeedTryHold && holder)
            {
                OnHolderUpdate?.Invoke(this);
            }
            // A holder with SyncFlag false neither sends nor eases, so the object keeps whatever
            // pose the holder's own code gives it.
            if (holder && SyncFlag)
            {
                OnSyncTransform?.Invoke(this);
            }
            else if (!holder && hasTarget_)
            {
                float t = NotLerp ? 1f : Mathf.Clamp01(LERP_RATE * Time.deltaTime);
                transform.position = Vector3.Lerp(transform.position, targetPos_, t);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRot_, t);
            }
        }

        //--------------------------------------------------------------
        // ホルダ情報を受信した
        public void RecieveHolderInfo()
        {
            OnHolderChanged?.Invoke(this);
        }

        //--------------------------------------------------------------
        // ホルダの位置（rotはオイラー角）を受信した
        public void RecieveTransform(Vector3 pos, Vector3 rot)
        {
            targetPos_ = pos;
            // Converts the Euler angles once here, so Update only needs to Slerp.
            targetRot_ = Quaternion.Euler(rot);
            hasTarget_ = true;
            // Snaps at once, so the pose is right even before the next Update.
            if (NotLerp)
            {
                transform.position = pos;
                transform.rotation = targetRot_;
            }
        }

        //--------------------------------------------------------------
        public void RecieveTransformVelocity(Vector3 velocity, Vector3 angularVelocity, float maxAngularVelocity)
        {
            if (HolderRigidBody != null)
            {
                // Set before angularVelocity, because Unity clamps angular velocity to
                // maxAngularVelocity.
                HolderRigidBody.maxAngularVelocity = maxAngularVelocity;
                HolderRigidBody.velocity = velocity;
                HolderRigidBody.angularVelocity = angularVelocity;
            }
        }
    }
}
