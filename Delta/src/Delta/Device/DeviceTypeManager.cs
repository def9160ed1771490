/*
 * Keeps app-wide device state across scene loads: which device the app runs as, the main and
 * render cameras, the hand controllers that register themselves, and a saved culling mask.
 * RequestDevice turns the device and the running platform into the number sent to the server.
 * CameraMaskReserve and its undo must be called in pairs, because the mask is saved by the first
 * reserve and given back by the undo.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Delta.Device
{
    /// <summary>
    /// 端末の種類とカメラ・手のコントローラーの管理
    /// </summary>
    public class DeviceTypeManager : SingletonMonoBehaviour<DeviceTypeManager>
    {
        /// <summary>
        /// 端末の種類。VR(3D の UI)の端末が前、2D の画面の端末が後ろに並ぶ。
        /// 大小の比較で 2D の始まりを表す名前は同じ値を持つ
        /// </summary>
        public enum Device
        {
            /// <summary>
            /// Order matters: code compares these by size, so the 3D UI devices must stay before VR
            /// and the 2D ones after it.
            /// </summary>
            Vive,
            PcVr,
            AndroidLow,
            AndroidHigh,
            /// <summary>VR の端末。大小の比較では、これより前が 3D の UI の端末</summary>
            VR,
            Pc,
            Smartphone,

            /// <summary>
            /// These names share the value of an earlier member, so a comparison or switch cannot
            /// tell them apart from that member.
            /// </summary>
            QuestVR2D = Pc,
            VRHMD = Pc,
            Keyboard = Pc,
            Desktop = Pc,
            Mobile = Pc,
            /// <summary>タブレット・スマートフォン(タッチの 2D 端末)の始まり</summary>
            Tablet_Mobile = Smartphone,
            /// <summary>画面のボタンで操作する端末の終わり(これ以降はタッチの端末)</summary>
            WebVR = Smartphone,

            /// <summary>一体型の VR 端末(これより前の端末は移動の目印の向きをアバターに写す)</summary>
            OculusQuest2 = AndroidHigh,
        }

        /// <summary>
        /// サーバーに送る端末の種類
        /// </summary>
        public enum RequestDeviceType
        {
            /// <summary>
            /// Explicit numbers because these values are sent to the server as they are; changing
            /// one changes what the server receives.
            /// </summary>
            Win = 1,
            Vive = 2,
            Android = 3,
            Ios = 4,
            Mac = 5,
        }

        /// <summary>
        /// アカウント登録の方法
        /// </summary>
        public enum AccountRegistrationMode
        {
            Auto,
            Manual,
            LogIdAndPassword,
        }

        /// <summary>端末の種類(AppStarter が設定する)</summary>
        public Device device = Device.Pc;

        /// <summary>2D の端末でも UI を 3D(ワールドスペース)で出すか</summary>
        public bool ui3D = false;

        /// <summary>チュートリアルのワールドか</summary>
        public bool tutorialWorld = false;

        /// <summary>アカウント登録の方法</summary>
        public AccountRegistrationMode accountRegistrationMode = AccountRegistrationMode.LogIdAndPassword;

        /// <summary>メインのカメラ</summary>
        [SerializeField]
        private Camera camera_ = null;

        /// <summary>描画先のカメラ(設定がなければメインのカメラ)</summary>
        [SerializeField]
        private Camera targetCamera = null;

        /// <summary>スマートフォンのタッチ用のレイキャスター</summary>
        [SerializeField]
        private PhysicsRaycaster rayCaster = null;

        /// <summary>
        /// One controller per hand type; registering again for the same type replaces the previous
        /// one.
        /// </summary>
        private readonly Dictionary<HandControllerBase.HandType, HandControllerBase> hands = new Dictionary<HandControllerBase.HandType, HandControllerBase>();

        /// <summary>CameraMaskReserve で外す前のカリングマスク</summary>
        private int reservedCullingMask;
        /// <summary>
        /// True between a reserve and its undo, so reservedCullingMask holds the mask from before
        /// the first reserve.
        /// </summary>
        private bool isCullingMaskReserved;

        /// <summary>
        /// メインのカメラ。設定がなければ Camera.main
        /// </summary>
        public Camera Camera_
        {
            get
            {
                // Camera.main is read only while camera_ is unset and the result is kept
                // afterwards, so a later main camera is not picked up once one has been stored.
                if (camera_ == null)
                {
                    camera_ = Camera.main;
                }
                return camera_;
            }
        }

        /// <summary>
        /// 描画先のカメラ
        /// </summary>
        public Camera TargetCamera { get { return targetCamera != null ? targetCamera : Camera_; } }

        /// <summary>
        /// サーバーに送る端末の種類。端末の種類と実行中のプラットフォームから決める
        /// </summary>
        public RequestDeviceType RequestDevice
        {
            get
            {
                // Vive is decided by the device setting alone, on any platform.
                if (device == Device.Vive)
                {
                    return RequestDeviceType.Vive;
                }
                // Every platform not named below, Windows and the editor on Windows included, is
                // reported as Win.
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        return RequestDeviceType.Android;
                    case RuntimePlatform.IPhonePlayer:
                        return RequestDeviceType.Ios;
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor:
                        return RequestDeviceType.Mac;
                    default:
                        return RequestDeviceType.Win;
                }
            }
        }

        /// <summary>
        /// 手のコントローラーを登録する
        /// </summary>
        public void SetHandControoller(HandControllerBase.HandType type, HandControllerBase hand)
        {
            // Controllers call this to register themselves; GetHand returns them to other code by
            // type.
            hands[type] = hand;
        }

        /// <summary>
        /// 登録された手のコントローラー(無ければ null)
        /// </summary>
        public HandControllerBase GetHand(HandControllerBase.HandType type)
        {
            HandControllerBase hand;
            // TryGetValue leaves hand null when nothing has registered for that type.
            hands.TryGetValue(type, out hand);
            return hand;
        }

        protected override void Awake()
        {
            base.Awake();
            // The manager outlives scene loads so the device setting and registered hands stay.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// タッチ用のレイキャスターを有効・無効にする
        /// </summary>
        public void ActiveRayCaster(bool active)
        {
            if (rayCaster)
            {
                rayCaster.enabled = active;
            }
        }

        /// <summary>
        /// reserve が true ならメインのカメラのカリングマスクから mask を外し(元の値は取っておく)、
        /// false なら取っておいた値に戻す
        /// </summary>
        public void CameraMaskReserve(bool reserve, int mask = 0)
        {
            Camera cam = Camera_;
            if (cam == null)
            {
                return;
            }
            if (reserve)
            {
                // A second reserve without an undo keeps the mask saved by the first, so the undo
                // always returns to the mask from before any reserve.
                if (!isCullingMaskReserved)
                {
                    reservedCullingMask = cam.cullingMask;
                    isCullingMaskReserved = true;
                }
                // Masks are cleared from the saved mask, not the current one: saved 0b1111 with
                // mask 0b0100 gives 0b1011, and a second reserve with mask 0b0001 gives 0b1110,
                // not 0b1010.
                cam.cullingMask = reservedCullingMask & ~mask;
            }
            else if (isCullingMaskReserved)
            {
                // An undo with nothing saved does nothing, so a stray undo leaves the mask as it
                // is.
                cam.cullingMask = reservedCullingMask;
                isCullingMaskReserved = false;
            }
        }
    }
}
