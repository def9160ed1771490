using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.VoiceChat;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// メインメニュー(HUD と各メニュー)のまとめ役。プレハブの各メニューへの参照を持ち、
    /// まとめて初期化・表示・非表示する
    /// </summary>
    public class MainMenu : MenuSingleton<MainMenu>
    {
        /// <summary>
        /// バッジの種類
        /// </summary>
        public enum BadgeId
        {
            Private,
        }

        [SerializeField] private HUDTop top = null;
        [SerializeField] private HUDMiddle middle = null;
        [SerializeField] private HUDBottom bottom = null;
        [SerializeField] private HUDMoveButton moveButton = null;
        [SerializeField] private PileupTabMenu pileUp = null;
        [SerializeField] private GameMenu gameMenu = null;
        [SerializeField] private MenuPurchaseHistory menuPurchaseHistory = null;
        [SerializeField] private MenuEmote emote = null;
        [SerializeField] private MenuFilter filter = null;
        [SerializeField] private MenuPose pose = null;
        [SerializeField] private MenuCamera menuCamera = null;

        /// <summary>HUD(上・中・下)をまとめたオブジェクト</summary>
        [SerializeField] private GameObject hudArea = null;

        /// <summary>受け取った申請のカードを置く場所</summary>
        [SerializeField] private Transform receiveInviteRequestPos = null;

        public HUDTop Top { get { return top; } }
        public HUDMiddle Middle { get { return middle; } }
        public HUDBottom Bottom { get { return bottom; } }
        public HUDMoveButton MoveButton { get { return moveButton; } }
        public PileupTabMenu PileUp { get { return pileUp; } }
        public GameMenu GameMenu { get { return gameMenu; } }
        public MenuPurchaseHistory purchaseHistory { get { return menuPurchaseHistory; } }
        public MenuEmote Emote { get { return emote; } }
        public MenuFilter Filter { get { return filter; } }
        public MenuPose Pose { get { return pose; } }
        public MenuCamera Camera { get { return menuCamera; } }
        public GameObject HudArea { get { return hudArea; } }
        public Transform getReceiveInviteRequestPos { get { return receiveInviteRequestPos; } }

        /// <summary>Initialize が終わったか</summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// 各メニューを初期化する
        /// </summary>
        public override void Initialize(string option = null)
        {
            if (top) top.Initialize();
            if (middle) middle.Initialize();
            if (bottom) bottom.Initialize();
            if (moveButton) moveButton.Initialize();
            if (pileUp) pileUp.Initialize();
            if (gameMenu) gameMenu.Initialize();
            if (menuPurchaseHistory) menuPurchaseHistory.Initialize();
            if (emote) emote.Initialize();
            if (filter) filter.Initialize();
            if (pose) pose.Initialize();
            if (menuCamera) menuCamera.Initialize();
            IsInitialized = true;
        }

        /// <summary>
        /// HUD(上・中・下)を開く
        /// </summary>
        public void HUDOpen()
        {
            ShowTopUIs();
            if (middle) middle.Open();
            ShowBottomUIs();
        }

        /// <summary>
        /// HUD(上・中・下)を閉じる
        /// </summary>
        public void HUDClose()
        {
            HideTopUIs();
            if (middle) middle.Close();
            HideBottomUIs();
        }

        public void ShowTopUIs()
        {
            if (top) top.Open();
        }

        public void HideTopUIs()
        {
            if (top) top.Close();
        }

        public void ShowBottomUIs()
        {
            if (bottom) bottom.Open();
        }

        public void HideBottomUIs()
        {
            if (bottom) bottom.Close();
        }

        /// <summary>
        /// メニューの UI の入力を受けるかを切り替える
        /// </summary>
        public void GraphicRaycasterEnabled(bool enabled)
        {
            GraphicRaycaster raycaster = GetComponent<GraphicRaycaster>();
            if (raycaster)
            {
                raycaster.enabled = enabled;
            }
        }

        /// <summary>
        /// ユーザーの名前が変わったとき、名前を出しているプライベートチャットとボイスチャットの一覧を更新する
        /// </summary>
        public void UpdateName(string character_uuid, string character_name)
        {
            if (SingletonMonoBehaviour<PrivateTextChatManager>.HasInstance)
            {
                SingletonMonoBehaviour<PrivateTextChatManager>.Instance.UpdateName(character_uuid, character_name);
            }
            if (SingletonMonoBehaviour<VoiceChatInfoManager>.HasInstance)
            {
                SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.UpdateName(character_uuid, character_name);
            }
        }

        /// <summary>
        /// 名刺交換を申し込む
        /// </summary>
        public void ProfileTrade(string character_uuid)
        {
            SingletonMonoBehaviour<NameCardTradeManager>.Instance.SendProfileTradeApp(character_uuid);
        }
    }
}
