/*
 * Turns the eye or look bone of an avatar without a humanoid rig toward an aim point from
 * IKController.UpdateLookAt, and can limit how far the look may turn from the body's forward. Call
 * ExecuteLookAtFunction once per frame. When the aim point moves and a limit is set, it builds a
 * target rotation between a base orientation and the full aim, then blends lookTarget toward it
 * over AIM_COUNT seconds across later frames. The rate field carries the limit ratio from one aim
 * change to the next and decides whether the next look is direct or mirrored.
 */
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using UniRx;
using UnityEngine;

namespace Delta.Avatar
{
    /// <summary>
    /// 視線追従するための処理をまとめたクラス
    /// Humanoidではないアバターの視線処理
    /// </summary>
    public class LookAtNonHumanoid : MonoBehaviour
    {
        // クォータニオンを補間するバッファ
        private Quaternion from_ = Quaternion.identity;
        /// <summary>
        /// from_ and to_ are the start and end of the current blend; they stay set between frames
        /// while timer_ runs.
        /// </summary>
        private Quaternion to_ = Quaternion.identity;

        // 目視点の位置
        private Vector3 lastAimingPosition_ = Vector3.zero;

        private float timer_ = 0;
        /// <summary>
        /// A maxTimer_ of zero means no blend is running; timer_ adds up deltaTime toward it.
        /// </summary>
        private float maxTimer_ = 0f;
        private const float AIM_COUNT = 0.13333334f;

        // 角度制限の補正割合
        // [0,1] 0で何もしない,1で割合を0にする
        private float rate = 1f;

        // 制限前の角度(テスト用)
        private float lastBetween_ = 0;

        /// <summary>
        /// Cached in Start; it picks where the height and the emote state come from.
        /// </summary>
        private bool isOtherPlayer;

        // Start is called before the first frame update
        void Start()
        {
            isOtherPlayer = GetComponentInParent<OtherPlayer>() != null;
        }

        public void ExecuteLookAtFunction(Transform rootNode, Transform lookTarget, float limitAngle)
        {
            // An early return here also pauses any blend in progress.
            if (lookTarget == null || rootNode == null)
                return;

            AvatarParameter avatarParam;
            if (!TryGetComponent(out avatarParam))
            {
                return;
            }

            const float defalutHeight = 1.5f;

            // Other players take their height from the parent MunObjSync, the local player from
            // its own avatar, and 1.5 is used when neither is available.
            float height = defalutHeight;
            if (isOtherPlayer)
            {
                height = GetComponentInParent<MunObjSync>().AvatarHeight;
            }
            else if (SingletonMonoBehaviour<NetworkPlayerManager>.HasInstance && NetworkPlayerManager.Instance.SelfAvatar != null)
            {
                height = NetworkPlayerManager.Instance.SelfAvatar.AvatarHeight;
            }

            // アバターの目ボーンから視点方向を求める
            // 目ボーンが取得できない場合は通常処理
            Vector3 direction, vec;
            Vector3 aimingPosition = IKController.UpdateLookAt(avatarParam, transform.position, height, isOtherPlayer, out direction, out vec);

            // 視点位置が変化したか
            bool isChange = Vector3.Distance(aimingPosition, lastAimingPosition_) > Mathf.Epsilon;
            // A new rotation target is built only when the aim point moved since the last call.
            lastAimingPosition_ = aimingPosition;

            if (isChange)
            {
                // With no limit the look bone aims straight at the point and no blend starts,
                // unless an emote is playing.
                if (limitAngle <= 0) // 視線が動かない場合はそのまま視線制御
                {
                    // エモート中か
                    bool emote = false;
                    if (isOtherPlayer)
                    {
                        if (avatarParam != null && avatarParam.AnimationManager != null)
                            emote = avatarParam.AnimationManager.IsCurrentState(AnimationManager.AnimationType.Emote);
                    }
                    else emote = MoveManager.Instance.IsEmote;

                    if (!emote)
                        lookTarget.LookAt(aimingPosition);
                }
                else
                {
                    bool emote = false;
                    if (isOtherPlayer)
                    {
                        if (avatarParam != null && avatarParam.AnimationManager != null)
                            emote = avatarParam.AnimationManager.IsCurrentState(AnimationManager.AnimationType.Emote);
                    }
                    else emote = MoveManager.Instance.IsEmote;

                    // 視線制御
                    if (!emote)
                    {
                        // This rate is the ratio left from the previous aim change: if that change
                        // was clamped, the look is mirrored instead of aimed directly.
                        if (rate == 1f)
                        {
                            // 視点方向の割合を変更
                            lookTarget.LookAt(aimingPosition);
                        }
                        else
                        {
                            // 反転方向
                            Vector3 reflect = Vector3.Reflect(vec, gameObject.transform.forward);
                            // vec is mirrored across the plane whose normal is the avatar's
                            // forward.
                            lookTarget.rotation = Quaternion.LookRotation(reflect);
                        }
                    }

                    // RootNode.forwardとadjustVecがなす角度を求める
                    Vector3 normalizedVec = vec.normalized;
                    Vector3 rootDirection = rootNode.forward;
                    rootDirection.Normalize();
                    // The angle in degrees between the root's forward and the look vector is
                    // compared with limitAngle below.
                    float self = Vector3.Angle(rootDirection, normalizedVec);
                    lastBetween_ = self;


                    /* 角度制限の処理 */

                    Quaternion backUpQuat = lookTarget.rotation;

                    // 制限しない場合の角度
                    lookTarget.LookAt(aimingPosition);

                    // lookTarget is turned twice on purpose: once to read the rotation with no
                    // limit, then to read the base rotation made from root forward plus direction.
                    Quaternion aimQuat = lookTarget.rotation;

                    // BODYのforwardと方向ベクトルを加算して、制限の基準となる角度をだす
                    lookTarget.LookAt(lookTarget.position + rootDirection + direction);

                    // The new ratio is limitAngle / angle when over the limit, else 1. For
                    // example, a limit of 30° and an angle of 60° give 0.5, and the target lies
                    // halfway from base to aim.
                    Quaternion originQuat = lookTarget.rotation;

                    // 制限区分から割合を求める
                    rate = self > limitAngle ? limitAngle / self : 1f;

                    /* 制限を開始する角度の割合で角度を求める
                     * 割合が1以下であれば角度は性格に変化する
                     * 割合が1の場合は、制限角度を保って視線が動く
                     */

                    to_ = Quaternion.Slerp(originQuat, aimQuat, rate);

                    // 制限時の角度に戻した際、補完中に視線が0度になってしまうため別に計算する。
                    from_ = backUpQuat;

                    // 角度が変更されている場合、ベクトルを反転させて逆方向に向かせるようにする
                    if (rate < 1)
                    {
                        // When clamped, the target blends from the base toward the mirrored
                        // direction instead of the aim.
                        Quaternion reverseQuat = Quaternion.LookRotation(Vector3.Reflect(vec, gameObject.transform.forward));
                        to_ = Quaternion.Slerp(originQuat, reverseQuat, rate);
                    }

                    // 補間用のバッファをリセット
                    maxTimer_ = AIM_COUNT;
                    // Any running blend starts over, from the rotation saved before the two test
                    // turns.
                    timer_ = 0f;
                }
            }

            // The blend goes on over later frames even when the aim point is unchanged.
            if (maxTimer_ > 0)
            {
                // リミッタ―
                timer_ += Time.deltaTime;

                if (timer_ >= maxTimer_)
                {
                    // 取りうる適切な値
                    lookTarget.rotation = to_;
                    // On reaching the end, the rotation snaps to the target and blending stops.
                    maxTimer_ = 0f;
                    return;
                }

                // 補間用
                float rate = timer_ / maxTimer_;
                lookTarget.rotation = Quaternion.Slerp(from_, to_, rate);
            }
        }
    }
}
