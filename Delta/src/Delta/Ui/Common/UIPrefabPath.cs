/*
 * Holds, as compile-time string constants, the asset paths of many UI prefabs, so callers name a
 * constant instead of spelling out a path. Each value is a slash-separated path with no file
 * extension, and every one begins with Prefab/. Most sit under Prefab/Menu plus one subfolder such
 * as PopUp, Node or _Main. The class has no state and no methods, so nothing depends on call
 * order. A constant's name often matches the last path segment but not always, so renaming an
 * asset means editing the string value, not the constant name.
 */
using UnityEngine;
namespace Delta.Ui.Common
{
    /// <summary>
    /// Static holder of public const strings only. C# copies const values into every assembly that
    /// uses them at compile time, so a changed path reaches a caller only after that caller is
    /// rebuilt.
    /// </summary>
    public static class UIPrefabPath
    {
        /// <summary>
        /// This entry and those down to PresenceSpot sit directly in Prefab/Menu. Later groups add
        /// one subfolder segment, and up to the _Main group they are ordered by that folder.
        /// </summary>
        public const string CameraUI = "Prefab/Menu/CameraUI";
        public const string CommonMenu = "Prefab/Menu/CommonMenu";
        public const string DefaultAvatarView = "Prefab/Menu/DefaultAvatarView";
        public const string HacosucoUI = "Prefab/Menu/HacosucoUI";
        public const string MenuViewAvatar = "Prefab/Menu/MenuViewAvatar";
        public const string PhotoPreview = "Prefab/Menu/PhotoPreview";
        public const string PresenceSpot = "Prefab/Menu/PresenceSpot";
        /// <summary>
        /// The file name in the path, HUD_AutoTranslation_Area, differs from the constant name, so
        /// search for the path string when tracing the asset.
        /// </summary>
        public const string AutoTranslation_Area = "Prefab/Menu/AutoTranslation/HUD_AutoTranslation_Area";
        /// <summary>
        /// Each BuyContent menu comes as a plain prefab and a _3D prefab with separate paths. The
        /// caller picks which of the two constants to load.
        /// </summary>
        public const string BoughtMenu = "Prefab/Menu/BuyContent/BoughtMenu";
        public const string BoughtMenu_3D = "Prefab/Menu/BuyContent/BoughtMenu_3D";
        public const string BuyConfirmMenu = "Prefab/Menu/BuyContent/BuyConfirmMenu";
        public const string BuyConfirmMenu_3D = "Prefab/Menu/BuyContent/BuyConfirmMenu_3D";
        public const string TrialOrBuyMenu = "Prefab/Menu/BuyContent/TrialOrBuyMenu";
        public const string TrialOrBuyMenu_3D = "Prefab/Menu/BuyContent/TrialOrBuyMenu_3D";
        /// <summary>
        /// CameraWindow lives in the Camera subfolder and is a different path from CameraUI, which
        /// sits at the Prefab/Menu root.
        /// </summary>
        public const string CameraWindow = "Prefab/Menu/Camera/CameraWindow";
        /// <summary>
        /// The three emote prefabs share the Prefab/Menu/Emote folder, so moving that folder means
        /// updating all three values.
        /// </summary>
        public const string EmoteIcon = "Prefab/Menu/Emote/EmoteIcon";
        public const string EmoteShortcut = "Prefab/Menu/Emote/EmoteShortcut";
        public const string EmoteWindow = "Prefab/Menu/Emote/EmoteWindow";
        /// <summary>
        /// Housing prefabs, from FurnitureArrangementUI to RotationUI, all live under
        /// Prefab/Menu/Housing.
        /// </summary>
        public const string FurnitureArrangementUI = "Prefab/Menu/Housing/FurnitureArrangementUI";
        public const string HousingTopUI = "Prefab/Menu/Housing/HousingTopUI";
        public const string HousingTopUIOthers = "Prefab/Menu/Housing/HousingTopUIOthers";
        public const string InteriorArrangementUI = "Prefab/Menu/Housing/InteriorArrangementUI";
        public const string InteriorChangeUI = "Prefab/Menu/Housing/InteriorChangeUI";
        public const string LightingArrangementUI = "Prefab/Menu/Housing/LightingArrangementUI";
        public const string MoveUI = "Prefab/Menu/Housing/MoveUI";
        public const string MyRoomSettingPopup = "Prefab/Menu/Housing/MyRoomSettingPopup";
        public const string RotationUI = "Prefab/Menu/Housing/RotationUI";
        /// <summary>
        /// MenuObj group. Each value's last segment matches its constant name, so a rename must
        /// change both to keep them in step.
        /// </summary>
        public const string AccountInfo = "Prefab/Menu/MenuObj/AccountInfo";
        public const string ARUI = "Prefab/Menu/MenuObj/ARUI";
        /// <summary>
        /// The constant name and the path segment are spelled identically, btn_giffting, and the
        /// string must match the asset's file name exactly.
        /// </summary>
        public const string btn_giffting = "Prefab/Menu/MenuObj/btn_giffting";
        public const string CategoryMenuLarge = "Prefab/Menu/MenuObj/CategoryMenuLarge";
        public const string CategoryMenuSmall = "Prefab/Menu/MenuObj/CategoryMenuSmall";
        public const string ClientMirror = "Prefab/Menu/MenuObj/ClientMirror";
        public const string DefaultAvatarUiHorizontalSelect = "Prefab/Menu/MenuObj/DefaultAvatarUiHorizontalSelect";
        public const string DefaultAvatarUiSelectColor = "Prefab/Menu/MenuObj/DefaultAvatarUiSelectColor";
        public const string DefaultAvatarUiSelectItem = "Prefab/Menu/MenuObj/DefaultAvatarUiSelectItem";
        public const string DefaultAvatarUiSlider = "Prefab/Menu/MenuObj/DefaultAvatarUiSlider";
        public const string HostWindow = "Prefab/Menu/MenuObj/HostWindow";
        public const string Shop = "Prefab/Menu/MenuObj/Shop";
        public const string Worlds = "Prefab/Menu/MenuObj/Worlds";
        /// <summary>
        /// Node group. Every entry here lives under Prefab/Menu/Node.
        /// </summary>
        public const string NodeApproveReject = "Prefab/Menu/Node/NodeApproveReject";
        public const string NodeAvatar = "Prefab/Menu/Node/NodeAvatar";
        public const string NodeCalendar = "Prefab/Menu/Node/NodeCalendar";
        public const string NodeCallBackButton = "Prefab/Menu/Node/NodeCallBackButton";
        public const string NodeCategory = "Prefab/Menu/Node/NodeCategory";
        public const string NodeCircleMemberSetting = "Prefab/Menu/Node/NodeCircleMemberSetting";
        public const string NodeCircleSmall = "Prefab/Menu/Node/NodeCircleSmall";
        public const string NodeDefaultAvatarItem = "Prefab/Menu/Node/NodeDefaultAvatarItem";
        public const string NodeDefaultAvatarSquare = "Prefab/Menu/Node/NodeDefaultAvatarSquare";
        public const string NodeDmLog = "Prefab/Menu/Node/NodeDmLog";
        /// <summary>
        /// NodeDmMessageL and NodeDmMessageR are two separate prefabs with distinct paths, not one
        /// prefab with a setting.
        /// </summary>
        public const string NodeDmMessageL = "Prefab/Menu/Node/NodeDmMessageL";
        public const string NodeDmMessageR = "Prefab/Menu/Node/NodeDmMessageR";
        public const string NodeEmote = "Prefab/Menu/Node/NodeEmote";
        /// <summary>
        /// NodeEmote_Test has its own path, separate from NodeEmote above it. The two constants are
        /// not interchangeable.
        /// </summary>
        public const string NodeEmote_Test = "Prefab/Menu/Node/NodeEmote_Test";
        public const string NodeFixedPhrase = "Prefab/Menu/Node/NodeFixedPhrase";
        public const string NodeHousingItem = "Prefab/Menu/Node/NodeHousingItem";
        public const string NodePoint = "Prefab/Menu/Node/NodePoint";
        public const string NodePostNotice = "Prefab/Menu/Node/NodePostNotice";
        public const string NodePostPresent = "Prefab/Menu/Node/NodePostPresent";
        /// <summary>
        /// NodeProfileSmall and Nodeprofile_small are two constants whose values differ in case and
        /// underscore. They point at two different path strings.
        /// </summary>
        public const string NodeProfileSmall = "Prefab/Menu/Node/NodeProfileSmall";
        public const string Nodeprofile_small = "Prefab/Menu/Node/Nodeprofile_small";
        public const string NodeRequestOperator = "Prefab/Menu/Node/NodeRequestOperator";
        public const string NodeRoom = "Prefab/Menu/Node/NodeRoom";
        public const string NodeSale_gift = "Prefab/Menu/Node/NodeSale_gift";
        public const string NodeSale_point = "Prefab/Menu/Node/NodeSale_point";
        public const string NodeSelectCategory = "Prefab/Menu/Node/NodeSelectCategory";
        public const string NodeSelectGuestUser = "Prefab/Menu/Node/NodeSelectGuestUser";
        public const string NodeSelectMyWorld = "Prefab/Menu/Node/NodeSelectMyWorld";
        public const string NodeShopItem = "Prefab/Menu/Node/NodeShopItem";
        public const string NodeUseGift = "Prefab/Menu/Node/NodeUseGift";
        /// <summary>
        /// PileUp group. All entries through SocialUserList live under Prefab/Menu/PileUp.
        /// </summary>
        public const string CircleTabMenuList = "Prefab/Menu/PileUp/CircleTabMenuList";
        public const string LogLookArea = "Prefab/Menu/PileUp/LogLookArea";
        public const string LogMenu = "Prefab/Menu/PileUp/LogMenu";
        public const string LogPopup = "Prefab/Menu/PileUp/LogPopup";
        public const string LogSlotParts = "Prefab/Menu/PileUp/LogSlotParts";
        public const string Option = "Prefab/Menu/PileUp/Option";
        public const string OptionCategory = "Prefab/Menu/PileUp/OptionCategory";
        public const string RoomUserList = "Prefab/Menu/PileUp/RoomUserList";
        public const string RTLogNode = "Prefab/Menu/PileUp/RTLogNode";
        public const string SideTabMenu = "Prefab/Menu/PileUp/SideTabMenu";
        public const string SocialUserList = "Prefab/Menu/PileUp/SocialUserList";
        /// <summary>
        /// PopUp group. Entries through WorldDetail use the folder segment PopUp, with a capital U.
        /// </summary>
        public const string AccountEntryPopup = "Prefab/Menu/PopUp/AccountEntryPopup";
        public const string AccountLinkPopup = "Prefab/Menu/PopUp/AccountLinkPopup";
        public const string AccountLoginPopup = "Prefab/Menu/PopUp/AccountLoginPopup";
        public const string AccountDeletePopup = "Prefab/Menu/PopUp/AccountDeletePopup";
        public const string AvatarListViewPopup = "Prefab/Menu/PopUp/AvatarListViewPopup";
        public const string BirthdayInputPopup = "Prefab/Menu/PopUp/BirthdayInputPopup";
        public const string CalendarPopup = "Prefab/Menu/PopUp/CalendarPopup";
        /// <summary>
        /// Change_Avatar is named as it stands. Its value ends in the same segment, Change_Avatar.
        /// </summary>
        public const string Change_Avatar = "Prefab/Menu/PopUp/Change_Avatar";
        public const string CheckLobby = "Prefab/Menu/PopUp/CheckLobby";
        public const string CircleApprovalReject_list = "Prefab/Menu/PopUp/CircleApprovalReject_list";
        public const string Circle_Details = "Prefab/Menu/PopUp/Circle_Details";
        public const string Circle_edit = "Prefab/Menu/PopUp/Circle_edit";
        public const string Circle_member_list = "Prefab/Menu/PopUp/Circle_member_list";
        public const string Circle_Search = "Prefab/Menu/PopUp/Circle_Search";
        public const string CoinShop = "Prefab/Menu/PopUp/CoinShop";
        public const string Common_input = "Prefab/Menu/PopUp/Common_input";
        public const string Common_setting = "Prefab/Menu/PopUp/Common_setting";
        public const string Debug_EditProfile = "Prefab/Menu/PopUp/Debug_EditProfile";
        public const string DefaultAvatarFavoriteEditPopup = "Prefab/Menu/PopUp/DefaultAvatarFavoriteEditPopup";
        public const string Detail_Avatar = "Prefab/Menu/PopUp/Detail_Avatar";
        public const string DmLoglist = "Prefab/Menu/PopUp/DmLoglist";
        public const string DmMessage = "Prefab/Menu/PopUp/DmMessage";
        public const string DummyAccountUrlPopup = "Prefab/Menu/PopUp/DummyAccountUrlPopup";
        public const string EditProfile = "Prefab/Menu/PopUp/EditProfile";
        public const string EditThumbnail = "Prefab/Menu/PopUp/EditThumbnail";
        public const string ErrorPopup = "Prefab/Menu/PopUp/ErrorPopup";
        /// <summary>
        /// ErrorPopup3d, like UpdatePopup3d further down, is a distinct prefab path next to its
        /// plain counterpart.
        /// </summary>
        public const string ErrorPopup3d = "Prefab/Menu/PopUp/ErrorPopup3d";
        public const string gift_list = "Prefab/Menu/PopUp/gift_list";
        public const string gift_NoPoint = "Prefab/Menu/PopUp/gift_NoPoint";
        public const string InventoryDetail = "Prefab/Menu/PopUp/InventoryDetail";
        public const string InventoryPresent = "Prefab/Menu/PopUp/InventoryPresent";
        public const string InventoryPresentConfirmation = "Prefab/Menu/PopUp/InventoryPresentConfirmation";
        public const string InventorySell = "Prefab/Menu/PopUp/InventorySell";
        public const string InventorySellConfirmation = "Prefab/Menu/PopUp/InventorySellConfirmation";
        public const string InventorySortPopup = "Prefab/Menu/PopUp/InventorySortPopup";
        /// <summary>
        /// Menber_list is used as it stands. The path segment has the same spelling, so both must
        /// change together if the asset is renamed.
        /// </summary>
        public const string Menber_list = "Prefab/Menu/PopUp/Menber_list";
        public const string NewAccountEntryPopup = "Prefab/Menu/PopUp/NewAccountEntryPopup";
        public const string NewAccountEntryVerificationPopup = "Prefab/Menu/PopUp/NewAccountEntryVerificationPopup";
        public const string NewAccountEntryMailCheckPopup = "Prefab/Menu/PopUp/NewAccountEntryMailCheckPopup";
        public const string LinkAccountEntryMailCheckPopup = "Prefab/Menu/PopUp/LinkAccountEntryMailCheckPopup";
        public const string OtherProfileFuncPopup = "Prefab/Menu/PopUp/OtherProfileFuncPopup";
        public const string PC_SharePopup = "Prefab/Menu/PopUp/PC_SharePopup";
        public const string PhotoSave_Popup = "Prefab/Menu/PopUp/PhotoSave_Popup";
        public const string PopupManager = "Prefab/Menu/PopUp/PopupManager";
        public const string Post = "Prefab/Menu/PopUp/Post";
        public const string PostFilter = "Prefab/Menu/PopUp/PostFilter";
        public const string PostInvite = "Prefab/Menu/PopUp/PostInvite";
        public const string ProfileCommentEditPopup = "Prefab/Menu/PopUp/ProfileCommentEditPopup";
        public const string ProfileNameEditPopup = "Prefab/Menu/PopUp/ProfileNameEditPopup";
        public const string Profile_edit = "Prefab/Menu/PopUp/Profile_edit";
        public const string Profile_list = "Prefab/Menu/PopUp/Profile_list";
        public const string Profile_user = "Prefab/Menu/PopUp/Profile_user";
        public const string ResetPasswordPopup = "Prefab/Menu/PopUp/ResetPasswordPopup";
        public const string RoomCreateCheckDetail = "Prefab/Menu/PopUp/RoomCreateCheckDetail";
        public const string RoomCreatePopup = "Prefab/Menu/PopUp/RoomCreatePopup";
        public const string SelectCategoryPopup = "Prefab/Menu/PopUp/SelectCategoryPopup";
        public const string SelectFixedPhrasePopup = "Prefab/Menu/PopUp/SelectFixedPhrasePopup";
        public const string SelectGuestUserPopup = "Prefab/Menu/PopUp/SelectGuestUserPopup";
        public const string SelectMyWorldPopup = "Prefab/Menu/PopUp/SelectMyWorldPopup";
        public const string ShopCheck_coin = "Prefab/Menu/PopUp/ShopCheck_coin";
        public const string ShopCheck_gift = "Prefab/Menu/PopUp/ShopCheck_gift";
        public const string ShopComplete_coin = "Prefab/Menu/PopUp/ShopComplete_coin";
        public const string ShopComplete_gift = "Prefab/Menu/PopUp/ShopComplete_gift";
        public const string SortPopup = "Prefab/Menu/PopUp/SortPopup";
        public const string SortPopup_shop = "Prefab/Menu/PopUp/SortPopup_shop";
        public const string ThumbnailConfirmation = "Prefab/Menu/PopUp/ThumbnailConfirmation";
        public const string ThumbnailTargetImageObj = "Prefab/Menu/PopUp/ThumbnailTargetImageObj";
        public const string UpdatePopup = "Prefab/Menu/PopUp/UpdatePopup";
        public const string UpdatePopup3d = "Prefab/Menu/PopUp/UpdatePopup3d";
        public const string UserPolicyPopup = "Prefab/Menu/PopUp/UserPolicyPopup";
        /// <summary>
        /// The constant ends in Popup_Pike, but the path's file name is UserPolicy_PikePopup.
        /// </summary>
        public const string UserPolicyPopup_Pike = "Prefab/Menu/PopUp/UserPolicy_PikePopup";
        /// <summary>
        /// The constant name UseEmaplPopup differs from its path's file name, UseEmailPopup. Look
        /// the asset up by the string.
        /// </summary>
        public const string UseEmaplPopup = "Prefab/Menu/PopUp/UseEmailPopup";
        /// <summary>
        /// The path's file name, EmailDetailPopup, shares little with the constant name
        /// UseEmaplDetailPopup.
        /// </summary>
        public const string UseEmaplDetailPopup = "Prefab/Menu/PopUp/EmailDetailPopup";
        public const string AreaDetail = "Prefab/Menu/PopUp/AreaDetail";
        public const string WorldDetail = "Prefab/Menu/PopUp/WorldDetail";
        /// <summary>
        /// InventoryItem is the only entry in the ScrollCell folder.
        /// </summary>
        public const string InventoryItem = "Prefab/Menu/ScrollCell/InventoryItem";
        /// <summary>
        /// _Main group. Entries from here through ProfilePage mostly live under Prefab/Menu/_Main.
        /// </summary>
        public const string DefaultAvatarMenuUI = "Prefab/Menu/_Main/DefaultAvatarMenuUI";
        public const string DownloadPopUp = "Prefab/Menu/_Main/DownloadPopUp";
        public const string DummyPage = "Prefab/Menu/_Main/DummyPage";
        public const string Loadscreen = "Prefab/Menu/_Main/Loadscreen";
        public const string MainMenu = "Prefab/Menu/_Main/MainMenu";
        public const string MenuMyInfoPage = "Prefab/Menu/_Main/MenuMyInfoPage";
        public const string NewMyInventory = "Prefab/Menu/_Main/NewMyInventory";
        public const string NewProfile = "Prefab/Menu/_Main/NewProfile";
        public const string NewProgressBar = "Prefab/Menu/_Main/NewProgressBar";
        /// <summary>
        /// The PopupCommon entries are separate prefabs told apart only by suffix. For example,
        /// PopupCommon_3Button and PopupCommon_3Button2 have different paths.
        /// </summary>
        public const string PopupCommon_NameTradeButton = "Prefab/Menu/_Main/PopupCommon_NameTradeButton";
        public const string PopupCommon_0Button = "Prefab/Menu/_Main/PopupCommon_0Button";
        public const string PopupCommon_2Button = "Prefab/Menu/_Main/PopupCommon_2Button";
        public const string PopupCommon_3Button = "Prefab/Menu/_Main/PopupCommon_3Button";
        public const string PopupCommon_3Button2 = "Prefab/Menu/_Main/PopupCommon_3Button2";
        public const string PopupCommon_4Button = "Prefab/Menu/_Main/PopupCommon_4Button";
        /// <summary>
        /// This constant begins PopUpCommon, with a capital U, unlike its PopupCommon neighbours.
        /// Callers must use this exact spelling.
        /// </summary>
        public const string PopUpCommon_NoTitle_1Button = "Prefab/Menu/_Main/PopUpCommon_NoTitle_1Button";
        public const string PopupCommon_ok = "Prefab/Menu/_Main/PopupCommon_ok";
        public const string PopupCommon_PDF = "Prefab/Menu/_Main/PopupCommon_PDF";
        public const string PopupCommon_Progress = "Prefab/Menu/_Main/PopupCommon_Progress";
        /// <summary>
        /// The constant name is PopupFullScreen_Texture, while the file in the path is
        /// Popup_FullScreenTexture. The Movie variant below follows the same pattern.
        /// </summary>
        public const string PopupFullScreen_Texture = "Prefab/Menu/_Main/Popup_FullScreenTexture";
        /// <summary>
        /// These two live under Prefab/ShareContent, outside Prefab/Menu. PopupShareContens maps to
        /// the file ShareContentsPopup.
        /// </summary>
        public const string PopupShareContens = "Prefab/ShareContent/ShareContentsPopup";
        public const string PopupGimmickSetting = "Prefab/ShareContent/GimmickSettingPopup";
        /// <summary>
        /// PopupFullScreen_Movie returns to Prefab/Menu/_Main after the two ShareContent entries.
        /// From here on, entries are no longer ordered by folder.
        /// </summary>
        public const string PopupFullScreen_Movie = "Prefab/Menu/_Main/Popup_FullScreenMovie";
        public const string ProfileContentPage = "Prefab/Menu/_Main/ProfileContentPage";
        public const string ProfilePage = "Prefab/Menu/_Main/ProfilePage";
        public const string RequestContentPage = "Prefab/Menu/_Main/RequestContentPage";
        /// <summary>
        /// CircleMicObj points at the file CircleObj in its own Prefab/CircleMic root.
        /// </summary>
        public const string CircleMicObj = "Prefab/CircleMic/CircleObj";
        /// <summary>
        /// The three SpeechToText prefabs share the Prefab/SpeechToText root rather than
        /// Prefab/Menu.
        /// </summary>
        public const string SpeechToTextCanvas = "Prefab/SpeechToText/SpeechToTextCanvas";
        public const string SpeechToTextElement = "Prefab/SpeechToText/SpeechToTextElement";
        public const string SpeechToTextArea = "Prefab/SpeechToText/SpeechToTextArea";
        /// <summary>
        /// ReportTextEdit maps to the file Report in the PopUp folder, so the name gives no hint of
        /// the file.
        /// </summary>
        public const string ReportTextEdit = "Prefab/Menu/PopUp/Report";
        /// <summary>
        /// TutrialPopUp maps to the file TutrialPopup, which ends in Popup with a lowercase u.
        /// </summary>
        public const string TutrialPopUp = "Prefab/Menu/PopUp/TutrialPopup";
        public const string QuestionPost = "Prefab/Menu/PopUp/QuestionPost";
        public const string DocumentFileList = "Prefab/Menu/_Main/DocumentFileList";
        public const string DocumentNode = "Prefab/Menu/_Main/DocumentNode";
        /// <summary>
        /// SquareProgress maps to the file Popup_SquareProgress in _Main.
        /// </summary>
        public const string SquareProgress = "Prefab/Menu/_Main/Popup_SquareProgress";
        public const string VrcInformation = "Prefab/Menu/PopUp/VrcInformation";
        public const string VrcAvatarCreating = "Prefab/Menu/PopUp/VrcAvatarCreating";
        /// <summary>
        /// CategoryIcon is the only entry in the MoveBooth folder.
        /// </summary>
        public const string CategoryIcon = "Prefab/Menu/MoveBooth/CategoryIcon";
        /// <summary>
        /// This path uses the folder segment Popup, with a lowercase u, as do PopupSetWorld and
        /// SetupShareCameraPopup. The value is used exactly as written, so its case must match the
        /// asset folder.
        /// </summary>
        public const string SelectLoginModePopup = "Prefab/Menu/Popup/SelectLoginModePopup";
        public const string ProfileEditRegistration = "Prefab/Menu/PopUp/ProfileEditRegistration";
        public const string TestStartPopup = "Prefab/Menu/PopUp/TestStartPopup";
        public const string NetworkTestPopup = "Prefab/Menu/PopUp/NetworkTestPopup";
        /// <summary>
        /// InquiryTestPopup maps to the file Inquiry_Test, while InquiryFailedPopup keeps its
        /// constant name as its file name.
        /// </summary>
        public const string InquiryTestPopup = "Prefab/Menu/PopUp/Inquiry_Test";
        public const string InquiryFailedPopup = "Prefab/Menu/PopUp/InquiryFailedPopup";
        /// <summary>
        /// The log-text and log-button prefabs from here through TestLogToggle all sit in _Main.
        /// ConnectTestLogText maps to the file TestLogText.
        /// </summary>
        public const string ContentLogText = "Prefab/Menu/_Main/ContentLogText";
        public const string SpeedTestLogText = "Prefab/Menu/_Main/SpeedTestLogText";
        public const string ConnectTestLogText = "Prefab/Menu/_Main/TestLogText";
        public const string DoubleLogButton = "Prefab/Menu/_Main/DoubleLogButton";
        public const string SingleLogButton = "Prefab/Menu/_Main/SingleLogButton";
        public const string ButtonSideTextLog = "Prefab/Menu/_Main/ButtonSideTextLog";
        public const string TestLogToggle = "Prefab/Menu/_Main/TestLogToggle";
        public const string PopupSetWorld = "Prefab/Menu/Popup/SetWorldPopup";
        /// <summary>
        /// EditMenuCanvas and NotSpeakerAreaElement share the Prefab/Menu/EditMenu folder.
        /// </summary>
        public const string EditMenuCanvas = "Prefab/Menu/EditMenu/EditMenuCanvas";
        public const string NotSpeakerAreaElement = "Prefab/Menu/EditMenu/NotSpeakerAreaElement";
        public const string InputTicketCodePopup = "Prefab/Menu/PopUp/InputTicketCodePopup";
        public const string AreaListViewPopup = "Prefab/Menu/PopUp/AreaListViewPopup";
        /// <summary>
        /// PopupIntercomButton maps to the file PopupIntercom, without the Button suffix.
        /// </summary>
        public const string PopupIntercomButton = "Prefab/Menu/_Main/PopupIntercom";
        public const string PopupWaitStaff = "Prefab/Menu/_Main/PopupWaitStaff";
        public const string SetupShareCameraPopup = "Prefab/Menu/Popup/SetupShareCameraPopup";
        /// <summary>
        /// AgeLimitPopup is the last entry. It uses the PopUp folder with a capital U.
        /// </summary>
        public const string AgeLimitPopup = "Prefab/Menu/PopUp/AgeLimitPopup";
    }
}
