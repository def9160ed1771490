/*
 * Base for per-device movement and camera controllers: it moves this rig's transform to follow the
 * avatar that the MoveManager singleton owns. Initialize must run first to cache that manager,
 * because Update skips OnUpdate while it is unset. Update also records each frame whether the
 * pointer is over UI, so subclasses can ignore input aimed at UI. Per-frame control runs only
 * while the enableControl flag is set and EnableControlStacker reports zero. Subclasses override
 * OnUpdate and the setting hooks, and use the shared helpers to place the rig on the avatar, keep
 * optional foot trackers and turn the avatar.
 */
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Delta.Device
{
    /// <summary>
    /// 端末ごとの移動とカメラの操作のベース。カメラリグ(このオブジェクト)をアバターに合わせて動かす。
    /// 操作は Initialize の後、EnableControl が true で、EnableControlStacker に止めているキーが無い間だけ OnUpdate で行う
    /// </summary>
    public class MoveController : BaseCameraController
    {
        /// <summary>
        /// トラッカーの種類
        /// </summary>
        public enum TrackingType
        {
            /// <summary>
            /// LFOOT and RFOOT are used as indices into trackers.
            /// </summary>
            LFOOT,
            RFOOT,
            /// <summary>
            /// Max sizes the trackers array, so any new kind must come before it.
            /// </summary>
            Max,
        }

        /// <summary>標準の頭の高さ。アバターのカメラの高さとの比がリグのスケールになる</summary>
        protected const float DEFAULT_HEAD_HEIGHT = 1.2f;

        /// <summary>頭(カメラ)</summary>
        [SerializeField]
        protected Transform head = null;

        /// <summary>カメラリグ(設定がなければ自分)</summary>
        [SerializeField]
        private GameObject cameraRig = null;

        /// <summary>SetActiveObject で表示を切り替えるオブジェクト</summary>
        [SerializeField]
        private GameObject[] activeObjects = new GameObject[0];

        /// <summary>左右入力で回転する操作のときの、入力 1 あたりの回転量</summary>
        [SerializeField]
        protected float typeBCameraRollValueFPS = 2f;
        /// <summary>
        /// Third-person counterpart of typeBCameraRollValueFPS: rotation per unit of left/right
        /// input.
        /// </summary>
        [SerializeField]
        protected float typeBCameraRollValueTPS = 2f;

        /// <summary>
        /// Null until Initialize runs. Update uses it as a gate, so OnUpdate never runs before
        /// Initialize.
        /// </summary>
        protected MoveManager moveMgr;

        /// <summary>左右入力で回転する操作か(false なら横移動)</summary>
        protected bool moveTypeLRisRoll = false;

        /// <summary>ポインタが UI の上にあるか(毎フレーム更新)</summary>
        protected bool onGUI = false;

        /// <summary>カメラの操作の向き(-1 で反転)</summary>
        public Vector2 ReverseCam = Vector2.one;

        /// <summary>操作を止めているキー</summary>
        public KeyStacker EnableControlStacker { get; } = new KeyStacker();

        /// <summary>ギミックの操作を止めているキー</summary>
        public KeyStacker EnableBridgeGimmickStacker { get; } = new KeyStacker();

        /// <summary>
        /// Written through EnableControl, whose getter also requires the stacker to be empty, so
        /// both must allow control.
        /// </summary>
        private bool enableControl = true;

        /// <summary>トラッカーの位置(TrackingType の添字)</summary>
        private readonly Transform[] trackers = new Transform[(int)TrackingType.Max];

        /// <summary>
        /// 操作できるか。止めているキーがあれば false
        /// </summary>
        public bool EnableControl
        {
            // Example: enableControl is true but one key is pushed on EnableControlStacker, so the
            // result is false. Setting EnableControl to true does not clear stacker keys, and
            // control stays off until IsZero returns true.
            get { return enableControl && EnableControlStacker.IsZero(); }
            set { enableControl = value; }
        }

        /// <summary>
        /// ギミックを操作できるか
        /// </summary>
        public bool EnableBridgeGimmick { get { return EnableBridgeGimmickStacker.IsZero(); } }

        /// <summary>移動の入力中か</summary>
        public bool OnMoveInput { get; set; }

        /// <summary>左右入力の回転でカメラが回ったか</summary>
        public bool TypeBCameraRoll { get; set; }

        public bool MoveTypeLRisRoll
        {
            get { return moveTypeLRisRoll; }
            set { moveTypeLRisRoll = value; }
        }

        /// <summary>VR の移動の設定</summary>
        public bool IsVRLocomotionTypeHoloPort { get; set; }
        public bool IsVRParallelMovementTypeWarp { get; set; }
        public bool IsVRTurnTypeWarp { get; set; }

        /// <summary>
        /// カメラリグ
        /// </summary>
        public GameObject CameraRig { get { return cameraRig != null ? cameraRig : gameObject; } }

        /// <summary>
        /// リグのスケール(アバターの大きさに合わせた値)
        /// </summary>
        public float CameraRigScale { get { return transform.localScale.y; } }

        /// <summary>
        /// Only caches the manager. An override that skips base leaves moveMgr null, and Update
        /// then never calls OnUpdate.
        /// </summary>
        public virtual void Initialize()
        {
            moveMgr = MoveManager.Instance;
        }

        private void Update()
        {
            // Evaluated before the control gate, so it stays current even while control is off. It
            // is false when the scene has no EventSystem.
            onGUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            // Both checks run every frame: no per-frame control before Initialize or while control
            // is stopped.
            if (moveMgr && EnableControl)
            {
                OnUpdate();
            }
        }

        /// <summary>
        /// 毎フレームの操作
        /// </summary>
        protected virtual void OnUpdate()
        {
        }

        /// <summary>
        /// 端末に合わせたカメラの設定
        /// </summary>
        public virtual void DeviceCameraSetting()
        {
        }

        /// <summary>
        /// アバターに合わせたカメラの設定
        /// </summary>
        public virtual void SetCameraAvatarCustom()
        {
        }

        /// <summary>
        /// アプリの設定(カメラの視点・反転など)を反映する
        /// </summary>
        public virtual void AppConfigPropertySetting()
        {
        }

        /// <summary>
        /// 操作用のオブジェクトを表示・非表示にする
        /// </summary>
        public void SetActiveObject(bool isActive)
        {
            foreach (GameObject obj in activeObjects)
            {
                // Skips null or destroyed entries in the serialized array.
                if (obj)
                {
                    obj.SetActive(isActive);
                }
            }
        }

        /// <summary>
        /// 移動のオブジェクトが作られた後、リグをアバターの位置に置く
        /// </summary>
        public void MoveSimulateObjInstance()
        {
            // Falls back to the singleton, so this works even if Initialize has not run yet.
            MoveManager manager = moveMgr ? moveMgr : MoveManager.Instance;
            // Without an avatar position transform, the rig is left where it is.
            if (manager.AvatarPosTransform)
            {
                transform.position = manager.AvatarPosTransform.position;
            }
        }

        /// <summary>
        /// 両足のトラッカーの使用を切り替える
        /// </summary>
        public void ChangeTrackerSetting(bool flag, Transform lFoot, Transform rFoot)
        {
            // When flag is false, both slots are cleared whatever transforms are passed.
            trackers[(int)TrackingType.LFOOT] = flag ? lFoot : null;
            trackers[(int)TrackingType.RFOOT] = flag ? rFoot : null;
        }

        /// <summary>
        /// トラッカーを個別に切り替える
        /// </summary>
        public void ChangeTrackerSettingIndividually(TrackingType type, bool flag, Transform tracker)
        {
            // type must be LFOOT or RFOOT, because Max is one past the end of trackers.
            trackers[(int)type] = flag ? tracker : null;
        }

        /// <summary>
        /// アバターが動いたとき、リグをその位置に合わせる
        /// </summary>
        protected void MoveCallBack(Vector3 pos, Quaternion? rot = null)
        {
            // Its signature fits the callback passed to MoveManager.SetTarget by subclasses. When
            // rot is null, only the position follows and the rig keeps its rotation.
            transform.position = pos;
            if (rot.HasValue)
            {
                transform.rotation = rot.Value;
            }
        }

        /// <summary>
        /// アバターの足元から target までのベクトル
        /// </summary>
        protected Vector3 GetVecRootTo(Transform target)
        {
            // Relies on Initialize having set moveMgr and on AvatarPosTransform being assigned.
            // Example: target at (1,2,3) and avatar at (1,0,0) gives (0,2,3) in world space.
            return target.position - moveMgr.AvatarPosTransform.position;
        }

        /// <summary>
        /// アバターを r 度だけ回す
        /// </summary>
        protected void SetVRAvatarRotation(float r)
        {
            // Does nothing before Initialize or without an avatar transform. Rotate uses the
            // avatar's local y axis.
            if (moveMgr && moveMgr.AvatarPosTransform)
            {
                moveMgr.AvatarPosTransform.Rotate(0, r, 0);
            }
        }
    }
}
