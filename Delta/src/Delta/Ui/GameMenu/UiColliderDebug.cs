/*
 * A debug collider button that first replays its pressed animation and then acts on its serialized
 * State. Some states call MenuOption handlers and do nothing when the scene has no MenuOption.
 * Others call managers directly, and four states are deliberate no-ops. Any state without a case,
 * such as None, logs a warning naming the object.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Device;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.Core.Asset_Bundle;
using Delta.Network.Master;
using Delta.Network.WebRequest;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Webview;
using IwSdk.Common;

namespace Delta.Ui.GameMenu
{
    public class UiColliderDebug : UiColliderButton
    {
        /// <summary>
        /// Unity stores serialized enums as integers, so reordering or inserting values changes
        /// what existing buttons in scenes and prefabs do.
        /// </summary>
        enum State
        {
            Respwan,
            DebugFPS,
            ChangeFPSTPS,
            AppQuit,
            GoToLogin,
            World0300,
            DebugLobby,
            DebugCacheClear,
            TwoEyes,
            None,
            BlockWI,
            DebugMirror,
            AccountLink,
            Webview,
        }

        [SerializeField] State buttonState = State.None;

        protected override void BtAction()
        {
            Button button = this.GetComponent<Button>();
            //ステート情報リセット
            if (button.transition == Selectable.Transition.Animation)
            {
                // Plays the animator state whose name equals the pressed trigger's name, but only
                // for buttons set to animation transitions.
                button.animator.Play(button.animationTriggers.pressedTrigger);
            }

            // The scene is searched for a MenuOption on every press, and the result may be null.
            MenuOption menuOption = FindObjectOfType<MenuOption>();
            switch (buttonState)
            {
                case State.Respwan:
                    SingletonMonoBehaviour<MoveManager>.Instance.ResSpwan();
                    break;
                case State.DebugFPS:
                    // Toggles the camera's first child. The loader then gets that child's new
                    // active state, which keeps the two displays in step.
                    SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.GetChild(0).gameObject.SetActive(!SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.GetChild(0).gameObject.activeSelf);
                    if (SingletonMonoBehaviour<IW_Bridge>.Instance != null && SingletonMonoBehaviour<IW_Bridge>.Instance.GetComponent<AsyncBundleLoader>() != null)
                        SingletonMonoBehaviour<IW_Bridge>.Instance.GetComponent<AsyncBundleLoader>().DevelopDisplay(SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.GetChild(0).gameObject.activeSelf);
                    break;
                case State.ChangeFPSTPS:
                    if (menuOption)
                    {
                        menuOption.OnClickCahangeFPSTPS();
                    }
                    break;
                case State.AppQuit:
                    if (menuOption)
                    {
                        menuOption.OnClikcExit();
                    }
                    break;
                case State.GoToLogin:
                    if (menuOption)
                    {
                        menuOption.OnClickComeBackLogin();
                    }
                    break;
                case State.World0300:
                    if (menuOption)
                    {
                        menuOption.OnClickRespawn();
                    }
                    break;

                //キャッシュクリア
                case State.DebugCacheClear:
                    // Clears the file loader, PDF, thumbnail, asset bundle and master data caches,
                    // in that order.
                    ThreadFileLoaderManager.DeleteCacheFolder();
                    IW_BridgeGimmick.DeletePDFCacheFolder();
                    IW_BridgeGimmick.DeleteThumbnailCacheFolder();
                    SingletonMonoBehaviour<AssetBundleManager>.Instance.ClearAllAssetBundleCaches();
                    SingletonMonoBehaviour<MasterDataManager>.Instance.DeleteAllCache();
                    break;
                case State.TwoEyes:
                    if (menuOption)
                    {
                        menuOption.OnClickChangeTwoEyes();
                    }
                    break;
                case State.Webview:
                    // Opens a full-screen webview at a fixed path appended to the server URL.
                    SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(SingletonMonoBehaviour<WebviewControl>.Instance.ServerURL + "web_view/news/list?language=1", null, null, null);
                    break;
                // These four states end with an explicit break, so they do nothing and skip the
                // warning in default.
                case State.DebugLobby:
                    break;
                case State.BlockWI:
                    break;
                case State.DebugMirror:
                    break;
                case State.AccountLink:
                    break;
                //－－－－－－－－－－　以下追加して行けばOK　－－－－－－－－－－
                default:
                    // Reached by None and by any value with no case of its own.
                    Debug.LogWarning("Not Set Button State : " + this.name);
                    break;
            }
        }
    }
}
