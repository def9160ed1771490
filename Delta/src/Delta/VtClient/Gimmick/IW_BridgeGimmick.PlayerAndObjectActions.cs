/*
 * Carries out gimmick actions for the local player and for scene objects: sitting on chairs,
 * changing worlds, picking things up, trying on avatars, creating and destroying objects, moving
 * and rotating them, teleporting the player, switching objects on and off, controlling video
 * players and setting animator speed. Each handler gets the triggering gimmick and an action
 * cluster, casts the action to its concrete type and then either applies the effect locally or
 * hands it to a Send method of this partial class, chosen by NeedCast or by the gimmick's cast
 * type. Chair seating shares onChairGimmick_ and onChairObject_ with the SitChairEndedCheck
 * coroutine. World changes use worldRequested_ to block overlapping requests and chain the
 * room/info, ticket/event_info and ticket/check web calls before joining.
 */
using System;
using System.Linq;
using UnityEngine;
using Cinemachine;
using UnityEngine.Playables;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common.Constant;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Delta.VtClient.Gimmick.Chair;
using Delta.Webview;


namespace Delta.VtClient.Gimmick
{
    //2022/4/8 現在実装してあるギミックの実行部分をここに記載
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Seats the local avatar on the chair that owns the action. Every guard must pass: jumping
        /// allowed (a missing area avatar info counts as allowed through the null fallback), on the
        /// ground, not invisible, idle or already in the chair loop, a chair found, not walking,
        /// and no other player seated there. Any failed guard returns quietly with nothing changed.
        /// </summary>
        private void SetChairAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            //No.185 空中浮遊バグ対応
            if (!(UserInfoManager.Instance.AvatarInfo.AreaAvatarInfo?.isCanJump ?? true))
                return;

            //地面に着いているかどうか
            if (!MoveManager.Instance.GetAvatarIsGround())
                return;

            if (UserInfoManager.Instance.UserInfo.InvisibleAvatar)
                return;

            var am = UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager;
            // The Unity object check makes the animation-state test apply only when an animation
            // manager exists. Without one, the state is not checked at all.
            if (am && !am.IsCurrentState(AnimationManager.AnimationType._idle_breath) && !am.IsCurrentState(AnimationManager.AnimationType._on_chair_Loop))
                return;

            // When the action is not a chair station the cast yields null, and the next line turns
            // that into a null chair so the method stops.
            IW_GimmickAction_ChairStation act = action as IW_GimmickAction_ChairStation;
            // GetComponentInParent looks at the action's own GameObject first and then its
            // ancestors, so the station may sit anywhere under the chair hierarchy.
            var chair = act == null ? null : act.gameObject.GetComponentInParent<IW_Chair>();
            if (chair == null)
                return;

            //アバターが歩いている
            if (MoveManager.Instance.GetMoveDir() != 0)
                return;

            // 相手が座っているかどうかチェック
            if (LocalChairManager.Instance.GetOtherPlayerSitCheck(chair))
            {
                return;
            }

            GameObject avatarObj = MoveManager.Instance.Avatar;
            Transform posTransform = MoveManager.Instance.AvatarPosTransform; //posTransform は未使用 削除しない
            Transform headObj = MoveManager.Instance.HeadObj;//headObj は未使用 削除しない
            Transform lhandObj = MoveManager.Instance.LHandObj;//handObj は未使用 削除しない
            Transform rhandObj = MoveManager.Instance.RHandObj;//handObj は未使用 削除しない

            // A chair that has no separate position or direction object falls back to its own
            // transform for both.
            Transform posGetObject = (chair.posGetObject_ == null) ? chair.gameObject.transform : chair.posGetObject_.transform;
            Transform dirGetObject = (chair.dirGetObject_ == null) ? chair.gameObject.transform : chair.dirGetObject_.transform;
            var rot = Quaternion.LookRotation(dirGetObject.forward);
            rot = Quaternion.Euler(0, rot.eulerAngles.y, 0);
            //椅子に座っている時は重力と接地判定をOFF
            MoveManager.Instance.SetGravityUpdate(false);
            // The warp moves the avatar to the seat position and faces it along the direction
            // object's forward vector. Gravity is already off at this point, so the avatar stays
            // at seat height instead of falling.
            MoveManager.Instance.SetWarpMove(posGetObject.position, Quaternion.LookRotation(dirGetObject.forward).eulerAngles);
            // Records the avatar's transform on the chair, which links the chair to whoever sits
            // in it.
            if (avatarObj != null) chair.SitAvatarObject = avatarObj.transform;

            // When already seated (switching chairs), the running end check for the old chair is
            // stopped and a holder cancel is sent for it before the new chair is taken.
            if (onChairGimmick_)
            {
                // Stopping by name only affects coroutines that were started by name, which
                // matches the string form used further down.
                StopCoroutine("SitChairEndedCheck");
                if (onChairObject_ != null)
                {
                    SendGimmick_ChairHolderCancel(onChairObject_);
                }
            }

            onChairGimmick_ = true;
            onChairObject_ = chair;
            // The string form of StartCoroutine passes the new chair as its single argument.
            // Together with the stop above, this keeps at most one end check running.
            StartCoroutine("SitChairEndedCheck", chair);
        }
        /// <summary>
        /// Sends the player to another world or to the lobby. It does nothing while
        /// isSetWorldAction_ is off.
        /// </summary>
        private void SetWorldAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            if (!isSetWorldAction_)
            {
                return;
            }

            IW_GimmickAction_WorldChange act_ = action as IW_GimmickAction_WorldChange;

            // Proceeds only when the action does not use a selection UI, no world request from
            // here is pending and the room manager is not already joining. Otherwise the trigger
            // is ignored.
            if (!act_.isSelectUI_ && !worldRequested_ && !RoomManager.NowRequestJoin())
            {
                // A lobby target skips the room lookup completely and never sets worldRequested_.
                if(act_.isChangeLobby_)
                {
                    InLobby();
                    return;
                }

                // Set before the request goes out so that repeated triggers are ignored while
                // waiting. It is cleared at the end of the room/info callback and on each early
                // return inside it.
                worldRequested_ = true;
                BaseRequestData data;

                if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                {
                    var eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.HasInstance ?
                        SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo : null;
                    if (eventTicketInfo != null)
                    {
                        var currentId = eventTicketInfo.eventId.ToString();
                    }
                }

                // Room情報取得
                data = RoomInfoContainer.GetRequestData(act_.changeWorldKey_, act_.changeWorldName_);

                // Asks the server about the target room by key and name. The callback reads the
                // manager's shared JsonText, so it depends on that text still holding this
                // response.
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/info", WebRequestManager.ReceiveType.Json, data, () =>
                {
                    var res = RoomInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    // A result other than "OK" only writes a debug log. The flag reset at the end
                    // still runs.
                    if (res.__bas.result == "OK")
                    {
                        // 変更先World情報
                        var roomInfo = res.__dat.room;

                        // プロジェクトチェック
                        // 独自プロジェクトのため、ここでプロジェクト検査を行う
                        if (roomInfo.organizationId != SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.organizationId)
                        {
                            // プロジェクトが違うので移動キャンセル
                            var popupOk = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as PopupCommonOk;
                            // A room from another organization than the current ticket info shows
                            // a localized OK popup and cancels the move.
                            popupOk.Initialize(
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_1_1"),
                                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_1_2")
                                );
                            //リクエストフラグを初期化して処理中断
                            worldRequested_ = false;
                            // This return skips the flag reset at the end of the callback, which
                            // is why the flag is cleared just above.
                            return;
                        }
                        // チケットイベントチェック
                        if (roomInfo.eventId != 0 && roomInfo.eventId != SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId)
                        {
                            // イベント情報を取得してイベントチケットやイベントエリアのチェック
                            var postData = TicketEventInfoContainer.GetRequestData(roomInfo.eventId);

                            // The room belongs to an event other than the current one, and its id
                            // is not zero. The event's info is fetched before any join. The outer
                            // callback carries on right after starting this request, so
                            // worldRequested_ is cleared before this response arrives.
                            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("ticket/event_info", WebRequestManager.ReceiveType.Json, postData, () =>
                            {
                                var eventRes = TicketEventInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                // A failed event_info response only logs. No popup opens and
                                // nothing moves.
                                if (eventRes.__bas.result == "OK")
                                {
                                    // イベント情報を取得する
                                    var eventInfo = eventRes.__dat;
                                    // チケットのステータスで文言を切り替え
                                    var message = eventInfo.haveTicket ?
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_2_1") : // 「移動するとスキップした案内画面に戻ります」
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_2_2"); // 「エントランスへ移動するとチケット購入が終了します。」

                                    // The explanation button is built only for one configured
                                    // project id and stays null otherwise.
                                    Delta.Ui.Common.PopupSetWorld.Param postButton = null;
                                    // [pike対応]説明ボタン
                                    if (AppConfig.projectId == AppConfig.ProjectId.Pike)
                                    {
                                        postButton = new PopupSetWorld.Param(
                                               Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_7_1"), // 説明を読む
                                               () => // 「説明を読む」ボタンでW表示
                                               {
                                                   // WEBVIEWでURLページを開く
                                                   var root = PopupManager.Instance.transform.root;
                                                   // Opens the current ticket's preview URL with
                                                   // "/simple" appended, in a webview with a close
                                                   // button under the popup root, hiding chat.
                                                   SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_SimpleCloseButton(
                                                          $"{SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.ticketPreviewURL}/simple",
                                                          null, null, root, WebviewControl.HideUIType.Chat
                                                       );

                                                   // Indicateを確実に不透明にし、入力を受け付けるよう、OrderInLayerを設定する
                                                   var area = root.GetComponentInChildren<IndicateArea>();
                                                   area.GetComponent<Canvas>().sortingOrder = 101;
                                               }, false, "se_common_ok" // boolはタブレットを非表示にするか、seはボタンのサウンドタイプ
                                           );
                                    }

                                    // The purchase button is built only when the user has no
                                    // ticket for that event. It opens the event's ticket URL the
                                    // same way.
                                    Delta.Ui.Common.PopupSetWorld.Param preButton = null;
                                    // 入場チケット購入
                                    if (!eventInfo.haveTicket)
                                    {
                                        preButton = new PopupSetWorld.Param(
                                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_3_1"), //「入場チケットのご購入はこちらから」
                                            () => // 「入場チケットのご購入はこちらから」ボタンを押した時の処理
                                            {
                                                // WEBVIEWでURLページを開く
                                                var root = PopupManager.Instance.transform.root;
                                                SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_SimpleCloseButton(eventInfo.ticketURL, null, null, root, WebviewControl.HideUIType.Chat);

                                                // Indicateを確実に不透明にし、入力を受け付けるよう、OrderInLayerを設定する
                                                var area = root.GetComponentInChildren<IndicateArea>();
                                                area.GetComponent<Canvas>().sortingOrder = 101;
                                            }, false, "se_common_ok" // boolはタブレットを非表示にするか、seはボタンのサウンドタイプ
                                        );
                                    }

                                    // パスワードエラーなどで処理を中断する場合はnullになる
                                    if (eventInfo.eventTicketInfo.eventAreaInfos == null)
                                    {
                                        // With no area list, a generic error popup is shown and
                                        // the flow ends, resetting the flag so the gimmick can be
                                        // used again.
                                        var popupOk = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as PopupCommonOk;
                                        popupOk.Initialize(
                                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_common_title"),
                                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_4_1")
                                            );
                                        //リクエストフラグを初期化して処理中断
                                        worldRequested_ = false;
                                        return;
                                    }

                                    // エリア情報内のRoomと、選択しているRoomが一致するデータを抽出する
                                    EventAreaInfo area = null;

                                    // A linear search for the area whose room matches the target.
                                    // With areas A(room1) and B(room2) and target room2, area
                                    // becomes B. If several match, the last one wins. If none
                                    // match, area stays null and is still passed on.
                                    foreach (var eItem in eventInfo.eventTicketInfo.eventAreaInfos)
                                    {
                                        if (eItem.roomUuid == roomInfo.roomUuid)
                                        {
                                            area = eItem;
                                        }
                                    }

                                    // イベントチケットを取得していないので購入する画面が開く
                                    var popupWorld = PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/SetWorldPopup", false)
                                        as PopupSetWorld;
                                    // Opens the world popup with the title, the event ticket info,
                                    // the matched area and the ticket message. Its four button
                                    // slots are OK, the optional explanation button, Cancel and
                                    // the optional purchase button. Cancel has an empty handler
                                    // and passes true for hiding the tablet. OK runs the ticket
                                    // logic below.
                                    popupWorld.Initialize(
                                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_5_1"),
                                        eventInfo.eventTicketInfo, area, message,
                                        new PopupSetWorld.Param( // ボタンが２つなので、preButtonが独自のままか、基本パラメータが走るようにする
                                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                                            new System.Action(() =>
                                            {
                                                // もし、チケットを購入していない場合の処理
                                                if (!eventInfo.haveTicket)
                                                {
                                                    // Without a ticket at the time the popup opened, OK
                                                    // checks with the server again. A ticket bought
                                                    // through the purchase button in the meantime is
                                                    // then picked up.
                                                    var postTicketData = TicketCheckContainer.GetRequestData(roomInfo.eventId);

                                                    //チケット情報を更新を呼ぶ
                                                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("ticket/check", WebRequestManager.ReceiveType.Json, postTicketData, () =>
                                                    {
                                                        // A non-OK ticket/check result does nothing further,
                                                        // so the popup's OK press ends silently.
                                                        var resC = TicketCheckContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                                                        if (resC.__bas.result == "OK")
                                                        {
                                                            // チケットStatusを更新し、再度チケット移動処理から始める
                                                            eventInfo.haveTicket = resC.__dat.haveTicket;

                                                            if (resC.__dat.haveTicket)
                                                            {
                                                                // RoomAllowCheck decides whether entry is allowed.
                                                                // Only on true does the flow go on to the password
                                                                // check, which gets the area, event, room and
                                                                // action.
                                                                if (!RoomAllowCheck(area, eventInfo))
                                                                {
                                                                    //入場済みのワールドに行こうとしたら
                                                                    return;
                                                                }
                                                                else
                                                                {
                                                                    PassWordCheck(area, eventInfo,roomInfo, act_);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Without a ticket, RoomAllowCheck is still called,
                                                                // but its result is not used and no password check
                                                                // or join follows here.
                                                                RoomAllowCheck(area, eventInfo);
                                                            }
                                                        }
                                                    });
                                                }
                                                else
                                                {
                                                    // A ticket held from the start goes straight to the
                                                    // allow check and then to the password check, with
                                                    // no server round trip.
                                                    if (!RoomAllowCheck(area, eventInfo))
                                                    {
                                                        //入場済みのワールドに行こうとしたら
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        PassWordCheck(area, eventInfo,roomInfo, act_);
                                                    }
                                                }
                                            }
                                            ), false, "se_common_ok"),
                                        // 配信情報　※　主催者side
                                        postButton,
                                        new PopupSetWorld.Param(
                                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                                            ()=> { return; },
                                            true,"se_common_cancel"
                                        ),
                                        // 購入ボタン（イベントチケット購入済みの時は表示しない)
                                        preButton
                                        );
                                }
                                else
                                {
                                    Debug.Log("WorldLiset Response Err");
                                }
                            });
                        }
                        else
                        {
                            // When the room has no event (id 0) or belongs to the current event,
                            // it is joined directly. The event id is passed as a string, along
                            // with the action's spawn point name.
                            RoomManager.Join(roomInfo, roomInfo.eventId.ToString(), null, null, act_.spawnPointName_);
                        }
                    }
                    else
                    {
                        Debug.Log("WorldLiset Response Err");
                    }
                    // Runs once the room/info response has been handled. Every early return above
                    // clears the flag itself, because returning skips this line.
                    worldRequested_ = false;
                });
            }
        }

        /// <summary>
        /// Grabs a pickup gimmick with the current hand. It stops when that hand already holds
        /// something or when this gimmick is already picked up.
        /// </summary>
        private void PickupAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            if (isPickedUp(HandType))
                return;

            if (isPickedUp(gimmick))
                return;

            IW_Pickup pickup = gimmick as IW_Pickup;

            IW_GimmickAction_Pickup act_ = action as IW_GimmickAction_Pickup;
            if (act_ != null)
            {
                // Maps the controller's hand enum to the SDK's: L stays L and every other value
                // becomes R.
                act_.HandType = HandType == HandControllerBase.HandType.L ? IwSdk.Common.Constant.HandType.L : IwSdk.Common.Constant.HandType.R;
                AttachPlayer(gimmick, act_);
            }

            // Runs even when the action is not a pickup action and nothing was attached.
            UserInfoManager.Instance.AvatarInfo.SetnonVRLHand();

            // The grab icon is shown only for pickups that can be released.
            if (!pickup.IsCannotRelease)
                MainMenu.Instance.Middle.SetGrabIcon(true);
        }

        /// <summary>
        /// Lets the player try on an avatar given by the action's binary code. A missing action or
        /// an empty code does nothing. The flow is: fetch the binary info, then load the asset
        /// bundle for that binary version, then swap the local model.
        /// </summary>
        private void TryOnAvatarAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_TryOnAvatar act_ = action as IW_GimmickAction_TryOnAvatar;
            if (act_ != null && !string.IsNullOrEmpty(act_.BinaryCode))
            {
                var data = BinaryInfoAvatarContainer.GetRequestData(act_.BinaryCode);
                //リクエスト送信
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(BinaryInfoAvatarContainer.URL, WebRequestManager.ReceiveType.Json, data, async () =>
                {
                    // A non-OK result logs the error code from the response's error block and
                    // changes nothing.
                    var res = BinaryInfoAvatarContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    if (res.__bas.result == "OK")
                    {
                        var dat = res.__dat;
                        //アバターの情報が取れたので、
                        // あとはその本体をとれるようにしてAvatarInfoに放り込む
                        await SingletonMonoBehaviour<IW_Bridge>.Instance.GetComponent<AsyncBundleLoader>().StartBundleLoadAsync(act_.BinaryCode, CategoryId.Avatar, false,dat.binaryInfo.binaryVersion, (isSuccess, requestName, assetName, isInstantiated, femaleMotion, obj, context) =>
                        {
                            // The loader callback returns isSuccess. On success the binary info
                            // becomes an AvatarInfo registered as the trial avatar, even when no
                            // object came back.
                            if (isSuccess)
                            {
                                AvatarInfo avatarInfo = BinaryInfoToAvatarInfo(dat);
                                SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.TryalAvatarInfo(avatarInfo);
                                if (isSuccess && obj != null)
                                {
                                    // The loaded asset is cloned unless the loader already
                                    // instantiated it. The as-cast yields null for anything that
                                    // is not a GameObject, which skips the motion setup.
                                    GameObject originalAvatarModel = (isInstantiated ? obj : UnityEngine.Object.Instantiate(obj)) as GameObject;
                                    if (originalAvatarModel != null)
                                    {
                                        // 動作類の初期化等のセットアップ
                                        IW_Bridge.OriginalAvatarSetUp(femaleMotion, originalAvatarModel);
                                    }

                                    // For networked gimmicks, the network player manager is given
                                    // the default original avatar info before the local model is
                                    // replaced.
                                    if (NeedCast(gimmick))
                                    {
                                        SingletonMonoBehaviour< NetworkPlayerManager >.Instance.SetMyAvatarInfo(SingletonMonoBehaviour< UserInfoManager > .Instance.UserInfo.DefaultInfo.OriginalAvatarInfo);
                                        SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(originalAvatarModel);
                                    }
                                    else
                                    {
                                        //切り替わった後のアバターのサイズが変わる場合があるので、現在アバターの値を保持
                                        float currentHeight = MoveManager.getInstance.Height;

                                        SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(originalAvatarModel);
                                        //保持していた値を
                                        SingletonMonoBehaviour<MoveManager>.Instance.NetworkHeight = currentHeight;
                                    }
                                    // Final setup runs on the new model in both branches.
                                    SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(originalAvatarModel);
                                }
                            }
                            else
                            {
                                Debug.LogError("トライアルアバター実体化失敗");
                            }
                            return isSuccess;
                        }, null, null);
                    }
                    else
                    {
                        ErrorContainer res_Err = res.__err;
                        // 表示系だけでいいと思うので エラーメッセージでしかないし。
                        Debug.LogError("エラー " + res_Err.errCode);
                    }
                });
            }
        }

        /// <summary>
        /// Requests creation of an entity only when the action is a create action with an object
        /// assigned. It passes the action, the gimmick's own GameObject and the gimmick.
        /// </summary>
        private void CreateObjectAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_ObjectCreate act_ = action as IW_GimmickAction_ObjectCreate;
            if (act_ != null)
            {
                if(act_.createObject_ != null)
                {
                    CreateRequestEntity(act_, gimmick.gameObject, gimmick);
                }
            }
        }

        /// <summary>
        /// Calls DestroyObject once for each receiver, skipping null entries.
        /// </summary>
        private void DestoryObjectAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            var act = action as IW_GimmickAction_ObjectDestroy;
            foreach (var rec in act.GetReceiver())
            {
                if (rec != null)
                {
                    DestroyObject(rec, act, gimmick);
                }
            }
        }

        /// <summary>
        /// Moves every non-null receiver by the action's offset and then sends the resulting
        /// absolute position. The flush flag is set when the gimmick's cast type is
        /// NetworkWithFlush.
        /// </summary>
        private void AddPos(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_AddPos act_ = action as IW_GimmickAction_AddPos;
            if (act_ == null)
                return;

            foreach (var rec in act_.GetReceiver())
            {
                if (rec != null)
                {
                    if (act_.isWorld_)
                    {
                        // World mode adds the offset along the world axes, whatever way the object
                        // faces.
                        rec.transform.position += act_.addPosValue_;
                    }
                    else
                    {
                        // Local mode uses Translate, which defaults to the object's own axes, in
                        // three steps along right, up and forward. An object turned 90 degrees
                        // about Y with offset (1,0,0) moves along world -Z.
                        rec.transform.Translate(Vector3.right * act_.addPosValue_.x);
                        rec.transform.Translate(Vector3.up * act_.addPosValue_.y);
                        rec.transform.Translate(Vector3.forward * act_.addPosValue_.z);
                    }
                    SendAddPos(rec, rec.transform.position,gimmick,gimmick.CastType == IW_CastType.NetworkWithFlush);
                }
            }
        }

        /// <summary>
        /// Turns every non-null receiver by the action's Euler angles and sends the resulting
        /// absolute angles, with flush when the cast type is NetworkWithFlush.
        /// </summary>
        private void AddRotation(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_AddRotation act_ = action as IW_GimmickAction_AddRotation;
            if (act_ == null)
                return;

            foreach (var rec in act_.GetReceiver())
            {
                if (rec != null)
                {
                    // Multiplying on the right applies the extra rotation about the object's local
                    // axes, not the world axes.
                    rec.transform.rotation *= Quaternion.Euler(act_.addRotateValue_);
                    SendAddRotation(rec, rec.transform.rotation.eulerAngles, gimmick, gimmick.CastType == IW_CastType.NetworkWithFlush);
                }
            }
        }

        /// <summary>
        /// Teleports the local player. Any seated state is cleared first, so the warp does not
        /// leave the player marked as on a chair.
        /// </summary>
        private void TeleportPlayerAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_TeleportPlayer act_ = action as IW_GimmickAction_TeleportPlayer;

            if (MoveManager.Instance != null && MoveManager.Instance.OnChair)
            {
                MoveManager.Instance.OnChair = false;
            }

            switch (act_.settingType)
            {
                // Transform mode reads the target's current world position and rotation when the
                // action runs. An unset target returns after the chair flag was already cleared.
                case IW_GimmickAction_TeleportPlayer.SettingType.Transform:
                    Transform trans_ = act_.transform_;
                    if (trans_ == null)
                        return;

                    // The move is applied locally first and then sent with the same values.
                    // Setting types other than these two move nothing.
                    SetTransform(trans_.position, trans_.rotation.eulerAngles);
                    SendTransform(trans_.position, trans_.rotation.eulerAngles);
                    break;
                case IW_GimmickAction_TeleportPlayer.SettingType.Vector:
                    SetTransform(act_.position_, act_.rotation_);
                    SendTransform(act_.position_, act_.rotation_);
                    break;
            }
        }

        /// <summary>
        /// Switches receivers on or off. A non-empty ActiveList is matched to receivers by index;
        /// otherwise each receiver follows the repeat or enable setting.
        /// </summary>
        private void SetActiveAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            var act_ = action as IW_GimmickAction_SetActive;
            if (act_ == null)
                return;

            if (act_.ActiveList != null && act_.ActiveList.Count > 0)
            {
                // Each entry's sign picks the state: positive switches on, negative switches off,
                // zero leaves the receiver alone. With ActiveList [1,0,-1] and receivers A, B and
                // C, A goes on, B is untouched and C goes off. The loop stops at the first index
                // that has no receiver.
                for (int i = 0; i < act_.ActiveList.Count; i++)
                {
                    if (act_.GetReceiver().Count <= i)
                        break;

                    var rec = act_.GetReceiver()[i];
                    if (rec != null && act_.ActiveList[i] != 0)
                    {
                        SendSetActive(rec, act_, act_.ActiveList[i] > 0 ? true : false,gimmick, gimmick.CastType == IW_CastType.NetworkWithFlush);
                    }
                }
            }
            else
            {
                foreach (var rec in act_.GetReceiver())
                {
                    if (rec != null)
                    {
                        // Repeat mode flips each receiver from its current state. Otherwise a
                        // change is sent only when the receiver differs from isEnable_.
                        if (act_.isRepeate_)
                        {
                            SendSetActive(rec, act_, !rec.activeSelf,gimmick, gimmick.CastType == IW_CastType.NetworkWithFlush);
                        }
                        else
                        {
                            if (act_.isEnable_ != rec.activeSelf)
                            {
                                SendSetActive(rec, act_, act_.isEnable_,gimmick, gimmick.CastType == IW_CastType.NetworkWithFlush);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Controls the video player linked to the action. Local gimmicks apply it directly;
        /// networked ones send it.
        /// </summary>
        private void VideoPlayerControlAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_VideoPlayerControl act_ = action as IW_GimmickAction_VideoPlayerControl;
            if(act_.ControlVideoPlayer == null)
            {
                return;
            }
            IW_VideoPlayer vP = act_.ControlVideoPlayer;
            if (vP != null)
            {
                if (!NeedCast(gimmick))
                {
                    // A negative current index falls back to clip 0, and a non-negative
                    // PlayClipIdx on the action overrides it. For example, current -1 with
                    // PlayClipIdx -1 gives 0, and PlayClipIdx 2 gives 2.
                    int index = vP.CurrentPlayIndex < 0 ? 0 : vP.CurrentPlayIndex;
                    if (act_ != null && act_.PlayClipIdx >= 0)
                    {
                        index = act_.PlayClipIdx;
                    }
                    // The playback position passed is the time elapsed since the action's start
                    // time, measured on IWTime.
                    SetVideoGimmick(vP, act_.ControlType, IWTime.CurrentTime - act_.StartTime, index,act_.PlayVideoClip);
                }
                else
                {
                    if (vP != null)
                    {
                        // The networked path sends the whole action, so index and timing are
                        // worked out elsewhere.
                        SendVideoData(vP, act_.ControlType, act_, gimmick.CastType == IW_CastType.NetworkWithFlush);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the animator speed on every receiver. Networked gimmicks send it (with flush when
        /// the cast type is NetworkWithFlush) and local ones apply it directly.
        /// </summary>
        private void SetAnimatorSpeedSetAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SetAnimatorSpeed act = action as IW_GimmickAction_SetAnimatorSpeed;

            if (NeedCast(gimmick))
            {
                foreach (var rec in act.GetReceiver())
                {
                    SendAnimatorSpeed(rec, act.setSpeed_,gimmick.CastType == IW_CastType.NetworkWithFlush);
                }
            }
            else
            {
                foreach (var rec in act.GetReceiver())
                {
                    SetAnimatorSpeed(rec, act.setSpeed_);
                }
            }
        }
    }
}
