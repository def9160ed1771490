namespace Delta.Ui.GameMenu
{

  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using Delta.Ui.World;
  using Delta.Avatar;
  using static Delta.Avatar.UserInfomation;
  using Delta.Avatar.Default;
  using Delta.Avatar.Emote;
  using Delta.Network.Container;
  using Delta.Network.RealTime;
  using Delta.Network.WebRequest;
  using Delta.Network.Master;
  using Delta.Device;
  using Delta.SaveData;
  using Delta.Network;
  using Delta.Ui.Common;
  using Delta.Ui.Common.Loading;
  using Delta.Core.Utility;
  using Delta.Core.Language;
  using Delta.Core.Asset_Bundle;
  using Delta.VtClient;
  using Delta.PrivateSpeakArea;
#if VRCSDK_ON
  using Delta.Vrc.VrcSdk;
#endif

  public class MainScene : SingletonMonoBehaviour<MainScene>
  {
    private enum APIs
    {
      Create = 0,       //!< 初回起動
      Login,            //!< ログイン
      Profile,          //!< プロフィール
      Inventory,        //!< インベントリ
      MenuOption,       //!< メニュー設定
      Purchaser,        //!< 購入者情報
      DownloadCheck,    //!< アセットバンドル バージョン情報
      Max               //!< 最大数
    }
    private enum DOWNLOADs
    {
      AssetBunle = 0,   //!< アセットバンドル
      MasterData,   //!< マスターデータ
      Room,             //!< ルーム
      Max               //!< 最大数
    }

    private bool applicationQuitted_ = false;
	
    public GameObject TutorialRoom { get; set ;}
    
	public GameObject defaultLight;
	
    private DeviceData deviceInfo = null;
	
	private IEnumerator Start()
	{
      RoomManager.Reset();
      ReportManager.Instance.Initialize();

	  MMVVServiceManager.Instance.LocalMuteClear();
	  // Start()でMainSceneにスクリプトを持ったゲームオブジェクトをActiveにすると、
	  // 他スクリプトのAwake,Startが呼ばれた後にここのStart下部のゲームオブジェクトのActiveが呼ばれる為、
	  // Startの頭でゲームオブジェクトを非Active状態にしている
	  MoveController.Instance.SetActiveObject(false);

      int downloadSize = 0;
      do
      {
        deviceInfo = UserInfoManager.Instance.UserInfo.DeviceInfo;
        yield return null;
      } while (deviceInfo == null) ;

      LoadManager.Instance.LoadOn((int)APIs.Max);

      if (DeviceTypeManager.Instance.accountRegistrationMode == DeviceTypeManager.AccountRegistrationMode.Auto || DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Smartphone)
      {
     	//--------------------------
    	//	API呼び出し
    	//--------------------------
    	if(deviceInfo.GetData().newUuid == true)
    	{
            yield return StartCoroutine(CreateApiCoroutine());
    	}


      }

      LoadManager.Instance.ProgressNext();
      yield return StartCoroutine(LoginApiCoroutine(dlSize => { downloadSize += dlSize; }));

      LoadManager.Instance.ProgressNext();
      yield return StartCoroutine(MyProfileApiCoroutine());

      LoadManager.Instance.ProgressNext();
      Network.Inventory.InventoryManager.Initialize();
      yield return StartCoroutine(Network.Inventory.InventoryManager.Instance.GetInventoryData());

      LoadManager.Instance.ProgressNext();
	  yield return StartCoroutine(MenuOptionLoadCoroutine());

	  // MenuOptionLoad後にシーンに適応する設定にする
	  MoveController.Instance.AppConfigPropertySetting();

      LoadManager.Instance.ProgressNext();
      yield return StartCoroutine(AssetBundleCoroutine());

      string versionJson = "";
      yield return StartCoroutine(CheckDownloadCoroutine(apiresponse => { versionJson = apiresponse; }, dlSize => { downloadSize += dlSize; }));

      LoadManager.Instance.ProgressNext();
      LoadManager.Instance.SetLoadStateEnd();

	  AppConfig.Instance.RestoreEnvSetting();
	  AppConfig.Instance.Reflect();

      string nm = UserInfoManager.Instance?.myProfileData?.accountName ?? "";
      bool forceInputAccountName = SaveDataManager.GetBool_Environment("ForceInputAccountName", false);
      if (forceInputAccountName)
      {
        nm = null;
      }
      if(string.IsNullOrEmpty(nm) || nm == null || nm == "")
      {
          SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "IsFirstStart", true);

          bool namechangeiswait = true;
          System.Action nameChangeWait = () => {
            namechangeiswait = false;
            }; 
          var instance = (PopupFirstStartNameSet)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NameChangePopup");
		  instance.Initialize(nameChangeWait, nameChangeWait);

          do {
              yield return null;
          } while (namechangeiswait);
      }
      else
      {
          SaveDataManager.SetBool_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "IsFirstStart", false);
      }


      if (AppConfig.UseLocalMasterData)
      {
          SaveDataManager.SetString_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "Version", versionJson);

          List<MasterVersionRecord> masterVersions = MasterDataManager.Instance.GetLocalVersionRecords();
          // ローカルマスターバージョンをもとにデータベースをサーバー最新バージョンに更新
          yield return StartCoroutine(MasterDataManager.Instance.DownloadCheck(masterVersions.ToArray()));

          AppConfig.Instance.SetLoadedAssetBundle(true);
          downloadSize = 0;
      }

      if (0 < downloadSize)
      {
        AppConfig.Instance.SetLoadedAssetBundle(false);

        bool loadAssetBundle = true;
        if (AppConfig.Instance.confirmAssetBundle)
        {
          bool isWait = true;
          float sizeMB = downloadSize * 0.000001f;

          string napmeText = ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_download_label");
          string descText = "";
          if (AppConfig.NeedAssetBundle)
          {
            descText = ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_download_text");
          }
          else
          {
            descText = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_3_1");
          }
          ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button")).Initialize(
            napmeText, descText + "\n " + sizeMB.ToString("f2") + " MB ",
            new Common2ButtonPopup.Param(
              ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
              {
                isWait = false;
              }
              ),
            new Common2ButtonPopup.Param(
              ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), () =>
              {
                if (AppConfig.NeedAssetBundle)
                {
                  SceneManager.Instance.ChangeStartScene();
                  StopStart();
                }
                else
                {
                  isWait = false;
                  loadAssetBundle = false;
                  // バージョンデータをクリアしておく
                  SaveDataManager.SetString_UserData(
                    UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "Version", "");
                }
              }
              )
      );

          do
          {
            yield return null;
          } while (isWait);
        }
        else if (!AppConfig.UseAssetBundle)
        {
          loadAssetBundle = false;
        }

        if (loadAssetBundle)
        {
          if (AppConfig.UseAssetBundle)
          {
            yield return StartCoroutine(AssetBundleDownloadCoroutine());

            yield return StartCoroutine(MasterDataDownloadCoroutine());

            SaveDataManager.SetString_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "Version", versionJson);

            // ローカルにデータを保存完了後にロードを呼びたい
            yield return StartCoroutine(MasterDataLoadLocalCoroutine());
            AppConfig.Instance.SetLoadedAssetBundle(true);
          }
          else
          {
            int needUpdateCount = AssetBundleManager.Instance.GetNeedUpdateVersionsCount();
            // API分を事前にいれておく
            LoadManager.Instance.LoadOn((int)(3 + needUpdateCount));

            yield return StartCoroutine(AssetBundleDownloadCoroutine(() =>
            {
              LoadManager.Instance.ProgressNext();
            }));
            LoadManager.Instance.ProgressNext();
            yield return StartCoroutine(MasterDataDownloadCoroutine());
            LoadManager.Instance.ProgressNext();
            SaveDataManager.SetString_UserData(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, "Version", versionJson);

            // ローカルにデータを保存完了後にロードを呼びたい
            yield return StartCoroutine(MasterDataLoadLocalCoroutine());
            AppConfig.Instance.SetLoadedAssetBundle(true);
          }
        }
      }
      else
      {
        yield return StartCoroutine(MasterDataLoadLocalCoroutine());
      }

      ApplicationLanguage.Instance.SetMasterText(Localizer.Type.Master, MasterDataManager.Instance.GetMasterData<LocalizeMasterTextMaster>());
      ApplicationLanguage.Instance.SetMasterText(Localizer.Type.UI, MasterDataManager.Instance.GetMasterData<LocalizeUITextMaster>());

      OtherAvatarManager.Instance.Initialize();

      // マスターデータ初期化後に定型文を設定
      FixedPhraseData.Initialize();

      if(DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR ||DeviceTypeManager.Instance.ui3D )
      {
        GameObject keyboardObj = Resources.Load("JapaneseEnglishKeyboard"
                                    ) as GameObject;
        // スマホ
        if(keyboardObj)
        {
          Instantiate(keyboardObj).gameObject.SetActive(false);
        }
      }

      EmoteMasterData.Initialize();
      MoveManager.Instance.GetVoiceData();

      GameObject commonMenueObj = Resources.Load("Prefab/Menu/CommonMenu"
                                  ) as GameObject;
      if(commonMenueObj)
      {
        GameObject menu = Instantiate(commonMenueObj);
        if(DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR ||DeviceTypeManager.Instance.ui3D )
        {
          // プレイヤーモデル表示の際に初期位置により指に埋まるのを防ぐため
          if(MoveManager.Instance.HeadObj)
          {
            menu.transform.position = MoveManager.Instance.HeadObj.position
                                    + MoveManager.Instance.HeadObj.forward*0.5f;
          }
          // Hudの移動制御
          if(!menu.GetComponent<HeadFrontMove>())
          {
            menu.AddComponent<HeadFrontMove>();
          }
        }
        // エリア位置変える前に一度BaseMenuManagerを初期化する
        CommonMenu.Instance.Initialize();
      }
      MainMenu.Instance.GameMenu.HeaderObj.ViewUpdate();

	  // ゲームオブジェクトが有効でないと、Awake,Startをまだ呼んでいないゲームオブジェクトが存在しているため
	  // MoveController.Instance.SetActiveObjectの後、MainMenuの初期化完了を待つ
	  MoveController.Instance.SetActiveObject(true);
      while(MainMenu.Instance.IsInitialized == false)
      {
        yield return null;
      }

      if(AppConfig.flowType == AppConfig.FlowType.Basic)
      {
        if(AppConfig.AvatarBinaryCode != "")
        {
          AvatarInfo info = new AvatarInfo();
          info.binaryCode = AppConfig.AvatarBinaryCode;
          UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = info;
        }

        //----------------------
        //初回デフォルトアバター表示
        //----------------------
        yield return StartCoroutine(LoadAvatarCoroutine());

        //----------------------
        //初回デフォルトスタート画面実行
        //----------------------
        yield return StartCoroutine(JoinRoomCoroutine());

        if(0 < downloadSize)
        {
          LoadManager.Instance.ProgressNext();
        }
        LoadManager.Instance.SetProgress(1.0f);

        yield return null;
        bool isEndCheckFirstStartupOfDefaultAvatar = false;
        yield return CheckFirstStartupOfDefaultAvatar(() => {
            LoadManager.Instance.SetLoadStateEnd();
            isEndCheckFirstStartupOfDefaultAvatar = true;
          });
        while(!isEndCheckFirstStartupOfDefaultAvatar)
        {
          yield return null;
        }
      }
      else if(AppConfig.flowType == AppConfig.FlowType.Ticket)
      {
        if(!RoomInfoManager.Instance.IsEnteredRoom)
        {
          MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket);
        }
        else
        {
          MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
        }

        if(DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR ||DeviceTypeManager.Instance.ui3D )
        {
          // 待ってる間も操作できない
          if(CommonMenu.Instance)
          {
            CommonMenu.Instance.CanOpenAndCloseMenu = false;
          }
          if(PopupManager.Instance)
          {
            PopupManager.Instance.CanOpenAndCloseMenu = false;
          }
          MoveController.Instance.EnableControlStacker.Add("TicketMenuVR");

                  if(CommonMenu.Instance)
                  {
                    CommonMenu.Instance.SetCommonMenueFront();
                    CommonMenu.Instance.SetWorldSpaceMenuScale(MoveController.Instance.CameraRigScale);
                  }
                  if(PopupManager.Instance)
                  {
                    PopupManager.Instance.SetPopupMenueFront();
                    PopupManager.Instance.SetWorldSpaceMenuScale(MoveController.Instance.CameraRigScale);
                  }
        }
        LoadManager.Instance.SetProgress(1.0f);

        yield return null;
        yield return DirectLinkAutoTransition();
      }
      if (WebRequestManager.URLtype != WebRequestManager.ConnectURLtype.Review && WebRequestManager.URLtype != WebRequestManager.ConnectURLtype.ReviewTest)
      {
        IW_Bridge.Instance.WorldDownloadShowProgress = true;
      }
	}
	
    private void LateUpdate()
    {
      if (RoomInfoManager.HasInstance && RoomInfoManager.Instance.IsEnteredRoom)
      {
        Delta.Ui.World.VideoSelector.LateUpdate();
      }
    }
	  private void OnApplicationQuit()
    {
		//アプリ終了時はAPIのリクエストは受け付けない
		//処理の復活を防止
		applicationQuitted_ = true;
	}
	
    private void OnDestroy()
	{
		if(applicationQuitted_)
		{
			//アプリ終了途中は各管理クラスはnullになっている恐れあり
			//エラーになるので処理を中断
			return;
		}
		MoveController.Instance.SetActiveObject(false);
		MMVVServiceManager.Instance.Logout();
    }
	
    private void ErrorLoginPc(int errCode, ErrorContainer container)
    {
      switch (errCode)
      {
        case -32006://アカウント仮登録
          ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button")).Initialize(
            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_4_1"),
            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_4_2"),
            new Common2ButtonPopup.Param(
              ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
              {
                DeltaWorldLinkHandler.AccountLinkRetry(UserInfoManager.Instance.UserInfo.linkLoginData.accountName, UserInfoManager.Instance.UserInfo.linkLoginData.accountPassword, false,
                 () => {
                   var accountEntryLinkForLifeRetryResponse = AccounCreatetLinkRetryContainer.GetResponse(WebRequestManager.Instance.JsonText);
                   DeltaWorldLinkHandler.SuccessMailSend(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_5_1"),
                       accountEntryLinkForLifeRetryResponse.__dat.validateUrl,
                       ReturnTitle);
                 },
                 (errorCode, errorContainer) =>
                 {
                   DeltaWorldLinkHandler.FaildEntryMailSend(errorCode, errorContainer, ReturnTitle);
                 }
                 );
              }
              ),
            new Common2ButtonPopup.Param(
              ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), ReturnTitle
              )
          );
          StopStart();
          WebRequestManager.Instance.ClearRequests();
          break;
        case -30000://ロック
          ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button")).Initialize(
            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_6_1"),
            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_6_2"),
            new Common2ButtonPopup.Param(
              ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
              {
                DeltaWorldLinkHandler.AccountCreateLink(UserInfoManager.Instance.UserInfo.linkLoginData.accountName, UserInfoManager.Instance.UserInfo.linkLoginData.accountPassword, false,
                 () => {
                   var accountLinkResponse = AccountLinkContainer.GetResponse(WebRequestManager.Instance.JsonText);
                   DeltaWorldLinkHandler.SuccessMailSend(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_7_1"),
                       accountLinkResponse.__dat.validateUrl,
                       ReturnTitle);
                 },
                 (errorCode, errorContainer) =>
                 {
                   DeltaWorldLinkHandler.FaildEntryMailSend(errorCode, errorContainer, ReturnTitle);
                 }
                 );
              }
              ),
            new Common2ButtonPopup.Param(
               ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), ReturnTitle
              )
          );
          StopStart();
          WebRequestManager.Instance.ClearRequests();
          break;
        case -32003:
          ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(
            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_8_1"),
            ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_8_2"),
            null, ReturnTitle);
          UserInfoManager.Instance.isLoginFailed = true;
          StopStart();
          WebRequestManager.Instance.ClearRequests();
          break;
        default:
          ErrorHandling(errCode, container);
          break;
      }
    }

	public void CompleteLogin(LoginData data)
	{
      UserInfoManager.Instance.UserInfo.SetDefaultRoomInfo(data.defaultRoom);
      if(0 < data.defaultAvatarSlotNo)
      {
        UserInfoManager.Instance.UserInfo.SetOriginalAvatarInfo(null);
        DefaultAvatarCache.Instance.SetDefaultAvatarDataCache(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, data.defaultAvatarInfo);
      }
      else
      {
        UserInfoManager.Instance.UserInfo.SetOriginalAvatarInfo(data.originalAvatar);
        DefaultAvatarCache.Instance.RemoveDefaultAvatarDataCache(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
      }

      UserInfoManager.Instance.UserInfo.SetLoginData(new LoginInfomation()
      {
          accountToken = data.accountToken,
          characterUuid = data.characterUuid,
          accessKey = data.accessKey,
          characterId = data.characterId,
          accountMail = data.accountMail,
          isMaintenanceAccount = data.isMaintenanceAccount,
          saveDataSlotNum = data.defaultAvatarSlotNo,
      }
      );

      SaveDataManager.SetString_Environment("AccountToken", data.accountToken);
      SaveDataManager.SetString_Environment("CharacterUuid", data.characterUuid);
      SaveDataManager.Save_Environment();

      // 種もみアバター：初回アンケートイベント用初期化
      if (AppConfig.projectId == AppConfig.ProjectId.Life)
      {
          UserInfoManager.Instance.getQuestionnaireEventID = -1;
          UserInfoManager.Instance.userQuestionnaire = "";
      }

      IWClient.NearDistance = data.nearDistance / 10.0f;
      IWClient.FarDistance = data.farDistance / 10.0f;
      Debug.Log("Nearcast Range near: " + IWClient.NearDistance + " far: " + IWClient.FarDistance);

      AccountMailLinkCheck();
    }

    public void DefaultInitialize()
    {
      RoomManager.Join(UserInfoManager.Instance.UserInfo.DefaultInfo.DefaultRoomInfo);
    }

    private async System.Threading.Tasks.Task ChangeDefaultAvatarAsync(System.Action success = null)
    {
      string assetName = "";
      int binaryVersion = -1;
      if (UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo != null)
      {
        assetName = UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo.binaryCode;
        binaryVersion = UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo.binaryVersion;
      }
      await IW_Bridge.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, assetName, binaryVersion
                                          , IW_Bridge.CONFIG.PLAYER
                                          );
      success?.Invoke();
    }

    // ダイレクトリンク識別 Web版|エディター「公開ページ」から
    public void WebDirectInitialize()
    {
      var request = RoomInfoContainer.GetRequestData(
        UserInfoManager.Instance.LoginWorldUuid,
        "");
      WebRequestManager.Instance.StartRequest("room/info",
        WebRequestManager.ReceiveType.Json,
        request,
        () => {
          var response = RoomInfoContainer.GetResponse(WebRequestManager.Instance.JsonText);
          RoomManager.Join(response.__dat.room);
        }, null);
      UserInfoManager.Instance.LoginWorldUuid = "";
    }

    private void TutorialInitialize()
    {
      GameObject prefab = Resources.Load("Prefab/Tutorial/TestRoom"
                                        ) as GameObject;
      TutorialRoom = Instantiate(prefab);

      GameObject npc = Instantiate(Resources.Load("Prefab/Tutorial/NPC_talk") as GameObject);
      if(npc != null)
      {
        var ap = npc.GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter>();
      }

      MoveManager.Instance.SetLocalModel(npc);
      UserInfoManager.Instance.SetupAvatar(npc);

      LoadManager.Instance.LoadEnd();
    }

    //--------------------
    // コルーチン
    //--------------------
    private IEnumerator CreateApiCoroutine()
    {
      bool isWait = true;

      var request = CreateAccountContainer.GetRequestData(
                    (int)DeviceTypeManager.Instance.RequestDevice,
                    deviceInfo.GetData().password,
                    deviceInfo.GetData().location);
      WebRequestManager.Instance.StartRequest("account/create",
          WebRequestManager.ReceiveType.Json,
          request,
          () => {
            deviceInfo.GetData().newUuid = false;
            deviceInfo.SavePrefs();
            isWait = false;
          },
          ErrorHandling);

      do
      {
        yield return null;
      } while (isWait);
    }

    private IEnumerator LoginApiCoroutine(System.Action<int> downloadSizeCallback)
    {
      bool isWait = true;
      int dlSize = 0;
      string dlCode = "";

      if (UniversalDeepLinkManager.IsExistsKey("token"))
      {
        string token = UniversalDeepLinkManager.GetParameter("token");
        var request = LoginWebTokenContainer.GetRequestData(
          deviceInfo.GetData().password, deviceInfo.GetData().location, token);
        WebRequestManager.Instance.StartRequest("login_web_token",
          WebRequestManager.ReceiveType.Json,
          request,
          () => {
           var loginWebTokenResponse = LoginWebTokenContainer.GetResponse();
           LoginData loginData;
           loginData = new LoginData()
               {
                 characterUuid = loginWebTokenResponse.__dat.characterUuid,
                 accountToken = loginWebTokenResponse.__dat.accountToken,
                 characterId = loginWebTokenResponse.__dat.characterId,
                 accessKey = loginWebTokenResponse.__dat.accessKey,
                 accountMail = loginWebTokenResponse.__dat.accountMail,
                 isMaintenanceAccount = loginWebTokenResponse.__dat.isMaintenanceAccount,
                 nearDistance = loginWebTokenResponse.__dat.nearDistance,
                 farDistance = loginWebTokenResponse.__dat.farDistance,
                 originalAvatar = loginWebTokenResponse.__dat.originalAvatar,
                 defaultAvatarSlotNo = loginWebTokenResponse.__dat.defaultAvatarSlotNo,
                 defaultAvatarInfo = loginWebTokenResponse.__dat.defaultAvatarInfo,
                 defaultRoom = loginWebTokenResponse.__dat.defaultRoom
               };

            CompleteLogin(loginData);
            isWait = false;
        }
          ,
          (errCode, container) => {
            if(errCode == -10000)
            {
              ErrorPopup.CreateTypeAPI("Webトークンの有効期限が切れました。", errCode).BackToTitleButtonSetting((title) => {
                  WebRequestManager.Instance.ClearRequests();
              });
            }
            else
            {
              ErrorHandling(errCode, container);
            }
          }
        );
      }
      else
      {
        var socialAccount =  UserInfoManager.Instance.UserInfo.HasSosialAccount();
        if(socialAccount != null && socialAccount.socialId != "" && socialAccount.loginEnable == true)
        {
          socialAccount.loginEnable = false;
          DeltaWorldLinkHandler
            .LoginSocial(socialAccount.socialType, socialAccount.socialId,
              () =>
              {
                var loginSocialResponse = LoginSocialConainer.GetResponse();
                var data = loginSocialResponse.__dat;
                if(data.isLoginPass)
                {
                  LoginData loginData = new LoginData()
                  {
                    characterUuid = data.characterUuid,
                    accountToken = data.accountToken,
                    characterId = data.characterId,
                    accessKey = data.accessKey,
                    accountMail = data.accountMail,
                    nearDistance = data.nearDistance,
                    farDistance = data.farDistance,
                    originalAvatar = data.originalAvatar,
                    defaultAvatarSlotNo = data.defaultAvatarSlotNo,
                    defaultAvatarInfo = data.defaultAvatarInfo,
                    defaultRoom = data.defaultRoom
                  };
                  dlSize = data.defaultRoom.binarySize;
                  dlCode = data.defaultRoom.binaryCode;

                  CompleteLogin(loginData);
                  isWait = false;
                  return;
                }
                StopStart();
              },
              (errCode, container) =>
              {
                if(errCode == -32007)
                {
                  if(container.errMsg == null)
                  {
                    socialAccount.socialId = "";
                    socialAccount.Save();
                  }
                  ErrorHandling(errCode, container);
                  return;
                }
                if(errCode == -32001)
                {
                  ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button")).Initialize(
                    ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_9_1"), ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_9_2"),
                    new Common2ButtonPopup.Param(
                      ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                        () =>
                        {
                          DeltaWorldLinkHandler.AccountLinkRetry(
                            UserInfoManager.Instance.UserInfo.linkLoginData.accountName,
                            UserInfoManager.Instance.UserInfo.linkLoginData.accountPassword,
                            false,
                            () =>
                              {
                                var accounCreatetLinkRetryResponse = AccounCreatetLinkRetryContainer.GetResponse(WebRequestManager.Instance.JsonText);
                                DeltaWorldLinkHandler.SuccessMailSend(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_10_1"),
                                    accounCreatetLinkRetryResponse.__dat.validateUrl,
                                    ReturnTitle);
                              },
                            (errorCode, errorContainer) =>
                              {
                                DeltaWorldLinkHandler.FaildEntryMailSend(errorCode, errorContainer, ReturnTitle);
                              }
                            );
                        }),
                    new Common2ButtonPopup.Param(
                      ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), ReturnTitle
                      )
                  );
                  StopStart();
                  WebRequestManager.Instance.ClearRequests();
                  return;
                }
                ErrorHandling(errCode, container);
              });
        }
        else if(Delta.Core.Utility.AppConfig.AccountTokenCheck)
        {
          string accountToken =  SaveDataManager.GetString_Environment("AccountToken");
          string characterUuid =  SaveDataManager.GetString_Environment("CharacterUuid");

          string deviceUuidKey = string.Format("Delta_DeviceUUID_{0}", DeviceTypeManager.Instance.accountRegistrationMode);
          string deviceUuidValue =  SaveDataManager.GetString_Environment(deviceUuidKey);

          var request = LoginAccountTokenContainer.GetRequestData(
              Application.version, (int)DeviceTypeManager.Instance.RequestDevice, deviceUuidValue, characterUuid,
              UserInfoManager.Instance.UserInfo.DeviceInfo.GetData().location,
              accountToken);
          WebRequestManager.Instance.StartRequest("login_account_token",
              WebRequestManager.ReceiveType.Json,
              request,
              () =>
              {
                  var loginAccountTokenResponse = LoginAccountTokenContainer.GetResponse(WebRequestManager.Instance.JsonText);
                  LoginData loginData;
                  loginData = new LoginData()
                  {
                    characterUuid = loginAccountTokenResponse.__dat.characterUuid,
                    accountToken = loginAccountTokenResponse.__dat.accountToken,
                    characterId = loginAccountTokenResponse.__dat.characterId,
                    accessKey = loginAccountTokenResponse.__dat.accessKey,
                    accountMail = loginAccountTokenResponse.__dat.accountMail,
                    isMaintenanceAccount = loginAccountTokenResponse.__dat.isMaintenanceAccount,
                    nearDistance = loginAccountTokenResponse.__dat.nearDistance,
                    farDistance = loginAccountTokenResponse.__dat.farDistance,
                    originalAvatar = loginAccountTokenResponse.__dat.originalAvatar,
                    defaultAvatarSlotNo = loginAccountTokenResponse.__dat.defaultAvatarSlotNo,
                    defaultAvatarInfo = loginAccountTokenResponse.__dat.defaultAvatarInfo,
                    defaultRoom = loginAccountTokenResponse.__dat.defaultRoom
                  };

                  CompleteLogin(loginData);
                  isWait = false;
              },
              null
              );
        }
        else if(AppConfig.flowType == AppConfig.FlowType.Basic
                  && (DeviceTypeManager.Instance.accountRegistrationMode == DeviceTypeManager.AccountRegistrationMode.Auto
                      || DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Smartphone)
                   || AppConfig.IsJoinGuest
                   || AppConfig.AutoLoginEnabled)
        {
          var request = LoginContainer.GetRequestData(
                        deviceInfo.GetData().password,
                        deviceInfo.GetData().location);
          WebRequestManager.Instance.StartRequest("login",
              WebRequestManager.ReceiveType.Json,
              request,
              () =>
              {
                var login = LoginContainer.GetResponse(WebRequestManager.Instance.JsonText);
                if(login.__bas.result == "OK")
                {
                  CompleteLogin(login.__dat);
                  deviceInfo.SavePrefs();
                  dlSize = login.__dat.defaultRoom.binarySize;
                  dlCode = login.__dat.defaultRoom.binaryCode;
                  isWait = false;
                }
              }
              , ErrorHandling
              );
        }
        else
        {
           if(AppConfig.HHIDLoginEnabled && AppConfig.projectId == AppConfig.ProjectId.Life)
           {
             DeltaWorldLinkHandler.LoginHHID(
               () =>
               {
                 var loginPcResponse = LoginPcContainer.GetResponse();
                 var data = loginPcResponse.__dat;
                 if(data.isLoginPass)
                 {
                   LoginData loginData = new LoginData()
                   {
                     characterUuid = data.characterUuid,
                     accountToken = data.accountToken,
                     characterId = data.characterId,
                     accessKey = data.accessKey,
                     accountMail = data.accountMail,
                     isMaintenanceAccount = data.isMaintenanceAccount,
                     nearDistance = data.nearDistance,
                     farDistance = data.farDistance,
                     originalAvatar = data.originalAvatar,
                     defaultAvatarSlotNo = data.defaultAvatarSlotNo,
                     defaultAvatarInfo = data.defaultAvatarInfo,
                     defaultRoom = data.defaultRoom
                   };

                   if(AppConfig.flowType == AppConfig.FlowType.Basic)
                   {
                     dlSize = data.defaultRoom.binarySize;
                     dlCode = data.defaultRoom.binaryCode;
                   }
                   CompleteLogin(loginData);
                   isWait = false;
                   return;
                 }

                 DeltaWorldLinkHandler.SuccessMailSend(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_11_1"),
                     data.validateUrl,
                     ReturnTitle);

                 StopStart();
               },
               ErrorLoginPc
             );
           }
           else
           {
             DeltaWorldLinkHandler.LoginPc(
             () =>
             {
               var loginPcResponse = LoginPcContainer.GetResponse();
               var data = loginPcResponse.__dat;
               if(data.isLoginPass)
               {
                 LoginData loginData = new LoginData()
                 {
                   characterUuid = data.characterUuid,
                   accountToken = data.accountToken,
                   characterId = data.characterId,
                   accessKey = data.accessKey,
                   accountMail = data.accountMail,
                   isMaintenanceAccount = data.isMaintenanceAccount,
                   nearDistance = data.nearDistance,
                   farDistance = data.farDistance,
                   originalAvatar = data.originalAvatar,
                   defaultAvatarSlotNo = data.defaultAvatarSlotNo,
                   defaultAvatarInfo = data.defaultAvatarInfo,
                   defaultRoom = data.defaultRoom
                 };

                 if(AppConfig.flowType == AppConfig.FlowType.Basic)
                 {
                   dlSize = data.defaultRoom.binarySize;
                   dlCode = data.defaultRoom.binaryCode;
                 }
                 CompleteLogin(loginData);
                 isWait = false;
                 return;
               }

               DeltaWorldLinkHandler.SuccessMailSend(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_mainscene_11_1"),
                   data.validateUrl,
                   ReturnTitle);

               StopStart();
             }
           ,
           ErrorLoginPc
           );
           }
        }
      }

      do
      {
        yield return null;
      } while (isWait);

      //チケットストアバナー用情報の更新
      if (!UniversalDeepLinkManager.IsDefaultStart)
      {
        isWait = true;
        var request = TicketGuestContainer.GetRequestData();
        // Webから取得した値を再取得しないため、ビルド設定から取る
        request.AddField("event_code", AppConfig.EventCode);
        WebRequestManager.Instance.StartRequest("/ticket/guest",
          WebRequestManager.ReceiveType.Json,
          request,
           () =>
           {
             var response = TicketGuestContainer.GetResponse(WebRequestManager.Instance.JsonText);
             UserInfoManager.Instance.eventTicketInfo = response.__dat.eventTicketInfo;
             isWait = false;
           },
          (i, e) =>
          {
            Debug.LogError(e.errMsg);
            isWait = false;
          }
        );
      }

      IW_Bridge.Instance.Initialize();

      // Webから受け取ったイベントでワールドがダウンロード済みか確認する
      if ("" != dlCode)
      {
        var file = IW_Bridge.Instance.GetLoader().GetModelIDManager().GetFileName(dlCode);
        if ("" == file.fileName_)
        {
          // ログイン時にルームのサイズが変わっていた場合ローディングが変わるように
          downloadSizeCallback?.Invoke(dlSize);
        }
      }
    }

    private IEnumerator MyProfileApiCoroutine()
    {
      bool isWait = true;

      var request = MyProfileContainer.GetRequestData();
      WebRequestManager.Instance.StartRequest("my/profile",
          WebRequestManager.ReceiveType.Json,
          request,
          () => {
            var myProfile = MyProfileContainer.GetResponse(WebRequestManager.Instance.JsonText);
            // 念のため、成功時のみセットする
            if (myProfile.__bas.result == "OK")
            {
              UserInfoManager.Instance.SetMyProfileData(myProfile.__dat);
            }

            isWait = false;
          },
          ErrorHandling);

      do
      {
        yield return null;
      } while (isWait);

      UserInfoManager.Instance.GetBlockUserListData();
    }
	
	private IEnumerator MenuOptionLoadCoroutine()
	{
      yield return null;
	  //端末の設定を取得
	  AppConfig.Instance.RestoreEnvSetting();
      AppConfig.Instance.UpdateFrameRate(!RoomInfoManager.Instance.IsEnteredRoom);

      yield break;
    }

	
	
	private IEnumerator CheckDownloadCoroutine(System.Action<string> versionJsonCallback, System.Action<int> downloadSizeCallback)
    {
      string versionJson = "";
      int dlSize = 0;
      bool isWait = true;

      List<CheckDownloadContainer.AssetBundleVersionInfo> assetBundleVersionList = new List<CheckDownloadContainer.AssetBundleVersionInfo>();
      List<MasterVersionRecord> masterVersionList = new List<MasterVersionRecord>();

      var request = CheckDownloadContainer.GetRequestData(ApplicationLanguage.Instance.Language);
      WebRequestManager.Instance.StartRequest("check_download", WebRequestManager.ReceiveType.Json, request,
        () => {
          versionJson = WebRequestManager.Instance.JsonText;
          var checkdownload = CheckDownloadContainer.GetResponse(WebRequestManager.Instance.JsonText);

          foreach (var element in checkdownload.__dat.masterVersionList)
          {
            var masterVersion = new MasterVersionRecord();
            masterVersion.name = element.name;
            masterVersion.size = element.size;
            masterVersion.version = element.modified;

            masterVersionList.Add(masterVersion);
          }
          // assetbundleversion

          foreach (var element in checkdownload.__dat.assetBundleVersionList)
          {
            var assetElement = new CheckDownloadContainer.AssetBundleVersionInfo();
            assetElement.name = element.name;
            assetElement.version = element.version;
            assetElement.size = element.size;

            assetBundleVersionList.Add(assetElement);
          }

          isWait = false;
        },
        ErrorHandling);

      do
      {
        yield return null;
      } while (isWait);

      yield return StartCoroutine(
        MasterDataManager.Instance.DownloadCheck(masterVersionList.ToArray()));
      if(!AssetBundleManager.Instance.DownloadCheck(
        assetBundleVersionList.ToArray()))
      {
        StopStart();
        yield break;
      }

      dlSize += MasterDataManager.Instance.GetNeedUpdateVersionsSize();
      dlSize += AssetBundleManager.Instance.GetNeedUpdateVersionsSize();

      versionJsonCallback?.Invoke(versionJson);
      downloadSizeCallback?.Invoke(dlSize);
    }
	
    private IEnumerator AssetBundleCoroutine(System.Action success = null)
    {
      bool isWait = true;
      bool assetInitialized = false;

      yield return StartCoroutine(AssetBundleManager.Instance.Initialize(
                                    (succeed) => {
          if (succeed)
          {
            assetInitialized = true;
          }
        }));
      if(!assetInitialized)
      {
        ErrorPopup.CreateTypeAPI("text_system_error_mainscene_1", 0)
        .BackToTitleButtonSetting();
        Debug.Log("asset bundle initialize failed");
        StopStart();
        yield break;
      }
      isWait = true;
      {
        var assetBundleManager = AssetBundleManager.Instance;

        bool loadFromStreamingAssets = assetBundleManager.loadFromStreamingAssets;
        assetBundleManager.loadFromStreamingAssets = true;

        assetBundleManager.StartLoadAssetBundlePackage(
          "avatar_shaders/packages",
          (assets)=>{
            foreach(var p in assets)
            {
              if(p.Value is Shader)
              {
                ShaderCache.AddShader((Shader)p.Value);
              }
            }
            ShaderCache.WarmupShader();
            isWait = false;
          }, false, false);

        do
        {
          yield return null;
        } while (isWait);

        assetBundleManager.loadFromStreamingAssets = loadFromStreamingAssets;
      }
      success?.Invoke();

      OtherAvatarManager.Instance.instantiateKeepWaitingFPS = Delta.Avatar.Benchmark.BenchmarkAvatarLimit.Instance.averageFPS
                                                              / 4.0f;//平均値より悪くならないようにちょっと余裕を持たす
    }
    
    private IEnumerator AssetBundleDownloadCoroutine(System.Action onesSuccess = null)//AssetBundleだけをロードする為のもの
    {
      bool isWait = true;
      AssetBundleManager.Instance.StartLoadAssetBundles(
        () => {
          isWait = false;
        }, onesSuccess
        );

      do
      {
        yield return null;
      } while (isWait);
    }
	
	
	private IEnumerator MasterDataDownloadCoroutine(System.Action success = null)
    {
      MasterDataManager.Instance.Init(ApplicationLanguage.Instance.Language);
      yield return StartCoroutine(MasterDataManager.Instance.DownloadMasters());
      if(MasterDataManager.Instance.IsFailed)
      {
        ErrorPopup.CreateTypeAPI("データ読み込みに失敗しました", 0);
        StopStart();
        yield break;
      }

      success?.Invoke();
    }

    private IEnumerator MasterDataLoadLocalCoroutine(System.Action success = null)
    {
      MasterDataManager.Instance.Init(ApplicationLanguage.Instance.Language);

      yield return StartCoroutine(MasterDataManager.Instance.LoadFromLocal());
      if(MasterDataManager.Instance.IsFailed)
      {
        ErrorPopup.CreateTypeAPI("データ読み込みに失敗しました", 0);
        StopStart();
        yield break;
      }

      success?.Invoke();
    }


    private IEnumerator JoinRoomCoroutine()
    {
      bool isWait = true;

      if(string.IsNullOrEmpty(UserInfoManager.Instance.LoginWorldUuid))
      {
        if (DeviceTypeManager.Instance.tutorialWorld)
        {
          TutorialInitialize();
          isWait = false;
        }
        else
        {
          RoomManager.Join(
            UserInfoManager.Instance.UserInfo.DefaultInfo.DefaultRoomInfo,
            null, (obj) => { isWait = false; }, null, null, false
            );
        }
      }
      else
      {
        var request = RoomInfoContainer.GetRequestData(
                      UserInfoManager.Instance.LoginWorldUuid,
                      "");//ダイレクトリンク識別 Web版|エディター「公開ページ」から
        WebRequestManager.Instance.StartRequest("room/info",
            WebRequestManager.ReceiveType.Json,
            request,
            () =>
            {
              var eventData = UniversalDeepLinkManager.Instance.GetDirectLinkAllowEventData;
                RoomManager.Join(RoomInfoContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat.room, eventData.eventId + "",
                  (obj) => { isWait = false; }, null, null, false);

            },
            ErrorHandling);
        UserInfoManager.Instance.LoginWorldUuid = "";
      }

      do
      {
        yield return null;
      } while (isWait);
    }

    //デフォルトアバターの読み込み
    public IEnumerator LoadAvatarCoroutine()
    {
      bool isWait = true;
      ChangeDefaultAvatarAsync(() => { isWait = false; });
      do
      {
        yield return null;
      } while(isWait);
    }

    private IEnumerator DirectLinkAutoTransition()
    {
      if(UniversalDeepLinkManager.IsDefaultStart)
      {
        // デフォルトスタート：デフォルトアバター未作成なら作成画面を開く
        bool isEndCheckFirstStartupOfDefaultAvatar = false;
        yield return CheckFirstStartupOfDefaultAvatar(() => {
            LoadManager.Instance.SetLoadStateEnd();
            LoadManager.Instance.LoadEnd();
            isEndCheckFirstStartupOfDefaultAvatar = true;
          });
        while(!isEndCheckFirstStartupOfDefaultAvatar)
        {
          yield return null;
        }
        yield break;
      }

      var eventData = UniversalDeepLinkManager.Instance.GetDirectLinkAllowEventData;

      var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

      //デフォルトスタートは起動後処理できないと思うのでアバター処理後に来てほしい
      if (!string.IsNullOrEmpty(eventData.avatarBinaryCode))
      {
        AvatarInfo info = new AvatarInfo();
        info.binaryCode = AppConfig.AvatarBinaryCode;
        UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = info;
        yield return StartCoroutine(LoadAvatarCoroutine());
      }

      while (!menuTicketInstance.isEndInitTicketList_)
      {
        yield return null;
      }

      // ログインワールドIDとアバターデータが取得出来ないので作らないと次に開いた時重複して作る
      if (string.IsNullOrEmpty(UserInfoManager.Instance.LoginWorldUuid) && string.IsNullOrEmpty(eventData.avatarBinaryCode))
      {
        // ワールド直通：デフォルトスタート
        var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
        menuTicketInstance.OnClickNodeTicket((int)t.id, t);
      }
      else if (!string.IsNullOrEmpty(eventData.avatarBinaryCode)
          && string.IsNullOrEmpty(UserInfoManager.Instance.LoginWorldUuid))
      {
        // 標準アバターが適応された場合：デフォルトスタート
        var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
        menuTicketInstance.OnClickNodeTicket((int)t.id, t);
      }
      else if (!string.IsNullOrEmpty(eventData.avatarBinaryCode))
      {
        // 標準アバター＋エリアダイレクト：ルーム情報を確認して入室
        bool isWait = true;

        var request = RoomInfoContainer.GetRequestData(
                      UserInfoManager.Instance.LoginWorldUuid,
                      "");
        WebRequestManager.Instance.StartRequest("room/info",
            WebRequestManager.ReceiveType.Json,
            request,
            () =>
            {
              var response = RoomInfoContainer.GetResponse(WebRequestManager.Instance.JsonText);
              var roomInfo = response.__dat.room;
              string eventId = response.__dat.room.eventId.ToString();
              foreach (var areaInfo in UserInfoManager.Instance.eventTicketInfo.eventAreaInfos)
              {
                if (areaInfo.roomUuid == response.__dat.room.roomUuid)
                {
                  RoomInfoManager.Instance._nowEventAreaInfo = areaInfo;
                  break;
                }
              }

              if (roomInfo.needPassword)
              {
                isWait = false;
                var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
                menuTicketInstance.OnClickNodeTicket((int)t.id, t);

                var popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true);
                popupPassword.Initialize(
                  ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
                  ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
                  new PopupCommonInput.Param(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                      ParallelAreaCheck();
                      RoomManager.Join(roomInfo, eventId, (obj) => { isWait = false; }, popupPassword.GetInputString(), null, true);
                    }),
                  new PopupCommonInput.Param(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null));
                return;
              }

              ParallelAreaCheck();
              RoomManager.Join(roomInfo, eventId, (obj) => { isWait = false; }, null, null, false);
            },
            ErrorHandling);

        while (isWait)
        {
          yield return null;
        }
      }
      else
      {
        //エリアダイレクト
        var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
        menuTicketInstance.OnClickNodeTicket((int)t.id, t);

        while (!menuTicketInstance.isEndInitAreaList_)
        {
          yield return null;
        }

        var n = menuTicketInstance.areaContentInfo.gridScroll.GetTargetNodeAreaGridScrollData(eventData.roomUuid);
        menuTicketInstance.OnClickNodeArea((int)n.id, n);

        menuTicketInstance.areaDetailIns.GoWorld();

      }

      LoadManager.Instance.SetLoadStateEnd();
      LoadManager.Instance.LoadEnd();
    }

    public IEnumerator ReDirectLinkAutoTransition()
    {
      if (UniversalDeepLinkManager.IsDefaultStart)
      {
        yield break;
      }

      // チケット情報を再取得
      bool isWaitAddTicket = true;

      var ticketRequest = TicketGuestContainer.GetRequestData();
      ticketRequest.AddField("event_code", AppConfig.EventCode);
      WebRequestManager.Instance.StartRequest("/ticket/guest",
        WebRequestManager.ReceiveType.Json,
          ticketRequest,
          () =>
          {
            var response = TicketGuestContainer.GetResponse(WebRequestManager.Instance.JsonText);
            UserInfoManager.Instance.eventTicketInfo = response.__dat.eventTicketInfo;
            isWaitAddTicket = false;
          },
          (i, e) =>
          {
            Debug.LogError(e.errMsg);
            isWaitAddTicket = false;
          }
      );

      while (isWaitAddTicket)
      {
        yield return null;
      }

      BackToTicketMenu();
      yield return null;

      var eventData = UniversalDeepLinkManager.Instance.GetDirectLinkAllowEventData;

      //デフォルトスタートは起動後処理できないと思うのでアバター処理後に来てほしい
      if (!string.IsNullOrEmpty(eventData.avatarBinaryCode))
      {
        AvatarInfo info = new AvatarInfo();
        info.binaryCode = AppConfig.AvatarBinaryCode;
        UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = info;
      }
      yield return StartCoroutine(LoadAvatarCoroutine());

      // ログインワールドIDとアバターデータが取得出来ないので作らないと次に開いた時重複して作る
      if (string.IsNullOrEmpty(UserInfoManager.Instance.LoginWorldUuid) && string.IsNullOrEmpty(eventData.avatarBinaryCode)
          || string.IsNullOrEmpty(UserInfoManager.Instance.LoginWorldUuid) && !string.IsNullOrEmpty(eventData.avatarBinaryCode))
      {
        // ワールド直通・標準アバターが適応された場合：デフォルトスタート
        MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket);
        var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

        while(!menuTicketInstance.isEndInitTicketList_)
        {
          yield return null;
        }

        var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
        menuTicketInstance.OnClickNodeTicket((int)t.id, t);
      }
      else if (string.IsNullOrEmpty(eventData.avatarBinaryCode))
      {
        //エリアダイレクト
        MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket);
        var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

        while(!menuTicketInstance.isEndInitTicketList_)
        {
          yield return null;
        }

        var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
        menuTicketInstance.OnClickNodeTicket((int)t.id, t);

        while(!menuTicketInstance.isEndInitAreaList_)
        {
          yield return null;
        }

        var n = menuTicketInstance.areaContentInfo.gridScroll.GetTargetNodeAreaGridScrollData(eventData.roomUuid);
        menuTicketInstance.OnClickNodeArea((int)n.id, n);

        menuTicketInstance.areaDetailIns.GoWorld();
      }
      else
      {
        // 標準アバター＋エリアダイレクト：ルーム情報を確認して入室
        MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket);
        yield return null;

        var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;
        bool isWait = true;

        var request = RoomInfoContainer.GetRequestData(
                      UserInfoManager.Instance.LoginWorldUuid,
                      "");
        WebRequestManager.Instance.StartRequest("room/info",
            WebRequestManager.ReceiveType.Json,
            request,
            () =>
            {
              var response = RoomInfoContainer.GetResponse(WebRequestManager.Instance.JsonText);
              var roomInfo = response.__dat.room;
              string eventId = response.__dat.room.eventId.ToString();
              foreach (var areaInfo in UserInfoManager.Instance.eventTicketInfo.eventAreaInfos)
              {
                if (areaInfo.roomUuid == response.__dat.room.roomUuid)
                {
                  RoomInfoManager.Instance._nowEventAreaInfo = areaInfo;
                  break;
                }
              }

              if (roomInfo.needPassword)
              {
                isWait = false;
                var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(eventData.eventId);
                menuTicketInstance.OnClickNodeTicket((int)t.id, t);

                var popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true);
                popupPassword.Initialize(
                  ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
                  ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
                  new PopupCommonInput.Param(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                      ParallelAreaCheck();
                      RoomManager.Join(roomInfo, eventId, (obj) => { isWait = false; }, popupPassword.GetInputString(), null, true);
                    }),
                  new PopupCommonInput.Param(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null));
                return;
              }

              ParallelAreaCheck();
              RoomManager.Join(roomInfo, eventId, (obj) => { isWait = false; }, null, null, true);
            },
            ErrorHandling);

        while (isWait)
        {
          yield return null;
        }
      }
    }

    public IEnumerator TicketCodeAutoTransition(LinkTicketCodeContainer.LinkTicketCodeResponse response)
    {
      LinkTicketCodeContainer.EventTicketInfoData data = response.__dat;

      // ワールド表示中だと選択ページにWebの値が反映されないため、タイトルを表示する
      BackToTicketMenu();

      yield return null;

      if (!string.IsNullOrEmpty(data.loginAvatarBinaryCode))
      {
        AvatarInfo info = new AvatarInfo();
        info.binaryCode = data.loginAvatarBinaryCode;
        UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo = info;
      }

      yield return StartCoroutine(LoadAvatarCoroutine());

      if (string.IsNullOrEmpty(data.loginRoomUuid) && string.IsNullOrEmpty(data.loginAvatarBinaryCode)
          || string.IsNullOrEmpty(data.loginRoomUuid) && !string.IsNullOrEmpty(data.loginAvatarBinaryCode)
          )
      {
        // ワールド直通：デフォルトスタート
        MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket);
        var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

        while (!menuTicketInstance.isEndInitTicketList_)
        {
          yield return null;
        }

        var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(data.eventTicketInfo.eventId);
        menuTicketInstance.OnClickNodeTicket((int)t.id, t);
      }
      else if (string.IsNullOrEmpty(data.loginAvatarBinaryCode))
      {
        //エリアダイレクト
        MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket);
        var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;

        while (!menuTicketInstance.isEndInitTicketList_)
        {
          yield return null;
        }

        {
          var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(data.eventTicketInfo.eventId);
          menuTicketInstance.OnClickNodeTicket((int)t.id, t);
        }

        // エリア情報ページ遷移
        {
          while (!menuTicketInstance.isEndInitAreaList_)
          {
            yield return null;
          }

          var first = menuTicketInstance.areaContentInfo.gridScroll.GetTargetNodeAreaGridScrollData(data.loginRoomUuid);
          menuTicketInstance.OnClickNodeArea((int)first.id, first);

          menuTicketInstance.areaDetailIns.GoWorld();
        }
      }
      else
      {
        // 標準アバター＋エリアダイレクト：ログインワールドIDのinfoを確認して入室
        MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket);
        yield return null;

        var menuTicketInstance = MainMenu.Instance.GameMenu.menuTicketIns;
        bool isWait = true;

        var request = RoomInfoContainer.GetRequestData(
                      data.loginRoomUuid,
                      "");
        WebRequestManager.Instance.StartRequest("room/info",
            WebRequestManager.ReceiveType.Json,
            request,
            () =>
            {
              var roomInfoResponse = RoomInfoContainer.GetResponse(WebRequestManager.Instance.JsonText);
              var roomInfo = roomInfoResponse.__dat.room;
              string eventId = roomInfoResponse.__dat.room.eventId.ToString();
              foreach (var areaInfo in data.eventTicketInfo.eventAreaInfos)
              {
                if (areaInfo.roomUuid == roomInfoResponse.__dat.room.roomUuid)
                {
                  RoomInfoManager.Instance._nowEventAreaInfo = areaInfo;
                  break;
                }
              }

              if (roomInfo.needPassword)
              {
                isWait = false;
                var t = menuTicketInstance.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(data.eventTicketInfo.eventId);
                menuTicketInstance.OnClickNodeTicket((int)t.id, t);

                var popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true);
                popupPassword.Initialize(
                  ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_1"),
                  ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_areadetail_1_2"),
                  new PopupCommonInput.Param(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                    {
                      RoomManager.Join(roomInfo, eventId, (obj) => { isWait = false; }, popupPassword.GetInputString(), null, true);
                    }),
                  new PopupCommonInput.Param(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null));
                return;
              }

              RoomManager.Join(roomInfo, eventId, (obj) => { isWait = false; }, null, null, true);
            },
            ErrorHandling);

        while (isWait)
        {
          yield return null;
        }
      }
    }

    private void StopStart()
    {
      StopAllCoroutines();
      LoadManager.Instance.LoadEnd();
    }

	private void ReturnTitle()
	{
      SceneManager.Instance.ChangeStartScene();
    }
    
	private void ErrorHandling(int errCode, ErrorContainer container)
    {
      StopCoroutine(Start());
      WebRequestManager.DefaultFailureHandling(errCode, container);
    }
    
    public void UpdateUserBaseInfoDisplay(string uuid = null)
    {
      OtherAvatarManager.Instance.UpdateUserBaseInfoDisplay(uuid);

      if(MainMenu.Instance.SimpleOtherPlayerController != null)
      {
        MainMenu.Instance.SimpleOtherPlayerController.UpdateUserBaseInfoDisplay(uuid);
      }

      ProfilePopup profilePopupSelf = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile) as ProfilePopup;
      if (profilePopupSelf != null)
      {
        profilePopupSelf.userBaseInfoDisplayController.Update();
      }

      string profileUserPageUuid = System.IO.Path.GetFileNameWithoutExtension("Prefab/Menu/PopUp/Profile_user");
      ProfilePopup profileUserPopup = PopupManager.Instance.GetPage<ProfilePopup>(profileUserPageUuid);
      if (profileUserPopup != null)
      {
        profileUserPopup.userBaseInfoDisplayController.Update();
      }

      // eventFuncの重複してしまうので、UserUUIDだけ更新する
      UiRTDirectTextChatLog.Instance.UpdateUserUUID(uuid);

      // プライベートエリア
      var privateAreaPage = PopupManager.Instance.GetPage<PopupAreaMember>("AreaMember");
      if (privateAreaPage != null)
      {
        privateAreaPage.UpdateUserBaseInfoDisplay(uuid);
      }

      PrivateTextChatManager.Instance.UpdateUserBaseInfoDisplay(uuid);
    }

     public void DeleteLog(string msg_uuid)
     {
      // UIが表示中だと、logログに追加するため

      // パイルアップエリアのタブ内の公開テキストを更新
      var night = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.Area);
      if(night != null)
      {
        var pileupTabMenu = night.GetComponent<PileupTabMenu>();
        if(pileupTabMenu != null)
        {
          foreach( var i in pileupTabMenu.pileupTabs)
          {
            if (i.pileupTabFlag == PileupTabFlag.RTLog)
            {
              var uiRTLog = i.content.GetComponent<UiRTLog>();
              uiRTLog.DeleteSlotNode(msg_uuid);
             break;
            }
          }
        }
      }


      UiRTDirectTextChatLog.Instance.ReportSlotNode(msg_uuid);
    }

    public void BackToTicketMenu()
    {
      if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
      {
        MenuPurchaseHistory.instance.ClearItems();

        // vroidSDKの画像取得のRequestを止める
        VRoidSDK.VRoidLoader.ClearAllRequest();

        MoveManager.Instance.SetParentObject(null);

        MMVVServiceManager.Instance.Logout();

        PrivateVoiceChatManager.Instance.Clear();
        PrivateTextChatManager.Instance.Clear();
        NameCardTradeManager.Instance.Clear();

        if (AppConfig.projectId == AppConfig.ProjectId.Life)
        {
          CallIntercomManager.Instance.Clear();
        }

        FrontierNetworkManager.Instance.DisConnection();
        // 切断時にルーム情報をnullにしたいため
        RoomInfoManager.Instance.roomInfo = null;

        // 切断時にボイスが持っているプレイヤーのオブジェクトを削除
        NetworkPlayerManager.Instance.DeleteVcObj();

        UserInfoManager.Instance.ResetAvatarInfo();

        IW_Bridge.Instance.UnloadScene();

        MoveController.Instance.EnableControlStacker.Clear();


          // Web側でVRじゃない時３Dを有効にする希望が出たため、
          // 旧VRと３D判定の条件は１つにしない。
        if(DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR ||DeviceTypeManager.Instance.ui3D )
        {
          MoveController.Instance.EnableBridgeGimmickStacker.Clear();
        }

        MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Ticket);

#if VRCSDK_ON
        // エラーの原因になるため、MoveManager.Instance.SetParentObject(null);の後でキャンセル
        if (AppConfig.VRCEnabled)
        {
            VrcAvatarLoadManager.Instance.ClearLoadTask();
        }
#endif

        // ワールド内にいない状態でDistantSymbolManagerを閉じると、ログイン画面でフリーズする
        if (DistantSymbolManager.HasInstance)
        {
          var distantSymbolManager = DistantSymbolManager.Instance;
          distantSymbolManager.Destroy();
          Destroy(distantSymbolManager.gameObject);
        }

        if (PrivateSpeakAreaManager.HasInstance)
        {
          PrivateSpeakAreaManager.Instance.Destroy();
        }

        if (ToastMessageManager.HasInstance)
        {
          ToastMessageManager.Instance.Clear();
        }

        if (ShareContentsManager.HasInstance)
        {
          ShareContentsManager.Instance.Destroy();
        }

        if (DebugInformation2.HasInstance)
        {
          Destroy(DebugInformation2.Instance.gameObject);
        }

        // Web側でVRじゃない時３Dを有効にする希望が出たため、
        // 旧VRと３D判定の条件は１つにしない。
        if(DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR ||DeviceTypeManager.Instance.ui3D )
        {
          //ロビーではカメラモードになることがありえないので常に処理してしまう
          if (CommonMenu.Instance)
          {
            MainMenu.Instance.HUDClose();
          }

          switch (AppConfig.projectId)
          {
            case AppConfig.ProjectId.Delta:
            case AppConfig.ProjectId.Life:
            case AppConfig.ProjectId.Chemistry:
              CameraModeManager.getInstance?.ExitCameraMode(CameraUIManager.Instance.OnExitCameraMode);
              break;
            case AppConfig.ProjectId.Pike:
              CameraModeManager.getInstance?.ExitCameraMode(CaldatraCameraUIManager.Instance.OnExitCameraMode);
              break;
            default:
              break;
          }

          // 旧条件 VRじゃなかったら
          {
            // 待ってる間も操作できない
            if(CommonMenu.Instance)
            {
              CommonMenu.Instance.CanOpenAndCloseMenu = false;
            }
            if(PopupManager.Instance)
            {
              PopupManager.Instance.CanOpenAndCloseMenu = false;
            }
            MoveController.Instance.EnableControlStacker.Add("TicketMenuVR");

            // カメラの背景を無地に
            if (DeviceTypeManager.Instance.Camera_)
            {
              DeviceTypeManager.Instance.Camera_.clearFlags = CameraClearFlags.Color;
            }
          }
        }

        if (MainMenu.Instance.purchaseHistory != null)
        {
          MainMenu.Instance.purchaseHistory.ClearSelectItem();
        }

        // カメラモードの場合だけで良い
        CameraModeManager.Instance.ChangeToNormalCameraMode(true);

        AppConfig.Instance.UpdateFrameRate(true);
      }
    }

    public void BackToTitle()
    {
      if(SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
      {
        System.Action onExit = null;

        switch(AppConfig.projectId)
        {
          case AppConfig.ProjectId.Delta:
          case AppConfig.ProjectId.Life:
          case AppConfig.ProjectId.Chemistry:
            onExit = CameraUIManager.Instance.OnExitCameraMode;
            break;
          case AppConfig.ProjectId.Pike:
            onExit = CaldatraCameraUIManager.Instance.OnExitCameraMode;
            break;
          default:
            break;
        }
        
        // サムネイルのクローンキャラを削除 IWタグから一覧取得する場合のみ
        Network.Thumbnail.ThumbnailManager.Instance.ThumbnailManageClean();

        if (RoomInfoManager.Instance.IsEnteredRoom)
        {
          // ビデオ選択画面表示中ならその画面を メニューを閉じては行けないがタイトル遷移以外で使われていたとき開いていたら困る
          VideoSelector.ExitFullScreen();

          if (IW_Bridge.HasInstance)
          {
            IW_Bridge.Instance.BridgeGimmick.ExitViewMode();
          }
        }
        if(CameraModeManager.HasInstance)
        {
          CameraModeManager.Instance.ExitCameraMode(onExit);
        }
      }
      SceneManager.Instance.ChangeStartScene();

    }

    /// <summary>
    /// 起動した時にデフォルトアバターを自動で呼び出すボタン表示するページに遷移する
    /// </summary>
    public void AutoBackToType(AutoTransition.TransitionType type, System.Action action = null)
    {
      AutoTransition autoTransition = this.gameObject.GetComponent<AutoTransition>();

      if (autoTransition == null)
        autoTransition = this.gameObject.AddComponent<AutoTransition>();
      else
      {
        Destroy(this.gameObject.GetComponent<AutoTransition>());
        autoTransition = this.gameObject.AddComponent<AutoTransition>();
      }

      autoTransition.Setup(type, action);
    }

    private IEnumerator CheckFirstStartupOfDefaultAvatar(System.Action success)
    {
      if(!AppConfig.DefaultAvatarEnabled
          || AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life)
      {
        success?.Invoke();
        yield break;
      }

      yield return DefaultAvatarContainer.Load.RequestEnumerator(
        (loadSlots) =>
        {
          if(loadSlots == null || loadSlots.Length == 0)
          {
            if(MenuSingleton<DefaultAvatarMenu>.Instance)
            {
              MenuSingleton<DefaultAvatarMenu>.Instance.OpenAtFirstStart();
            }
          }
          success?.Invoke();
        }
        , null
      );
    }

    // CustomSchemeから起動するとき
    // 画像から起動で標準アバターと違う場合
    // CustomSchemeから起動してから置換えてデフォルトスタートするとき（デフォルトアバター操作したい）
    public void CheckDirectLinkDefaultAvatarCustomRequest(System.Action success, bool isAutoJoin = false)
    {
      StartCoroutine(CheckDirectLinkDefaultAvatarCustom(success, isAutoJoin));
    }

    private IEnumerator CheckDirectLinkDefaultAvatarCustom(System.Action success, bool isAutoJoin = false)
    {
      bool isSaveData = false;
      yield return DefaultAvatarContainer.Load.RequestEnumerator(
        (loadSlots) =>
        {
          if (loadSlots == null || loadSlots.Length == 0)
          {
            if (MenuSingleton<DefaultAvatarMenu>.Instance)
            {
              PopupManager.Instance.CloseAllPopup();
              MenuSingleton<DefaultAvatarMenu>.Instance.OpenAtFirstStart();
            }
            isSaveData = false;
          }
          else
          {
            if (MenuSingleton<DefaultAvatarMenu>.Instance)
            {
              MenuSingleton<DefaultAvatarMenu>.Instance.IsUpdateCompleteAvatar = true;
            }

            isSaveData = true;
          }
        }
        , null
      );

      while (!MenuSingleton<DefaultAvatarMenu>.Instance.IsUpdateCompleteAvatar)
      {
        yield return null;
      }

      if (isSaveData)
      {
        success?.Invoke();
      }
      else if (isAutoJoin)
      {
        //デフォルトアバターページから自動ワールド遷移の場合
        var t = MainMenu.Instance.GameMenu.menuTicketIns;
        t.areaDetailIns.GoWorld();
      }
    }

    private void AccountMailLinkCheck()
    {
      if (AppConfig.EasyLoginEnabled && AppConfig.AutoLoginEnabled)
      {
        WebRequestManager.Instance.StartRequest(
          "account/mail_link_check",
          WebRequestManager.ReceiveType.Json,
          AccountMailLinkCheckContainer.GetRequestData(),
          () =>
          {
            var response = AccountMailLinkCheckContainer.GetResponse(WebRequestManager.Instance.JsonText);
            if (response.__bas.result == "OK")
            {
              if (response.__dat.mailStatus == 2)
              {
                // アカウント保存の必要があるのでオートログインをオフにする
                AppConfig.AutoLoginEnabled = false;
                SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);
                SaveDataManager.Save_Environment();
              }
            }
          },
          ErrorHandling
          );
      }
    }

    private void ParallelAreaCheck()
    {
      if (RoomInfoManager.Instance._nowEventAreaInfo.isParallel != false)
      {
        RoomInfoManager.Instance.parallelAreaMoveFlag = true;
        if (UniversalDeepLinkManager.IsExistsKey("parallel"))
        {
          try
          {
            RoomInfoManager.Instance.nextParallelID = int.Parse(UniversalDeepLinkManager.GetParameter("parallel"));
          }
          catch (System.FormatException e)
          {
            Debug.LogError(e.Message);
          }
        }
      }
    }
  }
}
