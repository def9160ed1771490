/*
 * Base for the voice chat switch components. Each switch shows one of two button objects, the
 * on-to-off button while active and the off-to-on button while muted, plus optional overlays that
 * mark them disabled. Subclasses override Initialize, WorldJoinSetUp, Update and OnClickButton,
 * and use the protected helpers to read and flip which button is visible. GetMuteFlag combines the
 * saved mic setting with permission and account restrictions.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// ボイスチャットのスイッチの基底クラス
    /// </summary>
    public class VoiceChatSwitcherBase : MonoBehaviour
    {
        /// <summary>
        /// SwitchButtonMute shows buttonOn2Off when not muted and buttonOff2On when muted; the two
        /// disable objects are overlays toggled only by SetButtonDisable.
        /// </summary>
        [SerializeField]
        GameObject buttonOn2Off;
        [SerializeField]
        GameObject buttonOn2Off_icon;
        [SerializeField]
        protected GameObject buttonOn2Off_disable;
        [SerializeField]
        GameObject buttonOff2On;
        [SerializeField]
        GameObject buttonOff2On_icon;
        [SerializeField]
        protected GameObject buttonOff2On_disable;

        /// <summary>
        /// 自分自身ID
        /// </summary>
        string character_uuid_ = "";
        /// <summary>
        /// マイクON・OFF判定フラグ
        /// </summary>
        bool micPermission_;

        /// <summary>
        /// 自分自身ID
        /// </summary>
        public string character_uuid
        {
            get
            {
                return character_uuid_;
            }
        }

        /// <summary>
        /// マイクON・OFF判定フラグ
        /// </summary>
        public bool micPermission
        {
            get
            {
                return micPermission_;
            }
            set
            {
                micPermission_ = value;
            }
        }

        /// <summary>
        /// Mute状態の取得
        /// </summary>
        public bool GetMuteFlag()
        {
            // Starts from the saved mic setting, and each check below can only force mute to true,
            // never clear it: mute is forced when micPermission is false, when microphone
            // permission is not granted, or for a guest of the Life project without all abilities.
            var mute = UserInfoManager.Instance.UserInfo.LoadMicSetting();
            if (!micPermission)
            {
                mute = true;
            }
            if (!Permission.HasUserAuthorizedPermission(Permission.Microphone))
            {
                mute = true;
            }
            if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                mute = true;
            }
            return mute;
        }

        /// <summary>
        /// 初期化処理.
        /// </summary>
        public virtual void Initialize()
        {
            // Set true on every Initialize, overriding any earlier false assignment through the
            // property.
            micPermission_ = true;
        }

        /// <summary>
        /// ワールド参加直後の処理.
        /// </summary>
        public virtual void WorldJoinSetUp(bool reconnect = false)
        {
            // A reconnect keeps the uuid from the first join; otherwise it is read from the login
            // info, or set to empty when any link of the chain is null.
            if (reconnect)
            {
                return;
            }
            character_uuid_ = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
        }

        /// <summary>
        /// Awake.
        /// </summary>
        void Awake()
        {

        }

        /// <summary>
        /// Start.
        /// </summary>
        void Start()
        {
            // Both icon children are switched on at start; unassigned entries are skipped.
            var objects = new GameObject[] { buttonOn2Off_icon, buttonOff2On_icon };
            foreach (var obj in objects)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Update.
        /// </summary>
        public virtual void Update()
        {

        }

        /// <summary>
        /// メニューボタンを押した時の処理
        /// </summary>
        public virtual void OnClickButton()
        {

        }

        /// <summary>
        /// ボタン状態がOFFかどうかを返す.
        /// </summary>
        /// <returns>OFFかどうか</returns>
        protected bool IsButtonMute()
        {
            // Reads the visible button, not the saved setting: the off-to-on button being active
            // is what marks the switch as off.
            return buttonOff2On.activeSelf;
        }

        /// <summary>
        /// ボタン状態（OnToOff）がアクティブかどうか確認する.
        /// </summary>
        /// <returns>アクティブかどうか</returns>
        protected bool IsActiveButtonOn2Off()
        {
            return buttonOn2Off.activeSelf;
        }

        /// <summary>
        /// ボタン状態をOFFに設定する.
        /// </summary>
        /// <param name="mute">OFFかどうか</param>
        protected void SwitchButtonMute(bool mute)
        {
            // Exactly one of the two buttons is active after this call.
            buttonOn2Off.SetActive(!mute);
            buttonOff2On.SetActive(mute);
        }

        /// <summary>
        /// ボタン状態（OnToOff）をアクティブ状態にする
        /// </summary>
        /// <param name="active">アクティブ状態</param>
        protected void SetButtonOn2Off(bool active)
        {
            buttonOn2Off.SetActive(active);
        }

        /// <summary>
        /// 入力不可設定
        /// </summary>
        /// <param name="value">入力不可にするか</param>
        public void SetButtonDisable(bool value)
        {
            // When value is true, both buttons are locked and the overlays are shown; each piece
            // is null-checked. Which button is visible is left unchanged.
            if (buttonOn2Off != null)
            {
                buttonOn2Off.GetComponent<Button>().interactable = !value;
            }
            if (buttonOff2On != null)
            {
                buttonOff2On.GetComponent<Button>().interactable = !value;
            }
            if (buttonOn2Off_disable != null)
            {
                buttonOn2Off_disable.SetActive(value);
            }
            if (buttonOff2On_disable != null)
            {
                buttonOff2On_disable.SetActive(value);
            }
        }
    }
}
