/*
 * Builds and drives the shared in-game menu. Initialize instantiates the main menu and
 * default-avatar menu prefabs under this object and switches their canvases to world space on
 * head-mounted or 3D-UI devices. It then initialises the menu singletons, sets up the VRChat
 * avatar flow when enabled, and ends by closing everything. MenuButton is the single entry for the
 * menu button, and it picks one of three paths: a return-callback stack, a plain open/close toggle
 * on flat PC UI, or a HUD toggle that moves the menu in front of the head. In world-space mode,
 * LateUpdate keeps the menu positioned through HeadFrontMove, and helpers rescale or reposition
 * the world-space canvases.
 */
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Core;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.SaveData;
using Delta.Ui.GameMenu;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Ui.Common
{
    public class CommonMenu : MenuSingleton<CommonMenu>
    {
        #region シリアライズ

        [SerializeField]
        private UiPreviewAvatar previewAvatar;
        /// <summary>
        /// Read-only access to the serialized preview avatar for other components.
        /// </summary>
        public UiPreviewAvatar previewAvatarComponent => previewAvatar;

        #endregion シリアライズ

        #region プロパティ変数

        /// <summary>
        /// When false, MenuButton opens and closes nothing and only moves the menu in front of the
        /// head.
        /// </summary>
        public bool CanOpenAndCloseMenu { get; set; } = true;

        #endregion プロパティ変数

        #region 内部変数

        /// <summary>
        /// Assigned in Initialize only in world-space mode and re-fetched by SetCommonMenueFront;
        /// LateUpdate does nothing while it is null.
        /// </summary>
        private HeadFrontMove headFront;

        /// <summary>
        /// SetCommonMenueFront pushes nothing here; AddReturnFunc pushes callbacks at index 0 and
        /// MenuButton pops from index 0, so the most recently added callback runs first (last in,
        /// first out).
        /// </summary>
        private List<Action> returnFuncList = new List<Action>();

        /// <summary>
        /// Layout for SetWorldSpaceMenu: the menu_ fields go to the canvas RectTransform and the
        /// other fields to its first child container, with menu_sizeDelta used for both.
        /// </summary>
        public struct MenuWorldSpaceParam
        {
            public Vector3 menu_position;
            public Vector2 menu_sizeDelta;
            public Vector3 menu_scale;

            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale;
        };

        #endregion 内部変数

        #region UnityMethod

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize(string option = null)
        {
            // メインメニューの実体化
            UnityEngine.Object obj_MainMenu = UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/_Main/MainMenu"), transform);
            UnityEngine.Object obj_DafaultAvatarMenu = UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/_Main/DefaultAvatarMenuUI"), transform);

            //HMDの場合はワールドスペースにする
            if ((DeviceTypeManager.Device)DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Pc || DeviceTypeManager.Instance.ui3D)
            {
                // Both menus get the same layout: a 1920 x 1080 canvas at scale 0.001 becomes 1.92
                // x 1.08 world units, placed at the local origin with no extra rotation and unit
                // container scale.
                CommonMenu.MenuWorldSpaceParam param;
                param.menu_position = Vector3.zero;
                param.menu_sizeDelta = new Vector2(1920.0f, 1080.0f);
                param.menu_scale = new Vector3(0.001f, 0.001f, 0.001f);
                param.position = new Vector3(0.0f, 0.0f, 0.0f);
                param.rotation = new Vector3(0.0f, 0f, 0.0f);
                param.scale = new Vector3(1.0f, 1.0f, 1.0f);
                CommonMenu.SetWorldSpaceMenu(obj_MainMenu as GameObject, DeviceTypeManager.Instance.TargetCamera, param);

                CommonMenu.MenuWorldSpaceParam param2;
                param2.menu_position = Vector3.zero;
                param2.menu_sizeDelta = new Vector2(1920.0f, 1080.0f);
                param2.menu_scale = new Vector3(0.001f, 0.001f, 0.001f);
                param2.position = new Vector3(0.0f, 0.0f, 0.0f);
                param2.rotation = new Vector3(0.0f, 0f, 0.0f);
                param2.scale = new Vector3(1.0f, 1.0f, 1.0f);
                CommonMenu.SetWorldSpaceMenu(obj_DafaultAvatarMenu as GameObject, DeviceTypeManager.Instance.TargetCamera, param2);
            }

            // Each singleton is checked first, and Initialize runs only if that singleton exists.
            if (MainMenu.Instance)
            {
                MainMenu.Instance.Initialize();
            }

            // デフォルトアバターが設定されている場合はメニューを初期化
            if (AppConfig.DefaultAvatarEnabled)
            {
                if (SingletonMonoBehaviour<DefaultAvatarCache>.Instance)
                {
                    SingletonMonoBehaviour<DefaultAvatarCache>.Instance.Initialize();
                }

                if (MenuSingleton<DefaultAvatarMenu>.Instance)
                {
                    // The avatar menu is skipped only when the app is both cloud gaming and the
                    // Life project; every other combination initialises it.
                    if (!AppConfig.IsCloudGaming || AppConfig.projectId != AppConfig.ProjectId.Life)
                    {
                        // クラウドアプリケーションはデフォルトアバターメニューを出さない※ただし、ライフのみ(IWFB-49359)
                        MenuSingleton<DefaultAvatarMenu>.Instance.Initialize();
                    }
                }
            }

            // The creation menu prefab is instantiated first; the rest of this block runs only if
            // the VrcAvatarCreateMenu singleton then exists.
            if (AppConfig.VRCEnabled)
            {
                // VRChatアバターが設定されている場合はメニューを初期化
                UnityEngine.Object obj_VrcAvatarCreate = UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/VrcAvatar/VrcAvatarCreate"), transform);

                // VRChatアバターメニューが存在する場合
                if (MenuSingleton<VrcAvatarCreateMenu>.Instance)
                {
                    // 作成済みかどうか
                    //IWFB-49820 セーブデータから大会初回判定
                    if (SaveDataManager.GetBool_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "IsFirstStart", false))
                    {
                        // When the saved IsFirstStart flag for this character is true, a
                        // two-button confirm popup opens: OK initialises the creation menu, and
                        // cancel passes no callback. Otherwise the avatar info is fetched and
                        // stored only if it carries a relation id.
                        PopupManager popup = PopupManager.Instance;
                        (popup.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false, false)
                            as Common2ButtonPopup)
                            .Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_common_menu_create_vrc_avatar_body"),
                            new Common2ButtonPopup.Param(
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                () => MenuSingleton<VrcAvatarCreateMenu>.Instance.Initialize(),
                                true,
                                "se_common_ok"
                            ),
                            new Common2ButtonPopup.Param(
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                                null,
                                true,
                                "se_common_cancel"
                            ),
                            1000
                            );
                    }
                    else
                    {
                        // WebAPIから取得する
                        Network.Container.VrcAvatarInfoContainer.GetVrcAvatarInfoByCharacterId(info =>
                        {
                            // リレーションIDが設定されている場合は作成済み
                            if (!string.IsNullOrEmpty(info.RelationId))
                            {
                                // 作成済みのアバターのアバター情報を設定する
                                SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.CreatedVrcAvatarInfo = info;
                            }
                        });
                    }
                }
            }
            // Same world-space condition as above; only in that mode is HeadFrontMove cached for
            // LateUpdate.
            if ((DeviceTypeManager.Device)DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Pc || DeviceTypeManager.Instance.ui3D)
            {
                headFront = GetComponent<HeadFrontMove>();
            }
            // Ends closed, so both menus start hidden until MenuButton or Open is called.
            Close();
        }

        /// <summary>
        /// Calls HeadFrontMove.UpdatePosition after every Update of the frame; on flat PC UI, or
        /// with no HeadFrontMove, it does nothing.
        /// </summary>
        private void LateUpdate()
        {
            if ((DeviceTypeManager.Device)DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Pc || DeviceTypeManager.Instance.ui3D)
            {
                if (headFront)
                {
                    headFront.UpdatePosition();
                }
            }
        }

        #endregion UnityMethod

        #region InterfaceMethod

        /// <summary>
        /// メニューのボタンを押したときの挙動
        /// </summary>
        public override void MenuButton()
        {
            // メニューの開閉ができない場合は正面に移動する
            if (!CanOpenAndCloseMenu)
            {
                // A locked menu is only brought back in front of the head; the return stack and
                // the open state are left untouched.
                SetCommonMenueFront();
                return;
            }

            // リターンスタックがあればリターン処理
            if (returnFuncList.Count > 0)
            {
                // Runs the newest return callback and removes it, so each press consumes one
                // callback and the menu itself is not toggled.
                returnFuncList[0].Invoke();
                returnFuncList.RemoveAt(0);

                return;
            }

            // Flat PC UI toggles GameMenu by its active state and never touches the HUD.
            if ((DeviceTypeManager.Device)DeviceTypeManager.Instance.device >= DeviceTypeManager.Device.Pc && !DeviceTypeManager.Instance.ui3D)
            {
                //PCモードならそのまま終了
                if (MainMenu.Instance.GameMenu.gameObject.activeSelf) //開いてたら
                {
                    Close();
                    return; //ここで終了
                }
                else //開いてなかったら
                {
                    Open();
                    return; //ここで終了
                }
            }

            // メニューが開いている場合
            if (MainMenu.Instance.Top.gameObject.activeSelf || MainMenu.Instance.Middle.gameObject.activeSelf || MainMenu.Instance.Bottom.gameObject.activeSelf)
            {
                // In 3D mode the menu counts as open when any of Top, Middle or Bottom is active.
                // Closing also hides the HUD, while opening shows the HUD and moves the menu in
                // front of the head.
                Close();
                MainMenu.Instance.HUDClose();
            }
            // メニューが閉じている場合
            else
            {
                MainMenu.Instance.HUDOpen();
                SetCommonMenueFront();
            }
        }

        /// <summary>
        /// メニューを閉じる
        /// </summary>
        public override void Close()
        {
            // Both singletons are used directly, so MainMenu and DefaultAvatarMenu must exist when
            // this runs.
            MainMenu.Instance.GameMenu.Close();
            MenuSingleton<DefaultAvatarMenu>.Instance.Close();
        }

        /// <summary>
        /// メニューを開く
        /// </summary>
        public override void Open()
        {
            // Opening the game menu also closes the default-avatar menu, so after Open only the
            // game menu is open.
            MainMenu.Instance.GameMenu.Open();
            MenuSingleton<DefaultAvatarMenu>.Instance.Close();
        }

        /// <summary>
        /// メニューを隠す
        /// </summary>
        public void HideMenu()
        {
            // メニューを非表示予定なので非表示にする
            MainMenu.Instance.gameObject.SetActive(false);
            // PileUp is closed whether the main menu is being hidden or shown.
            MainMenu.Instance.PileUp.Close();
        }

        /// <summary>
        /// メニューを表示
        /// </summary>
        public void ShowMenu()
        {
            MainMenu.Instance.gameObject.SetActive(true);
            MainMenu.Instance.PileUp.Close();
        }

        /// <summary>
        /// Works on the horizontal plane only, with y zeroed. The dot product is the cosine between
        /// forward and the direction from positon to this menu; below -0.1 the angle exceeds about
        /// 95.7 degrees, i.e. the menu is behind. Then HeadFrontMove moves it forward with
        /// arguments 1 and 1.5. Example: a menu straight behind gives -1 and moves, while one
        /// directly to the side gives 0 and stays.
        /// </summary>
        public void MenuMove(Vector3 forward, Vector3 positon)
        {
            Vector3 dirHeadPos = this.transform.position - positon;
            dirHeadPos.y = 0;
            forward.y = 0;
            if (Mathf.Clamp(Vector3.Dot(forward.normalized, dirHeadPos.normalized), -1f, 1f) < -0.1f)
            {
                HeadFrontMove front = this.GetComponent<HeadFrontMove>();
                if (front)
                    front.SetMoveFront(MoveManager.Instance.HeadObj, 1f, 1.5f);
            }
        }

        /// <summary>
        /// コモンメニューバックのリターン処理
        /// </summary>
        public void AddReturnFunc(Action _func)
        {
            // Inserted at the front because MenuButton reads and removes index 0, so the latest
            // callback is handled first.
            returnFuncList.Insert(0, _func);
        }

        /// <summary>
        /// ワールドスペース設定
        /// </summary>
        /// <param name="menuObj">メニューのオブジェクト</param>
        /// <param name="cam">カメラ</param>
        /// <param name="param">位置・サイズ・回転・スケールの設定</param>
        public static void SetWorldSpaceMenu(GameObject menuObj, Camera cam, MenuWorldSpaceParam param = new MenuWorldSpaceParam())
        {
            // Logs and returns unless both object and camera exist; if the RectTransform or Canvas
            // is missing, it returns without a log.
            if (menuObj && cam)
            {
                RectTransform rect = menuObj.GetComponent<RectTransform>();
                Canvas canvas = menuObj.GetComponent<Canvas>();
                if (rect && canvas)
                {
                    // Switching the canvas to world space with this camera lets the UI be placed
                    // and rendered in the 3D scene.
                    canvas.renderMode = RenderMode.WorldSpace;
                    canvas.worldCamera = cam;

                    rect.localPosition = param.menu_position;           // カメラからどれぐらい離すか
                    rect.localScale = param.menu_scale;                 // スケール
                    rect.sizeDelta = param.menu_sizeDelta;              // 全体のサイズ感

                    // The first child is treated as the menu container. Its anchors and pivot are
                    // set to 0.5 so it is centred, and it gets the same size as the canvas. Its
                    // rotation is set in world space, not local space.
                    RectTransform menuContainers = rect.GetChild(0) as RectTransform;
                    if (menuContainers)
                    {
                        menuContainers.localPosition = param.position;
                        menuContainers.sizeDelta = param.menu_sizeDelta;
                        menuContainers.rotation = Quaternion.Euler(param.rotation);
                        menuContainers.localScale = param.scale;

                        menuContainers.anchorMax = new Vector2(0.5f, 0.5f);
                        menuContainers.anchorMin = new Vector2(0.5f, 0.5f);
                        menuContainers.pivot = new Vector2(0.5f, 0.5f);
                    }
                }
            }
            else
            {
                Debug.Log("World space mode failure. Not found menu object or camera. ");
            }
        }

        /// <summary>
        ///　UIのスケールを変更する
        /// </summary>
        public void SetWorldSpaceMenuScale(float scale)
        {
            MainMenu mainmenu = MainMenu.Instance;
            if (mainmenu)
            {
                RectTransform mainTrans = mainmenu.GetComponent<RectTransform>();
                if (mainTrans)
                {
                    // 0.001 is the base world-space scale used in Initialize, so scale 1 restores
                    // it and 1.5 gives 0.0015.
                    mainTrans.localScale = new Vector3(0.001f, 0.001f, 0.001f) * scale;
                }
            }

            if (MenuSingleton<DefaultAvatarMenu>.Instance)
            {
                // The avatar menu's own transform is scaled to match the main menu.
                RectTransform DefTrans = MenuSingleton<DefaultAvatarMenu>.Instance.GetComponent<RectTransform>();
                if (DefTrans)
                {
                    DefTrans.localScale = new Vector3(0.001f, 0.001f, 0.001f) * scale;
                }
            }
        }

        public void SetCommonMenueFront()
        {
            // Re-fetches HeadFrontMove on every call, so this works even where Initialize left the
            // field null. The component receives the head object, 1.2 and the head's current
            // height.
            headFront = GetComponent<HeadFrontMove>();

            if (headFront)
            {
                headFront.SetMoveFront(MoveManager.Instance.HeadObj, 1.2f, MoveManager.Instance.HeadObj.transform.position.y);
            }
        }
        #endregion InterfaceMethod
    }
}
