/*
 * Acts as the hub of the in-game main menu. It holds inspector references to the HUD parts and
 * submenus, exposes them as properties, and initializes, opens or closes them as a group, skipping
 * any that are unassigned. It also forwards name changes and name-card trade requests to the
 * singleton managers that own them. BadgeManager keeps badge controllers by string key: one per
 * BadgeId, created up front and kept by Clear, plus keys added later such as per-user badges,
 * which Clear drops.
 */
using System;
using System.Collections.Generic;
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
            /// <summary>
            /// Each value names a fixed badge that BadgeManager's constructor registers under the
            /// value's ToString() key.
            /// </summary>
            Private,
        }

        [SerializeField] private HUDTop top = null;
        [SerializeField] private HUDMiddle middle = null;
        [SerializeField] private HUDBottom bottom = null;
        [SerializeField] private HUDMoveButton moveButton = null;
        [SerializeField] private PileUpArea pileUp = null;
        [SerializeField] private GameMenu gameMenu = null;
        [SerializeField] private MenuPurchaseHistory menuPurchaseHistory = null;
        [SerializeField] private MenuEmote emote = null;
        [SerializeField] private MenuFilter filter = null;
        [SerializeField] private MenuPose pose = null;
        [SerializeField] private MenuCamera menuCamera = null;
        [SerializeField] private SimpleOtherPlayerController simpleOtherPlayerController = null;

        /// <summary>HUD(上・中・下)をまとめたオブジェクト</summary>
        [SerializeField] private GameObject hudArea = null;

        /// <summary>受け取った申請のカードを置く場所</summary>
        [SerializeField] private Transform receiveInviteRequestPos = null;

        public HUDTop Top { get { return top; } }
        public HUDMiddle Middle { get { return middle; } }
        public HUDBottom Bottom { get { return bottom; } }
        public HUDMoveButton MoveButton { get { return moveButton; } }
        public PileUpArea PileUp { get { return pileUp; } }
        public GameMenu GameMenu { get { return gameMenu; } }
        public MenuPurchaseHistory purchaseHistory { get { return menuPurchaseHistory; } }
        public MenuEmote Emote { get { return emote; } }
        public MenuFilter Filter { get { return filter; } }
        public MenuPose Pose { get { return pose; } }
        public MenuCamera Camera { get { return menuCamera; } }
        public SimpleOtherPlayerController SimpleOtherPlayerController { get { return simpleOtherPlayerController; } }

        /// <summary>バッジ(未読の数などの印)の管理</summary>
        public BadgeManager badgeManager { get; } = new BadgeManager();
        public GameObject HudArea { get { return hudArea; } }
        public Transform getReceiveInviteRequestPos { get { return receiveInviteRequestPos; } }

        /// <summary>Initialize が終わったか</summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// 各メニューを初期化する
        /// </summary>
        public override void Initialize(string option = null)
        {
            // Each submenu is optional, and an unassigned one is skipped.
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
            // Set only after every submenu has run its Initialize.
            IsInitialized = true;
        }

        /// <summary>
        /// HUD(上・中・下)を開く
        /// </summary>
        public void HUDOpen()
        {
            // Opens top, then middle, then bottom.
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
            // Disabling the GraphicRaycaster on this object stops UI clicks on its canvas. Nothing
            // happens if the component is absent.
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
            // Each manager is updated only if its instance exists, so a rename still works when
            // either chat is not loaded.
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

    /// <summary>
    /// バッジをキーで管理する。MainMenu.BadgeId ごとのバッジは最初から持つ
    /// </summary>
    public class BadgeManager
    {
        /// <summary>
        /// Keys are BadgeId names or keys added later, such as those from MakeKey.
        /// </summary>
        private readonly Dictionary<string, BadgeController> badgeControllers_ = new Dictionary<string, BadgeController>();

        public BadgeManager()
        {
            foreach (MainMenu.BadgeId id in Enum.GetValues(typeof(MainMenu.BadgeId)))
            {
                // Fixed badges use the Mark display and their enum name as both key and id, e.g.
                // BadgeId.Private gets key "Private".
                AddBadgeController(id.ToString(), new BadgeController(BadgeController.DisplyType.Mark, id.ToString(), null));
            }
        }

        /// <summary>
        /// ユーザーごとのバッジのキー
        /// </summary>
        public string MakeKey(string uuid)
        {
            // Example: uuid "abc" gives "user_abc". This only builds the key; the caller still
            // registers the badge with AddBadgeController.
            return "user_" + uuid;
        }

        public BadgeController GetBadgeController(MainMenu.BadgeId id)
        {
            return GetBadgeController(id.ToString());
        }

        /// <summary>
        /// キーのバッジ。無いときは null
        /// </summary>
        public BadgeController GetBadgeController(string key)
        {
            BadgeController badgeController;
            // An unknown key returns null instead of throwing.
            return badgeControllers_.TryGetValue(key, out badgeController) ? badgeController : null;
        }

        public void AddBadgeController(string key, BadgeController badgeController)
        {
            // Reusing a key replaces the existing controller, including a fixed one.
            badgeControllers_[key] = badgeController;
        }

        /// <summary>
        /// 追加したバッジ(ユーザーごとなど)を外し、MainMenu.BadgeId ごとのバッジだけにする
        /// </summary>
        public void Clear()
        {
            // Enum.GetNames yields the same strings as the ToString() keys used in the
            // constructor, so the fixed badges are matched.
            var fixedKeys = new HashSet<string>(Enum.GetNames(typeof(MainMenu.BadgeId)));
            // The keys are copied first because removing from a Dictionary while enumerating it
            // throws.
            foreach (var key in new List<string>(badgeControllers_.Keys))
            {
                if (fixedKeys.Contains(key))
                {
                    // Fixed badges are kept but lose their child badges.
                    badgeControllers_[key].childBadgeControllers.Clear();
                }
                else
                {
                    badgeControllers_.Remove(key);
                }
            }
        }
    }
}
