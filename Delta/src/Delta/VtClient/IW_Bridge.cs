/*
 * Loads world scenes and avatars through the AsyncBundleLoader on the same object, then prepares
 * each loaded world for play. Initialize must run first: it sets up the loader with credentials
 * and VRM callbacks, adds the IW_BridgeGimmick helper and loads the client base animation
 * controllers. A world request goes to the loader, which calls WorldRequestDelegate_RemoveCamera.
 * That callback activates the scene, disables scene cameras and listeners, and registers every
 * gimmick with IW_BridgeGimmick. It then starts FinishInitializeWorldScene, which fetches
 * per-event gimmick content and ends the loading screen once the avatars exist. Avatar requests
 * are routed by CONFIG, and requests for other players are matched to their targets through ticket
 * ids kept in objLis.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Core.GameTime;
using Delta.Core.Test;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using Delta.VtClient.Gimmick;
using Delta.VtClient.Gimmick.Chair;
using Delta.VtClient.Gimmick.VideoPlayerAction;
using Delta.Vrc.VrcSdk;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Avatar;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.World;
using IwSdk.Component.RideOn;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using VRoidSDK;
using VRM;

namespace Delta.VtClient
{
/// <summary>
/// One instance reached through SingletonMonoBehaviour. The static ReplaceBaseAnimation overloads
/// read the animation controllers through IW_Bridge.Instance, so they depend on this instance
/// existing and on Initialize having loaded the controllers.
/// </summary>
public class IW_Bridge : SingletonMonoBehaviour<IW_Bridge>
{
    // ベースアニメーション差し替え用のオーバーライドコントローラー
    private AnimatorOverrideController maleAnimController_ = null;
    /// <summary>
    /// Loaded with its male counterpart in Initialize and never changed afterwards.
    /// ReplaceBaseAnimation picks one of the two by gender and puts an instantiated copy on each
    /// avatar, so the loaded asset itself is never edited.
    /// </summary>
    private AnimatorOverrideController femaleAnimController_ = null;
    /// <summary>
    /// Holds targets whose last RETURNOBJ request carried the invisible-avatar code. A later
    /// default-avatar request for the same target finds it here and clears the MunObjSync loading
    /// flag left on by that request. As a HashSet it lists each target at most once, however many
    /// invisible requests arrive for it.
    /// </summary>
    HashSet<GameObject> invisibleAvatarObjs = new HashSet<GameObject>();
    /// <summary>
    /// Selects who receives a requested avatar in RequestAvatarAsync. PLAYER makes it the local
    /// player's model, MENU serves the menu's avatar selection, and RETURNOBJ attaches it to
    /// another player's synced object passed as targetObj.
    /// </summary>
    public enum CONFIG
    {
        PLAYER = 0,
        MENU = 1,
        RETURNOBJ = 2,
    }

    /// <summary>
    /// A pending RETURNOBJ request: the target object and its ticket id. Because it is a struct,
    /// List.Remove compares entries by value, so the entry removed is the one that matches in both
    /// object and id.
    /// </summary>
    struct ReturnObj
    {
        public GameObject obj;
        public int id;
    }

    /// <summary>
    /// Last ticket handed out. Initialize resets it to 0, so after three RETURNOBJ requests the
    /// tickets are 1, 2 and 3. If the callback for ticket 2 arrives after RequestWorldAsync has
    /// cleared objLis, it finds no entry.
    /// </summary>
    private int returnObjId_ = 0;

    /// <summary>
    /// Ids start at 1 after Initialize, so -1 always means a request that is not tied to a pending
    /// target.
    /// </summary>
    int ReturnObjIdTicketing()
    {
        returnObjId_++;
        return returnObjId_;
    }

    /// <summary>
    /// Set by Initialize through AddComponent and null before then. Calling Initialize twice adds a
    /// second IW_BridgeGimmick, and this field then refers to the newer one.
    /// </summary>
    private IW_BridgeGimmick bridgeGimmick = null;
    /// <summary>
    /// 会ギミックシーンで使用するカメラ情報
    /// ・゛ゴミが残っていてプレイヤのカメラを無効にしてしまう問題対策
    /// </summary>
    private IW_SceneCameraBank worldCameraBank = null;
    private GameObject dummyModel_ = null;
    public IW_BridgeGimmick BridgeGimmick => bridgeGimmick;
    /// <summary>
    /// The bank is set to null at the start of every world callback and created again only when a
    /// scene whose name matches the bundle is found. Until then both this property and
    /// GetSelectedGimmickCamera return null.
    /// </summary>
    public IW_SceneCameraBank SceneCameraBank => worldCameraBank;

    /// <summary>
    /// The null-conditional returns null while no world has been set up, because the bank exists
    /// only after a successful world callback.
    /// </summary>
    public UnityEngine.Camera GetSelectedGimmickCamera()
    {
        return worldCameraBank?.GetSelectedCamera(true);
    }

    /// <summary>
    /// Returns null before Initialize has added the loader. The request methods look the loader up
    /// the same way on every call instead of keeping a reference to it.
    /// </summary>
    public AsyncBundleLoader GetLoader()
    {
        return gameObject.GetComponent<AsyncBundleLoader>();
    }

    /// <summary>
    /// Only world loads pass this flag to the loader; avatar loads always pass false.
    /// </summary>
    public bool WorldDownloadShowProgress { get; set; } = false;
    /// <summary>
    /// Name of the active world scene, taken from the bundle file name without its extension. An
    /// empty string means there is no scene for RequestWorldAsync or UnloadScene to unload.
    /// </summary>
    private string loadedName_ = "";
    /// <summary>
    /// Pending RETURNOBJ requests. An entry is added when a request starts and removed when its
    /// callback handles it, or when RequestWorldAsync clears the whole list. Callbacks find their
    /// target by matching the ticket id.
    /// </summary>
    private List<ReturnObj> objLis = new List<ReturnObj>();
    /// <summary>
    /// Set by RequestWorldAsync. The world callback runs it once with the scene roots and then sets
    /// it back to null. RequestLocalWorld leaves it alone, so a callback still pending from an
    /// earlier world request will also run for a local world.
    /// </summary>
    System.Action<GameObject[]> onWorldLoad = null;
    /// <summary>
    /// Filled by the gimmick_detail response handler in FinishInitializeWorldScene, and null until
    /// that response arrives.
    /// </summary>
    public EventWebFilteringInfo eventWebFilteringInfo;
    /// <summary>
    /// No method in this class clears these completion flags, and neither RequestWorldAsync nor
    /// RequestLocalWorld does so. After the first world has finished they stay true unless other
    /// code resets them.
    /// </summary>
    public bool EndReceivePDFInfo { get; set; } = false;
    public bool EndGimmickSetting { get; set; } = false;
    /// <summary>
    /// Only read in this class. FinishInitializeWorldScene waits, with no time limit, until some
    /// other code sets it to true.
    /// </summary>
    public bool isEndMonitorSearch { get; set; } = false;
    public bool isEndFirstTimeThumbnailOnOffCheck { get; set; } = false;
    public int dummyModelNum { get; set; } = 10;
    public float dummyModelRange { get; set; } = 5.0f;
    /// <summary>
    /// Set to the video selector coroutine that starts after a successful gimmick content response,
    /// so other code can check or stop it. It stays null when the response is not OK.
    /// </summary>
    public Coroutine videoSelectorInitCoroutine { get; set; } = null;
    /// <summary>
    /// Set in the last steps of FinishInitializeWorldScene, after the avatars exist and foot IK is
    /// turned on.
    /// </summary>
    public bool isEndFinishInitializeWorldScene { get; set; } = false;

    /// <summary>
    /// Copied from the login info by Initialize and passed to the loader. The world callback also
    /// hands CharacterUUID to SearchWorldUploadData.
    /// </summary>
    public string Token { get; set; }
    public string CharacterUUID { get; set; }

    //処理開始.まずは最初に呼び出す必要がある.
    public void Initialize()
    {
        // Initialize must run before any request; it sets up the loader, credentials and animation
        // sets that later calls rely on.
        returnObjId_ = 0;
        // An existing loader on this object is reused, so a second Initialize does not add another
        // loader. It does, however, call the loader's Initialize again.
        var comp = gameObject.GetComponent<AsyncBundleLoader>();
        if (comp == null)
        {
            comp = gameObject.AddComponent<AsyncBundleLoader>();
        }

        // The loader is initialized before its URL, credentials and VRM callbacks are set.
        comp.Initialize();
        comp.GetComponent<AsyncBundleLoader>().WebURL = WebRequestManager.URL;
        Token = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accountToken;
        CharacterUUID = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
        // Missing credentials only produce a log line. The values are still passed to the loader,
        // so later requests go out with whatever null or empty values were read.
        if (Token == null || Token == "" || CharacterUUID == null || CharacterUUID == "")
        {
            Debug.Log("-----------Unset Token !!------------");
        }

        comp.CharacterUUID = CharacterUUID;
        comp.AccountToken = Token;
        // Gives the loader two callbacks for VRM data: IsRawVRM to test bytes and LoadVRMTask to
        // hand them over.
        comp.SetVRMFunction(IsRawVRM, LoadVRMTask);
        bridgeGimmick = gameObject.AddComponent<IW_BridgeGimmick>();

        // The project id decides which base animation set avatars receive. For an id with no case
        // here, both controllers stay null and every ReplaceBaseAnimation call leaves the animator
        // unchanged.
        switch (AppConfig.projectId)
        {
            case AppConfig.ProjectId.Delta:
            case AppConfig.ProjectId.Life:
            case AppConfig.ProjectId.Chemistry:
                maleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/MaleOverrideControllerInClient");
                femaleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/FemaleOverrideControllerInClient");
                break;

            // Pike has its own pair of controllers. OriginalAvatarSetUp also chooses the gender
            // differently for Pike.
            case AppConfig.ProjectId.Pike:
                maleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/PikeMaleOverrideControllerInClient");
                femaleAnimController_ = Resources.Load<AnimatorOverrideController>("BaseAnimatorInClient/PikeFemaleOverrideControllerInClient");
                break;
        }

        // Renames the GameObject this component is attached to, which makes it easy to find in the
        // hierarchy.
        name = "IW_Bridge";
    }

    /// <summary>
    /// Polls the loader once per frame for failure text instead of being notified. When the loader
    /// has not been added yet, the method returns at once.
    /// </summary>
    void Update()
    {
        AsyncBundleLoader comp = gameObject.GetComponent<AsyncBundleLoader>();

        if (comp == null)
        {
            return;
        }

        // Any failure text from the loader is shown on screen for 120, and checked again every
        // frame.
        string msg = comp.GetFailString();
        if (msg != "")
        {
            DebugOutText.Instance.SetText(msg, 120);
            DebugOutText.Instance.SetDebugOutText(true);
        }
    }

    /// <summary>
    /// Starts a world download. The returned task completes when the loader's StartBundleLoadAsync
    /// completes. All scene setup happens in WorldRequestDelegate_RemoveCamera, which the loader
    /// calls with the result.
    /// </summary>
    public async Task RequestWorldAsync(
        string code,
        int binary_version = -1,
        System.Action<GameObject[]> callback = null)
    {
        // An empty code does nothing; a null code throws here.
        if (code.Length < 1)
        {
            return;
        }

        // The old world scene starts unloading without waiting, and the list of pending avatar
        // requests is cleared, so late avatar callbacks from the old world find no entry.
        if (loadedName_ != "")
        {
            StartCoroutine(UnloadScene(loadedName_));
            loadedName_ = "";
        }

        objLis.Clear();
        // UnloadUnusedAssets is started but not awaited. GC.Collect then frees managed objects
        // left from the old world before the new bundle starts loading.
        Resources.UnloadUnusedAssets();
        GC.Collect();

        // Stored before the load begins so the world callback can find it. A second world request
        // made before the first callback fires replaces it, and the first caller's callback never
        // runs.
        onWorldLoad = callback;
        await gameObject.GetComponent<AsyncBundleLoader>().StartBundleLoadAsync(
            code,
            CategoryId.World,
            WorldDownloadShowProgress,
            binary_version,
            WorldRequestDelegate_RemoveCamera);
    }

    // ローカルのファイルからシーンを開く
    public void RequestLocalWorld(string bundlePath)
    {
        // A null path throws at this check, while an empty path returns without doing anything.
        if (bundlePath.Length < 1)
        {
            return;
        }

        // The path is split into a file name and a directory with a trailing slash. For example,
        // /data/worlds/room.bundle gives room.bundle and /data/worlds/. The world callback later
        // looks for a scene named room.
        string fname = Path.GetFileName(bundlePath);
        string dname = Path.GetDirectoryName(bundlePath) + "/";

        // Unlike RequestWorldAsync, this neither unloads the current world nor clears pending
        // avatar requests, and it is not awaited.
        gameObject.GetComponent<AsyncBundleLoader>().StartLocalBundleLoad(
            fname,
            dname,
            CategoryId.World,
            0,
            WorldRequestDelegate_RemoveCamera);
    }

    /// <summary>
    /// Routes one avatar request according to config. With default avatars enabled and neither a
    /// code nor a license id, an avatar is built from default-avatar save data. Otherwise the local
    /// player may receive a VRoid or VRC avatar, the menu receives a bundle, and a RETURNOBJ target
    /// receives a ticket in objLis that the later callback uses to find it. The returned task
    /// completes when the one awaited loader call returns. VRoid and VRC loads are only started,
    /// not awaited.
    /// </summary>
    public async Task RequestAvatarAsync(
        ulong entityId,
        string code,
        int binary_version = -1,
        CONFIG config = CONFIG.PLAYER,
        GameObject targetObj = null,
        System.Action<GameObject> callback = null,
        string character_uuid = null,
        string downloadLicenseID = null,
        int personalityName = 0,
        MunObjSync munObj = null)
    {
        if (AppConfig.DefaultAvatarEnabled)
        {
            // Default avatars are used only when there is neither a bundle code nor a VRoid
            // license id; a set VRoid or VRC avatar still wins for the local player.
            if (string.IsNullOrEmpty(code) && string.IsNullOrEmpty(downloadLicenseID))
            {
                // In every config, RETURNOBJ included, an empty uuid falls back to the logged-in
                // character.
                if (string.IsNullOrEmpty(character_uuid))
                {
                    character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                }

                switch (config)
                {
                    case CONFIG.PLAYER:
                        // VRoid is checked before VRC, so a player who has both gets the VRoid
                        // avatar. The VRoid branch breaks out of the switch as soon as its load
                        // has started.
                        AvatarInfo vroidInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo;
                        if (vroidInfo != null)
                        {
                            SingletonMonoBehaviour<VRoidLoader>.Instance.StartLoad(vroidInfo.characterId, AvatarDelegate);
                            break;
                        }

                        AvatarInfo vrcInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo;
                        if (vrcInfo != null)
                        {
                            VrcAvatarInfo vrcAvatarInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.CreatedVrcAvatarInfo;
                            // A VRC avatar made in this client is loaded from its created info;
                            // otherwise it is loaded by its binary code.
                            if (vrcInfo.binaryCode == vrcAvatarInfo.RelationId)
                            {
                                SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance.StartLoad(vrcAvatarInfo, AvatarDelegate);
                            }
                            else
                            {
                                Debug.Log("Load Self Vrc Avatar with Relation Id.");
                                SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance.StartLoad(vrcInfo.binaryCode, AvatarDelegate);
                            }
                        }
                        else
                        {
                            // Reached only when the player has neither a VRoid nor a VRC avatar
                            // set.
                            DefaultAvatarDelegate(character_uuid, callback);
                        }

                        break;

                    case CONFIG.MENU:
                        // Without a callback, the menu loading flag is raised here.
                        // MenuDefaultAvatarDelegate lowers it after the avatar is built, and it
                        // also lowers it when a callback was given. If no save data matches the
                        // uuid, that step never runs and the flag stays raised.
                        if (callback == null)
                        {
                            LoadManager.SetSelectAvatarLoad(true);
                        }

                        MenuDefaultAvatarDelegate(character_uuid, callback);
                        break;

                    case CONFIG.RETURNOBJ:
                        // A missing or destroyed target ends the request before any ticket is
                        // issued, so no objLis entry is left behind.
                        if (!targetObj) return;
                        var returnObj = new ReturnObj();
                        returnObj.obj = targetObj;
                        returnObj.id = ReturnObjIdTicketing();
                        objLis.Add(returnObj);
                        // A target left loading by an invisible avatar has its loading flag
                        // cleared by its own next default-avatar request.
                        if (invisibleAvatarObjs.Remove(targetObj))
                        {
                            returnObj.obj.GetComponent<MunObjSync>().lodingAvatar = false;
                        }
                        // The ticket goes to ObjDefaultAvatarDelegate, which builds the avatar
                        // immediately and drops the entry. Unlike the bundle path further down, no
                        // loading flag is raised on this path.
                        ObjDefaultAvatarDelegate(character_uuid, returnObj.id);
                        break;
                }

                // Every default-avatar case returns here, so none of them falls through to the
                // bundle, VRoid or VRC loads below.
                return;
            }
        }

        // The context carries the entity id to the callback. AvatarDelegate uses it to recheck
        // pickups on the new model, and ObjAvatarDelegate uses it for both that recheck and the
        // ticket lookup.
        RequestContext requestContext = new RequestContext();
        requestContext.requestId_ = -1;
        requestContext.entityId_ = entityId;
        AsyncBundleLoader comp = gameObject.GetComponent<AsyncBundleLoader>();
        switch (config)
        {
            // Same order as the default path, VRoid first and then VRC. The fallback here loads
            // code as a bundle instead of building a default avatar, and only that bundle load is
            // awaited.
            case CONFIG.PLAYER:
                AvatarInfo vroidInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo;
                if (vroidInfo != null)
                {
                    SingletonMonoBehaviour<VRoidLoader>.Instance.StartLoad(vroidInfo.characterId, AvatarDelegate);
                }
                else
                {
                    AvatarInfo vrcInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo;
                    if (vrcInfo != null)
                    {
                        VrcAvatarInfo vrcAvatarInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.CreatedVrcAvatarInfo;
                        if (vrcInfo.binaryCode == vrcAvatarInfo.RelationId)
                        {
                            SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance.StartLoad(vrcAvatarInfo, AvatarDelegate);
                        }
                        else
                        {
                            Debug.Log("Load Self Vrc Avatar with Relation Id.");
                            SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance.StartLoad(vrcInfo.binaryCode, AvatarDelegate);
                        }
                    }
                    else
                    {
                        await comp.StartBundleLoadAsync(code, CategoryId.Avator, false, binary_version, AvatarDelegate, requestContext);
                    }
                }

                break;

            case CONFIG.MENU:
                if (callback == null)
                {
                    LoadManager.SetSelectAvatarLoad(true);
                }

                // The menu callback goes to the loader together with MenuAvatarDelegate.
                // MenuAvatarDelegate does not call it itself.
                await comp.StartBundleLoadAsync(code, CategoryId.Avator, false, binary_version, MenuAvatarDelegate, requestContext, callback);
                break;

            case CONFIG.RETURNOBJ:
                if (!targetObj) return;
                var returnObj = new ReturnObj();
                returnObj.obj = targetObj;
                returnObj.id = ReturnObjIdTicketing();
                objLis.Add(returnObj);
                // The ticket id travels in the request context, so the callback finds the right
                // target in the pending list.
                requestContext.requestId_ = returnObj.id;

                // The loading flag is raised on the object found by entity id, while the callbacks
                // clear it on targetObj's MunObjSync. If the lookup returns null, no flag is
                // raised.
                MunObjSync muf = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.GetSyncObject(entityId);
                if (muf != null)
                {
                    muf.lodingAvatar = true;
                }

                // VRoid needs both the feature flag and a license id, and when both are present
                // the license id wins over any code. Otherwise a code containing "vrcapp" goes to
                // the VRC loader, and anything else is treated as a bundle code. The personality
                // number is cast to the VRoid SDK enum unchanged.
                if (AppConfig.VRoidEnabled && !string.IsNullOrEmpty(downloadLicenseID))
                {
                    SingletonMonoBehaviour<VRoidLoader>.Instance.GetOtherVroidObjWithPriorityDelegate(downloadLicenseID, entityId, (Caldatra.VroidSdk.Api.DataModel.PersonalityName)personalityName, ObjAvatarDelegate, requestContext);
                }
                else if (!string.IsNullOrEmpty(code) && code.Contains("vrcapp"))
                {
                    SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance.StartLoad(code, ObjAvatarDelegate, requestContext);
                }
                else
                {
                    // This code means an invisible avatar: nothing is loaded and the pending entry
                    // is removed. The loading flag set above stays on, so no avatar is requested
                    // again, until the target's next default-avatar request clears it.
                    if (code == "avt_99999999-9999-9999-9999-999999999999")
                    {
                        invisibleAvatarObjs.Add(targetObj);
                        objLis.Remove(returnObj);
                        return;
                    }

                    // This is also where an empty code ends up when default avatars are disabled,
                    // or when a license id is set while VRoid is disabled.
                    await comp.StartBundleLoadAsync(code, CategoryId.Avator, false, binary_version, ObjAvatarDelegate, requestContext);
                }

                break;
        }
    }

    // アバターの取得　※この処理は何も行っていない
    public void MrRequestAvator(string code)
    {
        if (code.Length < 1)
        {
            return;
        }
        gameObject.GetComponent<AsyncBundleLoader>();
        RequestContext requestContext = new RequestContext();

        requestContext.requestId_ = -1;
    }



    /// <summary>
    /// Drops the current world without loading another. The name is cleared at once, so a second
    /// call finds it empty and does nothing.
    /// </summary>
    public void UnloadScene()
    {
        if (loadedName_ != "")
        {
            StartCoroutine(UnloadScene(loadedName_));
            loadedName_ = "";
        }
    }

    /// <summary>
    /// Runs as a coroutine so the caller does not wait for the asynchronous unload to finish.
    /// </summary>
    IEnumerator UnloadScene(string delScn)
    {
        yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(delScn);
    }

    ///<summary>
    /// アバターアセット
    ///</summary>
    bool AvatarDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, UnityEngine.Object obj, AsyncBundleCallbackContext context)
    {
        if (isSuccess && obj != null)
        {
            //アバター生成
            var avatar = (isInstantiated ? obj : UnityEngine.Object.Instantiate(obj)) as GameObject;
            // If obj is not a GameObject, the cast gives null and setup is skipped. The manager
            // calls below still run, with a null model.
            if (avatar != null)
            {
                OriginalAvatarSetUp(femaleMotion, avatar);
            }

            // 常にアップデートする
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetMyAvatarInfo(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo);
            SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(avatar);
            SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(avatar);
            if (context != null)
            {
                // A null context, as when a loader was given no RequestContext, skips the pickup
                // recheck. Any other context must be a RequestContext for this cast to succeed.
                var reqCtx = (RequestContext)context;
                IW_BridgeGimmick.instance.RecheckPickupOnLoadModel(reqCtx.entityId_, avatar);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Setup shared by loaded avatars: it builds the adjust nodes and swaps in the client base
    /// animation for the current project. A project id with no case here gets the adjust nodes
    /// only.
    /// </summary>
    public static void OriginalAvatarSetUp(bool femaleMotion, GameObject avatar)
    {
        IW_AvatarCustom.MakeAdjustNode(avatar, true);

        IW_AvatarParameter avatarParam = avatar.GetComponent<IW_AvatarParameter>();
        switch (AppConfig.projectId)
        {
            case AppConfig.ProjectId.Delta:
            case AppConfig.ProjectId.Life:
            case AppConfig.ProjectId.Chemistry:
                ReplaceBaseAnimation(avatar.GetComponent<Animator>(), avatarParam);
                break;

            case AppConfig.ProjectId.Pike:
                // For Pike, the avatar's own gender setting is used when it has one, or when no
                // license id is set; otherwise the gender comes from the VRoid personality.
                if (avatarParam != null
                    || VRoidLoader.Instance.downloadLicenseID == "")
                {
                    // アヴェター性別情報ギミックを設定してある場合
                    ReplaceBaseAnimation(avatar.GetComponent<Animator>(), avatarParam);
                }
                else
                {
                    // A null license id also reaches this branch, because null does not equal the
                    // empty string. The VRoid personality is then converted to a male or female
                    // motion type.
                    IW_AvatarParameter.MotionGenderType motionType =
                        VRoidInfo.ConvertPersonalityToCharacterType(VRoidLoader.Instance.personalityName);
                    ReplaceBaseAnimation(avatar.GetComponent<Animator>(), motionType);
                }

                break;
        }
    }

    /// <summary>
    /// Builds the local player's default avatar on a coroutine. The notifications and the caller's
    /// callback run only after the save data has arrived and the avatar has loaded, and they never
    /// run if no entry matches the uuid.
    /// </summary>
    void DefaultAvatarDelegate(string character_uuid, System.Action<GameObject> callback)
    {
        StartCoroutine(DefaultAvatarLoadCoroutine(null, (avatar) =>
        {
            // Unlike AvatarDelegate, this sends the character uuid to the network side instead of
            // avatar info and does not call OriginalAvatarSetUp. The motion set was already chosen
            // inside the coroutine from the gender in the save data.
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.NotifyMyDefaultAvatarChanged(character_uuid);
            SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(avatar);
            SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(avatar);
            callback?.Invoke(avatar);
        }, character_uuid));
    }

    /// <summary>
    /// Menu variant of the default-avatar build. It only lowers the menu loading flag and passes
    /// the object to the callback; the move and user managers are not given the model.
    /// </summary>
    void MenuDefaultAvatarDelegate(string character_uuid, System.Action<GameObject> callback)
    {
        StartCoroutine(DefaultAvatarLoadCoroutine(null, (avatar) =>
        {
            LoadManager.SetSelectAvatarLoad(false);
            callback?.Invoke(avatar);
        }, character_uuid));
    }

    /// <summary>
    /// Builds another player's default avatar immediately for the entry holding ticket id. It
    /// fetches no save data. Instead it stores the uuid on MunObjSync and gives OtherPlayer a new
    /// object carrying only DefaultAvatar and DefaultAvatarWrapper.
    /// </summary>
    void ObjDefaultAvatarDelegate(string character_uuid, int id)
    {
        // Removals are collected first and applied after the loop, so objLis is not changed while
        // it is being indexed.
        List<ReturnObj> removeList = new List<ReturnObj>();
        for (int i = 0; i < objLis.Count; i++)
        {
            if (objLis[i].id == id)
            {
                // Entries whose target was destroyed, or is not another player's character, are
                // removed without building an avatar.
                if (!!objLis[i].obj)
                {
                    MunObjSync munObj = objLis[i].obj.GetComponent<MunObjSync>();
                    if (munObj && munObj.EntityType == MunObjSync.ENTITY_TYPE.OtherPlayerCharacter)
                    {
                        munObj.CharacterID = character_uuid;
                        // OtherPlayer is added the first time it is needed, so a target without
                        // one still receives an avatar.
                        var comp = munObj.gameObject.GetComponent<OtherPlayer>();
                        if (!comp)
                        {
                            comp = munObj.gameObject.AddComponent<OtherPlayer>();
                        }

                        GameObject avatarObj = new GameObject("DefaultAvatar");
                        avatarObj.AddComponent<DefaultAvatar>();
                        avatarObj.AddComponent<DefaultAvatarWrapper>();

                        comp.AvatarObj = avatarObj;
                        comp.isVRM = false;
                        comp.isFemale = false;
                        comp.isDefaultAvatar = true;
                        // The false passed here is where ObjAvatarDelegate passes true for loaded
                        // models. Default avatars are also flagged as non-VRM and male just above.
                        comp.CreateAvatar(munObj.transform, false);

                        // The entry is added once here and again at the end of its block, since
                        // break ends the loop; Remove on the second copy finds nothing.
                        removeList.Add(objLis[i]);
                        munObj.UpdateFootPos();
                        break;
                    }
                }

                removeList.Add(objLis[i]);
            }
        }

        // Removal is by value. Since ReturnObj is a struct, the entry removed is the first one
        // equal in both object and id.
        foreach (ReturnObj obj in removeList)
        {
            objLis.Remove(obj);
        }
    }

    /// <summary>
    /// Builds a default avatar from server save data. It reuses avatarObj or creates a new object,
    /// adds DefaultAvatar and DefaultAvatarWrapper when they are missing, and requests the detail
    /// list for the uuid. It then waits for the reply, loads the avatar and sets its motion set
    /// before calling callback.
    /// </summary>
    public IEnumerator DefaultAvatarLoadCoroutine(GameObject avatarObj, System.Action<GameObject> callback, string target_character_uuid = null)
    {
        GameObject avatar = avatarObj;
        if (avatar == null)
        {
            avatar = new GameObject("DefaultAvatar");
        }

        // Only null falls back to the login uuid. An empty string is kept and sent as it is, and
        // then matches only entries whose uuid is also empty.
        if (target_character_uuid == null)
        {
            target_character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
        }

        // Components are added only when missing, so an avatar object that already has them can be
        // passed in without getting duplicates.
        if (avatar.GetComponent<DefaultAvatar>() == null)
        {
            avatar.AddComponent<DefaultAvatar>();
        }

        var defaultAvatarWrapper = avatar.GetComponent<DefaultAvatarWrapper>();
        if (defaultAvatarWrapper == null) defaultAvatarWrapper = avatar.AddComponent<DefaultAvatarWrapper>();

        // Both locals are written by the request callback. The coroutine polls the flag and reads
        // the data once it is set.
        var is_request_completed = false;
        DefaultAvatarContainer.Data defaultAvatarContainerData = null;

        // The callback may come back on a later frame; the loop below yields once a frame until it
        // does.
        DefaultAvatarContainer.Detail.Request(target_character_uuid, (responseData) =>
        {
            if (responseData != null)
            {
                foreach (var data in responseData)
                {
                    // The last entry that matches the character id wins; if none matches, the
                    // avatar object is destroyed and the callback never runs.
                    if (data != null && data.characterUuid == target_character_uuid)
                    {
                        defaultAvatarContainerData = data.defaultAvatar;
                    }
                }
            }
            else
            {
                Debug.Log("Not Found Default Avatar Save Data.");
            }

            is_request_completed = true;
        });

        // There is no time limit on this wait. If the request never calls back, the coroutine
        // keeps yielding.
        while (!is_request_completed)
        {
            yield return null;
        }

        if (defaultAvatarContainerData != null)
        {
            yield return defaultAvatarWrapper.LoadAvatar(defaultAvatarContainerData, avatar, () =>
            {
                defaultAvatarWrapper.ClearIntermediateTexture();
                // Default avatars pick their motion set from the gender stored in their save data.
                ReplaceBaseAnimation(avatar.GetComponentInChildren<Animator>(), defaultAvatarWrapper.GetGender() == DefaultAvatar.Gender.Female ? IW_AvatarParameter.MotionGenderType.GenderFemale : IW_AvatarParameter.MotionGenderType.GenderMale);
            });

            // Runs only after LoadAvatar has finished, so the callback receives a fully loaded
            // avatar with its motion set in place.
            callback?.Invoke(avatar);
        }
        else
        {
            // The object is destroyed even when the caller passed it in as avatarObj.
            UnityEngine.Object.Destroy(avatar);
        }
    }

    /// <summary>
    /// Loader callback for other players' avatars. On success it finds the objLis entries holding
    /// the context's ticket, gives the model to the target's OtherPlayer, clears the loading flag
    /// and drops those entries. On failure it drops the first matching entry. It returns isSuccess
    /// unchanged, even when no target took the model.
    /// </summary>
    bool ObjAvatarDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, UnityEngine.Object obj, AsyncBundleCallbackContext context)
    {
        if (isSuccess && obj != null)
        {
            // The context must be the RequestContext built in RequestAvatarAsync; a null context
            // makes reading the id below throw.
            RequestContext requestContext = (RequestContext)context;
            int id = requestContext.requestId_;
            // Becomes true only when a target actually took the model. It stays false when the
            // ticket is gone, for example after RequestWorldAsync has cleared objLis.
            bool disabled = false;
            List<ReturnObj> removeList = new List<ReturnObj>();
            for (int i = 0; i < objLis.Count; i++)
            {
                if (objLis[i].id == id)
                {
                    if (!!objLis[i].obj)
                    {
                        MunObjSync munObj = objLis[i].obj.GetComponent<MunObjSync>();
                        if (munObj && munObj.EntityType == MunObjSync.ENTITY_TYPE.OtherPlayerCharacter)
                        {
                            // The flag is cleared only on this path. A target that is not another
                            // player's character keeps the flag raised by RequestAvatarAsync.
                            munObj.lodingAvatar = false;
                            var comp = munObj.gameObject.GetComponent<OtherPlayer>();
                            if (!comp)
                            {
                                comp = munObj.gameObject.AddComponent<OtherPlayer>();
                            }

                            // On Pike, the earlier avatar object is destroyed first so a reload
                            // does not leave the old model behind.
                            if (AppConfig.projectId == AppConfig.ProjectId.Pike && comp.AvatarObj != null)
                            {
                                UnityEngine.Object.Destroy(comp.AvatarObj);
                                comp.AvatarObj = null;
                            }

                            // The loaded object now belongs to OtherPlayer; obj is cleared so the
                            // Pike clean-up below does not destroy it.
                            comp.AvatarObj = (GameObject)obj;
                            obj = null;
                            // isVRM is set from isInstantiated, so a model the loader already
                            // instantiated is marked as VRM.
                            comp.isVRM = isInstantiated;
                            comp.isFemale = femaleMotion;
                            comp.isDefaultAvatar = false;

                            if (isInstantiated)
                            {
                                // Instantiated models start inactive, and CreateAvatar receives
                                // them in that state.
                                comp.AvatarObj.SetActive(false);
                            }

                            // Receives true where ObjDefaultAvatarDelegate passes false. On the
                            // isInstantiated path the model reaches this call while inactive.
                            comp.CreateAvatar(munObj.transform, true);

                            removeList.Add(objLis[i]);
                            disabled = true;
                            // The recheck receives comp.munObjavatarObj rather than the raw loaded
                            // object.
                            IW_BridgeGimmick.instance.RecheckPickupOnLoadModel(requestContext.entityId_, comp.munObjavatarObj);

                            munObj.UpdateFootPos();
                            break;
                        }
                    }

                    // Matching entries whose target is destroyed, or is not another player's
                    // character, are removed here without receiving the model.
                    removeList.Add(objLis[i]);
                }
            }

            foreach (ReturnObj removeObj in removeList)
            {
                objLis.Remove(removeObj);
            }

            // A success whose ticket is gone, or whose target is no longer valid, logs an error.
            // On Pike the unused model is destroyed below.
            if (!disabled)
            {
                Debug.LogError("No registration in returnobj list. [assetName: " + assetName + "] ");
            }
        }
        else
        {
            // A failure whose ticket is already gone finds nothing, and the list stays unchanged.
            RequestContext requestContext = (RequestContext)context;
            int id = requestContext.requestId_;
            List<ReturnObj> removeList = new List<ReturnObj>();
            for (int i = 0; i < objLis.Count; i++)
            {
                if (objLis[i].id == id)
                {
                    removeList.Add(objLis[i]);
                    // On failure only the first matching entry is handled, and a valid target has
                    // its loading flag cleared so it is no longer waiting.
                    if (!objLis[i].obj)
                    {
                        break;
                    }

                    MunObjSync munObj = objLis[i].obj.GetComponent<MunObjSync>();
                    if (!munObj || munObj.EntityType != MunObjSync.ENTITY_TYPE.OtherPlayerCharacter)
                    {
                        break;
                    }

                    munObj.lodingAvatar = false;
                    break;
                }
            }

            foreach (ReturnObj removeObj in removeList)
            {
                objLis.Remove(removeObj);
            }
        }

        // Reached on success when no target took the model, and on failure when an object was
        // still returned. After a successful hand-over obj is null, so OtherPlayer's model is
        // never destroyed here.
        if (obj != null && AppConfig.projectId == AppConfig.ProjectId.Pike)
        {
            Debug.LogError("VRoidSDK.ModelLoaderBase.Destroy((GameObject)obj);");
            UnityEngine.Object.Destroy(obj);
        }

        // Only the loader's own success flag is reported. Whether a target took the model shows up
        // only in the error log above.
        return isSuccess;
    }

    /// <summary>
    /// Loader callback for menu avatars. The instantiated model gets only the base animation swap:
    /// no adjust nodes, and no manager is given it here.
    /// </summary>
    bool MenuAvatarDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, UnityEngine.Object obj, AsyncBundleCallbackContext context)
    {
        bool result = false;
        if (isSuccess && obj != null)
        {
            //アバター生成
            var avatar = (isInstantiated ? obj : UnityEngine.Object.Instantiate(obj)) as GameObject;
            if (avatar != null)
            {
                IW_AvatarParameter avatarParam = avatar.GetComponent<IW_AvatarParameter>();
                ReplaceBaseAnimation(avatar.GetComponent<Animator>(), avatarParam);
            }

            result = true;
        }

        // The menu loading flag is cleared whether the load worked or not.
        LoadManager.SetSelectAvatarLoad(false);
        return result;
    }

    /// <summary>
    /// Instantiates the asset only when the loader has not already done so, and keeps no reference
    /// to the result.
    /// </summary>
    void MyAvatarDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, UnityEngine.Object obj, AsyncBundleCallbackContext context)
    {
        var requestContext = (RequestContext)context;

        if (isSuccess && obj != null && !isInstantiated)
        {
            UnityEngine.Object.Instantiate(obj);
        }
    }

    /// <summary>
    /// Added by the world callback as a fade-in listener, so it runs after the loading screen fades
    /// in on a successful world load.
    /// </summary>
    void FinishedEvent()
    {
        // The listener removes itself, so it runs once for each world load.
        LoadManager.Instance.fadeinFinishedEvent.RemoveListener(FinishedEvent);

        // Ticket events whose period setting is 0 get their end date refreshed from the server;
        // the date changes only when the result is "OK".
        if (AppConfig.flowType == AppConfig.FlowType.Ticket && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.periodSetting == 0)
        {
            // 利用開始日が本日であるチケットの有効期限を調整するための処理
            BaseRequestData requestData = EventPublishDateContainer.GetRequestData(
            SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
            "event/publish_date",
            WebRequestManager.ReceiveType.Json,
            (WWWForm)requestData,
            () =>
            {
                // GetResponse parses the JSON text that WebRequestManager holds when this handler
                // runs.
                EventPublishDateResponse responseData = EventPublishDateContainer.GetResponse(
                SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                if (responseData.__bas.result == "OK")
                {
                    SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.endDate = responseData.__dat.endDate;
                }
            });
        }

        // The tutorial opens only outside cloud gaming, outside Pike, and while the per-character
        // read flag is still empty.
        if (!AppConfig.IsCloudGaming&& AppConfig.projectId != AppConfig.ProjectId.Pike && SaveDataManager.GetString_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "DeltaTutrialReadingCheck") == "")
        {
            var pop = (PopupTutrial)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/TutrialPopup", false);
            pop.Initialize(1, 13, 1, true);
        }
    }

    /// <summary>
    /// Age-limit popup, set in the world callback to run at fade-in start when the world has the
    /// NACHour flag and this character has no stored consent. Accepting calls the callback with
    /// true and then stores the consent per character, so the popup is not shown again.
    /// </summary>
    void FinishedEvent2(Action<bool> callback = null)
    {
        //NACアワー対応、年齢制限対応
        //NACアワーでない場合、開催時間のみ年齢制限(初回のみ)
        //NACアワーなら、中に入るまで年齢制限(初回のみ)
        var okAction = new Action(() =>
        {
            //年齢入力OK
            callback?.Invoke(true);
            //保存しておく
            SaveDataManager.SetBool_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "AgeLimitCheck", true);
        });

        // Cancel calls the callback with false, returns to the ticket menu and starts an
        // AgeLimitCancel transition. The stored consent is not touched, so the popup appears again
        // on the next entry.
        var noAction = new Action(() =>
        {
            //OFF
            callback?.Invoke(false);
            //チケットメニューに戻る
            SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();

            AutoTransition at = gameObject.GetComponent<AutoTransition>();
            if (at == null)
            {
                at = gameObject.AddComponent<AutoTransition>();
            }
            else
            {
                // Any earlier AutoTransition is replaced, so only one age-limit-cancel transition
                // is pending.
                Destroy(gameObject.GetComponent<AutoTransition>());
                at = gameObject.AddComponent<AutoTransition>();
            }
            at.Setup(AutoTransition.TransitionType.AgeLimitCancel);
        });

        // Opened with true as the second argument, while FinishedEvent opens its tutorial popup
        // with false.
        PopupAgeLimit popup = (PopupAgeLimit)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AgeLimitPopup", true);
        popup.Initialize(okAction, noAction);
    }

    /// <summary>
    /// Loader callback for a world bundle. It queues the fade-in handlers and the age-limit setup.
    /// On success it activates the matching scene, connects to the room, and walks every root to
    /// disable scene cameras and listeners and register gimmicks, triggers, videos, chairs and
    /// presents with IW_BridgeGimmick. An exception during that walk, like a failed load, ends
    /// loading with an error popup and returns false. On success, FinishInitializeWorldScene
    /// carries on the start-up.
    /// </summary>
    bool WorldRequestDelegate_RemoveCamera(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, UnityEngine.Object obj, AsyncBundleCallbackContext context)
    {
        // The fade-in listener is added before the success check; both failure paths remove it
        // again.
        LoadManager.Instance.fadeinFinishedEvent.AddListener(FinishedEvent);


        //NACアワー対応
        bool isNacHour = IwSdk.Component.Gimmick.World.IW_World.GetWorld().GetAttributeFlag(IW_WorldAttributeFlag.NACHour);
        //年齢制限対応(初回のみ)
        bool ageLimitDone = SaveDataManager.GetBool_UserData(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "AgeLimitCheck", false);
        //NACアワーか、年齢制限終えていないなら
        if (isNacHour == true && ageLimitDone == false)
        {
            //フェードイン後に年齢制限ポップアップ
            LoadManager.Instance.fadeinStartingEvent = FinishedEvent2;
        }
        //入室中は年齢制限ON
        RoomInfoManager.Instance.ageLimitRoomFlag = isNacHour;

        // The age-limit handler and room flag above are set before this check, so a failed load
        // still changes them. The fade-in start handler is assigned rather than added, so a
        // handler left by an earlier world stays in place when the condition is false.
        if (!isSuccess)
        {
            LoadManager.Instance.fadeinFinishedEvent.RemoveListener(FinishedEvent);
            LoadManager.Instance.LoadEnd();
            ErrorPopup.CreateTypeLocaliz("text_system_error_iwbridge_1", "ERROR").BackToTitleButtonSetting();
            PopupManager.Instance.SetMaskAlpha(1f);
            return false;
        }

        string assetNameBase = Path.GetFileNameWithoutExtension(assetName);
        GameObject[] roots = null;
        // Cleared before the scan, so a world with no matching scene has no bank. Any earlier bank
        // object is only dereferenced here.
        worldCameraBank = null;
        try
        {
            // Only the scene whose name matches the bundle file name without its extension becomes
            // active. If none matches, roots stays null and gimmick setup is skipped, but the
            // later setup calls still run.
            for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; ++i)
            {
                //　ギミックの取得
                UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
                if (scene.name == assetNameBase)
                {
                    UnityEngine.SceneManagement.SceneManager.SetActiveScene(scene);
                    loadedName_ = assetNameBase;
                    roots = scene.GetRootGameObjects();

                    // A new bank object is created for each world load that finds its scene.
                    GameObject bankObj = new GameObject("IW_SceneCameraBank");
                    worldCameraBank = bankObj.AddComponent<IW_SceneCameraBank>();

                    //入室はワールドシーンが読み込まれてしまったらでやるようにする
                    FrontierNetworkManager.Instance.Connection(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId.ToString(), 20);
                    // Only the first scene with a matching name is used. When none matches, no
                    // room connection is started here and roots stays null.
                    break;
                }
            }

            // Runs whether or not a scene matched.
            UserInfoManager.getInstance.UserAuthorityUpdate();

            //  FindObjectOfType は、ギミックを呼び出す順番が分かんないため、ここで準備する
            IW_BridgeGimmick.instance.RoomPresentGimmick = new List<IW_Present>();

            // All gimmick registration below requires a matched scene. The thumbnail, dynamic
            // object and ambient setup after this block runs in either case.
            if (roots != null)
            {
                // Reset to 0 so that a world without a readable build date does not keep the
                // previous world's timestamp.
                IW_BridgeGimmick.instance.worldBuildUnixTime_ = 0;
                // FindObjectOfType searches every loaded scene, not just these roots. If no
                // IW_WorldParameter exists, param is null and GetMakeDate throws, which leads to
                // the catch below.
                var param = FindObjectOfType<IW_WorldParameter>();
                if (IW_BridgeGimmick.instance != null)
                {
                    IW_BridgeGimmick.instance.worldParamter_ = param;
                    var platform = PlatformId.Generic;
                    // The platform is always EditorVRC; the Generic value above is overwritten at
                    // once.
                    platform = PlatformId.EditorVRC;
                    string makeDateStr = param.GetMakeDate(platform);
                    if (!string.IsNullOrEmpty(makeDateStr))
                    {
                        // The build date keeps only the text before the last "- ". If that marker
                        // is missing, LastIndexOf returns -1 and Substring throws, which the catch
                        // below turns into the error popup.
                        makeDateStr = makeDateStr.Substring(0, makeDateStr.LastIndexOf("- "));
                        DateTime dt;
                        if (DateTime.TryParse(makeDateStr, out dt))
                        {
                            IW_BridgeGimmick.instance.worldBuildUnixTime_ = GameTimeManager.GetUnixTimeByDataTime(dt);
                        }
                    }
                }

                // Looks up this user's upload data using the character uuid set in Initialize.
                IW_WorldBuffer.SearchWorldUploadData(
                    SingletonMonoBehaviour<IW_Bridge>.getInstance.CharacterUUID);


                // A PDF bank on the static root supplies the prebuilt PDF list. A world without
                // one skips this step.
                var setDateRoot = IW_BridgeGimmick.instance.FindStaticInWorld();
                if (setDateRoot != null
                    && setDateRoot.TryGetComponent<IW_PDFBank>(out var pdfBank))
                {
                    IW_BridgeGimmick.instance.MakeBuildedPDFList(pdfBank);
                }

                // Collected across all roots so each kind can be handled once after the scan. The
                // player camera's post-process layer is reset next, so only a MainCamera-tagged
                // root can copy its settings back.
                List<IW_GimmickBase> activeGimmickBase = new List<IW_GimmickBase>();
                List<IW_GimmickBase> inactiveGimmickBase = new List<IW_GimmickBase>();
                // まずカメラリセット
                ClearPostProcessLayer(SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera);

                // These four lists collect matches from every root and are handed to
                // IW_BridgeGimmick after the loop.
                List<IW_EntryAuthorityArea> entryAreaList = new List<IW_EntryAuthorityArea>();
                List<IW_VideoController> videoGimmicList = new List<IW_VideoController>();
                List<IW_RideOnTarget> rideOnTargetList = new List<IW_RideOnTarget>();
                List<IW_GimmickAction_AudioChange> audioChangeActionList = new List<IW_GimmickAction_AudioChange>();
                foreach (var root in roots)
                {
                    // Inactive cameras are included. The listener, canvas, video and entry-area
                    // searches skip inactive objects because they call GetComponentsInChildren
                    // without true.
                    Camera[] cams = root.GetComponentsInChildren<Camera>(true);
                    entryAreaList.AddRange(root.transform.GetComponentsInChildren<IW_EntryAuthorityArea>());
                    rideOnTargetList.AddRange(root.transform.GetComponentsInChildren<IW_RideOnTarget>());
                    foreach (var camera in cams)
                    {
                        Debug.Log("カメラ検出 " + camera.name);

                        // Cameras that render to the screen are disabled and kept in the bank so
                        // they cannot take over the player's view. Cameras with a render texture
                        // keep running for mirrors and monitors.
                        if (camera.targetTexture == null)
                        {
                            // Disabled cameras stay in the bank, and GetSelectedGimmickCamera can
                            // return them later.
                            camera.enabled = false;
                            if (worldCameraBank != null)
                            {
                                worldCameraBank.AddCamera(camera);
                            }
                        }

                        // Depth操作
                        if (camera.depth >= -1)
                        {
                            // Any depth of -1 or more is lowered to -2, so scene cameras sort
                            // below every camera at -1 or higher. For example, depth 0 becomes -2,
                            // while -5 stays -5.
                            camera.depth = -2;
                        }

                        // MainCamera の場合のみ
                        if (root.tag == "MainCamera")
                        {
                            // The tag is checked on the root, not on the camera. Every camera
                            // under a MainCamera-tagged root copies from the root's
                            // PostProcessLayer, and the last camera copied decides the volume
                            // trigger.
                            CopyPostProcessLayer(
                                SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera,
                                camera,
                                root.GetComponent<PostProcessLayer>());
                        }
                    }

                    // オーディオリスナー
                    AudioListener[] listener = root.GetComponentsInChildren<AudioListener>();
                    // Only active listeners are found, so an inactive listener that becomes active
                    // later is not disabled here.
                    foreach (var listen in listener)
                    {
                        Debug.Log("オーディオリスナー検出 " + listen.name);
                        // Scene audio listeners are disabled so they do not compete with the
                        // client's own listener.
                        listen.enabled = false;
                    }

                    //開始処理実行
                    IW_BridgeGimmick.instance.OnSetupExec(root);
                    //Canvasカメラを更新する
                    Canvas[] canvasies = root.GetComponentsInChildren<Canvas>();
                    // Canvases are found per root, and only active ones are included.
                    foreach (var canvas in canvasies)
                    {
                        // Only world-space canvases need an event camera; screen-space canvases
                        // are left alone.
                        if (canvas.renderMode == RenderMode.WorldSpace)
                        {
                            canvas.worldCamera = SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera;
                        }
                    }

                    //オーディオを更新する
                    IWAudioManager.Instance.LoadAudioSourcesInHierarchy(root);

                    //ビデオギミックを取得する
                    var videoObjs = root.GetComponentsInChildren<IW_VideoPlayer>();
                    // Each active IW_VideoPlayer gets an IW_VideoController if it lacks one. All
                    // of them are passed to IW_BridgeGimmick after the scan.
                    foreach (var video in videoObjs)
                    {
                        var vanim = video.GetComponent<IW_VideoController>();

                        if (vanim == null)
                            vanim = video.gameObject.AddComponent<IW_VideoController>();

                        // AddComponent can return null when a component cannot be added. This
                        // check keeps such players out of the list.
                        if (vanim != null)
                        {
                            vanim.SetVideoClip();
                            videoGimmicList.Add(vanim);
                        }
                    }

                    var setVelocityGimmicks = root.GetComponentsInChildren<IW_GimmickAction_SetVelocity>();
                    foreach (var gimSetVelocity in setVelocityGimmicks)
                    {
                        // Each receiver may have two children with fixed names, one for avatars
                        // leaving and one for avatars entering. Both receive the same velocity
                        // data, which is created once per receiver.
                        foreach (var recv in gimSetVelocity.GetReceiver())
                        {
                            if (recv == null)
                                continue;
                            // A receiver missing either child simply gets no collision component
                            // for that side.
                            Transform[] objs = new Transform[2];
                            //退出者用の構築
                            objs[0] = recv.transform.Find(IW_GimmickAction_SetVelocity.AVATAR_VELOCITY_COLLISION_EXIT);
                            //進入者用の構築
                            objs[1] = recv.transform.Find(IW_GimmickAction_SetVelocity.AVATAR_VELOCITY_COLLISION_ENTER);
                            var velData = gimSetVelocity.CreateVelocityData();
                            for (int i = 0; i < 2; ++i)
                            {
                                if (objs[i] == null)
                                    continue;
                                var velAC = objs[i].gameObject.AddComponent<IW_VelocityAvatarCollision>();
                                // Index 0 is the exit object, so only that object checks on exit.
                                velAC.OnExitcheck = i == 0;
                                velAC.ExitCheck = velData;
                                velAC.SyncActionObject = objs[i].parent.GetComponent<IW_GimmickSynchronize>();
                                velAC.HolderSync = objs[i].parent.GetComponent<IW_HolderSynchronize>();
                            }
                        }
                    }

                    //同期ギミックの再取得
                    Array.ForEach(root.GetComponentsInChildren<IW_GimmickSynchronize>(true), s => { s.CheckInList(); });

                    // Like the synchronizer re-listing above, this search includes inactive
                    // objects, so gimmicks that start disabled are still prepared.
                    IW_GimmickBase[] gimmicList = root.GetComponentsInChildren<IW_GimmickBase>(true);

                    // Active and inactive gimmicks are split here so that, after the world load
                    // callback, only active ones get CallOnEnable, while both get FirstCrawl.
                    foreach (IW_GimmickBase gimC in gimmicList)
                    {
                        if (gimC.gameObject.activeSelf)
                        {
                            activeGimmickBase.Add(gimC);
                        }
                        else
                        {
                            inactiveGimmickBase.Add(gimC);
                        }
                    }

                    //OnKeyUp用ギミック処理作成
                    var keys = root.GetComponentsInChildren<IW_GimmickTrigger_OnKeyUp>(true);
                    // Inactive triggers are registered as well, and the key dictionaries are not
                    // cleared between worlds here.
                    foreach (var key in keys)
                    {
                        // Each key maps to a list, so several gimmicks can share a key; triggers
                        // from all roots add to the same dictionaries.
                        if (!IW_BridgeGimmick.instance.keyupDic_.ContainsKey(key.key_))
                        {
                            IW_BridgeGimmick.instance.keyupDic_.Add(key.key_, new List<IW_GimmickBase>());
                        }

                        // The owning gimmick is added once per trigger. Two triggers on one
                        // gimmick with the same key add that gimmick twice.
                        IW_BridgeGimmick.instance.keyupDic_[key.key_].Add(key.GetBelongGimmick());
                    }

                    //OnKeyDown用ギミック処理作成
                    var keysDowns = root.GetComponentsInChildren<IW_GimmickTrigger_OnKeyDown>(true);
                    // Same rule as key-up: one list per key, shared across all roots.
                    foreach (var key in keysDowns)
                    {
                        if (!IW_BridgeGimmick.instance.keyDownDic_.ContainsKey(key.key_))
                        {
                            IW_BridgeGimmick.instance.keyDownDic_.Add(key.key_, new List<IW_GimmickBase>());
                        }

                        IW_BridgeGimmick.instance.keyDownDic_[key.key_].Add(key.GetBelongGimmick());
                    }

                    //OnSchedule用ギミック情報集め
                    var schedules = root.GetComponentsInChildren<IW_GimmickTrigger_OnSchedule>(true);
                    // Schedule triggers are registered and marked ready in a single step,
                    // including those on inactive objects.
                    foreach (var sch in schedules)
                    {
                        IW_BridgeGimmick.instance.scheduleTriggers_.Add(sch);
                        sch.IsReady = true;
                    }

                    //OnValue用ギミック
                    var values = root.GetComponentsInChildren<IW_GimmickTrigger_OnValue>(true);
                    // Value triggers, inactive ones included, are only collected here; nothing
                    // else is set up for them.
                    foreach (var val in values)
                    {
                        IW_BridgeGimmick.instance.valueTriggers_.Add(val);
                    }

                    IW_StreamingOBS[] streamingOBS = root.GetComponentsInChildren<IW_StreamingOBS>();

                    // Only active streaming components are found.
                    foreach (var obs in streamingOBS)
                    {
                        // Objects that already have a UMP controller are skipped, so running setup
                        // again adds no second controller.
                        if (obs != null && obs.gameObject.GetComponent<IW_VideoControllerUMP>() == null)
                        {
                            var UMPController = obs.gameObject.AddComponent<IW_VideoControllerUMP>();
                            obs.ControllerOBS = UMPController.SetupOBStoControllerUMP(obs, obs.GetComponent<IW_BridgeGimmickUI>());
                        }
                    }

                    //OnTimer用ギミック再セットアップ
                    var comps = root.GetComponentsInChildren<IW_GimmickTrigger_OnTimer>(true);
                    // Timers on active objects are left alone here and set themselves up.
                    foreach (var c in comps)
                    {
                        // Timers on inactive objects never run their own start-up, so their
                        // synchronizers are set up here by hand.
                        if (!c.gameObject.activeInHierarchy)
                        {
                            var syncs = c.GetComponentsInParent<IW_GimmickSynchronize>(true);
                            foreach (var sync in syncs)
                            {
                                if (sync != null)
                                {
                                    sync.SetupSynchronize();
                                }
                            }

                            // Called once per inactive timer, after its synchronizers have been
                            // set up.
                            c.SetHoldrUpdate();
                        }
                    }
                    // VTM    AudioChange の所得
                    var audios = root.GetComponentsInChildren<IW_GimmickAction_AudioChange>(true);
                    // Collected across roots and handed to IW_BridgeGimmick after the loop.
                    audioChangeActionList.AddRange(audios);

                    // PDFの初期化処理
                    var pdfs = root.GetComponentsInChildren<IW_PDFDisplay>(true);

                    // Every PDF display, inactive ones included, stores its starting state.
                    foreach (var pdf in pdfs)
                    {
                        if (pdf != null)
                        {
                            pdf.StoreInitialize();
                        }
                    }

                    //IW_Mirror へ、メインカメラ情報を渡しておく。
                    var mirrors = root.GetComponentsInChildren<IW_Mirror>(true);
                    // Mirrors receive a delegate rather than a camera, so each call reads the
                    // current target camera.
                    foreach (var mirror in mirrors)
                    {
                        if (mirror != null)
                        {
                            mirror.MainCameraGetter = PassMainCamera;
                        }
                    }

                    // Presents are gathered in root order and then child order, inactive ones
                    // included. The id loop below numbers them in that order.
                    IW_BridgeGimmick.instance.RoomPresentGimmick.AddRange(root.GetComponentsInChildren<IW_Present>(true));

                    // 音楽座席取得関連
                    var chairActions = root.GetComponentsInChildren<IW_GimmickActionCluster>(true);
                    // Only clusters whose action type is SetChair are changed; all others are
                    // skipped.
                    foreach (var action in chairActions)
                    {
                        if (action.GetActionType() != IW_GimmickActionType.SetChair)
                        {
                            continue;
                        }

                        // Chair actions are marked as not needing a holder, and every receiver
                        // that has an IW_Chair is added to the local chair list.
                        action.NeedHolder = false;

                        foreach (var item in action.GetReceiver())
                        {
                            // A null receiver yields null through the null-conditional and is
                            // skipped.
                            var chair = item?.GetComponent<IW_Chair>();
                            if (chair != null)
                            {
                                LocalChairManager.Instance.AddChairList(chair);
                            }
                        }
                    }
                }

                // 動画ギミック追加 これはスレッドが入っているので個別に処理をしておく
                IW_BridgeGimmick.instance.SetWorldVideoGimmickList(videoGimmicList);

                //入室エリアギミックの取得
                IW_BridgeGimmick.instance.SetAuthorityArea(entryAreaList);
                //搭乗中はDialで移動する障害物回避の為に設定
                IW_BridgeGimmick.instance.RideOnTargetList = rideOnTargetList;
                //環境音ギミックの取得
                IW_BridgeGimmick.instance.AudioChangeActionList = audioChangeActionList;

                //ボタンにBoxColliderが無いかチェック
                StartCoroutine(CheckAddBoxCollider(roots));

                for (int i = 0; i < IW_BridgeGimmick.instance.RoomPresentGimmick.Count; ++i)
                {
                    // Present ids are numbered from 1 in scan order, so every client that loads
                    // the same world gets the same ids.
                    IW_BridgeGimmick.instance.RoomPresentGimmick[i].PresentGimmickId = (uint)(i + 1);
                }

                // Inside this block roots is set only together with a new bank, so the bank's
                // GameObject is always passed here.
                IW_BridgeGimmick.instance.CameraBank = worldCameraBank != null ? worldCameraBank.gameObject : null;
                //交代前にワールドロードイベント呼び出し
                if (onWorldLoad != null)
                {
                    // The callback receives the roots before any gimmick's FirstCrawl or
                    // CallOnEnable runs, so it sees gimmicks in their loaded state.
                    onWorldLoad(roots);
                    onWorldLoad = null;
                }

                //単発OnEnable関数　元は IW_GimmickBase 内部でやっていたが、初回アクティベートによるバグが潜んでいるのでやめて、ここで着火
                foreach (var comp in activeGimmickBase)
                {
                    // Active gimmicks get FirstCrawl and then CallOnEnable with themselves.
                    // activeSelf was read during the scan, so a gimmick switched on or off since
                    // then stays in its earlier group.
                    comp.FirstCrawl();
                    comp.CallOnEnable(comp);
                }

                // Inactive gimmicks get FirstCrawl only; nothing here calls their enable handler.
                foreach (var comp in inactiveGimmickBase)
                {
                    comp.FirstCrawl();
                }
            }

            // Runs after the root scan and also when no scene matched. It uses the PDF and
            // thumbnail lists that the scan and the static-root lookup filled.
            IW_BridgeGimmick.instance.GetPDFThumbnailCacheManager()
                .Initialize(IW_BridgeGimmick.instance.pdfDisplayList);
            IW_BridgeGimmick.instance.GetThumbnailOnOffManager()
                .Initialize(IW_BridgeGimmick.instance.WorldThumbnails);
            //動的オブジェクト生成の初回処理
            IW_BridgeGimmick.instance.SetupDynamicCreateObject();
            // Light probe tetrahedralization starts asynchronously once the new scene's probes are
            // present.
            LightProbes.TetrahedralizeAsync();

            // Ambient setup is the last step inside the try block, so an exception in it also
            // shows the error popup.
            IW_BridgeGimmick.instance.InitAmbient();
        }
        catch (Exception e)
        {
            // Any exception from the scan lands here, including those thrown inside gimmick setup.
            // Registrations made before the throw are not rolled back.
            Debug.LogError("Error : Worlddata interpretation " + e.ToString());
            LoadManager.Instance.fadeinFinishedEvent.RemoveListener(FinishedEvent);
            LoadManager.Instance.LoadEnd();
            ErrorPopup.CreateTypeLocaliz("text_system_error_iwbridge_2", "ERROR").BackToTitleButtonSetting();
            PopupManager.Instance.SetMaskAlpha(1f);
            return false;
        }

        // Started only on success. The coroutine finishes the start-up and calls LoadEnd itself.
        StartCoroutine(FinishInitializeWorldScene());

        return true;
    }

    /// <summary>
    /// Second half of world start-up. It waits for room info, requests the gimmick content list and
    /// the web filtering data, and asks for save and ranking data. It then waits for the monitor
    /// search and both avatars before closing the click blocker, turning on foot IK and ending the
    /// loading screen.
    /// </summary>
    private IEnumerator FinishInitializeWorldScene()
    {
        // イベント情報の受け取りを待つ
        while (RoomInfoManager.Instance.roomInfo == null)
        {
            yield return null;
        }

        UserInfomation user_information = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo;
        // The room id is used as the event id for the gimmick request. Convert.ToInt32 throws
        // OverflowException above int.MaxValue, so 42 passes as 42 while 3000000000 throws.
        ulong eventId = RoomInfoManager.Instance.roomInfo.roomId;
        // ギミック設定情報を受け取る
        var request_data = GimmickContentListContainer.GetRequestData(
            user_information.DeviceInfo.password,
            user_information.DeviceInfo.location,
            System.Convert.ToInt32(eventId));
        // The request starts without waiting, and its handler runs later while this coroutine
        // continues with the requests below.
        SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
            GimmickContentListContainer.URL,
            WebRequestManager.ReceiveType.Json,
            (WWWForm)request_data,
            () =>
            {
                // This flag is set as soon as the response arrives, even if the result is not
                // "OK"; EndGimmickSetting is set only on success.
                EndReceivePDFInfo = true;
                // Parsed from the JSON text that WebRequestManager holds when the handler runs.
                GimmickContentListResponse response = GimmickContentListContainer.GetResponse(
                    SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                if (response.__bas.result == "OK")
                {
                    // The lists are walked in this order: PDF, on-demand movie, live movie, web
                    // view, browser, image, share camera, Pike viewer. An entry with an empty
                    // gimmick name skips its action registration but can still register override
                    // and thumbnail info.
                    foreach (GimmickContentListInfo gimmickPDF in response.__dat.gimmickPdf)
                    {
                        string gimmickname = gimmickPDF.gimmickName;
                        foreach (GimmickPdfContentInfo item in gimmickPDF.gimmickPdfContentList)
                        {
                            // File names come URL-escaped and are stored back unescaped, so later
                            // readers see the plain name.
                            item.fileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(item.fileName);
                            // Only PDF and image entries unescape the content file name. Every
                            // other kind except share camera and Pike viewer unescapes only the
                            // thumbnail name.
                            item.thumbnailFileName =
                                UnityEngine.Networking.UnityWebRequest.UnEscapeURL(item.thumbnailFileName);
                            string fileName = item.fileName;
                            string loadURL = item.path;
                            int contentNumber = item.contentNumber;
                            int thumbnailNumber = item.thumbnailNumber;
                            string thumbnailLoadURL = item.thumbnailPath;
                            bool isPdfDownload = item.isPdfDownload;
                            bool isPdfSync = item.isPdfSync;
                            bool isPdfSyncAvailableToAllUsers = item.isPdfSyncAvailableToAllUsers;
                            // Registered once per content item, so a gimmick with several items
                            // has its action set several times.
                            if (!string.IsNullOrEmpty(gimmickname))
                            {
                                //同期OnOffギミックの登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.bridgeGimmick.SetThumbnailPdfAction(
                                    gimmickname, loadURL, isPdfDownload, isPdfSync, isPdfSyncAvailableToAllUsers, false);
                            }

                            // Override info is registered only when a file name is set. PDF
                            // entries pass the item's own thumbnail number, while other kinds pass
                            // 0.
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                //上書きブック情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetOverridePDFInfo(
                                    contentNumber, gimmickname, loadURL, fileName, thumbnailNumber);
                            }

                            // A thumbnail URL is registered twice, once for the PDF gimmick and
                            // once for the thumbnail gimmick.
                            if (!string.IsNullOrEmpty(thumbnailLoadURL))
                            {
                                //表紙情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailDownloadURLByPdfGimmick(
                                    contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick
                                    .SetThumbnailDownloadURLByThumbnailGimmick(
                                        contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                            }
                        }
                    }

                    // Movie entries have only their thumbnail name unescaped.
                    foreach (GimmickContentListInfo gimmickMovieOnDemand in response.__dat.gimmickMovieOnDemand)
                    {
                        string gimmickname = gimmickMovieOnDemand.gimmickName;
                        foreach (GimmickMovieOnDemandContentInfo item in gimmickMovieOnDemand
                                     .gimmickMovieOnDemandContentList)
                        {
                            item.thumbnailFileName =
                                UnityEngine.Networking.UnityWebRequest.UnEscapeURL(item.thumbnailFileName);
                            string loadURL = item.path;
                            int contentNumber = item.contentNumber;
                            var thumbnailNumber = 0;
                            string thumbnailLoadURL = item.thumbnailPath;
                            float playMovieRange = item.playMovieRange;
                            bool isMovieSync = item.isMovieSync;
                            bool isLoop = item.isMovieLoop;
                            bool isAutoPlay = item.isMovieAutoPlay;
                            // On-demand movies take sync, loop and auto-play from the item. Live
                            // movies below always pass sync true and loop and auto-play false.
                            if (!string.IsNullOrEmpty(gimmickname))
                            {
                                //OnDemand動画ギミックの取得
                                SingletonMonoBehaviour<IW_Bridge>.Instance.bridgeGimmick.SetThumbnailMovieAction(
                                    GimmickSettingPopup.GimmickType.MovieOnDemand, gimmickname, playMovieRange, isMovieSync,
                                    isLoop, isAutoPlay, false);
                            }

                            if (!string.IsNullOrEmpty(thumbnailLoadURL))
                            {
                                //表紙情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick
                                    .SetThumbnailDownloadURLByThumbnailGimmick(
                                        contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                            }
                        }
                    }

                    // Live entries are read with the same on-demand content type and use only
                    // range and thumbnail data.
                    foreach (GimmickContentListInfo gimmickMovieLive in response.__dat.gimmickMovieLive)
                    {
                        string gimmickname = gimmickMovieLive.gimmickName;
                        foreach (GimmickMovieOnDemandContentInfo item in gimmickMovieLive.gimmickMovieLiveContentList)
                        {
                            item.thumbnailFileName =
                                UnityEngine.Networking.UnityWebRequest.UnEscapeURL(item.thumbnailFileName);
                            string loadURL = item.path;
                            int contentNumber = item.contentNumber;
                            var thumbnailNumber = 0;
                            string thumbnailLoadURL = item.thumbnailPath;
                            float playMovieRange = item.playMovieRange;
                            if (!string.IsNullOrEmpty(gimmickname))
                            {
                                //Live動画ギミックの取得
                                SingletonMonoBehaviour<IW_Bridge>.Instance.bridgeGimmick.SetThumbnailMovieAction(
                                    GimmickSettingPopup.GimmickType.MovieLive, gimmickname, playMovieRange, true,
                                    false, false, false);
                            }

                            if (!string.IsNullOrEmpty(thumbnailLoadURL))
                            {
                                //表紙情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick
                                    .SetThumbnailDownloadURLByThumbnailGimmick(
                                        contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                            }
                        }
                    }

                    // Web view entries register their path as a web view action, with thumbnail
                    // number 0.
                    foreach (GimmickContentListInfo gimmickWebview in response.__dat.gimmickWebview)
                    {
                        string gimmickname = gimmickWebview.gimmickName;
                        foreach (GimmickWebviewContentInfo item in gimmickWebview.gimmickWebviewContentList)
                        {
                            item.thumbnailFileName =
                                UnityEngine.Networking.UnityWebRequest.UnEscapeURL(item.thumbnailFileName);
                            string loadURL = item.path;
                            int contentNumber = item.contentNumber;
                            var thumbnailNumber = 0;
                            string thumbnailLoadURL = item.thumbnailPath;
                            if (!string.IsNullOrEmpty(gimmickname))
                            {
                                //Web埋め込みギミックの取得
                                SingletonMonoBehaviour<IW_Bridge>.Instance.bridgeGimmick.SetThumbnailWebviewAction(
                                    gimmickname, loadURL, false);
                            }

                            if (!string.IsNullOrEmpty(thumbnailLoadURL))
                            {
                                //表紙情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick
                                    .SetThumbnailDownloadURLByThumbnailGimmick(
                                        contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                            }
                        }
                    }

                    // Browser entries follow the same steps as web view entries but register a
                    // browser action.
                    foreach (GimmickContentListInfo gimmickWebview in response.__dat.gimmickBrowser)
                    {
                        string gimmickname = gimmickWebview.gimmickName;
                        foreach (GimmickBrowserContentInfo item in gimmickWebview.gimmickBrowserContentList)
                        {
                            item.thumbnailFileName =
                                UnityEngine.Networking.UnityWebRequest.UnEscapeURL(item.thumbnailFileName);
                            string loadURL = item.path;
                            int contentNumber = item.contentNumber;
                            var thumbnailNumber = 0;
                            string thumbnailLoadURL = item.thumbnailPath;
                            if (!string.IsNullOrEmpty(gimmickname))
                            {
                                //ブラウザギミックの取得
                                SingletonMonoBehaviour<IW_Bridge>.Instance.bridgeGimmick.SetThumbnailBrowserAction(
                                    gimmickname, loadURL, false);
                            }

                            if (!string.IsNullOrEmpty(thumbnailLoadURL))
                            {
                                //表紙情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick
                                    .SetThumbnailDownloadURLByThumbnailGimmick(
                                        contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                            }
                        }
                    }

                    // Image entries unescape both the file name and the thumbnail name, and pass
                    // full-screen and display range from the item.
                    foreach (GimmickContentListInfo gimmickImage in response.__dat.gimmickImage)
                    {
                        string gimmickname = gimmickImage.gimmickName;
                        foreach (GimmickImageContentInfo item in gimmickImage.gimmickImageContentList)
                        {
                            item.fileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(item.fileName);
                            item.thumbnailFileName =
                                UnityEngine.Networking.UnityWebRequest.UnEscapeURL(item.thumbnailFileName);
                            string loadURL = item.path;
                            int contentNumber = item.contentNumber;
                            int thumbnailNumber = 0;
                            string thumbnailLoadURL = item.thumbnailPath;
                            bool isFullScreen = item.isImageFullScreen;
                            float displayDistance = item.dispImageRange;
                            if (!string.IsNullOrEmpty(gimmickname))
                            {
                                //画像ギミックの登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.bridgeGimmick.SetThumbnailImageAction(
                                    gimmickname, loadURL, isFullScreen, displayDistance, false);
                            }

                            if (!string.IsNullOrEmpty(thumbnailLoadURL))
                            {
                                //表紙情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick
                                    .SetThumbnailDownloadURLByThumbnailGimmick(
                                        contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                            }
                        }
                    }

                    // Share camera entries pass their range, bitrate and all-users flag, and no
                    // names are unescaped.
                    foreach (GimmickContentListInfo gimmickShareCamera in response.__dat.gimmickShareCamera)
                    {
                        string gimmickname = gimmickShareCamera.gimmickName;
                        foreach (GimmickShareCameraContentInfo item in gimmickShareCamera.gimmickShareCameraContentList)
                        {
                            string loadURL = item.path;
                            int contentNumber = item.contentNumber;
                            var thumbnailNumber = 0;
                            string thumbnailLoadURL = item.thumbnailPath;
                            float playMovieRange = item.playShareCameraRange;
                            bool isAvailableToAllUsers = item.isAvailableToAllUsers;
                            int shareCameraBitrate = item.shareCameraBitrate;
                            if (!string.IsNullOrEmpty(gimmickname))
                            {
                                //ShareCameraギミックの取得
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailShareCameraAction(
                                    gimmickname, playMovieRange, shareCameraBitrate, isAvailableToAllUsers, false);
                            }

                            if (!string.IsNullOrEmpty(thumbnailLoadURL))
                            {
                                //表紙情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick
                                    .SetThumbnailDownloadURLByThumbnailGimmick(
                                        contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                            }
                        }
                    }
                    
                    // Pike viewer entries reuse the PDF steps: override info when a file name is
                    // set, and both thumbnail registrations when a thumbnail URL is set, always
                    // with thumbnail number 0. Their file names are not unescaped.
                    foreach (GimmickContentListInfo gimmickPikeViewer in response.__dat.gimmickPikeViewer)
                    {
                        string gimmickname = gimmickPikeViewer.gimmickName;
                        foreach(GimmickPikeViewerContentInfo item in gimmickPikeViewer.gimmickPikeViewerContentList)
                        {
                            string loadURL = item.path;
                            string openURL = item.url;
                            int contentNumber = item.contentNumber;
                            string fileName = item.fileName;
                            var thumbnailNumber = 0;
                            string thumbnailLoadURL = item.thumbnailPath;
                            if (!string.IsNullOrEmpty(gimmickname))
                            {
                                //専用ビューア連携の取得
                                SingletonMonoBehaviour<IW_Bridge>.Instance.bridgeGimmick.SetThumbnailPikeViewerAction(gimmickname, loadURL, openURL, false);
                            }
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                //上書きブック情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetOverridePDFInfo(contentNumber, gimmickname, loadURL, fileName, thumbnailNumber);
                            }
                            if (!string.IsNullOrEmpty(thumbnailLoadURL))
                            {
                                //表紙情報の登録
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailDownloadURLByPdfGimmick(contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailDownloadURLByThumbnailGimmick(contentNumber, gimmickname, thumbnailLoadURL, thumbnailNumber);
                            }
                        }
                    }

                    // The whole response is cached so the share menu can use it without another
                    // request.
                    SingletonMonoBehaviour<ShareContentManager>.Instance.gimmickContentListResponseCache =
                        response;
                    // Set only on an OK result, and the video selector starts only after all
                    // content has been registered.
                    EndGimmickSetting = true;
                    videoSelectorInitCoroutine = StartCoroutine(VideoSelector.main(this));
                }
            });

        // Plus Section
        MainMenu.Instance.purchaseHistory.Initialize();
        // Sent right after the gimmick request starts, without waiting for its reply. roomInfo is
        // non-null here because of the wait at the start of this coroutine.
        var request = EventWebFilteringContainer.GetRequestData(RoomInfoManager.Instance.roomInfo.roomUuid, RoomInfoManager.Instance.roomInfo.eventId);
        SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/event/gimmick_detail", WebRequestManager.ReceiveType.Json, (WWWForm)request, () =>
        {
            eventWebFilteringInfo = EventWebFilteringContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
        });
        // Plus Section end.

        BridgeGimmick.RequestSaveDataAllGet();
        // Both requests are started without waiting, and the coroutine moves straight on to the
        // readiness waits.
        BridgeGimmick.RequestRankingDataAllGet();

        // The scene is marked ready only after the monitor search ends and both the network avatar
        // and the move avatar exist. None of these waits has a time limit.
        while (!isEndMonitorSearch)
        {
            yield return null;
        }

        while (!SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar)
        {
            yield return null;
        }

        while (SingletonMonoBehaviour<MoveManager>.Instance.Avatar == null)
        {
            yield return null;
        }

        // The one-second wait lets the avatar settle before the click blocker closes and foot IK
        // is turned on.
        yield return new WaitForSeconds(1.0f);
        // When no click blocker instance exists, closing it is skipped.
        if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
        {
            SingletonMonoBehaviour<ClickBlocker>.Instance.Close(ClickBlocker.LayerId.Back);
        }

        IKController.updateFootPosEnabled = true;
        isEndFinishInitializeWorldScene = true;
        // On success, loading ends only here. The failure paths in the world callback call LoadEnd
        // themselves.
        LoadManager.Instance.LoadEnd();
    }

    /// <summary>
    /// Delegate handed to mirrors. It returns null whenever the DeviceTypeManager instance is null.
    /// </summary>
    private Camera PassMainCamera()
    {
        DeviceTypeManager deviceTypeManager = SingletonMonoBehaviour<DeviceTypeManager>.Instance;
        if (deviceTypeManager != null)
        {
            return deviceTypeManager.TargetCamera;
        }

        return null;
    }

    // ギミックカメラのポストプロセス設定をワールドカメラへ反映する
    private static void CopyPostProcessLayer(Camera toCamera, Camera fromCamera,
        PostProcessLayer fromLayer)
    {
        if (toCamera == null || fromCamera == null || fromLayer == null)
            return;

        var toLayer = toCamera.gameObject.GetComponent<PostProcessLayer>();
        if (toLayer == null)
            return;

        // カメラトリガー元も同じ処理
        if (fromLayer.volumeTrigger != null)
        {
            // If the source layer's volume trigger is the gimmick camera itself, it is pointed at
            // the target camera, because the gimmick camera is disabled and would not follow the
            // player.
            if (fromLayer.volumeTrigger == fromCamera.gameObject.transform)
            {
                toLayer.volumeTrigger = toCamera.transform;
            }
            else
            {
                toLayer.volumeTrigger = fromLayer.volumeTrigger;
            }
        }

        // ゲームトリガーは決めうち
        toLayer.volumeLayer = LayerMask.GetMask(new[] { "Delta_PostProcessing" });

        // Only the anti-aliasing mode and the FXAA, SMAA and TAA settings are copied. All other
        // layer settings stay as they were.
        toLayer.antialiasingMode = fromLayer.antialiasingMode;
        toLayer.fastApproximateAntialiasing.fastMode = fromLayer.fastApproximateAntialiasing.fastMode;
        toLayer.fastApproximateAntialiasing.keepAlpha = fromLayer.fastApproximateAntialiasing.keepAlpha;
        toLayer.subpixelMorphologicalAntialiasing.quality = fromLayer.subpixelMorphologicalAntialiasing.quality;
        toLayer.temporalAntialiasing.jitterSpread = fromLayer.temporalAntialiasing.jitterSpread;
        toLayer.temporalAntialiasing.stationaryBlending = fromLayer.temporalAntialiasing.stationaryBlending;
        toLayer.temporalAntialiasing.motionBlending = fromLayer.temporalAntialiasing.motionBlending;
        toLayer.temporalAntialiasing.sharpness = fromLayer.temporalAntialiasing.sharpness;
    }

    // ワールドカメラリセット（MainCameraは完全リセット)
    public static void ClearPostProcessLayer(Camera toCamera)
    {
        if (toCamera == null)
            return;

        var toLayer = toCamera.gameObject.GetComponent<PostProcessLayer>();
        if (toLayer == null)
            return;

        // ポストプロセッシングをクリア
        // ゲームトリガーを決めうち
        toLayer.volumeLayer = LayerMask.GetMask(new[] { "Delta_PostProcessing" });
        toLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
    }

    ///<summary>
    /// アバターのベースアニメーション変更を行う
    ///</summary>
    public static void ReplaceBaseAnimation(Animator animator, IW_AvatarParameter.MotionGenderType gender)
    {
        ReplaceBaseAnimation(
            animator,
            gender == IW_AvatarParameter.MotionGenderType.GenderFemale
                ? IW_Bridge.Instance.femaleAnimController_
                : IW_Bridge.Instance.maleAnimController_,
            null);
    }

    ///<summary>
    /// アバターのベースアニメーション変更を行う SetVAT対策
    ///</summary>
    public static void ReplaceBaseAnimation(Animator animator, IW_AvatarParameter avatarParam)
    {
        // A missing IW_AvatarParameter counts as male, so avatars with no gender setting get the
        // male set.
        IW_AvatarParameter.MotionGenderType gender =
            avatarParam == null ? IW_AvatarParameter.MotionGenderType.GenderMale : avatarParam.MotionGender;

        // Passes avatarParam along so the private overload can store the avatar's old controller
        // on it.
        ReplaceBaseAnimation(
            animator,
            gender == IW_AvatarParameter.MotionGenderType.GenderFemale
                ? IW_Bridge.Instance.femaleAnimController_
                : IW_Bridge.Instance.maleAnimController_,
            avatarParam);
    }

    // モーションアニメーターコントローラーを差し替える処理
    private static void ReplaceBaseAnimation(Animator animator, AnimatorOverrideController clientAnimator,
        IW_AvatarParameter avatarParam)
    {
        // Both controllers are null until Initialize runs, and a project id not listed there never
        // loads them; in either case this returns and leaves the animator as it is.
        if (animator == null || clientAnimator == null)
        {
            return;
        }

        // Root motion is turned off so that only the movement code moves the avatar.
        animator.applyRootMotion = false;

        AnimatorOverrideController oldContoller = null;

        if (animator.runtimeAnimatorController == null)
        {
            // An animator with no controller gets a fresh copy of the client controller and
            // returns at once, so no OldAnimator is recorded and no clips are carried over.
            animator.runtimeAnimatorController = Instantiate(clientAnimator);
            return;
        }

        // Only a real override controller is merged; one named "NoOverrideController", or a plain
        // controller, is left untouched, so the avatar keeps its own motions.
        if (animator.runtimeAnimatorController.GetType() == typeof(AnimatorOverrideController) &&
            animator.runtimeAnimatorController.name != "NoOverrideController")
        {
            // アバターのアニメーターをオーバーライドする場合
            oldContoller = (AnimatorOverrideController)animator.runtimeAnimatorController;

            // Without avatarParam, the old controller is replaced and not kept anywhere.
            if (avatarParam != null)
            {
                // 古いコントローラを保持
                avatarParam.OldAnimator = oldContoller;
            }

            // 置き換え先をクライアント側のへオーバーライドする
            AnimatorOverrideController newClient = Instantiate(clientAnimator);

            // 現在のモーションを保持したまま、クライアント側のコントローラに差し替える
            List<KeyValuePair<AnimationClip, AnimationClip>> crrntAnim =
                new List<KeyValuePair<AnimationClip, AnimationClip>>();
            // GetOverrides lists every original clip of the avatar's controller with its override,
            // which is null where none is set.
            oldContoller.GetOverrides(crrntAnim);

            List<KeyValuePair<AnimationClip, AnimationClip>> overMotionList =
                new List<KeyValuePair<AnimationClip, AnimationClip>>();

            // クライアントのアニメーターに含まれるモーションで、無いものを追加する
            // 元々のキャラに Move があった場合に上書きされないのを防止する
            // ・差し替え元は、アバターについていたとモーション
            // ・差し替え先は、ギミックアバターについていたモーション
            List<KeyValuePair<AnimationClip, AnimationClip>> crrntClientAnim =
                new List<KeyValuePair<AnimationClip, AnimationClip>>();
            // Only the keys of the client overrides are used. A key with no matching avatar clip
            // is set to null, which also drops any override the client controller itself had for
            // that clip.
            clientAnimator.GetOverrides(crrntClientAnim);

            // The new controller's clip list comes from the client controller; a client clip whose
            // name matches an avatar override with a non-null value takes the avatar's clip,
            // otherwise it maps to null and plays the client base clip. For example, if the client
            // lists Idle and Walk and the avatar overrides only Walk, Idle keeps the client motion
            // and Walk uses the avatar's clip.
            foreach (var client in crrntClientAnim)
            {
                AnimationClip clip = client.Key;
                bool found = false;
                // The first matching name wins, so duplicate names in the avatar's overrides after
                // the first are ignored.
                foreach (var animator2 in crrntAnim)
                {
                    // 元のモーションと差し替え先が同じ名前で、元データがある場合は、元データを使用する
                    if (animator2.Key.name == clip.name && animator2.Value != null)
                    {
                        KeyValuePair<AnimationClip, AnimationClip> pair = new KeyValuePair<AnimationClip, AnimationClip>(
                            clip,
                            animator2.Value);
                        overMotionList.Add(pair);
                        found = true;
                        break;
                    }
                }

                // 元データに無い場合は、そのまま
                if (found == false)
                {
                    KeyValuePair<AnimationClip, AnimationClip> pair =
                        new KeyValuePair<AnimationClip, AnimationClip>(clip, null);
                    overMotionList.Add(pair);
                }
            }

            // Instantiate gives each avatar its own copy, so ApplyOverrides never changes the
            // shared client asset loaded in Initialize.
            newClient.ApplyOverrides(overMotionList);

            // The avatar now uses the merged copy. Its old controller survives only through
            // avatarParam.OldAnimator, when one was given.
            animator.runtimeAnimatorController = newClient;
        }
    }

    public bool IsRawVRM(byte[] origin)
    {
        // This compares the first four bytes with the ASCII "glTF" header. Input shorter than four
        // bytes is not raw; an empty array returns false, and a null array would throw.
        if (origin.Length < "glTF".Length)
        {
            return false;
        }

        for (int i = 0; i < "glTF".Length; i++)
        {
            // Each character is compared with one byte, which works because the header is plain
            // ASCII. A three-byte array already returned false above without any byte being read.
            if ("glTF"[i] != origin[i])
            {
                return false;
            }
        }

        return true;
    }

    public void LoadVRM(VRMData vrmdata)
    {
        var context = new VRMImporterContext(vrmdata);
        // https://github.com/vrm-c/UniVRM/releases/tag/v0.101.0 で取得してくれなくなったので手動で ReadMeta
        context.ReadMeta(false);
    }

    void OnVRMLoaded(VRMImporterContext context)
    {
        Debug.LogError("OnVRMLoaded():未実装");
    }

    /// <summary>
    /// Passed to the loader as its VRM callback in Initialize. It starts a coroutine that yields on
    /// the task returned by LoadAsyncTask.
    /// </summary>
    public void LoadVRMTask(byte[] vrmBytes)
    {
        StartCoroutine(LoadVRMRoutine(vrmBytes));
    }

    IEnumerator LoadVRMRoutine(byte[] vrmBytes)
    {
        var task = LoadAsyncTask(vrmBytes);
        yield return task;
    }

    private async Task<GameObject> LoadAsyncTask(byte[] bytes)
    {
        Debug.LogError("未装備：LoadAsyncTask : VRMImporterContext の仕様が変わった");
        return null;
    }

    // 処理の優先度が悪いので RigidBody collision の反応が不定なのを何回か判断処理が必要
    public IEnumerator CheckAddBoxCollider(GameObject[] roots)
    {
        yield return null;

        // Only PC gets button colliders. It waits one frame first so the scene's physics setup has
        // run.
        if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device !=
            DeviceTypeManager.Device.Pc)
        {
            yield break;
        }

        if (roots != null)
        {
            Debug.Log("CheckAddBoxCollider()");
            // Looked up once. If the layer does not exist, NameToLayer returns -1 and no object
            // matches.
            int ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
            foreach (GameObject root in roots)
            {
                if (root != null)
                {
                    // Only active triggers are found, so buttons under inactive objects get no
                    // collider.
                    IW_Trigger[] triggers = root.GetComponentsInChildren<IW_Trigger>();
                    foreach (IW_Trigger trigger in triggers)
                    {
                        // A collider is added only to buttons on Ignore Raycast with a
                        // RectTransform and no BoxCollider. Each is sized from its sizeDelta with
                        // depth 1 and moved to Default so raycasts can hit it; for example, 200 by
                        // 50 gives a box of 200, 50, 1.
                        if (trigger.transform.gameObject.layer == ignoreRaycastLayer && trigger.gameObject.GetComponent<UnityEngine.UI.Button>() != null && trigger.gameObject.GetComponent<BoxCollider>() == null)
                        {
                            RectTransform rectTransform = trigger.gameObject.GetComponent<RectTransform>();
                            if (rectTransform != null)
                            {
                                var name = "";
                                Transform tmps = trigger.transform;
                                // This builds the full hierarchy path for the log, such as
                                // Root/Panel/Button.
                                do
                                {
                                    if (string.IsNullOrEmpty(name))
                                        name = string.Format(
                                            "{0}",
                                            tmps.gameObject.name);
                                    else
                                        name = string.Format(
                                            "{0}/{1}",
                                            tmps.gameObject.name,
                                            name);
                                    tmps = tmps.transform.parent;
                                } while (tmps != null);

                                Debug.Log(string.Format("ObjectName={0}", name));

                                BoxCollider boxCollider = trigger.transform.gameObject.AddComponent<BoxCollider>();
                                // Made a trigger so that it takes no part in physical collisions.
                                boxCollider.isTrigger = true;
                                boxCollider.size = new Vector3(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y, 1);
                                trigger.transform.gameObject.layer = LayerMask.NameToLayer("Default");
                            }
                        }
                    }
                }
            }
        }
    }

    //開発用：ダミーアバター読み込み
    public void DevelopCreateDummyModel(int modelNum, Vector3 center, float randRange)
    {
        //未実装
        return;
    }

    //開発用：指定されたアバターとしてランダムに生成する
    public RandomLoadAvatarModel GetDevelopRandomModelMaker()
    {
        //未実装
        return null;
    }

    //開発用：ランダムアバター情報の消去
    public void ClearDevelopRandomModelMaker()
    {
        //未実装
        return;
    }
}
}
