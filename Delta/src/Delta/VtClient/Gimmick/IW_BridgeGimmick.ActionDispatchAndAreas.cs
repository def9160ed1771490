/*
 * Routes the action clusters of a triggered gimmick to one handler per action type, and manages
 * the yellow selection outline on picked objects. It also wires area callbacks and keeps the area
 * lists, and it decides when web video screens and video or share-camera menus are shown or
 * started. ExecuteActions is the hub: each handler it calls checks NeedCast to choose between
 * sending the change to the room and applying it locally. SetupArea fills the area lists that
 * ClearChatAreaList empties. CheckPlayVideoArea relies on each player's TryPlay flag to start or
 * stop a screen only when the avatar crosses its radius.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using System;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Core;
using Delta.Avatar;
using UnityEngine.Playables;
using Delta.Device;
using Newtonsoft.Json;
using Delta.Network.Container;
using VRM;
using Delta.VtClient.Gimmick.Chair;
using Delta.Network;
using Caldatra.Bassist;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// ギミックアクション実行
        /// </summary>
        /// <param name="gimmick">対象のギミック</param>
        /// <param name="actions">ギミックアクション</param>
        private void ExecuteActions(IW_GimmickBase gimmick, IW_GimmickActionCluster[] actions)
        {
            // ローカルクライアントに対してのアクション実行通知
            // ギミック種別/ギミック名/ギミックID/GimmickGroupID適用者数/TriggerID存否/Trigger送信者数/Action内容
            gimmick.ExecuteLocalNotifyOnExecute(actions);

            // The local notification above runs once for the whole batch before any action runs.
            // The actions then run in array order, so a later action in the same array can
            // override an earlier one on the same receiver.
            foreach (var action in actions)
            {
                // Null entries in the action array are skipped rather than stopping the batch, so
                // the remaining actions still run.
                if (action == null)
                {
                    continue;
                }

                // The type reported by the cluster picks the handler, and most handlers cast the
                // cluster to a concrete action class. The type and the concrete class must match.
                // A type with no case below falls out of the switch and is silently ignored,
                // because there is no default branch.
                IW_GimmickActionType actionType = action.GetActionType();
                switch (actionType)
                {
                    case IW_GimmickActionType.SET_COLOR: // 色付きアクション.
                        SetColorAction(gimmick, action);
                        break;

                    case IW_GimmickActionType.SET_ROTATION: // 回転アクション.
                        SetRotateAction(gimmick, action);
                        break;

                    case IW_GimmickActionType.SET_POS: // 位置設定アクション.
                        SetPosAction(gimmick, action);
                        break;

                    case IW_GimmickActionType.SET_SLIDE: // スライドアクション.
                        SetSlideAction(gimmick, action);
                        break;

                    case IW_GimmickActionType.SET_SOUND: // サウンドアクション.
                        SetSoundAction(gimmick, action);
                        break;

                    case IW_GimmickActionType.SET_SIT: // 椅子アクション.
                        SetChairAction(gimmick, action);
                        break;

                    case IW_GimmickActionType.SET_WORLD: //ワールド移動アクション.
                        SetWorldAction(gimmick, action);
                        break;

                    case IW_GimmickActionType.PICKUP: //ピックアップ.
                        PickupAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.TRYON_AVATAR: //アバター着せ替え.
                        TryOnAvatarAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.CREATE_OBJECT: //オブジェクト生成アクション.
                        CreateObjectAction(gimmick, action);
                        break;

                    case IW_GimmickActionType.DESTORY_OBJECT: //オブジェクト削除アクション.
                        DestoryObjectAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ADD_POS: // 位置加算アクション.
                        AddPos(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ADD_ROTATION: // 回転加算アクション.
                        AddRotation(gimmick, action);
                        break;
                    case IW_GimmickActionType.TELEPORT_PLAYER: //移動体乗降アクション.
                        TeleportPlayerAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_GIMMICK_ACTIVE: // アクティブアクション.
                        SetActiveAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.VIDEO_PLAYER_CONTROLL: // ビデオプレイヤーコントロールアクション
                        VideoPlayerControlAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ANIMATOR_SPEED: // アニメーター再生速度アクション.
                        SetAnimatorSpeedSetAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ANIMATOR_PARAM_INT: // アニメーターint型パラメータ設定アクション.
                        SetAnimatorParamInt(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ANIMATOR_PARAM_FLOAT: // アニメーターfloat型パラメータ設定アクション.
                        SetAnimatorParamFloat(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ANIMATOR_PARAM_BOOL: // アニメーターbool型パラメータ設定アクション.
                        SetAnimatorParamBool(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ANIMATOR_PARAM_TRIGGER: // アニメーターtrigger型パラメータ設定アクション.
                        SetAnimatorParamTrigger(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_PARTICLE_PLAY: // パーティクル制御アクション.
                        SetParticlePlayAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_COMPONENT_ACTIVE: // コンポーネントアクティブアクション.
                        SetComponentActiveAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_VELOCITY: // ベロシティ設定アクション
                        SetVelocity(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_FORCE: // 力を加えるアクション
                        SetForce(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_PROCEDURE_CALL: // プロシージャコールアクション.
                        SetProcedureCallAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_TEXT: // テキスト入力アクション.
                        SetTextAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ANGULAR_VELOCITY: // 角速度設定アクション
                        SetAngularVelocity(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_LIGHT: // ライト制御
                        SetLightAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.TIMELINE_ACTION: // Timeline
                        TimelineAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_MATERIAL: // Material設定アクション.
                        SetMaterialAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.POSTPROCESS: // PostProcess設定アクション
                        PostProcessAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SWITCH_CAMERA: // CameraOnOff
                        SwitchCameraAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.TARGET_TEXTURE_CAMERA_ACTIVE: // Camera On Off
                        TargetTextureCameraActiveAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_CHATPICKUP: // ChatPickup
                        SetChatPickupInfo(gimmick, action);
                        break;
                        
                    case IW_GimmickActionType.SET_URL: //URL遷移
                        SetURLAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SELFIE_CAMERA: //セルフィーカメラ
                        SelfieCamera(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_TOUCH_PLAYER:
                        SetTouchPlayer(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_AMBIENT_LIGHT:
                        SetAmbientLightAction(gimmick,action);
                        break;
                    case IW_GimmickActionType.SET_DIRECTIONAL_LIGHT:
                        SetDirectionalLightAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ROOM_DOOR:
                        SetRoomDoor(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_ROOM_PRESENT:
                        SetRoomPresent(gimmick, action);
                        break;

                    case IW_GimmickActionType.SET_LOCALNOTIFY_CHECK: // ローカルギミック通知が許可されているか
                        LocalNotifyPermissionCheck(gimmick, action);
                        break;

                    case IW_GimmickActionType.SET_TIME_OFFSET: // 共有時刻の調整アクション.
                        ScheduleOffsetAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.PDF_DISPLAY: // PDF表示
                        PDFDisplayAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_VALUE_STORET: //Int・Float・Bool値ストアギャラリー
                        ValueStoretAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.FADE_COLOR: //全体フェードアクション
                        FadeColorAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_TEXTURE:
                        SetTextureAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_FLAG_STORET: //flag変数ストア
                        FlagStoretAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.WEB_PAGE_DISPLAY:
                        WebPageDisplayAction(gimmick, action);
                        break;                    
                    case IW_GimmickActionType.SET_RENDERER_VISIBILITY: // MeshRenderer可視状態設定アクション
                        SetRendererVisibilityAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_WEBVIDEO_PLAYER: // WebVideoPlayer
                        SetWebVideoPlayerAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SET_LIVEVIDEO_PLAYER: // LiveVideoPlayer
                        SetLiveVideoPlayerAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SEND_LOG_KEY: //ユーザーログ送信アクション
                        SendLogKeyAction(gimmick, action);
                        break;                 
                    case IW_GimmickActionType.IMAGE_FULL_SCREEN: // リッチコンテンツ画像全表示.
                        SetImageFullScreenAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.PDF_FULL_SCREEN: // リッチコンテンツPDF全表示.
                        SetPDFFullScreenAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.PAYMENT: // 決済.
                        SetPaymentAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SAVE_DATA_UPDATE: // 保存データ.
                        SetSaveDataUpdateAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.SAVE_DATA_RANKING: // 保存データランキング.
                        SetSaveDataRankingAction(gimmick, action);
                        break;
                    case IW_GimmickActionType.ACTIVATE_OBJECT_BUNDLE: // アクティベートオブジェクト切り替えアクション.
                        SetActivateObjectBundleAction(gimmick, action);
                        // Actions that are handled through local notification are grouped from
                        // this point on.
                        break;
                    // ローカル通知処理アクションはここ
                    case IW_GimmickActionType.ACTION_ON_TIMER:
                        OnTimerAction(gimmick, action);
                        break;
                }
            }
        }

        /// <summary>
        /// 該当ギミックが他者に伝播する処理が伴うかどうか
        /// </summary>
        /// <param name="gimmick"></param>
        private bool NeedCast(IW_GimmickBase gimmick)
        {
            // ローカルギミックの場合伝播不要
            if (gimmick.CastType == IW_CastType.LOCAL)
            {
                // A LOCAL gimmick only ever changes this client's scene, even when the client is
                // in a room.
                return false;
            }

            // ルームに入場していない場合は伝播不要
            if (!IWClient.Instance.inRoom)
            {
                // Outside a room there is nobody to send to, so even a networked gimmick is
                // applied directly on this client.
                return false;
            }

            // True means the caller must send the change and must not apply it locally. The
            // handlers below use this result to pick between their Send and Set variants.
            return true;
        }

        // ギミックへのインタラクト可/不可設定
        public void EnableInteractGimmick(bool enable)
        {
            // Only stores the flag in enableInteract_; the code that reads it to allow or block
            // interaction is elsewhere in the class.
            enableInteract_ = enable;
        }

        /// <summary>
        /// Shows a yellow outline on the selected object and marks which descendants must not be
        /// outlined. For chairs, it returns early without any outline when the chair cannot be
        /// chosen right now.
        /// </summary>
        private void Select(GameObject selObj)
        {
            // ローカルプレイヤーの椅子判定を待つ必要があるため、椅子判定の場合は判定結果が出てから輪郭線を表示する
            var chair = selObj.GetComponent<IW_Chair>();
            // A chair gets no outline if the avatar is moving, if another player occupies it, or
            // if the area forbids jumping. Any of these conditions means an early return.
            if (chair != null)
            {
                // 椅子の指定に関しては、移動していない場合に使用可能なものに限る
                if (MoveManager.Instance.GetMoveDir() != IW_MoveDir.STOP)
                {
                    return;
                }
                // 他の人が使用していたら指定受付しない
                if (LocalChairManager.Instance.GetOtherPlayerSitCheck(chair))
                {
                    return;
                }
                // ジャンプ制限時に一般アバターが椅子を選択できないようにする
                if (!(UserInfoManager.Instance.AvatarInfo.AreaAvatarInfo?.isCanJump ?? true))
                {
                    return;
                }
            }
            //選択されたものが輪郭線非表示用のオブジェクトを子に持っていたら削除する
            foreach (var cutParts in selObj.GetComponentsInChildren<IW_OutlineSuppression>())
            {
                Destroy(cutParts);
            }

            //別のgimmick収容オブジェクトを子に持っていたらその子を一切削除しない bool配列化を取る(Multiギミック対策extend(このギミーック親とみなせない)の場合は書く
            bool nextCutParts = false;
            IW_GimmickBase[] checkGimmick = selObj.GetComponents<IW_GimmickBase>();
            foreach (IW_GimmickBase gimmick in checkGimmick)
            {
                if (gimmick != null)
                {
                    if(!gimmick.InteractChild)
                    {
                        nextCutParts = true;
                    }
                }
            }

            //子以下を輪郭線非表示・表示に、切りたいけど実際に持っている場合は断念変更するものを判定し最終判断を決める、Trueは輪郭線を変更しない指示で動いている。
            for (int i = 0; i < selObj.transform.childCount; i++)
            {
                SuppresOutlineRecursive(selObj.transform.GetChild(i).gameObject, false, nextCutParts);
            }            
            // The outline is added only once. Selecting an already outlined object keeps its
            // existing colour, mode and width. Any exception during setup is logged as a warning
            // and does not propagate to the selection caller.
            try//新規追加時エラー吐くパターンあるのでtry
            {
                if (!selObj.GetComponent<Outline>())
                {
                    //反映したいものにコンポーネントを付与
                    var outline = selObj.AddComponent<Outline>();
                    // 輪郭線を全体に表示
                    outline.OutlineMode = Outline.Mode.OutlineAll;
                    // 輪郭線の色を黄に設定
                    outline.OutlineColor = Color.yellow;
                    // 輪郭線の太さを5に
                    outline.OutlineWidth = 5f;
                }
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogWarning("Gimmick select outline warning : " + e);
            }
        }

        /// <summary>
        /// 配下のオブジェクトの輪郭線切り替えスクリプト配置、配下にギミック混合している場合は次ターンの設定が為される
        /// </summary>
        /// <param name="execTarget">実行対象オブジェクト</param>
        /// <param name="cutOutline">実行オブジェクトの切り替え可否true:不可 false可</param>
        /// <param name="nextCut">実行オブジェクトの配下ギミックの切り替え可否true:不可 false可</param>
        private void SuppresOutlineRecursive(GameObject execTarget,bool cutOutline,bool nextCut)
        {
            //Nullチェック用
            if (execTarget == null)
            {
                return;
            }
            // A suppressed parent forces suppression on every descendant, including those carrying
            // their own gimmicks, so one cut hides the whole branch.
            if (cutOutline == true)
            {//現在が削除済みであれば対象は削除不要であることに移る。
                // The marker is added only if missing, so walking the same object twice never
                // stacks duplicate components.
                if (execTarget.GetComponent<IW_OutlineSuppression>() == null)
                {
                    execTarget.AddComponent<IW_OutlineSuppression>();
                }
                for (int i = 0; i < execTarget.transform.childCount; i++)
                {
                    //現在は削除済みの指示、配下にギミックを抱えていたとしても削除で統一
                    SuppresOutlineRecursive(execTarget.transform.GetChild(i).gameObject, true, nextCut);
                }                
            }
            else
            {
                IW_GimmickBase[] checkGimmick = execTarget.GetComponents<IW_GimmickBase>();
                // Plain objects with no gimmick are never marked themselves. They only forward the
                // flags, so a nested gimmick deeper down is still judged by the nextCut value of
                // its closest gimmick ancestor.
                if (checkGimmick.Length == 0)
                {//このオブジェクトにギミックスクリプトが無ければ、余計な輪郭線削除機能を走らせなくてよい。
                    for (int i = 0; i < execTarget.transform.childCount; i++)
                    {
                        SuppresOutlineRecursive(execTarget.transform.GetChild(i).gameObject, cutOutline, nextCut);
                    }
                }
                else if (nextCut == true)
                {
                    //現在が削除済みであれば対象は削除不要であることに移る。
                    if (execTarget.GetComponent<IW_OutlineSuppression>() == null)
                    {
                        execTarget.AddComponent<IW_OutlineSuppression>();
                    }
                    for (int i = 0; i < execTarget.transform.childCount; i++)
                    {
                        SuppresOutlineRecursive(execTarget.transform.GetChild(i).gameObject, true, nextCut);
                    }
                }
                else
                {
                    //変更前の所属オブジェクトにギミックスクリプトがないか判定するための変数
                    bool nextCutCheckScript = true;
                    foreach (IW_GimmickBase gimmick in checkGimmick)
                    {//順序を変えたため、ギミックを持っていて輪郭線消したくない場合が発生しないのでギミック持ち前提の保存手法
                        if (gimmick != null)
                        {
                            if (!gimmick.InteractChild)//特定のギミック以下を線の維持にしたいかの判定
                            {
                                nextCutCheckScript = true;
                            }
                        }
                    }                    
                    for (int i = 0; i < execTarget.transform.childCount; i++)
                    {
                        //輪郭線の処理は最終層だけで十分なので非表示指示可
                        SuppresOutlineRecursive(execTarget.transform.GetChild(i).gameObject, false, nextCutCheckScript);
                    }
                }
            }
        }

		/// <summary>
		/// Unselect has no extra logic; it removes the outline and the markers through the shared
		/// static helper.
		/// </summary>
		private void Unselect(GameObject selObj)
        {
			ObjectDeactive(selObj);
        }

        /// <summary>
        /// Static so it can be used without a bridge instance. It removes the Outline from selObj
        /// and every IW_OutlineSuppression in its subtree, including selObj itself. This undoes
        /// both halves of what Select added.
        /// </summary>
        public static void ObjectDeactive(GameObject selObj)
        {
            if (selObj == null)
            {
                return;
            }
            Destroy(selObj.GetComponent<Outline>());
            foreach (var cutParts in selObj.GetComponentsInChildren<IW_OutlineSuppression>())
            {
                Destroy(cutParts);
            }
        }

        private IW_GimmickActionCluster[] FindAction(IW_GimmickBase gimmick, IW_GimmickActionType actType)
        {
            // A null gimmick yields an empty array instead of null, so callers can loop over the
            // result without a null check.
            if (gimmick== null)
            {
                return new IW_GimmickActionCluster[0] { };
            }
            return gimmick.GetGimmickAction(actType);
        }

        /// <summary>
        /// 画面共有カメラギミック名を条件に画面共有カメラギミックのオブジェクトを返す
        /// </summary>
        /// <param name="gimmickName"></param>        
        /// <returns></returns>
        public GameObject GetTargetShareCameraGimmick(string gimmickName)
        {
            // Stays null when no camera in shareCameraList_ has the given name.
            GameObject target = null;

            // The loop does not break on a match. If several share cameras have the same
            // GimmickName, the last one in the list is returned.
            foreach (var cameraObj in shareCameraList_)
            {
                if (cameraObj.GimmickName == gimmickName)
                {
                    target = cameraObj.gameObject;
                }
            }

            return target;
        }

        public bool IsEnterShareCameraPlayArea(string gimmickName)
        {
            // True only while the name is in shareCameraPlayAreaIntoCheckedList; the entering and
            // exiting handlers maintain that list elsewhere in the class.
            if(shareCameraPlayAreaIntoCheckedList.Contains(gimmickName))
            {
                return true;
            }
            return false;
        }
       
        /// <summary>
        /// Reads three unsigned 64-bit values that follow a payload at offset: receive time, launch
        /// time and user id, in that order. For offset 4 they are read at bytes 4, 12 and 20, since
        /// sizeof(ulong) is 8.
        /// </summary>
        public static bool CheckAddServerByte(byte[] data, int offset, out ulong receiveTime, out ulong launchTime, out ulong userId)
        {
            // All three outputs are zeroed first, so on a false return the caller gets zeros
            // rather than unassigned values.
            receiveTime = launchTime = userId = 0;
            // Rejects data too short to hold SERVER_ADD_BYTE bytes after offset, before any read
            // is attempted.
            if (data.Length < offset + SERVER_ADD_BYTE)
            {
                return false;
            }
            receiveTime = MrsGen.get_u64(data, (uint)offset);
            launchTime = MrsGen.get_u64(data, (uint)(offset + sizeof(ulong)));
            userId = MrsGen.get_u64(data, (uint)(offset + sizeof(ulong) * 2));
            return true;
        }

        /// <summary>有効なログを表示するか判定</summary>
        private bool IsShowLog()
        {
            // True only while either Control key is held in this frame, checked each time the
            // method is called.
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        }

        /// <summary>
        /// エリアリストの初期化
        /// </summary>
        private void ClearChatAreaList()
        {
            // SetupArea only appends to these lists. Without this reset, a second setup would
            // register every area again and leave stale entries in the entering lists.
            areaList_.Clear();
            chatAreaList_.Clear();
            chatAreaListEntering_.Clear();
            webVideoAreaList_.Clear();
            webVideoAreaListEntering_.Clear();
            notSpeakerAreaList_.Clear();
            notSpeakerAreaListEntering_.Clear();
            loudSpeakerAreaList_.Clear();
            loudSpeakerAreaListEntering_.Clear();
            privateSpeakerAreaList_.Clear();
            privateSpeakerAreaListEntering_.Clear();
            fixedCameraAreaList_.Clear();
            fixedCameraAreaListEntering_.Clear();
        }

        /// <summary>
        /// Areaをセットアップ（コールバック受け取り先設定など、）
        /// </summary>
        /// <param name="gameObj">ギミックを含んだオブジェクト</param>
        public void SetupArea(GameObject gameObj)
        {
            //エリアスタッカー削除
            MMVVServiceManager.Instance.InputVolumeAdjustmentStacker.Clear();

            // The true argument includes inactive objects, so areas and gimmicks that are disabled
            // now are still wired and can work once enabled.
            IW_GimmickBase[] gimmicks = gameObj.GetComponentsInChildren<IW_GimmickBase>(true);
            IW_AreaBase[] areas = gameObj.GetComponentsInChildren<IW_AreaBase>(true);
            areaList_.AddRange(areas);

            foreach (var area in areas)
            {
                if (area == null)
                {
                    continue;
                }

                // Each type test is a separate if, not an else-if chain. An area that matches more
                // than one of these types goes through every matching branch in this order and is
                // added to each matching list.
                if (area is IW_WebVideoPlayerArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateWebVideoPlayer);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateWebVideoPlayer);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateWebVideoPlayer);
                    webVideoAreaList_.Add((IW_WebVideoPlayerArea)area);
                }
                if (area is IW_AuthorityChatArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateAuthorityArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateAuthorityArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateAuthorityArea);
                    chatAreaList_.Add((IW_AuthorityChatArea)area);
                }
                if (area is IW_NotSpeakerArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateNotSpeakerArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateNotSpeakerArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateNotSpeakerArea);
                    notSpeakerAreaList_.Add((IW_NotSpeakerArea)area);
                }
                if (area is IW_LoudSpeakerArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateLoudSpeakerArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateLoudSpeakerArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateLoudSpeakerArea);
                    loudSpeakerAreaList_.Add((IW_LoudSpeakerArea)area);
                }
                if (area is IW_PrivateSpeakerArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegatePrivateSpeakerArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegatePrivateSpeakerArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegatePrivateSpeakerArea);
                    privateSpeakerAreaList_.Add((IW_PrivateSpeakerArea)area);
                }
                // Selectable areas get their callbacks but are kept in no typed list; they are
                // linked to their gimmick in the loop below.
                if (area is IW_GimmickSelectableArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateGimmickSelectableArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateGimmickSelectableArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateGimmickSelectableArea);
                }
                if (area is IW_FixedCameraArea)
                {
                    area.SetAvatarHitDelegate(OnAvatarHitDelegateFixedCameraArea);
                    area.SetAvatarStayDelegate(OnAvatarStayDelegateFixedCameraArea);
                    area.SetAvatarExitDelegate(OnAvatarExitDelegateFixedCameraArea);
                    fixedCameraAreaList_.Add((IW_FixedCameraArea)area);
                }
            }

            // エリアをギミックオブジェクトに登録
            foreach (var gimmick in gimmicks)
            {
                // Each gimmick tells its own selectable areas which gimmick they belong to. Null
                // slots in its list are skipped.
                var selectableAreaList = gimmick.GetSelectableAreaList();

                foreach (var area in selectableAreaList)
                {
                    if (area == null)
                    {
                        continue;
                    }
                    area.SetTargetGimmick(gimmick);
                }
            }
            //マイク音量調節
            ResetInputVolumeAdjustment();

        }

        /// <summary>
        /// 動画再生エリアの判定
        /// </summary>
        /// <param name="avater"></param>
        /// <param name="screen"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public bool IsHitOfVideoPlayArea(Transform avater, Transform screen, float radius)
        {
            bool result = false;

            // A zero or negative radius means the area is disabled, so the result is always false.
            if(radius <= 0)
            {
                return result;
            }

            Vector3 diff = avater.position - screen.position;

            // The test is a circle on the horizontal plane; height is ignored. Example: a
            // difference of (3, 10, 4) with radius 5 gives 9 + 16 = 25 <= 25, which counts as
            // inside despite the 10 units of height.
            if (Mathf.Pow(diff.x, 2) + Mathf.Pow(diff.z, 2) <= Mathf.Pow(radius, 2))
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }
        /// <summary>
        /// 画面共有カメラモニターのエリア内判定
        /// </summary>
        /// <param name="monitor"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public bool IsHitOfShareCameraMonitor(GameObject monitor,IW_AreaBase area)
        {
            bool result = false;

            // Uses the world-space bounds of the area's MeshRenderer, so the area object must have
            // one. The box is centred on the renderer's transform position, not on the bounds
            // centre.
            var mesh = area.GetComponent<MeshRenderer>();

            float sizeX = mesh.bounds.size.x;
            float sizeZ = mesh.bounds.size.z;

            Vector3 center = mesh.transform.position;

            float x = sizeX / 2;
            float z = sizeZ / 2;

            // min holds the left x and the far z edge, and max holds the right x and the near z
            // edge. The test below adds the full size back to min.x and max.y, so it spans [centre
            // - half, centre + half] on each axis.
            var min = new Vector2(center.x - x, center.z + z);
            var max = new Vector2(center.x + x, center.z - z);


            // The monitor's local x and z go into the x and y of a Vector3. Example: an area
            // centre (10, 0, 20) with bounds 4 by 6 accepts x from 8 to 12 and z from 17 to 23.
            var areaLocalPos = new Vector3(monitor.transform.localPosition.x, monitor.transform.localPosition.z);

            if (areaLocalPos.x >= min.x
                && areaLocalPos.x <= min.x + sizeX
                && areaLocalPos.y >= max.y
                && areaLocalPos.y <= max.y + sizeZ)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// 動画表示のOnOffチェック
        /// </summary>
        public void CheckDispVideoPlayerMenu()
        {
            // The staff entry for the logged-in character decides what it may see. A user with no
            // staff entry is treated like a viewer with no grade.
            var userUUID = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            var roomStaff = RoomInfoManager.Instance.GetStaffInfo(userUUID);

            foreach (var item in webVideoPlayerMenuInsList)
            {
                if (item == null)
                {
                    continue;
                }
                // A synced player menu controls playback for everyone, so it is shown only to the
                // Exhibitor, Staff, Owner and Master grades and hidden from everyone else.
                // Non-synced menus are always shown.
                if (item.IsVideoSync)
                {
                    if (roomStaff != null && (roomStaff.gradeId == StaffInfo.GradeId.Exhibitor 
                        || roomStaff.gradeId == StaffInfo.GradeId.Staff 
                        || roomStaff.gradeId == StaffInfo.GradeId.Owner 
                        || roomStaff.gradeId == StaffInfo.GradeId.Master))
                    {
                        // SetActive is called only when the state actually changes, so running
                        // this check repeatedly does not toggle objects needlessly.
                        if (!item.gameObject.activeSelf)
                        {
                            item.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (item.gameObject.activeSelf)
                        {
                            item.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    if (!item.gameObject.activeSelf)
                    {
                        item.gameObject.SetActive(true);
                    }
                }
            }
        }
        /// <summary>
        /// 画面共有カメラ再生UIのOnOffチェック
        /// </summary>
        public void CheckDispShareCameraPlayMenu()
        {
            foreach (var item in shareCameraPlayerMenuInsList)
            {
                if (item == null)
                {
                    continue;
                }
                // Menus without a parent local notify are skipped and keep their current
                // visibility.
                if (item.GetParentLocalNotify == null)
                {
                    continue;
                }
                //全体メニュー(レイド表示)ONの場合
                Boolean isCameraStreamingWidget = Convert.ToBoolean(item.GetParentLocalNotify.GetShareCameraAvailableToAllUser());//true or false等で
                if (isCameraStreamingWidget)
                {
                    if (!item.gameObject.activeSelf)
                    {
                        item.gameObject.SetActive(true);
                    }
                }
                else
                {
                    //全体メニュー(レイド表示)がOFFの場合
                    var userUuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
                    var roomStaff = RoomInfoManager.Instance.GetStaffInfo(userUuid);

                    // With no staff entry, this branch changes nothing, so the menu keeps whatever
                    // visibility it had before.
                    if (roomStaff != null)
                    {
                        if (roomStaff.gradeId == StaffInfo.GradeId.Exhibitor
                               || roomStaff.gradeId == StaffInfo.GradeId.Staff
                               || roomStaff.gradeId == StaffInfo.GradeId.Owner
                               || roomStaff.gradeId == StaffInfo.GradeId.Master)
                        {
                            if (!item.gameObject.activeSelf)
                            {
                                item.gameObject.SetActive(true);
                            }
                        }
                        else
                        {
                            if (item.gameObject.activeSelf)
                            {
                                item.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts or stops web video screens as the local avatar crosses each screen's horizontal
        /// play radius. It does nothing until the first thumbnail on/off check has finished.
        /// </summary>
        public void CheckPlayVideoArea()
        {
       
            if(!IW_Bridge.Instance.isEndFirstTimeThumbnailOnOffCheck)
            return;

            //WebVideoPlayerをレイドログインと同様に寄ってきたプレイヤー0人の場合の処理込みで複数防いでいる
            List<IW_WebVideoPlayer> onOffGimmickList = new List<IW_WebVideoPlayer>();

            // Only players that carry an IW_Thumbnail are managed here. A SettedDistance of zero
            // excludes a player from both the start and the stop branch.
            foreach (IW_WebVideoPlayer item in instance.WebVideoPlayerList)
            {
                if (item == null)
                {
                    continue;
                }

                if (item.GetComponent<IW_Thumbnail>() != null)
                {
                    //再生エリアの設定値
                    float areaValue = item.SettedDistance;
                    //プレイヤーの位置
                    Transform playerPos = MoveManager.Instance.AvatarPosTransform;
                    //スクリーンの位置
                    Transform scPos = item.GetComponent<Transform>();

                    //エリア内に入ったら
                    if (item.SettedDistance != 0 && IsHitOfVideoPlayArea(playerPos, scPos, areaValue))
                    {
                        //スクリーン再生確認用のフラグがFalseの場合
                        if (!item.TryPlay)
                        {
                            item.TryPlay = true;
                            if (!onOffGimmickList.Contains(item))
                            {
                                onOffGimmickList.Add(item);
                            }
                        }
                    }
                    else if (item.SettedDistance != 0 && !IsHitOfVideoPlayArea(playerPos, scPos, areaValue) && item.TryPlay == true)
                    {
                        //スクリーン再生のフラグがTrueになっている
                        item.TryPlay = false;
                        if (!onOffGimmickList.Contains(item))
                        {
                            onOffGimmickList.Add(item);
                        }
                    }
                }
            }

            // Changes are gathered first and applied afterwards. Each changed player gets exactly
            // one start or stop call, chosen by its final TryPlay value, and destroyed players
            // fail the implicit bool check and are skipped.
            foreach (IW_WebVideoPlayer os in onOffGimmickList)
            {
                if (os && os.TryPlay)
                {
                    StartPlayVideoSetup(os);
                }
                else  if (os && os.TryPlay == false)
                {
                    StopPlayVideoSetup(os);
                }
            }
        }

        // The rotate, live video and OnTimer actions, in the style of SetColorAction: a cast action
        // is only sent, an uncast one is applied here.
        private void SetRotateAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_Rotate rotateAction = (IW_GimmickAction_Rotate)action;
            foreach (GameObject gameObject in rotateAction.GetReceiver())
            {
                if (NeedCast(gimmick))
                {
                    // For BINARY cast gimmicks the rotation is sent in binary form. The rotation
                    // and its local or world flag come from the action and are the same for every
                    // receiver.
                    SendRotate(gameObject, rotateAction.rotation_, rotateAction.isLocal_, gimmick.CastType == IW_CastType.BINARY);
                }
                else
                {
                    SetRotate(gameObject, rotateAction.rotation_, rotateAction.isLocal_);
                }
            }
        }

        private void SetLiveVideoPlayerAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_LiveVideoPlayer liveAction = (IW_GimmickAction_LiveVideoPlayer)action;
            // The time is read once before the loop, so every receiver, whether sent to or set
            // locally, gets the same operation time.
            double operationTime = IWTime.CurrentTime;
            foreach (GameObject gameObject in liveAction.GetReceiver())
            {
                if (NeedCast(gimmick))
                {
                    // The last argument tells the send to use binary form when the gimmick's cast
                    // type is BINARY.
                    SendLiveVideoPlayer(gameObject, operationTime, gimmick.CastType == IW_CastType.BINARY);
                }
                else
                {
                    SetLiveVideoPlayer(gameObject, operationTime);
                }
            }
        }

        private void OnTimerAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            IW_GimmickAction_OnTimer timerAction = (IW_GimmickAction_OnTimer)action;
            // As with the live player, one shared time stamp is taken for all receivers of this
            // timer action.
            double operationTime = IWTime.CurrentTime;
            foreach (GameObject gameObject in timerAction.GetReceiver())
            {
                if (NeedCast(gimmick))
                {
                    // Unlike the rotate and live video sends, this send carries no binary flag;
                    // only the time and the timer index selected by the action are passed.
                    SendOnTimerAction(gameObject, operationTime, timerAction.timerIndex_);
                }
                else
                {
                    SetOnTimerAction(gameObject, operationTime, timerAction.timerIndex_);
                }
            }
        }
    }


}
