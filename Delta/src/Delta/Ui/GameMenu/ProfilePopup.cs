using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Utility = Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Avatar.Default;
using Delta.Core.Language;
using VRoidSDK;
using Caldatra.VroidSdk.Api.DataModel;
using UnityEngine.UI;
using Delta.Network.RealTime;
using Delta.Ui.Title;
using Delta.Device;
using Delta.Network;
using Delta.Webview;
using Delta.VtClient.Gimmick;
using Delta.Sound;
using IwSdk.Common.Constant;
using Delta.SaveData;
using System.Linq;
namespace Delta.Ui.GameMenu
{
    public class ProfilePopup : PopupBase
    {
        [SerializeField] public UserBaseInfoDisplayController userBaseInfoDisplayController;
        [SerializeField] Text friend;
        [SerializeField] Text favorite;
        [SerializeField] Text comment;
        [SerializeField] GameObject requestMessage;
        [SerializeField] Text profileSentence;
        [SerializeField] Image thumbnailImage;
        [SerializeField] Text circleNameText;
        [SerializeField] GameObject[] friendButton;
        [SerializeField] GameObject[] favoriteButton;
        [SerializeField] GameObject[] circleButtons;
        [SerializeField] Text countryName;
        [SerializeField] GameObject muteIcon;
        [SerializeField] GameObject[] AuthorityIcon;
        [SerializeField] GameObject batchFriendAcceptIcon;
        [SerializeField] GameObject batchCircleIcon;
        [SerializeField] GameObject batchCircleSolicitationIcon;
        [SerializeField] Button authorityButton;
        [SerializeField] Button dmButton;
        [SerializeField] RawImage avatarRenderTexture;
        [SerializeField] Image avatarShadow;
        [SerializeField] Text creditText;
        [SerializeField] Image backGroundImg;
        [SerializeField] Image backGroundBoard;
        [SerializeField] GameObject hostFunctionButton;
        [SerializeField] GameObject closeButton;
        [SerializeField] GameObject cancelButton;
        [SerializeField] GameObject reportButton;
        [SerializeField] GameObject kickButton;
        [SerializeField] private GameObject directTextChatButton;
        [SerializeField] GameObject requestButton;
        [SerializeField] GameObject rejectButton;
        [SerializeField] GameObject acceptButton;
        [SerializeField] private GameObject userIdCopyButton;
        [SerializeField] private GameObject profileTradeButton;
        [SerializeField] private GameObject voiceChatApply;
        [SerializeField] GameObject[] subMenuNonActive;
        [SerializeField] GameObject[] userObjects;
        [SerializeField] GameObject[] otherUserObjects;
        [SerializeField] private GameObject[] castButtons;
        [SerializeField] private Button[] roomInviteButtons;
        [SerializeField] public DefaultPreviewAvatarControl previewAvatarControl;
        [SerializeField] private DefaultAvatarCustomizeUICameraControl previewCameraControl;
        [SerializeField] private LayoutElement avatarDrawLayoutElement;
        [SerializeField] private RectTransform avatarDrawRectTransform;
        [SerializeField] private GameObject avatarNowloading;
        [SerializeField] private UiColliderCallbacker[] toProfileTextEditButtons;
        [SerializeField, Core.Utility.EnumNamedArray(typeof(Mode))] private GameObject[] titles;
        [SerializeField, Core.Utility.EnumNamedArray(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_PROFILEUSER))] private Text[] localizeTexts;
        private UserType userType = UserType.Unkown;
        IwSdk.Common.Constant.IW_AuthorityType authorityType = IwSdk.Common.Constant.IW_AuthorityType.VISITOR;
        private string character_uuid_ = string.Empty;
        private CharacterData characterInfo = null;
        private RoomInfo roomInfo = null;
        private bool isBlocking;//Profileを開いているユーザーがブロック中であるか
        private string inviteUuid;
        private bool isAlreadyLeaveRoom;
        private bool isChangingSelfAvatar_;
        private Mode mode_;

        public bool isChangingSelfAvatar => isChangingSelfAvatar_;

        private enum CastButtonId { None = -1, Appointment, Dismissal };

        public enum Mode
        {
            Normal = 0,
            DirectRequestPrivateTextChat,
            RequestPrivateTextChat,
            RequestPrivateVoiceChat,
            RequestNameCard,
            ApplyPrivateTextChat,
            ApplyPrivateVoiceChat,
            ApplyNameCard,
        }

        public enum ProfileButtonType
        {
            Registration = 0,
            Cancel,
            Reject,
            Accept,
            MAX,
        }

        public enum OnlineType
        {
            Online,
            Offline
        }

        public enum UserType
        {
            User,
            OtherUser,
            Unkown,
        }



        private enum Circle
        {
            Solicit = 0,     // サークルに登録
            SolicitCancel,   // サークル登録をキャンセル
            SolicitedList,   // サークル登録したリスト
            MAX,
        }

        private enum UserObjectButtonId
        {
            None = -1,
            AvatarChange,                // アバターを変更する
            AvatarCustom,                // アバターをカスタマイズする
            Edit,                   // 編集
            CreateVrcAvatar,        // VRCアバター作成
            EditImage,              // プロフィール画像変更           
            EditRegistration,             // 登録情報変更
            EditRegistration_Life,          // 登録情報変更_Life
        }
        public void Initialize(string character_uuid,Mode mode = Mode.Normal)
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PROFILEUSER)));
            if (AppConfig.projectId == AppConfig.ProjectId.Chemistry)
            {
                countryName.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_menuoption_1_3");
            }
            // titles update
            for (int i = 0; i < titles.Length; i++)
            {
                titles[i].SetActive(i == (int)mode);
            }
            avatarNowloading?.SetActive(false);
            avatarShadow?.gameObject.SetActive(false);
            creditText?.gameObject.SetActive(false);
            hostFunctionButton.SetActive(false);
            reportButton.SetActive(false);
            kickButton.SetActive(false);
            userIdCopyButton.SetActive(false);
            if (profileTradeButton != null) { profileTradeButton.SetActive(false); }
            voiceChatApply.SetActive(false);
            requestButton.SetActive(false);
            rejectButton.SetActive(false);
            acceptButton.SetActive(false);
            cancelButton.SetActive(false);
            character_uuid_ = character_uuid;
            mode_ = mode; 

            //ノード視点時の更新処理
            if (mode != Mode.Normal)
            {
                for (int i = 0; i < closeButton.transform.parent.childCount; i++)
                {
                    closeButton.transform.parent.GetChild(i).gameObject.SetActive(false);
                }
                var lg = closeButton.transform.parent.GetComponent<HorizontalLayoutGroup>();
                if (lg != null) { lg.spacing = 100; }
            }
            if (Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid != character_uuid)
            {
                userType = UserType.OtherUser;
                if (mode == Mode.DirectRequestPrivateTextChat
                || mode == Mode.RequestPrivateTextChat
                || mode == Mode.RequestPrivateVoiceChat
                || mode == Mode.RequestNameCard)
                {
                    requestButton.SetActive(true);
                    cancelButton.SetActive(true);
                    if (avatarShadow != null)
                    {
                        RectTransform rectTransform = avatarShadow.gameObject.GetComponent<RectTransform>();
                        rectTransform.anchoredPosition = new Vector2(0f, 20f);
                    }
                }
                else if (mode == Mode.ApplyPrivateTextChat
                    || mode == Mode.ApplyPrivateVoiceChat)
                {
                    rejectButton.SetActive(true);
                    acceptButton.SetActive(true);
                }
                else if (mode == Mode.ApplyNameCard)
                {
                    closeButton.SetActive(true);
                    reportButton.SetActive(true);
                }
                else
                {
                    SetUserTypeButton(true);
                    closeButton.SetActive(true);
                    // ホストの役職はNodeマスターとイベントオーナー とスタッフ
                    // 運営,出展者はreportをできるが、往来者や開発者は通報できないように設定(キャストは確認中)
                    string characterUuid = Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                    StaffInfo stuffinfo = Singleton<RoomInfoManager>.Instance.GetStaffInfo(characterUuid);
                    StaffInfo otherStuffinfo = Singleton<RoomInfoManager>.Instance.GetStaffInfo(character_uuid);
                    if (otherStuffinfo != null)
                    {
                        switch (otherStuffinfo.gradeId)
                        {
                            case StaffInfo.GradeId.Exhibitor:
                            case StaffInfo.GradeId.Staff:
                            case StaffInfo.GradeId.Owner:
                            case StaffInfo.GradeId.Master:
                                {//ホスト →　運営、出展者
                                    if (stuffinfo != null)
                                    {
                                        switch (stuffinfo.gradeId)
                                        {
                                            case StaffInfo.GradeId.Exhibitor:
                                            case StaffInfo.GradeId.Staff:
                                            case StaffInfo.GradeId.Owner:
                                            case StaffInfo.GradeId.Master:
                                                {
                                                    reportButton.SetActive(true);
                                                }
                                                break;
                                            case StaffInfo.GradeId.PrecedingUser:
                                            case StaffInfo.GradeId.Guest:
                                            case StaffInfo.GradeId.Developer:
                                                {
                                                    reportButton.SetActive(false);
                                                }
                                                break;
                                        }
                                    }
                                }
                                break;
                            case StaffInfo.GradeId.PrecedingUser:
                            case StaffInfo.GradeId.Guest:
                            case StaffInfo.GradeId.Developer:
                                {
                                    reportButton.SetActive(true);
                                }
                                break;
                        }
                    }
                    else
                    {
                        reportButton.SetActive(true);
                    }
                    if (profileTradeButton != null)
                    {
                        if (Singleton<Avatar.UserInfoManager>.Instance?.eventTicketInfo?.isProfileExchange == true)
                        {
                            profileTradeButton.SetActive(true);
                        }
                    }
                    var info = Singleton<RoomInfoManager>.Instance.GetStaffInfo(Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
                    if (info != null)
                    {
                        if (info.gradeId == StaffInfo.GradeId.Master || info.gradeId == StaffInfo.GradeId.Owner || info.gradeId == StaffInfo.GradeId.Staff)
                        {
                            hostFunctionButton.SetActive(true);
                        }
                    }
                    voiceChatApply.SetActive(true);
                    if (directTextChatButton != null)
                    {
                        directTextChatButton.SetActive(true);
                    }
                }
            }
            else
            {
                userType = UserType.User;
                if (PopupManager.Instance.GetPopup() != this)
                {
                    SetUserTypeButton(false);
                    closeButton.SetActive(false);
                }
                else
                {
                    foreach (GameObject user in userObjects)
                    {
                        user.SetActive(false);
                    }
                    foreach (GameObject other in otherUserObjects)
                    {
                        other.SetActive(false);
                    }
                    closeButton.SetActive(true);
                }
            }
            if (toProfileTextEditButtons != null)
            {
                foreach (var editObject in toProfileTextEditButtons)
                {
                    if (editObject != null)
                    {
                        bool active = mode == Mode.Normal && userType == UserType.User;
                        if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility)
                        {
                            active = false;
                        }
                        if (AppConfig.projectId == AppConfig.ProjectId.Life)
                        {
                            active = false;
                        }
                        if (editObject.ColliderButton != null) { editObject.ColliderButton.enabled = active; }
                        if (active)
                        {
                            editObject.Callback = ProfileTextEdit;
                        }
                    }
                }
            }
            foreach (GameObject button in favoriteButton)
            {
                button.SetActive(false);
            }
            SetCastButton(CastButtonId.None);
            userBaseInfoDisplayController.SetIcon(UserBaseInfoDisplayController.IconId.None);
            var targetUserRoomUserinfo = Singleton<RoomInfoManager>.Instance.joinUserList.Find((s) => s.characterUuid == character_uuid);
            if (targetUserRoomUserinfo == null)
            {
                isAlreadyLeaveRoom = true;
            }
            userBaseInfoDisplayController.name = "";
            userBaseInfoDisplayController.uuid = "";
            profileSentence.text = "";
            comment.text = "";
            if(AppConfig.projectId == AppConfig.ProjectId.Life){
                if (Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid == character_uuid && PopupManager.Instance.GetPopup() != this){
                    requestMessage?.SetActive(true);
                }else{
                    requestMessage?.SetActive(false);
                }
            }else{
                requestMessage?.SetActive(false);
            }
            if (Mode.RequestPrivateTextChat == mode
            || Mode.RequestPrivateVoiceChat == mode
            || Mode.RequestNameCard == mode)
            {
                return;
            }
            InteractableButton(hostFunctionButton, false);
            InteractableButton(reportButton, false);
            InteractableButton(kickButton, false);
            InteractableButton(directTextChatButton, false);
            InteractableButton(userIdCopyButton, false);
            InteractableButton(profileTradeButton, false);
            InteractableButton(voiceChatApply, false);
            InteractableButton(userObjects[(int)UserObjectButtonId.Edit], false);
            InteractableButton(userObjects[(int)UserObjectButtonId.EditImage], false);
            InteractableButton(userObjects[(int)UserObjectButtonId.EditRegistration], false);
            InteractableButton(userObjects[(int)UserObjectButtonId.EditRegistration_Life], false);
            InteractableButton(userObjects[(int)UserObjectButtonId.AvatarCustom], false);
            foreach (GameObject castButton in castButtons)
            {
                InteractableButton(castButton, false);
            }
            InteractableButton(cancelButton, false);
            InteractableButton(requestButton, false);

            BaseRequestData sendData = ProfileDetailContainer.GetRequestData(character_uuid);
            WebRequestManager.Instance.StartRequest("profile/detail", WebRequestManager.ReceiveType.Json, sendData, async () =>
            {
                // WWWが成功に終了した場合
                ProfileDetailResponse reponse = ProfileDetailContainer.GetResponse(WebRequestManager.Instance.JsonText);
                if (reponse.__bas.result == "OK")
                {
                    if (!gameObject.activeSelf)
                    {
                        return;
                    }
                    InteractableButton(hostFunctionButton, true);
                    InteractableButton(reportButton, true);
                    InteractableButton(kickButton, true);
                    InteractableButton(directTextChatButton, true);
                    InteractableButton(userIdCopyButton, true);
                    InteractableButton(profileTradeButton, true);
                    InteractableButton(voiceChatApply, true);
                    InteractableButton(userObjects[(int)UserObjectButtonId.Edit], true);
                    InteractableButton(userObjects[(int)UserObjectButtonId.EditImage], true);
                    InteractableButton(userObjects[(int)UserObjectButtonId.EditRegistration], true);
                    InteractableButton(userObjects[(int)UserObjectButtonId.EditRegistration_Life], true);
                    InteractableButton(userObjects[(int)UserObjectButtonId.AvatarCustom], true);
                    foreach (GameObject castButton in castButtons)
                    {
                        InteractableButton(castButton, true);
                    }
                    InteractableButton(cancelButton, true);
                    InteractableButton(requestButton, true);

                    var response = reponse.__dat.character;
                    characterInfo = response;
                    if (characterInfo.isBlocked)
                    {
                        isBlocking = Singleton<Avatar.UserInfoManager>.Instance.UserInfo.CheckBlockList(character_uuid);//ブロックしている一覧に存在すればtrue
                    }

                    userBaseInfoDisplayController.name = response.name;
                    userBaseInfoDisplayController.uuid = response.characterUuid;
                    if (profileSentence != null)
                    {
                        profileSentence.text = response.profile;
                    }
                    if (comment != null)
                    {
                        comment.text = response.comment;
                    }

                    roomInfo = reponse.__dat.room;
                    SetFriendButtonType(response.friendStatus, response.friendPublicStatus);

                    DMSwitch[] dmSwitch = GetComponentsInChildren<DMSwitch>();

                    if (dmSwitch != null)
                    {
                        foreach (var dm in dmSwitch)
                        {
                            dm.SetUserInfo(response.name, response.characterUuid, userType == UserType.OtherUser, response.isBlocked);
                        }
                    }
                    muteIcon.SetActive(false);
                    gameObject.SetActive(true);

                    if (thumbnailImage)
                    {
                        afterOpenAnimationCallback = LoadThumbnail;
                    }
                    // プロフィールを開いて走らせる処理
                    gameObject.SetActive(true);
                    userBaseInfoDisplayController.Update();
                    if (Singleton<RoomInfoManager>.Instance.roomInfo != null
                        && SingletonMonoBehaviour<Avatar.UserInfoManager>.getInstance.userRoomAuthority == IW_AuthorityType.OWNER
                        && userType == UserType.OtherUser
                        && Singleton<RoomInfoManager>.Instance.GetSearchAuthority(response.characterUuid) != IW_AuthorityType.OWNER)
                    {
                        if (Singleton<RoomInfoManager>.Instance.IsExistStaffInfos(response.characterUuid))
                        {
                            SetCastButton(CastButtonId.Dismissal);
                        }
                        else
                        {
                            SetCastButton(CastButtonId.Appointment);
                        }
                    }
                }
            });

            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                profileTradeButton.SetActive(false);
                userObjects[(int)UserObjectButtonId.EditImage].SetActive(false);
                userObjects[(int)UserObjectButtonId.EditRegistration].SetActive(false);
            }

            directTextChatButton.SetActive(false);
            profileTradeButton.SetActive(false);
            voiceChatApply.SetActive(false);
            previewAvatarControl.Initialize();
            StartCoroutine(SetUpAvatarCoroutine(character_uuid));
        }



        void InteractableButton(GameObject obj, bool interactable)
        {
            if (!obj) { return; }
            Button button = obj.GetComponent<Button>();
            if (!button) { return; }
            if (button.transition == Selectable.Transition.Animation)
            {
                button.animationTriggers.disabledTrigger = interactable ? "Disabled" : "Normal";
            }
            button.interactable = interactable;
        }

        IEnumerator SetUpAvatarCoroutine(string character_uuid = null)
        {
            DefaultAvatarContainer.Data customAvatarData = null;

            bool isCompleted = false;
            if (string.IsNullOrEmpty(character_uuid) == false && Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid != character_uuid)
            {
                previewAvatarControl.ResetOriginalAvatar();
                ProfileDetailData data = null;
                {
                    bool isCompleted_ = false;
                    BaseRequestData sendData = ProfileDetailContainer.GetRequestData(character_uuid);
                    WebRequestManager.Instance.StartRequest("profile/detail", WebRequestManager.ReceiveType.Json, sendData, () =>
                    {
                        // WWWが成功に終了した場合
                        ProfileDetailResponse reponse = ProfileDetailContainer.GetResponse(WebRequestManager.Instance.JsonText);
                        if (reponse.__bas.result == "OK")
                        {
                            if (reponse.__dat != null)
                            {
                                data = reponse.__dat;
                            }
                        }
                        else
                        {
                            ErrorPopup.CreateTypeAPI(reponse.__err.errMsg, reponse.__err.errCode);
                        }
                        isCompleted_ = true;
                    });
                    while (!isCompleted_)
                    {
                        yield return null;
                    }
                }
                if (data == null)
                {
                    yield break;
                }

                if (AppConfig.VRoidEnabled && !string.IsNullOrEmpty(data.character.avatarDetail))
                {
                    AvatarInfo avatarInfo = new AvatarInfo();
                    avatarInfo.binaryCode = data.character.avatarDetail;
                    avatarInfo.avatarType = (int)PopupAvatarListView.AvatarType.VRM;
                    previewAvatarControl.SetOriginalAvatar(avatarInfo);
                    VRoidInfo vroidInfoTemp = JsonUtility.FromJson<VRoidInfo>(avatarInfo.binaryCode);
                    SetVroidAvaterCredit(vroidInfoTemp.downloadLicenseID);
                }
                else if (data.character.avatarBinaryCode != null && data.character.avatarBinaryCode != "")
                {
                    BinaryInfoAvatarInfo binaryInfoAvatars = null;
                    {
                        bool isCompleted_ = false;
                        BaseRequestData sendDataBinaryInfoAvatar = BinaryInfoAvatarContainer.GetRequestData(data.character.avatarBinaryCode);
                        WebRequestManager.Instance.StartRequest(BinaryInfoAvatarContainer.URL, WebRequestManager.ReceiveType.Json, sendDataBinaryInfoAvatar, () =>
                        {
                            BinaryInfoAvatarResponse reponse = BinaryInfoAvatarContainer.GetResponse(WebRequestManager.Instance.JsonText);
                            if (reponse.__bas.result == "OK")
                            {
                                if (reponse.__dat.binaryInfo != null)
                                {
                                    binaryInfoAvatars = reponse.__dat.binaryInfo;
                                }
                            }
                            else
                            {
                                ErrorPopup.CreateTypeAPI(reponse.__err.errMsg, reponse.__err.errCode);
                            }
                            isCompleted_ = true;
                        });
                        while (!isCompleted_)
                        {
                            yield return null;
                        }
                    }
                    if (binaryInfoAvatars == null)
                    {
                        yield break;
                    }
                    AvatarInfo avatarInfo = new AvatarInfo();
                    avatarInfo.binaryCode = data.character.avatarBinaryCode;
                    avatarInfo.binaryVersion = binaryInfoAvatars.binaryVersion;
                    previewAvatarControl.SetOriginalAvatar(avatarInfo);
                }
                else
                {
                    DefaultAvatarContainer.Detail.Request(character_uuid, (responseData) =>
                    {
                        if (responseData != null)
                        {
                            foreach (var response in responseData)
                            {
                                if (response != null && response.characterUuid == character_uuid)
                                {
                                    customAvatarData = response.defaultAvatar;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Debug.Log("Not Found Default Avatar Save Data.");
                        }
                        isCompleted = true;
                    }, (er, contoainer) =>
                    {
                        isCompleted = true;
                    }, false);
                    while (!isCompleted)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                //VRoidのクレジット取得 + VRoid出力
                if (AppConfig.VRoidEnabled == true && Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo != null)
                {
                    SetVroidAvaterCredit();
                }
                if (previewAvatarControl.OriginalAvatarInfo == null)
                {
                    yield return previewAvatarControl.RefleshSaveData();
                }
            }
            if (AppConfig.projectId == AppConfig.ProjectId.Pike && AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                if (Singleton<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    avatarNowloading?.SetActive(true);
                    avatarShadow?.gameObject.SetActive(false);
                    avatarRenderTexture?.gameObject.SetActive(false);
                    creditText?.gameObject.SetActive(false);
                    yield return previewAvatarControl.CreateAvatar(null, customAvatarData);
                    while (previewAvatarControl.avatar == null)
                    {
                        yield return null;
                    }
                    avatarNowloading?.SetActive(false);
                    avatarShadow?.gameObject.SetActive(true);
                    avatarRenderTexture?.gameObject.SetActive(true);
                    creditText?.gameObject.SetActive(true);
                }
            }
            else
            {
                avatarShadow?.gameObject.SetActive(false);
                avatarRenderTexture?.gameObject.SetActive(false);
                yield return previewAvatarControl.CreateAvatar(null, customAvatarData);
                while (previewAvatarControl.avatar == null)
                {
                    yield return null;
                }
                avatarShadow?.gameObject.SetActive(true);
                avatarRenderTexture?.gameObject.SetActive(true);
            }
        }


        #region BlockProfileButtons

        public void SetVroidAvaterCredit(string id = null)
        {
            if (id == null)
            {
                switch (Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo.avatarType)
                {
                    case (int)PopupAvatarListView.AvatarType.VRM:
                        return;
                    case (int)PopupAvatarListView.AvatarType.VRoidFavorite:
                        Singleton<VRoidLoader>.Instance.GetAccountCharacterModels((List<CharacterModel> characterModels, ApiLinksFormat f) =>
                        {
                            foreach (CharacterModel model in characterModels)
                            {
                                if (Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo.characterId == model.id)
                                {
                                    creditText.text = "投稿者：" + model.character.user.name;
                                    break;
                                }
                            }
                        }, (ApiErrorFormat errorFormat) =>
                        {
                            Singleton<VRoidLoader>.Instance.SetErrorMessage(errorFormat.message);
                        });
                        return;
                    case (int)PopupAvatarListView.AvatarType.VRoid:
                        Singleton<VRoidLoader>.Instance.GetHearts((List<CharacterModel> characterModels, ApiLinksFormat f) =>
                        {
                            foreach (CharacterModel model in characterModels)
                            {
                                if (Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo.characterId == model.id)
                                {
                                    creditText.text = "投稿者：" + model.character.user.name;
                                    break;
                                }
                            }
                        }, (ApiErrorFormat errorFormat) =>
                        {
                            Singleton<VRoidLoader>.Instance.SetErrorMessage(errorFormat.message);
                        });
                        return;
                    case (int)PopupAvatarListView.AvatarType.VRoidPreset:
                        Singleton<VRoidLoader>.Instance.GetZalvivexPresetCharacterModels((List<CharacterModel> characterModels, ApiLinksFormat f) =>
                        {
                            foreach (CharacterModel model in characterModels)
                            {
                                if (Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo.characterId == model.id)
                                {
                                    creditText.text = "投稿者：" + model.character.user.name;
                                    break;
                                }
                            }
                        }, (ApiErrorFormat errorFormat) =>
                        {
                            Singleton<VRoidLoader>.Instance.SetErrorMessage(errorFormat.message);
                        });
                        return;
                }
            }
            else
            {
                Singleton<VRoidLoader>.Instance.GetVroidCreditUserName(id, (string name) =>
                {
                    creditText.text = "投稿者：" + name;
                });
            }
        }

        /// <summary>
        /// ゲームメニューでProfileを開いた際の処理
        /// </summary>
        public void SetGameMenu()
        {
            backGroundImg.enabled = false;
            backGroundImg.rectTransform.localPosition = new Vector3(0f, 0f, 0f);
            backGroundBoard.enabled = false;
            foreach (GameObject obj in subMenuNonActive)
            {
                obj.SetActive(false);
            }
            GetComponent<Animator>().enabled = false;
            Singleton<Avatar.UserInfoManager>.Instance.UserInfo.GetMyStatus();
        }

        /// <summary>
        /// ノード視点でプロフィールを開いた際の処理
        /// </summary>
        public void SelectNodeOpenProfile()
        {
            Close();
        }

        public void Cancel()
        {
            Close();
        }

        /// <summary>
        /// 個チャを開く
        /// </summary>
        public void DirectTextChatOpen()
        {
            if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.NeedTicket();
                return;
            }
            if (AppConfig.projectId != AppConfig.ProjectId.Life)
            {
                Singleton<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateTextChat_Request(Singleton<Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "", characterInfo?.characterUuid);
            }
            MainMenu.Instance.PileUp.OnClickChatBoxOpen();
            UiPileupTab privateChat = null;
            UiPileupTab privateChatUserList = null;
            PileupTabMenu leftMenu = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.None).GetComponent<PileupTabMenu>();
            foreach (var tab in leftMenu.pileupTabs)
            {
                if (tab.pileupTabFlag == PileupTabFlag.Private)
                {
                    privateChat = tab;
                }
                else if (tab.pileupTabFlag == PileupTabFlag.PrivateUserList)
                {
                    privateChatUserList = tab;
                }
            }
            if (privateChat != null && privateChatUserList != null)
            {
                Singleton<UiRTDirectTextChatLog>.Instance.SetUserUUID(characterInfo?.characterUuid ?? "", characterInfo?.name ?? "");
                leftMenu.OnPressTab(privateChat, privateChatUserList);
            }
            Close();
        }

        public void OnClickRequest()
        {
            if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.NeedTicket();
                return;
            }
            if (!string.IsNullOrEmpty(character_uuid_))
            {
                if (mode_ == Mode.DirectRequestPrivateTextChat || mode_ == Mode.RequestPrivateTextChat)
                {
                    if (AppConfig.projectId == AppConfig.ProjectId.Life)
                    {
                        Singleton<PrivateTextChatManager>.Instance.SendRequest(character_uuid_);
                    }
                    else
                    {
                        Singleton<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PrivateTextChat_Request(Singleton<Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "", character_uuid_);
                        Close();
                    }
                }
                else if (mode_ == Mode.RequestPrivateVoiceChat)
                {
                    Singleton<PrivateVoiceChatManager>.Instance.SendApply(character_uuid_);
                }
                else if (mode_ == Mode.RequestNameCard)
                {
                    MainMenu.Instance.ProfileTrade(character_uuid_);
                }
            }
        }

        public void OnClickReject()
        {
            if (mode_ == Mode.ApplyPrivateTextChat)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    Singleton<PrivateTextChatManager>.Instance.SendReject(character_uuid_);
                });
            }
            else if (mode_ == Mode.ApplyPrivateVoiceChat)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    Singleton<PrivateVoiceChatManager>.Instance.SendReject(character_uuid_);
                });
            }
            else if (mode_ == Mode.ApplyNameCard)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                });
            }
        }

        public void OnClickAccept()
        {
            if (mode_ == Mode.ApplyPrivateTextChat)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    Singleton<PrivateTextChatManager>.Instance.SendAccept(character_uuid_);
                });
            }
            else if (mode_ == Mode.ApplyPrivateVoiceChat)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    Singleton<PrivateVoiceChatManager>.Instance.SendAccept(character_uuid_);
                });
            }
            else if (mode_ == Mode.ApplyNameCard)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                });
            }
        }

        public void DestroyPreviewAvatar()
        {
            previewAvatarControl.DestroyPreviewAvatar();
        }

        public void Friend()
        {
            if (friendButton[0].activeSelf)
            {
                SocialManager.FriendRequest(userBaseInfoDisplayController.uuid, () => { SetButtonChange(friendButton, (int)ProfileButtonType.Reject, (int)ProfileButtonType.MAX); }, null);
            }
            else if (friendButton[1].activeSelf)
            {
                SocialManager.FriendRemove(characterInfo, "解除", "を解除", ProfileButtonType.Cancel, () => { SetFriendTextNum(-1); SetButtonChange(friendButton, (int)ProfileButtonType.Registration, (int)ProfileButtonType.MAX); });
            }
            else if (friendButton[2].activeSelf)
            {
                SocialManager.FriendRemove(characterInfo, "申請却下", "申請を却下", ProfileButtonType.Reject, () => SetButtonChange(friendButton, (int)ProfileButtonType.Registration, (int)ProfileButtonType.MAX));
            }
            else if (friendButton[3].activeSelf)
            {
                // 自分のプロフィールを見た場合
                if (userType == UserType.User)
                {
                    PopupProfileSocialList popup = (PopupProfileSocialList)PopupManager.Instance.OpenPopup(UIPrefabPath.Profile_list, false);
                    popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_1_1"), userBaseInfoDisplayController.uuid, SocialType.Requested, userType, SelectNodeOpenProfile);
                }
                else
                {
                    SocialManager.FriendAccept(characterInfo, () =>
                    {
                        NonActiveFriendRequestBatch();
                        SetFriendTextNum(1);
                    }, null);
                }
            }
        }

        public void Favorite()
        {
            if (favoriteButton[0].activeSelf)
            {
                SocialManager.FavoriteRegistration(characterInfo
                    , () =>
                    {
                    }, null);
            }
            else if (favoriteButton[1].activeSelf)
            {
                SocialManager.FavoriteCancel(characterInfo
                    , () =>
                    {
                    }, null);
            }
        }

        public void CastAppointment()
        {
            SocialManager.CastAppointment(characterInfo, () =>
            {
                Singleton<RoomInfoManager>.Instance.AddStaffInfos(new StaffInfo(StaffInfo.RoleId.Cast, StaffInfo.GradeId.Guest, characterInfo.characterUuid, characterInfo.name));
                SetCastButton(CastButtonId.Dismissal);
                userBaseInfoDisplayController.SetIcon(UserBaseInfoDisplayController.IconId.Cast);
                Singleton<MainScene>.Instance.UpdateUserBaseInfoDisplay(characterInfo.characterUuid);
            }, null);
        }

        public void CastDismissal()
        {
            SocialManager.CastDismissal(characterInfo, () =>
            {
                Singleton<RoomInfoManager>.Instance.DeleteStaffInfos(characterInfo.characterUuid);
                SetCastButton(CastButtonId.Appointment);
                userBaseInfoDisplayController.SetIcon(UserBaseInfoDisplayController.IconId.None);
                Singleton<MainScene>.Instance.UpdateUserBaseInfoDisplay(characterInfo.characterUuid);
            }, null);
        }

        public void FriendList()
        {
            PopupProfileSocialList popup = (PopupProfileSocialList)PopupManager.Instance.OpenPopup(UIPrefabPath.Profile_list, false);
            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_2_1"), userBaseInfoDisplayController.uuid, SocialType.Friend, userType, SelectNodeOpenProfile);
        }

        public void FavoriteList()
        {
            PopupProfileSocialList popup = (PopupProfileSocialList)PopupManager.Instance.OpenPopup(UIPrefabPath.Profile_list, false);
            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_3_1"), userBaseInfoDisplayController.uuid, SocialType.Favorite, userType, SelectNodeOpenProfile);
        }

        public void OpenExpandAction()
        {
            CommonSetting popup = (CommonSetting)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_setting", false);
            popup.Initialize(CreateSetttingStruct(() => { popup.Close(); }));
        }
        private Dictionary<string, Action> CreateSetttingStruct(Action close = null)
        {
            Dictionary<string, Action> output = new Dictionary<string, Action>();
            string message = isBlocking ? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_1") : Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_2");
            output.Add(message, () =>
            {
                Block();
                close?.Invoke();
            });
            message = characterInfo.isMuted ? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_3") : Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_4");
            output.Add(message, () =>
            {
                Mute();
                close?.Invoke();
            });
            output.Add(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_4_5"), () =>
            {
                Kick();
                close?.Invoke();
            });
            return output;
        }

        public void Block()
        {
            if (isBlocking)
            {
                ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false, false)).Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_5_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_5_2", characterInfo.name),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                        SocialManager.BlockCancel(characterInfo,
                            () =>
                            {
                                isBlocking = false; Initialize(characterInfo.characterUuid);
                            },null
                        );
                    }, true, "")
                    , null, 1000);
            }
            else
            {
                ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false, false)).Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_6_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_6_2"),
                    new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                        Close(); SocialManager.BlockRegistration(characterInfo, () => { }, null);
                    }, true, ""), null, 1000);
            }
        }

        /// <summary>
        /// ミュート
        /// </summary>
        private void Mute()
        {

        }

        public void ProfileTrade()
        {
            PopupEditRegistration.ReminderEditRegistration(() =>
            {
                var path = characterInfo?.characterUuid ?? "";
                MainMenu.Instance.ProfileTrade(path);
            });
        }

        public void Report()
        {
                if (AppConfig.IsJoinGuest || AppConfig.IsCloudGaming)
                {
                    if (AppConfig.projectId == AppConfig.ProjectId.Life)
                    {
                        TitleUi.NeedTicket();
                        return;
                    }
                }
                ((ReportTextEdit)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Report", true, false)).Initialize(ReportTextEdit.ReportType.User, character_uuid_);
        }

        public void Kick()
        {
            ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false))?.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_7_1"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                {
                    string targetCharacterUuidTemp = Singleton<Avatar.UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                    int deviceType = (int)Singleton<DeviceTypeManager>.Instance.RequestDevice;
                    int eventid = 0;
                    EventTicketInfo eventticketinfo = Singleton<Avatar.UserInfoManager>.Instance?.eventTicketInfo;
                    if (eventticketinfo != null)
                    {
                        eventid = eventticketinfo.eventId;
                    }
                    string roomID = Singleton<RoomInfoManager>.Instance.roomInfo.roomUuid;
                    string targetcharaUUID = character_uuid_;
                    BaseRequestData sendData = KickReportExecContainer.GetRequestData(targetCharacterUuidTemp, deviceType, eventid, roomID, targetcharaUUID);
                    WebRequestManager.Instance.StartRequest("/kick_report/exec", WebRequestManager.ReceiveType.Json, sendData, () =>
                    {
                        // WWWが成功に終了した場合
                        KickReportExecResponse reponse = KickReportExecContainer.GetResponse(WebRequestManager.Instance.JsonText);
                        if (reponse.__bas.result == "OK")
                        {
                            Singleton<ReportManager>.Instance.AddBlockUser(character_uuid_);
                            SingletonMonoBehaviour<MMVVServiceManager>.Instance.LocalMute(character_uuid_, true);
                            ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false))?.Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_8_1"));
                        }
                        else
                        {
                            ErrorPopup.CreateTypeAPI(reponse.__err.errMsg, reponse.__err.errCode);
                        }
                    });
                }, true, "se_common_ok"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"), 1000);
        }

        public void UserIdCopy()
        {
#if UNITY_WEBGL
            WebGLHtml.Instance.CopyToClipboard(characterInfo.characterUuid);
#endif
        }

        public void VoiceChatApply()
        {
            if (AppConfig.IsJoinGuest || AppConfig.IsCloudGaming)
            {
                if (AppConfig.projectId == AppConfig.ProjectId.Life)
                {
                    TitleUi.NeedTicket();
                    return;
                }
            }
            if (!string.IsNullOrEmpty(character_uuid_))
            {
                Singleton<PrivateVoiceChatManager>.Instance.SendApply(character_uuid_);
            }
        }

        public void ProfileTextEdit()
        {
            if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.NeedTicket();
                return;
            }
            ((PopupProfileTextEdit)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_edit", true, false)).Initialize(characterInfo.name, characterInfo.profile, characterInfo.comment, ReflectProfileText);
        }

        public void ProfileImageEdit()
        {
            if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.NeedTicket();
                return;
            }
            ((ProfileImage)PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/ProfileImagePopup", true, false)).Initialize();
        }

        public void ProfileRegistrationEdit()
        {
            if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.NeedTicket();
                return;
            }
            if (AppConfig.AutoLoginEnabled)
            {
                PopupEditRegistration.ReminderMailLink();
            }
            else
            {
                if (Singleton<Avatar.UserInfoManager>.Instance.getQuestionnaireEventID == Singleton<Avatar.UserInfoManager>.Instance?.eventTicketInfo?.eventId)
                {
                    Singleton<Avatar.UserInfoManager>.Instance.getQuestionnaireEventID = -1;
                    Singleton<Avatar.UserInfoManager>.Instance.userQuestionnaire = "";
                }
                ((PopupEditRegistration)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/ProfileEditRegistration", false)).GetComponent<PopupEditRegistration>().Initialize();
            }
        }

        public void ProfileRegistrationEditLife()
        {
            if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.NeedTicket();
                return;
            }
            if (Singleton<Avatar.UserInfoManager>.Instance.getQuestionnaireEventID == Singleton<Avatar.UserInfoManager>.Instance?.eventTicketInfo?.eventId)
            {
                Singleton<Avatar.UserInfoManager>.Instance.getQuestionnaireEventID = -1;
                Singleton<Avatar.UserInfoManager>.Instance.userQuestionnaire = "";
            }
            Singleton<WebviewControl>.Instance.OpenRegistrationWebview();
            Singleton<Avatar.UserInfoManager>.Instance.isRegistrationUpdate = true;
        }

        /// <summary>
        /// Profileを更新
        /// </summary>
        /// <param name="name"></param>
        /// <param name="profle"></param>
        /// <param name="commentText"></param>
        public void ReflectProfileText(string name, string profle, string commentText)
        {
            characterInfo.name = name;
            characterInfo.profile = profle;
            characterInfo.comment = commentText;
            userBaseInfoDisplayController.name = name;
            profileSentence.text = profle;
            comment.text = commentText;
            Singleton<Avatar.UserInfoManager>.Instance.myProfileData.accountName = name;
            Singleton<Avatar.UserInfoManager>.Instance.myProfileData.accountComment = commentText;
        }

        public void AvatarCustom()
        {
            if (AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.Disabled();
                return;
            }
            if (MenuSingleton<DefaultAvatarMenu>.Instance)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    MenuSingleton<DefaultAvatarMenu>.Instance.Open();
                });
            }
        }

        public void AvatarChange()
        {
            PopupAvatarListView popup = (PopupAvatarListView)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AvatarListViewPopup", true, false);
            popup.Initialize((selectData) =>
            {
                if (selectData != null && selectData.avatarType == PopupAvatarListView.AvatarType.DefaultAvatarCustom)
                {
                    Singleton<MainScene>.Instance.CheckDirectLinkDefaultAvatarCustomRequest(() =>
                    {
                        if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                        {
                            Singleton<Avatar.UserInfoManager>.Instance.UserInfo.InvisibleAvatar = selectData.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999";
                            var eventticketinfo = Singleton<Avatar.UserInfoManager>.Instance?.eventTicketInfo;
                            if(eventticketinfo != null)
                            {
                                switch (selectData.avatarType)
                                {
                                    case PopupAvatarListView.AvatarType.DefaultAvatarCustom:
                                        SaveDataManager.SetString_UserData(Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, AppConfig.projectId+WebRequestManager.URLtype.ToString() + eventticketinfo.eventId, "DefaultAvatarCustom");
                                        break;
                                    default:
                                        SaveDataManager.SetString_UserData(Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, AppConfig.projectId+WebRequestManager.URLtype.ToString() + eventticketinfo.eventId, selectData.avatarInfo.binaryCode);
                                        break;
                                }
                            }
                        }

                        Singleton<Avatar.UserInfoManager>.Instance.PlayIdleAnimation();
                        Singleton<NetworkPlayerManager>.Instance.SetEmoteMotion(-1); 
                        popup.Close();
                        StartCoroutine(ApplyOriginalAvatar(selectData.avatarInfo));
                    }, false);
                }
                else if (selectData != null)
                {
                    if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                    {
                        Singleton<Avatar.UserInfoManager>.Instance.UserInfo.InvisibleAvatar = selectData.avatarInfo.binaryCode == "avt_99999999-9999-9999-9999-999999999999";
                        var eventticketinfo = Singleton<Avatar.UserInfoManager>.Instance?.eventTicketInfo;
                        if (eventticketinfo != null)
                        {
                            switch (selectData.avatarType)
                            {
                                case PopupAvatarListView.AvatarType.DefaultAvatarCustom:
                                    SaveDataManager.SetString_UserData(Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, AppConfig.projectId+WebRequestManager.URLtype.ToString() + eventticketinfo.eventId, "DefaultAvatarCustom");
                                    break;
                                default:
                                    SaveDataManager.SetString_UserData(Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, AppConfig.projectId+WebRequestManager.URLtype.ToString() + eventticketinfo.eventId, selectData.avatarInfo.binaryCode);
                                    break;
                            }
                        }
                    }
                    Singleton<Avatar.UserInfoManager>.Instance.PlayIdleAnimation();
                    Singleton<NetworkPlayerManager>.Instance.SetEmoteMotion(-1);
                    var localiz = Singleton<ApplicationLanguage>.Instance.Localiz;
                    popup.Close();
                    StartCoroutine(ApplyOriginalAvatar(selectData.avatarInfo));
                }
            });
        }

        public void CreateVrcAvatar()
        {
            if (MenuSingleton<VrcAvatarCreateMenu>.Instance)
            {
                PopupManager.Instance.CloseAllPopup(() =>
                {
                    MenuSingleton<VrcAvatarCreateMenu>.Instance.Initialize();
                });
            }
        }

        IEnumerator ApplyOriginalAvatar(AvatarInfo avatarInfo)
        {
            bool isCompleted = false;
            switch ((PopupAvatarListView.AvatarType)Enum.ToObject(typeof(PopupAvatarListView.AvatarType), avatarInfo.avatarType))
            {
                case PopupAvatarListView.AvatarType.Preset:
                case PopupAvatarListView.AvatarType.VRM:
                case PopupAvatarListView.AvatarType.Area:
                case PopupAvatarListView.AvatarType.InvisibleAvatar:
                    Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo = null;
                    Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo = null;
                    break;
                case PopupAvatarListView.AvatarType.VRoid:
                case PopupAvatarListView.AvatarType.VRoidFavorite:
                case PopupAvatarListView.AvatarType.VRoidPreset:
                    Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo = avatarInfo;
                    break;
                case PopupAvatarListView.AvatarType.Vrc:
                    Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo = null;
                    Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo = avatarInfo;
                    break;
            }
            //VRoidのクレジット取得
            if (AppConfig.VRoidEnabled == true && Singleton<Avatar.UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo != null)
            {
                SetVroidAvaterCredit();
            }
            if (AppConfig.projectId == AppConfig.ProjectId.Pike && AppConfig.flowType == AppConfig.FlowType.Ticket || AppConfig.projectId == AppConfig.ProjectId.Life && AppConfig.flowType == AppConfig.FlowType.Ticket && avatarInfo.avatarType == (int)PopupAvatarListView.AvatarType.InvisibleAvatar)
            {
                isChangingSelfAvatar_ = true;
                avatarNowloading?.SetActive(true);
                avatarShadow?.gameObject.SetActive(false);
                avatarRenderTexture?.gameObject.SetActive(false);
                creditText?.gameObject.SetActive(false);
                previewAvatarControl.ApplyOriginalAvatar(DefaultPreviewAvatarControl.ApplyAvatarTarget.PreviewAndOperation, avatarInfo, () =>
                {
                    isCompleted = true;
                    isChangingSelfAvatar_ = false;
                });
                while (!isCompleted)
                {
                    yield return null;
                }
                avatarNowloading?.SetActive(false);
                avatarShadow?.gameObject.SetActive(true);
                avatarRenderTexture?.gameObject.SetActive(true);
                creditText?.gameObject.SetActive(true);
            }
            else
            {
                previewAvatarControl.ApplyOriginalAvatar(DefaultPreviewAvatarControl.ApplyAvatarTarget.PreviewAndOperation, avatarInfo, () =>
                {
                    isCompleted = true;
                });
                while (!isCompleted)
                {
                    yield return null;
                }
            }
        }

        public void AvatarDetail()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            avatarRenderTexture.enabled = false;
            PopupDetailAvatar popup = (PopupDetailAvatar)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Detail_Avatar", false);
            popup.Initialize(previewAvatarControl.OriginalAvatarInfo, () => avatarRenderTexture.enabled = true);
        }

        public void RoomConfluence()
        {
            ((WorldDetail)PopupManager.Instance.OpenPopup("WorldDetail", false)).InitializeRoom(roomInfo, null);
        }

        public void RoomInvite()
        {
            BaseRequestData sendDataSend = RoomInviteContainer.Invite.GetRequestData(Singleton<Avatar.UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomUuid, characterInfo.characterUuid);
            WebRequestManager.Instance.StartRequest("room/invite", WebRequestManager.ReceiveType.Json, sendDataSend, () =>
            {
                BaseResponse response = RoomInviteContainer.Invite.GetResponse(WebRequestManager.Instance.JsonText);
                if (response.__bas.result == "OK")
                {
                    ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false)).Initialize(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_9_1"),
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_9_2", characterInfo.name)
                    );
                }
                else
                {
                    var popup = ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    popup.ContinueButtonSetting((UiColliderBase roomJoin) => { popup.Close(); });
                }
            });
        }
        public void RoomInviteRequest()
        {
            BaseRequestData sendDataSend = RoomInviteContainer.InviteRequest.GetRequestData(roomInfo.roomUuid, inviteUuid);
            WebRequestManager.Instance.StartRequest("room/_invite", WebRequestManager.ReceiveType.Json, sendDataSend, () =>
            {
                BaseResponse response = RoomInviteContainer.InviteRequest.GetResponse(WebRequestManager.Instance.JsonText);
                if (response.__bas.result == "OK")
                {
                    ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false)).Initialize(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_10_1"),
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_10_2", characterInfo.name)
                    );
                }
                else
                {
                    var popup = ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    popup.ContinueButtonSetting((UiColliderBase roomJoin) => { popup.Close(); });
                }
            });
        }

        public void StuffInfo()
        {
            var stuffIds = SingletonMonoBehaviour<Avatar.UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds;
            bool isAlreadyStaff = false;
            foreach (var stuffid in stuffIds)
            {
                if (characterInfo.characterId == stuffid)
                {
                    isAlreadyStaff = true;
                }
            }
            Action success = () =>
            {
                SingletonMonoBehaviour<Avatar.UserInfoManager>.getInstance.UserAuthorityUpdate();
                IW_BridgeGimmick.instance.WorldAuthorityAreaCheck();
                isAlreadyLeaveRoom = false;
            };
            Action failed = () =>
            {
                SetButtonGrayOut(authorityButton, false);
                isAlreadyLeaveRoom = true;
                Singleton<RoomInfoManager>.Instance.DeleteJoinUser(characterInfo.characterUuid);
            };
            if (isAlreadyStaff)//外す時
            {
                PopupAuthority.OpenCommonTwoButton(
                    PopupAuthority.CheckType.DeleteCheck,
                    userBaseInfoDisplayController.name, () => SocialManager.ChangeAuthorityDelete(userBaseInfoDisplayController.uuid, userBaseInfoDisplayController.name,
                    () =>
                    {
                        var tempids = new List<int>(stuffIds);
                        tempids.Remove(characterInfo.characterId);
                        SingletonMonoBehaviour<Avatar.UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds = tempids.ToArray();
                        success?.Invoke();
                    }, () => { failed?.Invoke(); }));
            }
            else//つける時
            {
                PopupAuthority.OpenCommonTwoButton(
                    PopupAuthority.CheckType.AddCheck,
                    userBaseInfoDisplayController.name, () => SocialManager.ChangeAuthorityAdd(userBaseInfoDisplayController.uuid, userBaseInfoDisplayController.name,
                    () =>
                    {
                        var temp = stuffIds;
                        Array.Resize(ref temp, temp.Length + 1);
                        temp[temp.Length - 1] = characterInfo.characterId;
                        SingletonMonoBehaviour<Avatar.UserInfoManager>.getInstance.UserInfo.JoinRoomInfo.ownerCharacterIds = temp;
                        success?.Invoke();
                    }, () => { failed?.Invoke(); }));
            }
        }

        private void SetUserTypeButton(bool active)
        {
            //自分のプロフィールを見た場合
            foreach (GameObject user in userObjects)
            {
                user.SetActive(!active);
            }
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                if (AppConfig.DefaultAvatarEnabled)
                {
                    userObjects[(int)UserObjectButtonId.AvatarCustom].SetActive(userType == UserType.User);
                }
                else
                {
                    userObjects[(int)UserObjectButtonId.AvatarCustom].SetActive(false);
                }

                if (AppConfig.VRCEnabled)
                {
                    userObjects[(int)UserObjectButtonId.CreateVrcAvatar].SetActive(true);
                }
                else
                {
                    userObjects[(int)UserObjectButtonId.CreateVrcAvatar].SetActive(false);
                }
                if (AppConfig.projectId == AppConfig.ProjectId.Life)
                {
                    userObjects[(int)UserObjectButtonId.EditRegistration_Life].gameObject.SetActive(userType == UserType.User);
                    userObjects[(int)UserObjectButtonId.EditRegistration].gameObject.SetActive(false);
                }else{
                    userObjects[(int)UserObjectButtonId.EditRegistration].gameObject.SetActive(userType == UserType.User);
                    userObjects[(int)UserObjectButtonId.EditRegistration_Life].gameObject.SetActive(false);
                }
                if (AppConfig.ProfileImage)
                {
                    if (AppConfig.projectId == AppConfig.ProjectId.Chemistry || AppConfig.projectId == AppConfig.ProjectId.Commercial)
                    {
                        userObjects[(int)UserObjectButtonId.EditImage].SetActive(userType == UserType.User);
                    }
                    else
                    {
                        userObjects[(int)UserObjectButtonId.EditImage].SetActive(false);
                    }
                }
                else
                {
                    userObjects[(int)UserObjectButtonId.EditImage].SetActive(false);
                }
                if (!Singleton<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    userObjects[(int)UserObjectButtonId.AvatarChange].SetActive(false);
                    if (avatarRenderTexture != null) { avatarRenderTexture.enabled = false; }
                }
                else
                {
                    if (avatarRenderTexture != null) { avatarRenderTexture.enabled = true; }
                }
            }
            if (AppConfig.flowType == AppConfig.FlowType.Ticket_NoRegistration)
            {
                userObjects[(int)UserObjectButtonId.AvatarCustom].SetActive(false);
                userObjects[(int)UserObjectButtonId.CreateVrcAvatar].SetActive(false);
                userObjects[(int)UserObjectButtonId.EditImage].SetActive(false);
            }
            //他人のプロフィールを見た場合
            foreach (GameObject other in otherUserObjects)
            {
                other.SetActive(active);
            }
        }

        private void SetButtonTwoType(GameObject[] objs, bool active)
        {
            objs[0].SetActive(!active);
            objs[1].SetActive(active);
        }

        private void ButtonChangeActive(GameObject[] objs)
        {
            foreach (GameObject obj in objs)
            {
                if (obj)
                {
                    obj.SetActive(!obj.activeSelf);
                }
            }
        }

        private GameObject SetButtonChange(GameObject[] objs, int type, int length)
        {
            GameObject activeButton = null;
            if (objs != null && objs.Length >= length)
            {
                for (int i = 0; i < length; i++)
                {
                    if (i == type)
                    {
                        objs[i].SetActive(true);
                        activeButton = objs[i];
                    }
                    else
                    {
                        objs[i].SetActive(false);
                    }
                }
            }
            return activeButton;
        }

        private void SetFriendButtonType(int friendStatus, int friendPublicStatus)
        {
            GameObject newButton = null;
            if (userType == UserType.User)//自分のプロフィールを見た時
            {
                newButton = SetButtonChange(friendButton, (int)ProfileButtonType.Accept, (int)ProfileButtonType.MAX);
            }
            else
            {
                switch (friendStatus)
                {
                    case 0://未登録
                        newButton = SetButtonChange(friendButton, (int)ProfileButtonType.Registration, (int)ProfileButtonType.MAX);
                        break;
                    case 1://申請済み
                        newButton = SetButtonChange(friendButton, (int)ProfileButtonType.Reject, (int)ProfileButtonType.MAX);
                        break;
                    case 2://申請通知
                        newButton = SetButtonChange(friendButton, (int)ProfileButtonType.Accept, (int)ProfileButtonType.MAX);
                        break;
                    default://その他（フレンド含む）
                        newButton = SetButtonChange(friendButton, (int)ProfileButtonType.Cancel, (int)ProfileButtonType.MAX);
                        break;
                }
            }
            Button buttonTemp = newButton?.GetComponent<Button>();
            if (buttonTemp != null)
            {
                buttonTemp.interactable = (friendPublicStatus == 1 ? true : false);
            }
        }

        private void CheckInviteButtons(bool isLogin)
        {
        }

        private void SetBlockingButton()
        {
            SetButtonGrayOut(friendButton[(int)ProfileButtonType.Registration].GetComponent<Button>(), !characterInfo.isBlocked);
            SetButtonGrayOut(circleButtons[(int)Circle.Solicit].GetComponent<Button>(), !characterInfo.isBlocked);
            SetButtonGrayOut(dmButton, !characterInfo.isBlocked);
        }

        private void SetButtonGrayOut(Button button, bool active = false)
        {
            if (button)
            {
                button.interactable = active;
            }

        }

        private void SetStuffAuthority()
        {
            switch (authorityType)
            {
                // スタッフ表示
                case IW_AuthorityType.OWNER:
                    AuthorityIcon[0].SetActive(true);
                    break;
                default:
                    foreach (var stuffid in Singleton<Avatar.UserInfoManager>.Instance.UserInfo.JoinRoomInfo.ownerCharacterIds)
                    {
                        if (characterInfo.characterId == stuffid)
                        {
                            AuthorityIcon[1].SetActive(true);
                            break;
                        }
                    }
                    break;
            }
        }


        public void LoadThumbnail()
        {
        }

        public void RemoveUserIcon()
        {
        }

        /// <summary>
        /// フレンド加入時にフレンド数を増やす処理
        /// </summary>
        /// <param name="num"></param>
        private void SetFriendTextNum(int num)
        {
            int nowNum = int.Parse(friend.text);
            friend.text = (nowNum + num).ToString();
        }

        private void SubMenuSetFriendNumText(string numText)
        {
        }

        private void SetFavoriteNumText(string numText)
        {
        }

        /// <summary>
        /// フレンド申請のボタンを非アクティブにする。
        /// </summary>
        private void NonActiveFriendRequestBatch()
        {
            Singleton<Avatar.UserInfoManager>.Instance.UserInfo.FriendRequestCount += -1;
        }

        private void OnDisable()
        {
            RemoveUserIcon();
        }
        #endregion


        private void SetCastButton(CastButtonId castButtonId)
        {
            for (int i = 0; i < castButtons.Length; ++i)
            {
                castButtons[i].SetActive(false);
            }
        }

        /// <summary>
        /// プロフィール画面にて、ホスト機能カテゴリを表示する。
        /// </summary>
        public void OnClickHostFunction()
        {
            if (!string.IsNullOrEmpty(character_uuid_) && characterInfo != null && userBaseInfoDisplayController != null)
            {
                ((HostFunctionPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/HostFunctionPopup", true, false))?.Initialize(character_uuid_, characterInfo, userBaseInfoDisplayController);
            }
        }

        public void SetupRequestPrivateTextChat(GameObject buttonFrame)
        {
            backGroundImg.enabled = false;
            foreach (GameObject obj in subMenuNonActive)
            {
                obj.SetActive(false);
            }
            closeButton.transform.parent.parent.SetParent(buttonFrame.transform);
            closeButton.transform.parent.parent.localScale = Vector3.one;
            RectTransform rect = closeButton.transform.parent.parent.GetComponent<RectTransform>();
            rect.pivot = Vector2.one;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;

            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            var lg = closeButton.transform.parent.GetComponent<HorizontalLayoutGroup>();
            if (lg != null) { lg.spacing = 100; }
            avatarDrawLayoutElement.enabled = false;
            var sizeDelta = avatarDrawRectTransform.sizeDelta;
            avatarDrawRectTransform.sizeDelta = new Vector2(500, sizeDelta.y);
            for (int i = 0; i < closeButton.transform.parent.childCount; i++)
            {
                closeButton.transform.parent.GetChild(i).gameObject.SetActive(false);
            }
            cancelButton.SetActive(true);
            if (userBaseInfoDisplayController.StaffHostIcon != null && userBaseInfoDisplayController.StaffHostIcon.transform.parent != null)
            {
                Vector3 pos = userBaseInfoDisplayController.StaffHostIcon.transform.parent.transform.localPosition;
                userBaseInfoDisplayController.StaffHostIcon.transform.parent.transform.localPosition = new Vector3(0f, pos.y, pos.z);
            }
            GetComponent<Animator>().enabled = false;
            if (AppConfig.projectId != AppConfig.ProjectId.Life)
            {
                requestButton.GetComponentInChildren<Text>().text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_profilepopup_11_1");
            }
        }

        public void ChangeCharacterUUID(string character_uuid)
        {
            character_uuid_ = character_uuid;
            userBaseInfoDisplayController.SetIcon(UserBaseInfoDisplayController.IconId.None);
            var targetUserRoomUserinfo = Singleton<RoomInfoManager>.Instance.joinUserList.Find((s) => s.characterUuid == character_uuid);
            if (targetUserRoomUserinfo == null)
            {
                isAlreadyLeaveRoom = true;
            }
            else
            {
                isAlreadyLeaveRoom = false;
            }
            if (Singleton<Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid == character_uuid)
            {
                requestButton.SetActive(false);
            }
            else
            {
                requestButton.SetActive(true);
            }
            userBaseInfoDisplayController.name = "";
            userBaseInfoDisplayController.uuid = "";
            profileSentence.text = "";
            comment.text = "";
            BaseRequestData sendData = ProfileDetailContainer.GetRequestData(character_uuid);
            WebRequestManager.Instance.StartRequest("profile/detail", WebRequestManager.ReceiveType.Json, sendData, async () =>
            {
                // WWWが成功に終了した場合
                ProfileDetailResponse reponse = ProfileDetailContainer.GetResponse(WebRequestManager.Instance.JsonText);
                if (reponse.__bas.result == "OK")
                {
                    if (!gameObject.activeSelf)
                    {
                        return;
                    }
                    var response = reponse.__dat.character;
                    characterInfo = response;
                    if (characterInfo.isBlocked)
                    {
                        isBlocking = Singleton<Avatar.UserInfoManager>.Instance.UserInfo.CheckBlockList(character_uuid);//ブロックしている一覧に存在すればtrue
                    }

                    userBaseInfoDisplayController.name = response.name;
                    userBaseInfoDisplayController.uuid = response.characterUuid;

                    if (profileSentence != null)
                    {
                        profileSentence.text = response.profile;
                    }
                    if (comment != null)
                    {
                        comment.text = response.comment;
                    }

                    roomInfo = reponse.__dat.room;

                    // プロフィールを開いて走らせる処理
                    gameObject.SetActive(true);
                    userBaseInfoDisplayController.Update();
                }
            });
            previewAvatarControl.Initialize();
            StartCoroutine(SetUpAvatarCoroutine(character_uuid));
        }
    }
}
