/*
 * A menu option button that turns a press into a call on the enclosing MenuOption, chosen by the
 * State set in the Inspector. For TOGGLE buttons it also shows which option in a group is
 * selected: pressing one gives it the enabled look and resets its sibling buttons to the disabled
 * look. Awake collects those siblings from the same parent, and OnEnable reads AppConfig so the
 * group shows the stored setting each time it appears. Several tab states and Back also close the
 * echo session through MMVVServiceManager, restore the saved mute state and log out unless a room
 * has been entered. Tab_SoundTest opens or closes that echo session, and it uses the button's
 * current sprite to tell which one to do.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Avatar;

namespace Delta.Ui.GameMenu
{
    // メニューの「選択肢」専用
    public class UiColliderOption : UiColliderButton
    {
        /// <summary>
        /// One look for a button: the sprite and the colour given to its child "Text" label.
        /// sprInfo holds these indexed by SPRITE_TYPE. The id field is not read in this class.
        /// </summary>
        [System.Serializable]
        public class SPRITE_INFO
        {
            public Sprite image = null;
            public string id = string.Empty;
            public Color textColor = Color.gray;
        }
        
        /// <summary>
        /// SIMPLE buttons only run BtAction, because EnableButtonImage has a branch for TOGGLE
        /// alone. TOGGLE buttons gather their sibling buttons in Awake and swap sprites between
        /// them.
        /// </summary>
        [System.Serializable]
        public enum BTN_TYPE
        {
            SIMPLE,
            TOGGLE
        }

        /// <summary>
        /// Selects the branch taken by BtAction and InitToggleButtonImage. Because the underlying
        /// type is byte, every value must fit in 0–255. Entries without an explicit value count up
        /// from the one before, so inserting an entry shifts all later values up to the next
        /// explicit number. None, NotUsing1–3, Tab_Begin and MAX_ have no branch in BtAction and
        /// end up in its warning.
        /// </summary>
        public enum State : byte
        {
            None = 0,
            NotUsing1,           // サウンド一時設定
            NotUsing2,           // オフラインOFF
            NotUsing3,           // 全ユーザーチャット表示
            ShowTipEffect,       //0x04
            HideTipEffect,       //0x05
            ShowNamePlate,       //0x06
            HideNamePlate,       //0x07
            ShowChatCallout,     //0x08
            HideChatCallout,     //0x09
            ShowOnlineStatus,    //0x0A
            HideOnlineStatus,    //0x0B
            FriendRequestOn,     //0x0C
            FriendRequestOff,    //0x0D
            UserThumbnailEditOn, //0x0E
            UserThumbnailEditOff,//0x0F
            CameraXReverseOn,    //0x10
            CameraXReverseOff,   //0x11
            CameraYReverseOn,    //0x12
            CameraYReverseOff,   //0x13
            ChangeFPS,           //0x14
            ChangeTPS,           //0x15
            AvatarDisplayPriority1,  //0x16
            AvatarDisplayPriority2,  //0x17
            VoiceChatPriority1,  //0x18
            VoiceChatPriority2,  //0x19
            /// <summary>
            /// The Switch states have no case in InitToggleButtonImage, so OnEnable never
            /// highlights them. When clicked, they send the negation of the current setting.
            /// </summary>
            SwitchNamePlate,     // Toggleのため
            SwitchChatCallout,   // Toggleのため
            MouseMoveShow,       //0x1c
            MouseMoveHide,       //0x1d
            SwitchPlayerNamePlate,   //0x1e
            FrameRate15,             //0x1f
            FrameRate30,             //0x20
            FrameRate60,             //0x21
            LRisRoll,        //0x22
            LRisMove,        //0x23
            VRLocomotionTypeHoloport,            //0x24
            VRLocomotionTypeTeleport,            //0x25
            VRParallelMovementTypeWarp,          //0x26
            VRParallelMovementTypeContinuous,    //0x27
            VRTurnTypeWarp,                      //0x28
            VRTurnTypeContinuous,                //0x29
            IntercomSound_On,                   // 0x2a
            IntercomSound_OFF,                  // 0x2b
            EchoCanceller,                      // 0x2c
            NoiseSuppression,                   // 0x2d
            GainControl,                        // 0x2e
            LowLatency,                         // 0x2f

            /// <summary>
            /// The explicit 100 fixes the notification values no matter how many entries come
            /// before, so NS_Infomation_Off is 101 and the rest follow from it.
            /// </summary>
            NS_Infomation_On = 100, //0x64
            NS_Infomation_Off,      //0x65
            NS_EventOpening_On,     //0x66
            NS_EventOpening_Off,    //0x67
            NS_DirectMessage_On,    //0x68
            NS_DirectMessage_Off,   //0x69
            NS_FriendRequest_On,    //0x6A
            NS_FriendRequest_Off,   //0x6B
            NS_CircleInvitation_On, //0x6C
            NS_CircleInvitation_Off,//0x6D
            NS_CircleMembershipAppl_On,  //0x6E
            NS_CircleMembershipAppl_Off, //0x6F

            /// <summary>
            /// Tab_Begin itself has no branch. It only anchors the tab values, so Tab_System is
            /// 201.
            /// </summary>
            Tab_Begin = 200,
            Tab_System,         //0xC9
            Tab_Camera,         //0xCA
            Tab_Sound,          //0xCB
            Tab_Push,           //0xCC
            Tab_SoundTest,      //0xCD
            Tab_Product,        //0xCE 製品情報
            Tab_Tutorial1,      //0xCf チュートリアル
            Tab_Tutorial2,      //0xD0 チュートリアル
            /// <summary>
            /// Start hides Back as soon as the button starts, so it is shown only when other code
            /// activates it.
            /// </summary>
            Back = 0xFE,

            MAX_ = 0xFF,
        }

        /// <summary>
        /// Index into sprInfo: BTN_ENABLE is 0 and BTN_DISABLE is 1. This is why the visual methods
        /// require sprInfo.Length to be at least 2.
        /// </summary>
        [System.Serializable]
        public enum SPRITE_TYPE
        {
            BTN_ENABLE,
            BTN_DISABLE,
            MAX_
        }

        /// <summary>
        /// Set in the Inspector and read on every click and every enable. Leaving it at None makes
        /// each click log the warning in BtAction.
        /// </summary>
        [SerializeField]
        private State buttonState = State.None;

        [SerializeField]
        private BTN_TYPE btnType = BTN_TYPE.SIMPLE;


        /// <summary>
        /// Needs at least two entries, enabled look first and disabled look second. Both visual
        /// methods log a warning and do nothing when it is shorter or null.
        /// </summary>
        [SerializeField]
        private SPRITE_INFO[] sprInfo = null;

        /// <summary>
        /// Found in Start as the nearest MenuOption up the hierarchy, and it may stay null. Every
        /// call goes through ?., so a button with no MenuOption above it still changes its look and
        /// makes the MMVVServiceManager calls.
        /// </summary>
        private MenuOption option = null;
        /// <summary>
        /// The Button on this same GameObject. It is fetched in Awake, and BtAction and the visual
        /// methods read its Image and Text.
        /// </summary>
        private Button btnCompo = null;
        /// <summary>
        /// The other buttons under the same parent. It is filled only for TOGGLE buttons, and
        /// EnableButtonImage sets all of them to the disabled look.
        /// </summary>
        private List<Button> refButton = new List<Button>();

        /// <summary>
        /// Runs the base setup first, then caches the button references. OnEnable, which follows on
        /// first activation, needs refButton to be ready by then.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // 自身のボタンコンポーネント取得
            btnCompo = GetComponent<Button>();

            // トグルボタンだったらもう１つのボタンも取得
            if (btnType == BTN_TYPE.TOGGLE)
            {
                // GetComponentsInChildren on the parent finds this button as well, and nested
                // buttons at any depth. By default it skips inactive objects, so a sibling that is
                // inactive at this point is never added. With no parent, ?. gives null and the
                // list stays empty.
                Button[] btnArray = transform.parent?.GetComponentsInChildren<Button>();
                if (btnArray != null)
                {
                    foreach (Button btn in btnArray)
                    {
                        // Leaving this button out keeps EnableButtonImage from resetting the look
                        // it has just given itself.
                        if (btn != btnCompo)
                            refButton.Add(btn);
                    }
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine. The MenuOption lookup happens here rather than in Awake, and until
        /// it runs, clicks only reach MMVVServiceManager and change visuals.
        /// </summary>
        IEnumerator Start()
        {
            Initialize();
            option = gameObject.GetComponentInParent<MenuOption>();

            // 該当UIを非表示にしておく
            if (buttonState == State.Tab_Push)
            {
                // Deactivating the GameObject stops the coroutines on it. So for Tab_Push and
                // Back, the CheckCollider call after the yield does not run from this Start.
                gameObject.SetActive(false);
            }
            if (buttonState == State.Back)
            {
                gameObject.SetActive(false);
            }
            // Waits one frame, so CheckCollider runs only after the first frame has passed.
            yield return null;
            CheckCollider();
        }

        /// <summary>
        /// Runs each time the object becomes active, including after Start's hide is undone later.
        /// That way a reopened menu shows AppConfig's current values rather than the look left from
        /// the last click.
        /// </summary>
        void OnEnable()
        {
            InitToggleButtonImage();
        }

        /// <summary>
        /// Dispatches a click on buttonState. Most branches send either a fixed value or the
        /// negation of the current setting to the matching MenuOption handler, then call
        /// EnableButtonImage, which changes visuals only for TOGGLE buttons. Tab and Back branches
        /// also manage the echo session.
        /// </summary>
        protected override void BtAction()
        {
            switch (buttonState)
            {
                case State.ShowTipEffect:
                    option?.OnClickTipEffect(true);
                    EnableButtonImage();
                    break;
                case State.HideTipEffect:
                    option?.OnClickTipEffect(false);
                    EnableButtonImage();
                    break;
                case State.SwitchPlayerNamePlate:
                    // The value sent is the negation of the flag at click time. For example,
                    // showPlayerNamePlate true makes this send false, so repeated clicks alternate
                    // only if the stored flag changes between them.
                    option?.OnClickPlayerNamePlateDisplay(!AppConfig.Instance.showPlayerNamePlate);
                    EnableButtonImage();
                    break;
                case State.SwitchNamePlate:
                    option?.OnClickNamePlateDisplay(!AppConfig.Instance.showOtherNamePlate);
                    EnableButtonImage();
                    break;
                case State.ShowNamePlate:
                    option?.OnClickNamePlateDisplay(true);
                    EnableButtonImage();
                    break;
                case State.HideNamePlate:
                    option?.OnClickNamePlateDisplay(false);
                    EnableButtonImage();
                    break;
                case State.SwitchChatCallout:
                    option?.OnClickChatCalloutDisplay(!AppConfig.Instance.showChatCallout);
                    EnableButtonImage();
                    break;
                case State.ShowChatCallout:
                    option?.OnClickChatCalloutDisplay(true);
                    EnableButtonImage();
                    break;
                case State.HideChatCallout:
                    option?.OnClickChatCalloutDisplay(false);
                    EnableButtonImage();
                    break;
                case State.EchoCanceller:
                    // These three states read their current flag from MMVVEngineManager rather
                    // than AppConfig. Each click still sends its negation.
                    option?.OnClickEchoCanceller(!mmvv.MMVVEngineManager.Instance.echoCancellerEnabled);
                    EnableButtonImage();
                    break;
                case State.NoiseSuppression:
                    option?.OnClickNoiseSuppression(!mmvv.MMVVEngineManager.Instance.enableNoiseSuppression);
                    EnableButtonImage();
                    break;
                case State.GainControl:
                    option?.OnClickGainControl(!mmvv.MMVVEngineManager.Instance.enableSimpleGainControl);
                    EnableButtonImage();
                    break;
                case State.LowLatency:
                    option?.OnClickLowLatency(!AppConfig.Instance.lowLatencySetting);
                    EnableButtonImage();
                    break;
                case State.ShowOnlineStatus:
                    option?.OnClickOnlineStatusDisp(true);
                    EnableButtonImage();
                    break;
                case State.HideOnlineStatus:
                    option?.OnClickOnlineStatusDisp(false);
                    EnableButtonImage();
                    break;
                case State.FriendRequestOn:
                    option?.OnClickFriendRequest(true);
                    EnableButtonImage();
                    break;
                case State.FriendRequestOff:
                    option?.OnClickFriendRequest(false);
                    EnableButtonImage();
                    break;
                case State.UserThumbnailEditOn:
                    option?.OnClickAutoThumbnail(true);
                    EnableButtonImage();
                    break;
                case State.UserThumbnailEditOff:
                    option?.OnClickAutoThumbnail(false);
                    EnableButtonImage();
                    break;
                case State.CameraXReverseOn:
                    option?.OnClickReverseCameraX(true);
                    EnableButtonImage();
                    break;
                case State.CameraXReverseOff:
                    option?.OnClickReverseCameraX(false);
                    EnableButtonImage();
                    break;
                case State.CameraYReverseOn:
                    option?.OnClickReverseCameraY(true);
                    EnableButtonImage();
                    break;
                case State.CameraYReverseOff:
                    option?.OnClickReverseCameraY(false);
                    EnableButtonImage();
                    break;
                case State.ChangeFPS:
                    // 0 and 1 match the camViewType values that InitToggleButtonImage compares
                    // against. Changing one side means changing the other.
                    option?.OnClickCahangeFPSTPS(0);
                    EnableButtonImage();
                    break;
                case State.ChangeTPS:
                    option?.OnClickCahangeFPSTPS(1);
                    EnableButtonImage();
                    break;
                case State.AvatarDisplayPriority1:
                    option?.OnClickAvatarDisplayPriority(AppConfig.AvatarDisplayPriority.Distance);
                    EnableButtonImage();
                    break;
                case State.AvatarDisplayPriority2:
                    option?.OnClickAvatarDisplayPriority(AppConfig.AvatarDisplayPriority.Staff);
                    EnableButtonImage();
                    break;
                case State.VoiceChatPriority1:
                    option?.OnClickVoiceChatPriority(AppConfig.VoiceChatPriority.Distance);
                    EnableButtonImage();
                    break;
                case State.VoiceChatPriority2:
                    option?.OnClickVoiceChatPriority(AppConfig.VoiceChatPriority.Staff);
                    EnableButtonImage();
                    break;
                case State.MouseMoveShow:
                    option?.OnClickMouseMoveShowHide(AppConfig.MouseMoveShowHide.Show);
                    EnableButtonImage();
                    break;
                case State.MouseMoveHide:
                    option?.OnClickMouseMoveShowHide(AppConfig.MouseMoveShowHide.Hide);
                    EnableButtonImage();
                    break;
                case State.LRisRoll:
                    option?.OnClickLRInputOperation(AppConfig.LRInputOperation.Roll);
                    EnableButtonImage();
                    break;
                case State.LRisMove:
                    option?.OnClickLRInputOperation(AppConfig.LRInputOperation.Move);
                    EnableButtonImage();
                    break;
                case State.VRLocomotionTypeHoloport:
                    option?.OnClickVRLocomotionType(AppConfig.VRLocomotionType.Holoport);
                    EnableButtonImage();
                    break;
                case State.VRLocomotionTypeTeleport:
                    option?.OnClickVRLocomotionType(AppConfig.VRLocomotionType.Teleloport);
                    EnableButtonImage();
                    break;
                case State.VRParallelMovementTypeWarp:
                    option?.OnClickVRParallelMovementType(AppConfig.VRParallelMovementType.Warp);
                    EnableButtonImage();
                    break;
                case State.VRParallelMovementTypeContinuous:
                    option?.OnClickVRParallelMovementType(AppConfig.VRParallelMovementType.Continuous);
                    EnableButtonImage();
                    break;
                case State.VRTurnTypeWarp:
                    option?.OnClickVRTurnType(AppConfig.VRTurnType.Warp);
                    EnableButtonImage();
                    break;
                case State.VRTurnTypeContinuous:
                    option?.OnClickVRTurnType(AppConfig.VRTurnType.Continuous);
                    EnableButtonImage();
                    break;
                case State.FrameRate15:
                    option?.OnClickFrameRate(AppConfig.FrameRate.FPS15);
                    EnableButtonImage();
                    break;
                case State.FrameRate30:
                    option?.OnClickFrameRate(AppConfig.FrameRate.FPS30);
                    EnableButtonImage();
                    break;
                case State.FrameRate60:
                    option?.OnClickFrameRate(AppConfig.FrameRate.FPS60);
                    EnableButtonImage();
                    break;
                case State.IntercomSound_On:
                    option?.OnClickIntercomSound(true);
                    EnableButtonImage();
                    break;
                case State.IntercomSound_OFF:
                    option?.OnClickIntercomSound(false);
                    EnableButtonImage();
                    break;
                case State.NS_Infomation_On:
                    option?.OnClickNoticeInfomation(true);
                    EnableButtonImage();
                    break;
                case State.NS_Infomation_Off:
                    option?.OnClickNoticeInfomation(false);
                    EnableButtonImage();
                    break;
                case State.NS_EventOpening_On:
                    option?.OnClickNoticeEventOpening(true);
                    EnableButtonImage();
                    break;
                case State.NS_EventOpening_Off:
                    option?.OnClickNoticeEventOpening(false);
                    EnableButtonImage();
                    break;
                case State.NS_DirectMessage_On:
                    option?.OnClickNoticeRecvDirectMessage(true);
                    EnableButtonImage();
                    break;
                case State.NS_DirectMessage_Off:
                    option?.OnClickNoticeRecvDirectMessage(false);
                    EnableButtonImage();
                    break;
                case State.NS_FriendRequest_On:
                    option?.OnClickNoticeRecvFriendRequest(true);
                    EnableButtonImage();
                    break;
                case State.NS_FriendRequest_Off:
                    option?.OnClickNoticeRecvFriendRequest(false);
                    EnableButtonImage();
                    break;
                case State.NS_CircleInvitation_On:
                    option?.OnClickNoticeCircleInvitation(true);
                    EnableButtonImage();
                    break;
                case State.NS_CircleInvitation_Off:
                    option?.OnClickNoticeCircleInvitation(false);
                    EnableButtonImage();
                    break;
                case State.NS_CircleMembershipAppl_On:
                    option?.OnClickNoticeCircleMembershipAppl(true);
                    EnableButtonImage();
                    break;
                case State.NS_CircleMembershipAppl_Off:
                    option?.OnClickNoticeCircleMembershipAppl(false);
                    EnableButtonImage();
                    break;
                // Leaving for this tab closes the echo session, clears the receive buffers, and
                // pops the mute state that Tab_SoundTest pushed. It logs out only while no room
                // has been entered.
                case State.Tab_System:
                    option?.OnClickTab_System();
                    EnableButtonImage();
                    MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
                    MMVVServiceManager.Instance.ClearRecvBufferAll();
                    MMVVServiceManager.Instance.PopMuteState();
                    if (!RoomInfoManager.Instance.IsEnteredRoom) {
                        // マルチの入室処理が始まっていない場合のみログアウト処理
                        MMVVServiceManager.Instance.Logout();
                    }
                    break;
                case State.Tab_Camera:
                    option?.OnClickTab_Camera();
                    EnableButtonImage();
                    MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
                    MMVVServiceManager.Instance.ClearRecvBufferAll();
                    MMVVServiceManager.Instance.PopMuteState();
                    if (!RoomInfoManager.Instance.IsEnteredRoom) {
                        // マルチの入室処理が始まっていない場合のみログアウト処理
                        MMVVServiceManager.Instance.Logout();
                    }
                    break;
                // Unlike the other tab branches, this one keeps an open echo session running.
                case State.Tab_Sound:
                    option?.OnClickTab_Sound();
                    EnableButtonImage();
                    break;
                case State.Tab_Product:
                    option?.OnClickTab_Product();
                    EnableButtonImage();
                    MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
                    MMVVServiceManager.Instance.ClearRecvBufferAll();
                    MMVVServiceManager.Instance.PopMuteState();
                    if (!RoomInfoManager.Instance.IsEnteredRoom) {
                        // マルチの入室処理が始まっていない場合のみログアウト処理
                        MMVVServiceManager.Instance.Logout();
                    }
                    break;
                // The tutorial sub-tabs only switch the page and change the look. They leave the
                // echo session as it is.
                case State.Tab_Tutorial1:
                    option?.OnClickTab_SubTutorial(MenuOption.TutorialSubTab.Tutorial);
                    EnableButtonImage();
                    break;
                case State.Tab_Tutorial2:
                    option?.OnClickTab_SubTutorial(MenuOption.TutorialSubTab.Tutorial2);
                    EnableButtonImage();
                    break;
                case State.Tab_Push:
                    // 遷移先のみあり
                    option?.OnClickTab_PushNotification();
                    EnableButtonImage();
                    break;
                // The button's sprite stands for the session state. If it currently shows the
                // enabled sprite, the session is taken as open, so the branch closes it and shows
                // the disabled look; otherwise it opens the session and shows the enabled look.
                // EnableButtonImage changes the sprite only for TOGGLE buttons.
                case State.Tab_SoundTest:
                    // 遷移先のみあり
                    option?.OnClickTab_Sound();
                    
                    // If the button has no Image, only OnClickTab_Sound runs and no session is
                    // opened or closed.
                    Image btnImg = btnCompo?.GetComponent<Image>();
                    if (btnImg != null)
                    {
                        if (btnImg.sprite == sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].image)
                        {
                            MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
                            MMVVServiceManager.Instance.ClearRecvBufferAll();
                            MMVVServiceManager.Instance.PopMuteState();
                            if (!RoomInfoManager.Instance.IsEnteredRoom) {
                                // マルチの入室処理が始まっていない場合のみログアウト処理
                                MMVVServiceManager.Instance.Logout();
                            }
                            // Setting the disabled sprite is what makes the next click take the
                            // opening path.
                            DisableButtonImage();
                        }
                        else
                        {
                            // とりあえず処理前にログインする
                            if (!RoomInfoManager.Instance.IsEnteredRoom) {
                                // マルチの入室処理が始まっていない場合のみログイン処理
                                MMVVServiceManager.Instance.Login(
                                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid,
                                    "XXXXXXXX"
                                );
                            }
                            // エコーを許可する
                            MMVVServiceManager.Instance.Connect(MMVVServiceManager.ConnectionType.Echo,MMVVServiceManager.Instance.MakeChannelName("echo") ,true, null, null, null);
                            //現状ミュートフラグを書き換えないと聞こえないので一時的に保存）
                            MMVVServiceManager.Instance.PushMuteState();
                            // The mute state was pushed just before this, so unmuting here can be
                            // undone by PopMuteState when the session is closed by this button,
                            // another tab or Back.
                            MMVVServiceManager.Instance.SetMicIsMute(false);

                            EnableButtonImage();
                        }
                    }
                    break;
                // Goes back through MenuOption and then does the same echo teardown as the tab
                // branches. It does not change any button's look.
                case State.Back:
                    option?.BackMenu();
                    MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.Echo);
                    MMVVServiceManager.Instance.ClearRecvBufferAll();
                    MMVVServiceManager.Instance.PopMuteState();
                    if (!RoomInfoManager.Instance.IsEnteredRoom) {
                        // マルチの入室処理が始まっていない場合のみログアウト処理
                        MMVVServiceManager.Instance.Logout();
                    }
                    break;
                // Reached by every state without a branch, such as None, NotUsing1–3, Tab_Begin or
                // MAX_. It logs the GameObject name so the misconfigured button can be found.
                default:
                    Debug.LogWarning("Not Set Button State : " + name);
                    break;
            }
        }

        /// <summary>
        /// Only ever turns a button to the enabled look, apart from Tab_SoundTest. A group ends up
        /// with one selected member because the member whose condition holds calls
        /// EnableButtonImage, and that call also resets the siblings. For example, with tipEffect
        /// true, the Show button highlights itself and resets the Hide button, while the Hide
        /// button's own OnEnable does nothing.
        /// </summary>
        private void InitToggleButtonImage()
        {
            if (btnType != BTN_TYPE.TOGGLE)
                return;

            switch (buttonState)
            {
                case State.ShowTipEffect:
                    if (AppConfig.Instance.tipEffect)
                        EnableButtonImage();
                    break;
                case State.HideTipEffect:
                    if (!AppConfig.Instance.tipEffect)
                        EnableButtonImage();
                    break;
                case State.ShowOnlineStatus:
                    if (AppConfig.Instance.showOnlineStatus)
                        EnableButtonImage();
                    break;
                case State.HideOnlineStatus:
                    if (!AppConfig.Instance.showOnlineStatus)
                        EnableButtonImage();
                    break;
                case State.FriendRequestOn:
                    if (AppConfig.Instance.friendRequest)
                        EnableButtonImage();
                    break;
                case State.FriendRequestOff:
                    if (!AppConfig.Instance.friendRequest)
                        EnableButtonImage();
                    break;
                case State.UserThumbnailEditOn:
                    if (AppConfig.Instance.IsThumbnailAuto)
                        EnableButtonImage();
                    break;
                case State.UserThumbnailEditOff:
                    if (!AppConfig.Instance.IsThumbnailAuto)
                        EnableButtonImage();
                    break;
                case State.CameraXReverseOn:
                    if (AppConfig.Instance.camXReverse)
                        EnableButtonImage();
                    break;
                case State.CameraXReverseOff:
                    if (!AppConfig.Instance.camXReverse)
                        EnableButtonImage();
                    break;
                case State.CameraYReverseOn:
                    if (AppConfig.Instance.camYReverse)
                        EnableButtonImage();
                    break;
                case State.CameraYReverseOff:
                    if (!AppConfig.Instance.camYReverse)
                        EnableButtonImage();
                    break;
                case State.ChangeFPS:
                    if (AppConfig.Instance.camViewType == 0)
                        EnableButtonImage();
                    break;
                case State.ChangeTPS:
                    if (AppConfig.Instance.camViewType == 1)
                        EnableButtonImage();
                    break;
                case State.AvatarDisplayPriority1:
                    if (AppConfig.Instance.avatarDisplayPriority == AppConfig.AvatarDisplayPriority.Distance)
                        EnableButtonImage();
                    break;
                case State.AvatarDisplayPriority2:
                    if (AppConfig.Instance.avatarDisplayPriority == AppConfig.AvatarDisplayPriority.Staff)
                        EnableButtonImage();
                    break;
                case State.VoiceChatPriority1:
                    if (AppConfig.Instance.voiceChatPriority == AppConfig.VoiceChatPriority.Distance)
                        EnableButtonImage();
                    break;
                case State.VoiceChatPriority2:
                    if (AppConfig.Instance.voiceChatPriority == AppConfig.VoiceChatPriority.Staff)
                        EnableButtonImage();
                    break;
                case State.MouseMoveShow:
                    // ShowMoveControl, read from the class rather than the instance, also selects
                    // Show. Hide requires it to be false, so exactly one of the pair matches.
                    if (AppConfig.Instance.mouseMoveShowHide == AppConfig.MouseMoveShowHide.Show || AppConfig.ShowMoveControl)
                        EnableButtonImage();
                    break;
                case State.MouseMoveHide:
                    if (AppConfig.Instance.mouseMoveShowHide == AppConfig.MouseMoveShowHide.Hide && !AppConfig.ShowMoveControl)
                        EnableButtonImage();
                    break;
                case State.LRisRoll:
                    if (AppConfig.Instance.lrInputOperation == AppConfig.LRInputOperation.Roll)
                        EnableButtonImage();
                    break;
                case State.LRisMove:
                    if (AppConfig.Instance.lrInputOperation == AppConfig.LRInputOperation.Move)
                        EnableButtonImage();
                    break;
                case State.VRLocomotionTypeHoloport:
                    if (AppConfig.Instance.vrLocomotionType == AppConfig.VRLocomotionType.Holoport)
                        EnableButtonImage();
                    break;
                case State.VRLocomotionTypeTeleport:
                    if (AppConfig.Instance.vrLocomotionType == AppConfig.VRLocomotionType.Teleloport)
                        EnableButtonImage();
                    break;
                case State.VRParallelMovementTypeWarp:
                    if (AppConfig.Instance.vrParallelMovementType == AppConfig.VRParallelMovementType.Warp)
                        EnableButtonImage();
                    break;
                case State.VRParallelMovementTypeContinuous:
                    if (AppConfig.Instance.vrParallelMovementType == AppConfig.VRParallelMovementType.Continuous)
                        EnableButtonImage();
                    break;
                case State.VRTurnTypeWarp:
                    if (AppConfig.Instance.vrTurnType == AppConfig.VRTurnType.Warp)
                        EnableButtonImage();
                    break;
                case State.VRTurnTypeContinuous:
                    if (AppConfig.Instance.vrTurnType == AppConfig.VRTurnType.Continuous)
                        EnableButtonImage();
                    break;
                case State.FrameRate15:
                    if (AppConfig.Instance.frameRate == AppConfig.FrameRate.FPS15)
                        EnableButtonImage();
                    break;
                case State.FrameRate30:
                    if (AppConfig.Instance.frameRate == AppConfig.FrameRate.FPS30)
                        EnableButtonImage();
                    break;
                case State.FrameRate60:
                    if (AppConfig.Instance.frameRate == AppConfig.FrameRate.FPS60)
                        EnableButtonImage();
                    break;
                case State.IntercomSound_On:
                    if (AppConfig.Instance.intercomSound)
                        EnableButtonImage();
                    break;
                case State.IntercomSound_OFF:
                    if (!AppConfig.Instance.intercomSound)
                        EnableButtonImage();
                    break;
                case State.NS_Infomation_On:
                    if (AppConfig.Instance.notification.infomation)
                        EnableButtonImage();
                    break;
                case State.NS_Infomation_Off:
                    if (!AppConfig.Instance.notification.infomation)
                        EnableButtonImage();
                    break;
                case State.NS_EventOpening_On:
                    if (AppConfig.Instance.notification.eventOpening)
                        EnableButtonImage();
                    break;
                case State.NS_EventOpening_Off:
                    if (!AppConfig.Instance.notification.eventOpening)
                        EnableButtonImage();
                    break;
                case State.NS_DirectMessage_On:
                    if (AppConfig.Instance.notification.recvDirectMessage)
                        EnableButtonImage();
                    break;
                case State.NS_DirectMessage_Off:
                    if (!AppConfig.Instance.notification.recvDirectMessage)
                        EnableButtonImage();
                    break;
                case State.NS_FriendRequest_On:
                    if (AppConfig.Instance.notification.recvFriendRequest)
                        EnableButtonImage();
                    break;
                case State.NS_FriendRequest_Off:
                    if (!AppConfig.Instance.notification.recvFriendRequest)
                        EnableButtonImage();
                    break;
                case State.NS_CircleInvitation_On:
                    if (AppConfig.Instance.notification.circleInvitation)
                        EnableButtonImage();
                    break;
                case State.NS_CircleInvitation_Off:
                    if (!AppConfig.Instance.notification.circleInvitation)
                        EnableButtonImage();
                    break;
                case State.NS_CircleMembershipAppl_On:
                    if (AppConfig.Instance.notification.circleMembershipAppl)
                        EnableButtonImage();
                    break;
                case State.NS_CircleMembershipAppl_Off:
                    if (!AppConfig.Instance.notification.circleMembershipAppl)
                        EnableButtonImage();
                    break;
                case State.Tab_System:
                    // Tab_System is highlighted whenever it is enabled, regardless of any setting.
                    EnableButtonImage();
                    break;
                case State.Tab_SoundTest:
                    // Forcing the disabled look means the next click on this tab takes the
                    // session-opening path in BtAction.
                    DisableButtonImage();
                    break;
            }
        }

        /// <summary>
        /// Public entry that marks this button as the chosen one in its group. It does something
        /// only for TOGGLE buttons: siblings get the disabled sprite, the disabled text colour and
        /// the Normal animation, and then this button gets the enabled look and is selected.
        /// </summary>
        public void EnableButtonImage()
        {
            switch (btnType)
            {
                case BTN_TYPE.TOGGLE:
                    // Index 1, the disabled look, is read below, so fewer than two entries would
                    // go out of range.
                    if (sprInfo == null || sprInfo.Length < 2)
                    {
                        Debug.LogWarning("UiColliderOption.EnableButtonImage> Not found sprite info.");
                        return;
                    }

                    for (int i = 0; i < refButton.Count; i++)
                    {
                        // ?. skips a sibling that has been destroyed or is null. Image's bool
                        // conversion also treats a destroyed component as false.
                        Image img = refButton[i]?.GetComponent<Image>();
                        if (img)
                        {
                            img.sprite = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].image;
                        }

                        // Looks only for a direct child named "Text". The animator and
                        // interactable reset run only when that label exists.
                        Text text = refButton[i]?.transform.Find("Text")?.GetComponent<Text>();
                        if(text != null)
                        {
                            text.color = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].textColor;
                            // Restores the default normal trigger, in case an earlier
                            // EnableButtonImage on this sibling had set it to Highlighted.
                            refButton[i].animationTriggers.normalTrigger = "Normal";
                            refButton[i].animator.ResetTrigger("Highlighted");
                            refButton[i].animator.Play("Normal");
                            // Switching interactable off and back on makes the Selectable run its
                            // state transition again, so the sibling drops its highlighted state
                            // at once.
                            refButton[i].interactable = false;
                            refButton[i].interactable = true;
                        }
                    }

                    Image btnImg = btnCompo?.GetComponent<Image>();
                    if (btnImg)
                    {
                        btnImg.sprite = sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].image;
                    }

                    Text btnText = btnCompo?.transform.Find("Text")?.GetComponent<Text>();
                    if(btnText != null)
                    {
                        btnText.color = sprInfo[(int)SPRITE_TYPE.BTN_ENABLE].textColor;
                        // Making Highlighted the normal-state trigger keeps the chosen button
                        // looking highlighted after the pointer leaves it.
                        btnCompo.animationTriggers.normalTrigger = "Highlighted";
                        btnCompo.animator.ResetTrigger("Normal");
                        btnCompo.animator.Play("Highlighted");
                        // Makes this button the EventSystem's current selection, so keyboard or
                        // controller navigation starts from the chosen option.
                        btnCompo.Select();
                    }
                    break;
            }
        }

        /// <summary>
        /// Gives only this button the disabled look and leaves the siblings alone. Unlike
        /// EnableButtonImage, it acts for any btnType.
        /// </summary>
        private void DisableButtonImage()
        {
            if (sprInfo == null || sprInfo.Length < 2)
            {
                Debug.LogWarning("UiColliderOption.EnableButtonImage> Not found sprite info.");
                return;
            }

            Image img = btnCompo?.GetComponent<Image>();
            if (img)
            {
                img.sprite = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].image;
            }

            // As in EnableButtonImage, the colour and trigger reset need a direct child named
            // "Text". The Image sprite is set whether or not that child exists.
            Text text = btnCompo?.transform.Find("Text")?.GetComponent<Text>();
            if(text != null)
            {
                text.color = sprInfo[(int)SPRITE_TYPE.BTN_DISABLE].textColor;
                btnCompo.animationTriggers.normalTrigger = "Normal";
                // The same interactable off-and-on reset as for siblings, so the button leaves a
                // highlighted state straight away.
                btnCompo.interactable = false;
                btnCompo.interactable = true;
            }
        }
    }
}
