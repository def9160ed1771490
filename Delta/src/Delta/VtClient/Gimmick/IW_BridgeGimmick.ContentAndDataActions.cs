using System;
using System.Collections.Generic;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Mark;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Avatar;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.ShopifyEC;
using UnityEngine.Networking;
using System.Text;
using UnityEngine.SceneManagement;
using IwSdk.Component.SaveData;

#if !DISABLE_VIU_MODULE
using VRM;
#endif

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// PikeBookを呼び出す
        /// </summary>
        public void CallDynamicGimmick_PikeBook(string id)
        {
            try
            {
                if (pikeBookObject_ == null)
                    return;
                if (MoveManager.Instance.AvatarPosObject == null)
                    return;

                // 作成リクエスト
                REQUESTRIST_ request = RequestDynamicObjectEntity(pikeBookObject_, pikeBookAssign_, MoveManager.Instance.AvatarPosObject.transform.position, true);
                if (request != null)
                {
                    // 作成
                    pikeBookNumber_ = id;
                    AddDynamicCreateBuffer(request, "", 0, null, SetupPikeBook);
                }
            }
            catch
            {
                Debug.Log("CallPickableChat instantiate error ");
            }

            return;
        }

        /// <summary>
        /// PikeBookのセットアップ処理
        /// </summary>
        void SetupPikeBook(IW_DynamicCreateObjectBase rThis)
        {
            if (rThis == null)
                return;
            Debug.Log("CallPickable instantiate OK ");

            pikeCreatedBook_ = rThis.gameObject;
            IW_Pickup pick = pikeCreatedBook_.GetComponentInChildren<IW_Pickup>();
            pick.IsCannotRelease = true;

            // ギミックの対象のセット
            HandType = HandControllerBase.HandType.L;

            // トリガーを実行
            ExecuteTrigger(pick, IW_GimmickTriggerType.PickUp);

            List<IW_GimmickTriggerCluster> pickList = pick.FindTrigger(IW_GimmickTriggerType.Start);
            if (pickList.Count > 0)
            {
                List<IW_GimmickActionCluster> actions = pickList[0].FindAction(IW_GimmickActionType.CheckState);
                if (actions.Count > 0)
                {
                    IW_GimmickAction_FlagStore store = (IW_GimmickAction_FlagStore)actions[0];
                    store.TargetType = IW_ValueCheckBase.CheckTarget.String;
                    store.TargetAssign = 0;
                    store.StringValue = pikeBookNumber_;
                    ExecuteTrigger(pick, store);
                }
            }
        }
        #region FlagStore
        /// <summary>
        /// FlagStoreの処理アクションを実行
        /// </summary>
        /// <param name="action">処理するギミック</param>
        void FlagStoretAction(IW_GimmickBase gimmick,IW_GimmickActionCluster action)
        {
            IW_GimmickAction_FlagStore flagAction = (IW_GimmickAction_FlagStore)action;
            List<GameObject> targetList = flagAction.GetReceiver();
            int currentInt = 0;
            float currentFloat = 0.0f;
            foreach (GameObject target in targetList)
            {
                if (target == null)
                    continue;
                IW_ValueCheckFlagStore store;
                if (target.TryGetComponent(out store) == false)
                    continue;
                if(flagAction.Operate == IW_GimmickAction_FlagStore.OperateType.Switch)
                {
                    store.ExecuteSwitch();
                    continue;
                }
                bool bEnableSet = false;
                bool bSetNewValue = false;
                switch (flagAction.TargetType)
                {
                    case IW_ValueCheckBase.CheckTarget.Int:
                        bEnableSet = store.GetInt(ref currentInt, flagAction.TargetAssign);
                        switch (flagAction.Operate)
                        {
                            case IW_GimmickAction_FlagStore.OperateType.Set:
                                bSetNewValue = (currentInt != flagAction.IntValue);
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Add:
                            case IW_GimmickAction_FlagStore.OperateType.Sub:
                                if (flagAction.IntValue != 0)
                                    bSetNewValue = true;
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Or:
                                if ((currentInt | flagAction.IntValue) != currentInt)
                                    bSetNewValue = true;
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.And:
                                if ((currentInt& ~flagAction.IntValue) != currentInt)
                                    bSetNewValue = true;
                                break;
                        }
                        break;
                    case IW_ValueCheckBase.CheckTarget.Float:
                        bEnableSet = store.GetFloat(ref currentFloat, flagAction.TargetAssign);
                        switch (flagAction.Operate)
                        {
                            case IW_GimmickAction_FlagStore.OperateType.Set:
                                bSetNewValue = (currentFloat != flagAction.FloatValue);
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Add:
                            case IW_GimmickAction_FlagStore.OperateType.Sub:
                                if (flagAction.FloatValue != 0.0f)
                                    bSetNewValue = true;
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Or:
                            case IW_GimmickAction_FlagStore.OperateType.And:
                                bEnableSet = false;
                                break;
                        }
                        break;
                    case IW_ValueCheckBase.CheckTarget.String:
                        string str;
                        bEnableSet = store.GetString(out str, flagAction.TargetAssign);
                        switch (flagAction.Operate)
                        {
                            case IW_GimmickAction_FlagStore.OperateType.Set:
                                bSetNewValue = (str != flagAction.StringValue);
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Add:
                            case IW_GimmickAction_FlagStore.OperateType.Sub:
                            case IW_GimmickAction_FlagStore.OperateType.Or:
                            case IW_GimmickAction_FlagStore.OperateType.And:
                                bEnableSet = false;
                                break;
                        }
                        break;
                }
                if (bEnableSet == false)
                    continue;
                if (bSetNewValue == false)
                {
                    Debug.Log("同じ状態なので送信しません");
                    continue;
                }
                store.LoadValueToTemporary();

                switch (flagAction.TargetType)
                {
                    case IW_ValueCheckBase.CheckTarget.Int:
                        switch (flagAction.Operate)
                        {
                            case IW_GimmickAction_FlagStore.OperateType.Set:
                                store.SetTemporaryInt(flagAction.IntValue, flagAction.TargetAssign);
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Or:
                                int newOr = 0;
                                store.GetInt(ref newOr, flagAction.TargetAssign);
                                newOr |= flagAction.IntValue;
                                store.SetTemporaryInt(newOr, flagAction.TargetAssign);
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.And:
                                int newAnd = 0;
                                store.GetInt(ref newAnd, flagAction.TargetAssign);
                                newAnd = newAnd & ~flagAction.IntValue;
                                store.SetTemporaryInt(newAnd, flagAction.TargetAssign);
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Add:
                                int newAdd = 0;
                                store.GetInt(ref newAdd, flagAction.TargetAssign);
                                newAdd += flagAction.IntValue;
                                store.SetTemporaryInt(newAdd, flagAction.TargetAssign);
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Sub:
                                int newSub = 0;
                                store.GetInt(ref newSub, flagAction.TargetAssign);
                                newSub -= flagAction.IntValue;
                                store.SetTemporaryInt(newSub, flagAction.TargetAssign);
                                break;
                        }
                        break;
                    case IW_ValueCheckBase.CheckTarget.Float:
                        switch (flagAction.Operate)
                        {
                            case IW_GimmickAction_FlagStore.OperateType.Set:
                                store.SetTemporaryFloat(flagAction.FloatValue, flagAction.TargetAssign);
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Add:
                                float newAdd = 0.0f;
                                store.GetFloat(ref newAdd, flagAction.TargetAssign);
                                newAdd += flagAction.FloatValue;
                                store.SetTemporaryFloat(newAdd, flagAction.TargetAssign);
                                break;
                            case IW_GimmickAction_FlagStore.OperateType.Sub:
                                float newSub = 0.0f;
                                store.GetFloat(ref newSub, flagAction.TargetAssign);
                                newSub -= flagAction.FloatValue;
                                store.SetTemporaryFloat(newSub, flagAction.TargetAssign);
                                break;
                        }
                        break;
                    case IW_ValueCheckBase.CheckTarget.String:
                        switch (flagAction.Operate)
                        {
                            case IW_GimmickAction_FlagStore.OperateType.Set:
                                store.SetTemporaryString(flagAction.StringValue, flagAction.TargetAssign);
                                break;
                        }
                        break;
                }

                // 送信まとめる必要はなし
                if (NeedCast(gimmick))
                    SendFlagStore(target, store.TemporaryArray, gimmick.CastType == IW_CastType.Player);
                else
                    SetFlagStore(target, store.TemporaryArray);
            }
        }
        #endregion

        #region  webPage操作
        /// <summary>
        /// 入力された動作を制御
        /// </summary>
        /// <param name="action">処理するギミック</param>
        void WebPageDisplayAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_WebPageDisplay webPageDisplayAction = (IW_GimmickAction_WebPageDisplay)action;
            bool isViewerMode = webPageDisplayAction.IsUseViewer();

            List<GameObject> targetList = webPageDisplayAction.GetReceiver();
            foreach (GameObject target in targetList)
            {
                if (target.TryGetComponent(out IW_WebPageDisplay webPageDisplay) == false) continue;

                // 状態要求
                bool isDisplayed = webPageDisplay.IsDisplayed();
                int assign = webPageDisplay.CurrentAssign();
                int urlNum = webPageDisplay.MaxURLNum();

                bool param1 = false;
                int param2 = 0;
                bool sendRequest = false;

                // 共通動作
                WebPageOperation(
                    webPageDisplayAction
                    , webPageDisplay
                    , webPageDisplayAction.OperateAction
                    , webPageDisplayAction.URLAssign
                    , ref sendRequest, ref param1, ref param2);

                // Viewerモードへの変更の場合
                if(isViewerMode &&
                    webPageDisplayAction.OperateAction == IW_GimmickAction_WebPageDisplay.Operation.ChangeToViewerMode)
                {
                    if(webPageDisplayAction.GetReceiver().Count > 0 &&
                        webPageDisplayAction.GetReceiver()[0] != null &&
                        webPageDisplayAction.GetReceiver()[0].TryGetComponent(out IW_WebPageDisplay wpd))
                    {
                        // Viewerモードを配信
                        param1 = true;
                        param2 = webPageDisplay.CurrentAssign();
                        webPageDisplay.MaxURLNum();
                        sendRequest = true;
                    }
                }

                if (sendRequest)
                {
                    if (NeedCast(gimmick))
                        SendWebViewDisplay(
                            target
                            , param1
                            , param2
                            , isViewerMode
                            , gimmick.CastType == IW_CastType.Player);
                    else
                        SetWebPageDisplay(
                            target
                            , param1
                            , param2
                            , isViewerMode
                            , true);
                }
            }
        }
        #endregion

        #region  RendererVisibility操作
        /// <summary>
        /// Renderer表示状態操作を制御
        /// </summary>
        /// <param name="action">処理するギミック</param>
        void SetRendererVisibilityAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_RendererVisibility displayAction = (IW_GimmickAction_RendererVisibility)action;

            List<GameObject> targetList = displayAction.GetReceiver();
            foreach (GameObject target in targetList)
            {
                if (NeedCast(gimmick))
                    SendRendererVisibility(
                        target
                        , displayAction.IsOn
                        , gimmick.CastType == IW_CastType.Player);
                else
                    SetRendererVisibility(
                        target
                        , displayAction.IsOn);
            }
        }
        #endregion

        #region  Webビデオプレイヤー(IW_WebPageDisplay経由)
        /// <summary>
        /// WebVideoPlayer操作
        /// </summary>
        /// <param name="action">処理するギミック</param>
        void SetWebVideoPlayerAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_WebVideoPlayer webVideoPlayer = (IW_GimmickAction_WebVideoPlayer)action;
            byte bOperate = (byte)webVideoPlayer.Operation;

            List<GameObject> targetList = webVideoPlayer.GetReceiver();
            foreach (GameObject target in targetList)
            {
                // 現在時刻を取得する
                double currentStart = webVideoPlayer.Operation == IW_GimmickAction_WebVideoPlayer.VideoOperation.ChangeSeekTime ? 0.0f : IWTime.CurrentTime;
                // 再生時間
                double currentPosition = webVideoPlayer.Operation != IW_GimmickAction_WebVideoPlayer.VideoOperation.ChangeSeekTime ? 0.0f : IWTime.CurrentTime;

                SetWebVideoPlayer(
                    target
                    , bOperate
                    , currentStart
                    , currentPosition
                    , !NeedCast(gimmick));
            }
        }
        #endregion

        #region SendLogKey操作
        void SendLogKeyAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SendLogKey logAction = (IW_GimmickAction_SendLogKey)action;

            int eventID = 0;
            EventTicketInfo eventInfo = UserInfoManager.Instance?.eventTicketInfo ?? null;
            if (eventInfo != null)
            {
                eventID = eventInfo.eventId;
            }

            BaseRequestData requestData = LogKeyContainer.GetRequestData(
            eventID,
            RoomInfoManager.Instance.roomInfo.roomUuid,
            logAction.Log,
            System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            WebRequestManager.Instance.StartRequest(
                    "action_log/send",
                    WebRequestManager.ReceiveType.Json,
                    requestData,
                    () =>
                    {
                        //受取成功
                    },
                    (int errorCode, ErrorContainer container) =>
                    {
                        WebRequestManager.Instance.FailedNextRequest();
                    }
                 );
        }
        #endregion

        #region 全画面画像ビューア
        /// <summary>
        /// 全画面画像ビューアを制御
        /// </summary>
        /// <param name="action">処理するギミック</param>
        void SetImageFullScreenAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_ImageFullScreenView imageFullScreenView = (IW_GimmickAction_ImageFullScreenView)action;

            Texture2D texture = imageFullScreenView.DisplayTexture;

            SetSingleImageView(texture, null, -1, "");
        }
        #endregion

        #region PDF操作
        /// <summary>
        /// PDFビューアを制御
        /// </summary>
        /// <param name="action">処理するギミック</param>
        void SetPDFFullScreenAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_PDFFullScreenView imageFullScreenView = (IW_GimmickAction_PDFFullScreenView)action;

            SetPDFFullScreenView(imageFullScreenView.PDFDisplay);
        }
        #endregion

        #region Payment
        /// <summary>
        /// お会計処理
        /// エントランスの配置バルーンと同じ条件
        /// 決裁できるのはVC側
        /// </summary>
        /// <param name="gimmick">処理するギミック</param>
        /// <param name="action">処理するアクション</param>
        void SetPaymentAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_Payment payAction = (IW_GimmickAction_Payment)action;

            Debug.Log("GimmickID " + payAction.GimmickName);
            Debug.Log("productId " + payAction.ProductID);
            Debug.Log("text " + payAction.FlavorText);
            Debug.Log("price " + payAction.Price);
            Debug.Log("Type " + payAction.PayType);
            Debug.Log("URL " + payAction.URL);

            if (payAction != null && payAction.PayType == IW_PaymentType.URL_EC)
            {
                if (!string.IsNullOrEmpty(payAction.URL))
                {
                    // 決済のみ送信制御判定
                    ShopifyECManager.Instance.CoolShopifyECGimmick(action.gameObject, payAction.URL);
                }
            }
        }
        #endregion

        #region SaveDataUpdate
        /// <summary>
        /// ゲームデータ処理アクションを実行
        /// </summary>
        /// <param name="gimmick">処理するゲームデータ</param>
        /// <param name="action">処理するアクション</param>
        void SetSaveDataUpdateAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SaveDataUpdate saveDataAction = (IW_GimmickAction_SaveDataUpdate)action;

            // ゲームデータが設定されていない場合
            if (saveDataAction.SaveData == null)
            {
                Debug.LogError("セーブデータのターゲットがありません gameObject名 " + gimmick.gameObject.name);
                return;
            }

            IW_SaveData saveData = saveDataAction.SaveData;
            if (saveData == null)
            {
                Debug.LogError("Key not found " + saveDataAction.gameObject.name);
                return;
            }
            IW_SaveData.SubKeyData subKey = saveData.FindSubKey(saveDataAction.SubKey);
            if (subKey == null)
            {
                Debug.LogError("SubKey not found " + saveDataAction.SubKey);
                return;
            }

            // 送信処理
            if (saveDataAction.IsFail == true)
            {
                SendUpdateSaveData(saveData, saveData.Key, IW_SaveDataElementType.Fail, subKey);
            }
            else
            {
                SendUpdateSaveData(saveData, saveData.Key, saveData.ElementType, subKey);
            }
        }
        #endregion

        #region SaveDataRanking
        /// <summary>
        /// ランキング処理アクションを実行
        /// </summary>
        /// <param name="gimmick">処理するゲームデータ</param>
        /// <param name="action">処理するアクション</param>
        void SetSaveDataRankingAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SaveDataRanking savedataRanking = (IW_GimmickAction_SaveDataRanking)action;

            switch (savedataRanking.RankType)
            {
                case IW_GimmickAction_SaveDataRanking.RankingType.Point:
                    
                    System.Collections.Generic.List<IW_SaveData> saveDatas = new System.Collections.Generic.List<IW_SaveData>();
                    
                    // セーブデータランキングが登録されていない場合はreturn
                    if (savedataRanking.GetSaveDataRanking() != null)
                    {
                        // セーブデータランキングにあるセーブデータリストを取得
                        foreach (IW_SaveData item in savedataRanking.GetSaveDataRanking().GetSaveData())
                        {
                            if (item == null) continue;
                            saveDatas.AddRange(item.gameObject.GetComponentsInChildren<IW_SaveData>());
                        }

                        // 進捗度UI関連
                        List<IW_SaveData.SaveDataElement> resultSaveData = null;
                        if (savedataRanking.GetSaveDataRanking().GetDisplayData().Count > 0)
                        {
                            ListSavedataElement_WithDisplayData(saveDatas.ToArray(), savedataRanking.GetSaveDataRanking().GetDisplayData(), out resultSaveData);
                        }
                        else
                        {
                            ListSavedataElement(saveDatas.ToArray(), out resultSaveData);
                        }
                        int scanCount = 0;
                        int totalCount = 0;
                        string detailList = "";
                        foreach (IW_SaveData.SaveDataElement element in resultSaveData)
                        {
                            // UI反映
                            detailList += element.caption_ + "  " +
                            element.currentPoint_ + " / " +
                            element.maxPoint_ + "\n";

                            scanCount += element.currentPoint_;
                            totalCount += element.maxPoint_;

                        }

                        string currentPoint = "現在のポイント     " + scanCount + " / " + totalCount;
                        PointWindow pointWindow =
                                (PointWindow)PopupManager.Instance.OpenPopup(
                                    "Prefab/Menu/Ranking/PointWindow", false, false);

                        PointUIManager.Instance?.Initialize(pointWindow, detailList, currentPoint, savedataRanking.GetSaveDataRanking());
                    }
                    break;
                case IW_GimmickAction_SaveDataRanking.RankingType.Dominant:
                    SendMakeRankingRequest(savedataRanking);
                    break;
                case IW_GimmickAction_SaveDataRanking.RankingType.Number:
                    // セーブデータランキングが登録されていない場合はreturn
                    if (savedataRanking.GetSaveDataRanking() != null)
                    {
                        // 更新クールタイムが設定されているか確認
                        if (savedataRanking.GetSaveDataRanking().IsUpdateOK())
                        {
                            // タイマースタート
                            savedataRanking.GetSaveDataRanking().StartRestrictTimer();
                            
                            // ギミックデータ内のランキング情報を最新の状態にする
                            RequestRankingGet(
                                savedataRanking.GetSaveDataRanking(), 
                                (IW_SaveRanking rank) =>
                                {
                                    RankingWindow rankWindow = 
                                        (RankingWindow)PopupManager.Instance.OpenPopup(
                                            "Prefab/Menu/Ranking/RankingWindow", false, false);

                                    RankingUIManager.Instance?.Initialize(rankWindow, rank);
                                });                        
                        }
                        else
                        {
                            Debug.LogError("更新間隔が短すぎました " + savedataRanking.GetSaveDataRanking().RankingKey);
                    
                            RankingWindow rankWindow = 
                                    (RankingWindow)PopupManager.Instance.OpenPopup(
                                        "Prefab/Menu/Ranking/RankingWindow", false, false);
                            
                            RankingUIManager.Instance?.Initialize(rankWindow, savedataRanking.GetSaveDataRanking());
                        }
                    }
                    break;
            }
        }
        #endregion

        #region ActivateObjectBundle
        /// <summary>
        /// ゲームオブジェクト一括管理動作を制御
        /// </summary>
        /// <param name="action">処理するギミック</param>
        void SetActivateObjectBundleAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_ActivateObjectBundle activObject = (IW_GimmickAction_ActivateObjectBundle)action;
            int assign = activObject.Assign;
            bool isEnable = activObject.IsEnable;
            bool IsRepeat = activObject.IsRepeat;

            List<GameObject> targetList = activObject.GetReceiver();
            foreach (GameObject target in targetList)
            {
                if (NeedCast(gimmick))
                {
                    SendActivateObjectBundle(target, assign, isEnable, IsRepeat, gimmick.CastType == IW_CastType.Player);
                }
                else
                {
                    // 自身の状態を更新する
                    IW_ActivateObjectBundleList cubeList;
                    if (target != null &&
                        target.TryGetComponent(out cubeList) &&
                        _SetActivateObjectBundleStateList(cubeList, assign, isEnable, IsRepeat))
                    {
                        byte[] state = ActiveBundleStateToByte(cubeList);
                        SetActivateObjectBundle(target, state);
                    }
                    else
                    {
                        // 受信設定側にミスがあるか、送信者と受信者の処理数に差異がある
                        Debug.LogError("IW_GimmickAction_ActivateObjectBundle パラメータ不備");
                    }
                }
            }
        }
        #endregion

        #region GimmickInterface
        void Awake()
        {
            IW_GimmickSynchronize.IsHolder                  += IsHolderSelf;
            IW_GimmickSynchronize.SetHolder                 += SetHolder;
            IW_GimmickSynchronize.ReleaseHolder             += ReleaseHolder;
            IW_HolderSynchronize.OnSyncTransform            += SendTransform;        //持ち物をアバターの位置に合わせる必要がある
            instance = this;
            IW_SoundOperation.OperationFunc = SyncSoundToDataOnlySend;          //音の操作時、bytedataに返す必要がある
            IW_SlideOperation.OperationFunc = SyncSlideToDataOnlySend;          //スライド操作時、bytedataに返す必要がある
            IW_VideoOperation.OperationFunc = SyncVideoToDataOnlySend;          //ビデオ操作時、bytedataに返す必要がある

            IW_EntryAuthorityArea.GlobalAuthoritySelfCheck = CheckEntryAuthorityArea;           //自身が入ったか確認

            OtherAvatarManager.loadAvatarNotice_ = AfterLoadAvatarNotice;

            AwakePDFObject();
            AwakeThumbnail();
        }
        void OnDestroy()
        {
            IW_GimmickSynchronize.IsHolder                  -= IsHolderSelf; 
            IW_GimmickSynchronize.SetHolder                 -= SetHolder;
            IW_GimmickSynchronize.ReleaseHolder             -= ReleaseHolder;
            IW_HolderSynchronize.OnSyncTransform            -= SendTransform;        //持ち物をアバターの位置に合わせる必要がある
            IW_SoundOperation.OperationFunc = null;          //音の操作時、bytedataに返す必要がある
            IW_SlideOperation.OperationFunc = null;          //スライド操作時、bytedataに返す必要がある
            IW_VideoOperation.OperationFunc = null;          //ビデオ操作時、bytedataに返す必要がある
        }

        /// <summary>
        /// スタートイベント
        /// </summary>
        void Start()
        {
            IwSdk.Common.IW_LayerNameList.SetPlayerLayerName("Delta_Player");
            IW_GimmickBase.SetOnCollisionDelegate(GimmickCollisionEnter);                                       // 当たり判定チェック
            IW_GimmickBase.SetServerTimeDelegate(ServerTimeToGimmick);                                          // サーバータイムを取得
            IW_GimmickBase.SetOnTimerDelegate(GimmickTimerEnter);                                               // タイマー処理起動
            IW_GimmickBase.SetExternalExecuteDelegate(GimmickExternalExecute);                                   // 識別名で指定したギミックのExternalExecuteを呼ぶ
            IW_GimmickBase.SetExternalExecuteActionDelegate(GimmickExternalExecuteAction);                       // 識別名で指定したギミックのExternalExecuteActionを呼ぶ
            IW_GimmickBase.SetUISupport_DropDownDelegate(ExtractionDropdownValue);                               // ドロップダウン値を取得する
            IW_GimmickBase.SetOnEnableDelegate(GimmickOnEnable);                                                 // ギミックをアクティブにする

            IW_WorldBuffer.localFileSystemScheme = () => {
                return "";
            };
        }
        #endregion
    }
}
