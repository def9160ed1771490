/*
 * Handles profile (name card) exchange between the local player and nearby avatars. A request goes
 * out by RPC after a confirm popup. An incoming request writes a real-time log entry and spawns an
 * invite node from a template. When that node's action runs, it opens the answer popup, which
 * calls the /profile/exchange web API and replies with a completion RPC. Spawned nodes are tracked
 * in nctiList so older nodes from the same requester can be closed. The questionnaire text shown
 * in the popups is cached in UserInfoManager and refetched only when the event id changes.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using static Delta.Network.Container.DefaultAvatarContainer;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Delta.Ui.GameMenu.UiRTLogNode;
using static NodeData;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 名刺トレードマネージャー
    /// </summary>
    public class NameCardTradeManager : SingletonMonoBehaviour<NameCardTradeManager>
    {
        /// <summary>
        /// When the detail request in ProfileTradePop fails with this error code, the exchange
        /// popup is still shown instead of an error popup.
        /// </summary>
        private const int NOT_EXIST_NAMECARD = -20013; // 名刺未登録エラーコード
        /// <summary>
        /// 名刺交換申請受信時に使用するクラスのリスト
        /// </summary>
        [Header("名刺交換申請受信時に使用するクラスのリスト")]
        [SerializeField] List<NameCardTradeInvite> nctiList = new();

        /// <summary>
        /// 名刺交換申請受信時に使用するクラス格納用
        /// </summary>
        [Header("名刺交換申請受信時に使用するクラス格納用")]
        [SerializeField] NameCardTradeInvite nameCardTradeInvite;

        /// <summary>
        /// プロフィール交換申請(送信)
        /// </summary>
        /// <param name="to_uuid"></param>
        public void SendProfileTradeApp(string to_uuid)
        {
            // On cloud gaming in the Life project, a disabled notice is shown and nothing is sent.
            if (AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life) {
                Ui.Title.TitleUi.Disabled();
                return;
            }

            // Cached questionnaire answer text that ProfileTradePop refreshes from
            // /profile/exchange/detail; it is shown as-is, even if it has not been fetched yet.
            string kyousei = SingletonMonoBehaviour<UserInfoManager>.Instance.userQuestionnaire;
            // Confirm popup: the OK button's callback performs the send, and the cancel button has
            // no action.
            CommonNameTradeButtonPopup popup = PopupManager.Instance.OpenPopup<CommonNameTradeButtonPopup>("Prefab/Menu/_Main/PopupCommon_NameTradeButton");
            popup?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                           Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_2_1"),
                           kyousei,
                           Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_2_2"),
                           Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_2_3"),
                           new CommonNameTradeButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                           {
                               // The result popup opens before any checks, so each branch below
                               // only fills in its title and message.
                               PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", false);

                               // Falls back to "" when any link in the chain is null, and the
                               // guard below rejects that empty value.
                               string from_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";//送信者のuuidを取得

                               // An empty name still passes the guard below, because from_name is
                               // only checked for null.
                               string from_name = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountName ?? "";//送信者の名前を取得

                               // The children of this transform are the other avatars' objects
                               // searched for the target below.
                               Transform otherlist = SingletonMonoBehaviour<OtherAvatarManager>.Instance?.OtherList?.transform;

                               // sockurの再接続中など、通信不能な場合は送信しない
                               if (Application.internetReachability != NetworkReachability.NotReachable &&
                                    otherlist != null && to_uuid != null && to_uuid != "" && from_uuid != null && from_uuid != "" && from_name != null)
                               {
                                   // The request is sent only if the target uuid matches the
                                   // CharacterID of an avatar currently in the list.
                                   foreach (Transform other in otherlist)
                                   {
                                       MunObjSync sync = other.GetComponent<MunObjSync>();
                                       if (sync.CharacterID == to_uuid)
                                       {
                                           // The RPC carries the target uuid plus our own uuid and
                                           // name, which the receiver gets in
                                           // ReceiveProfileTradeApp.
                                           NetworkPlayerManager.Instance.SelfAvatar.RpcSend_ProfileTradeApp(to_uuid, from_uuid, from_name);

                                           //自分のリアルタイムログに「申請しました」と記録する。
                                           NameCardTradeLogInfo nameCardTradeLogInfo = new NameCardTradeLogInfo();
                                           nameCardTradeLogInfo.to_uuid = to_uuid;
                                           nameCardTradeLogInfo.to_name = sync?.GetPlayerName() ?? "";
                                           nameCardTradeLogInfo.msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_3_1");
                                           string log = JsonUtility.ToJson(nameCardTradeLogInfo);
                                           // The created object is not stored. The entry is built
                                           // from the serialized JSON, the target's entity id and
                                           // type, our uuid, and the OP_PROFILE_APPLY opcode.
                                           new RTLogData(0, sync.EntityID, (int)sync.EntityType, 0, from_uuid, "", (ushort)PacketData.OpCode.OP_PROFILE_APPLY, null, log, "");

                                           // Reuses the popup opened above to report that the
                                           // request was sent.
                                           popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                                         Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_4_1"));
                                           // Stops at the first matching avatar, so at most one
                                           // RPC and one log entry are produced.
                                           return;
                                       }
                                   }

                                   // No child matched to_uuid, so the target is no longer nearby.
                                   popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                               Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_5_1"));   //対象のキャラクターがいません。
                                   return;
                               }

                               // Reached when the device is offline, the other-avatar list is
                               // missing, or either uuid is null or empty.
                               popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_6_1"),
                                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_mainmenu_6_2"));
                               return;
                           }, true, "se_common_ok"),
                           new CommonNameTradeButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"));
        }

        /// <summary>
        /// プロフィール交換申請(受信)
        /// </summary>
        /// <param name="touuid"></param>
        /// <param name="receiveuuid"></param>
        /// <param name="receivename"></param>
        public void ReceiveProfileTradeApp(string touuid, string receiveuuid, string receivename)
        {
            // Our own character uuid; it is "" if user info is not yet available.
            string MyUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            // to_uuid and to_name hold the requester here, not us, so nodes can be matched and
            // closed per requester.
            NameCardTradeLogInfo nctLoginfo = new NameCardTradeLogInfo();
            nctLoginfo.to_uuid = receiveuuid;
            nctLoginfo.to_name = receivename;
            nctLoginfo.msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_4_1");
            // Serialized before closeFlag, waittime and action are set below, so the log JSON
            // holds only the requester and the message.
            string Log = JsonUtility.ToJson(nctLoginfo);
            // Logged with OP_PROFILE_RECEIVE and zero entity fields, unlike the send side, which
            // uses the target's entity id.
            new RTLogData(0, 0, 0, 0, MyUuid, "", (ushort)PacketData.OpCode.OP_PROFILE_RECEIVE, null, Log, "");

            // Wait time passed to the invite node through NodeData: 10 by default, 15 for the Life
            // project.
            float waittime = 10f;
            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                waittime = 15f;
            }
            
            // ndata.NameCardTradeLogInfo is the same object as nctLoginfo, so the assignments
            // below also change the object the action lambda captures.
            NodeData ndata = new NodeData();
            ndata.NameCardTradeLogInfo = nctLoginfo;
            // false marks the node as open; NTAuuidTGClose removes list entries whose flag has
            // become true.
            ndata.NameCardTradeLogInfo.closeFlag = false;
            ndata.NameCardTradeLogInfo.waittime = waittime;
            // Runs when the invite node fires its action, opening the answer popup for this
            // requester.
            ndata.NameCardTradeLogInfo.action = () => ProfileTradePop(nctLoginfo);
            // receiveuuid lets NameCardTradeInstantiate close any earlier node from the same
            // requester.
            NameCardTradeInstantiate(receiveuuid, ndata);
        }

        /// <summary>
        /// プロフィール交換申請完了(送信)
        /// </summary>
        /// <param name="touuid"></param>
        /// <param name="myuuid"></param>
        /// <param name="myname"></param>
        public void SendProfileTradeAppComp(string touuid, string myuuid, string myname)
        {
            // Same cloud-gaming gate as the send path: the completion RPC is not sent there.
            if (AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                Ui.Title.TitleUi.Disabled();
                return;
            }

            // Tells the requester (touuid) that the exchange succeeded; it is handled on their
            // side by ReceiveProfileTradeAppComp.
            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_ProfileTradeAppComp(touuid, myuuid, myname);
        }

        /// <summary>
        /// プロフィール交換申請完了(受信)
        /// </summary>
        /// <param name="receiveuuid"></param>
        /// <param name="receivename"></param>
        public void ReceiveProfileTradeAppComp(string receiveuuid, string receivename)
		{
            // Our own uuid, or "" when unavailable, used as the log entry's owner.
            string MyUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            // The log names the partner who completed the exchange, with the exchange-complete
            // message.
            string Log = JsonUtility.ToJson(new NameCardTradeLogInfo() {
                to_uuid = receiveuuid,
                to_name = receivename,
                msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_munobjsync_5_1")
            });
            // Recorded under OP_PROFILE_APPLY, not OP_PROFILE_RECEIVE.
            new RTLogData(0, 0, 0, 0, MyUuid, "", (ushort)PacketData.OpCode.OP_PROFILE_APPLY, null, Log, "");

            // プロフィールを渡しましたを表示する
            PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", false);
            // Shows the same completion message that the accepting side sees after a successful
            // /profile/exchange call.
            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                          Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_2_1"));
        }

        /// <summary>
        /// Destroys the GameObject of every spawned invite node and empties the list. The template
        /// in nameCardTradeInvite is not in the list, so it is kept.
        /// </summary>
        public void Clear()
		{
            foreach(NameCardTradeInvite nameCardTradeInvite in nctiList)
			{
                Destroy(nameCardTradeInvite.gameObject);
			}
            nctiList.Clear();
        }

        

        /// <summary>
        /// UiRTLogNodeの生成
        /// </summary>
        public void NameCardTradeInstantiate(string receiveuuid, NodeData data)
        {
            // The serialized template to clone; without it no node is created.
            NameCardTradeInvite nctObject = nameCardTradeInvite;

            if (nctObject == null)
            {
                return;
            }

            // 配置する親オブジェクト
            Transform parent = MainMenu.Instance?.getReceiveInviteRequestPos;
            // With no MainMenu placement point, the clone goes under the template's own parent. If
            // that is also missing, nothing is spawned.
            if (parent == null)
            {
                parent = nctObject?.transform?.parent;
                if (parent == null)
                {
                    return;
                }
            }

            // Clones the template's GameObject under the chosen parent and takes its
            // NameCardTradeInvite component.
            NameCardTradeInvite instance = Instantiate(nctObject.gameObject, parent).GetComponent<NameCardTradeInvite>();

            if(instance != null)
            {
                // 上に表示させる
                if (instance.baseRectTransform != null)
                {
                    // Lowers the pivot's y by 1 so the node extends upward from its anchor. For
                    // example, a pivot of (0.5, 1) becomes (0.5, 0), and (0.5, 0.5) becomes (0.5,
                    // -0.5).
                    instance.baseRectTransform.pivot -= new Vector2(0.0f, 1.0f);
                }

                // Initialize runs before Open, so the node is set up before it receives the
                // NodeData with the wait time and action.
                instance.Initialize();
                instance.Open(data);

                // 名刺ノードを閉じる
                NTAuuidTGClose(receiveuuid);

                // Added only after NTAuuidTGClose has run, so the new node, which carries the same
                // to_uuid, is not closed by that pass.
                nctiList.Add(instance);
            }
        }

        /// <summary>
        /// tguuidのノードを過去表示していたら表示をとじる
        /// </summary>
        /// <param name="tguuid"></param>
        public void NTAuuidTGClose(string tguuid)
        {
            // 過去表示していたら表示をとじる
            for(int i=0;i< nctiList.Count; i++)
			{
                // Every node whose stored to_uuid equals tguuid is closed, not just the first one.
                if(nctiList[i].getNodeData.NameCardTradeLogInfo.to_uuid == tguuid)
				{
                    nctiList[i].Close();
				}
			}

            // もう表示していないなら削除する
            foreach(NameCardTradeInvite nci in nctiList)
			{
                // Only the first entry with closeFlag true is removed. Returning right after
                // Remove avoids continuing a foreach over a list that has just changed, which
                // would throw.
                if (nci.getNodeData.NameCardTradeLogInfo.closeFlag == true)
                {
                    nctiList.Remove(nci);
                    return;
                }
            }
        }
        
        /// <summary>
        /// プロフィール交換ポップアップを表示
        /// </summary>
        /// <param name="logInfo"></param>
        /// <param name="ui_profileTradeRecv"></param>
        public void ProfileTradePop(NameCardTradeLogInfo logInfo, UIProfileTradeRecv ui_profileTradeRecv = null)
        {
            // Guest joins in the Life project are sent to the ticket prompt instead, and the
            // requester's node is closed afterwards.
            if (AppConfig.IsJoinGuest && AppConfig.projectId == AppConfig.ProjectId.Life) {
                Ui.Title.TitleUi.NeedTicket(() => NTAuuidTGClose(logInfo.to_uuid));
                return;
            }

            // かんたんログインを利用している場合は促しのポップアップを表示する
            // メールアドレスの設定をしていない場合
            if (AppConfig.AutoLoginEnabled)
            {
                // With easy login enabled, the mail-link reminder is shown instead of the exchange
                // popup, and the requester's node is closed when it finishes.
                PopupEditRegistration.ReminderMailLink(() =>
                {
                    NTAuuidTGClose(logInfo.to_uuid);
                });
                return;
            }

            // Built here but run either right away or after the questionnaire fetch below, so the
            // popup shows fresh questionnaire text.
            System.Action profiletradepopaction = () =>
            {
                // Read when the action runs, so it picks up text stored by the detail request's
                // callback.
                string kyousei = SingletonMonoBehaviour<UserInfoManager>.Instance.userQuestionnaire;

                CommonNameTradeButtonPopup popup = PopupManager.Instance.OpenPopup<CommonNameTradeButtonPopup>("Prefab/Menu/_Main/PopupCommon_NameTradeButton", false);

                // Closes every node for this requester; used by both the OK path and the cancel
                // button.
                System.Action hideaction = () => NTAuuidTGClose(logInfo.to_uuid);

                popup?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                  Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_1_1"),
                                  kyousei,
                                  Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_1_2"),
                                  Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_1_3"),
                                  new CommonNameTradeButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                                  {
                                      // The first callback performs the exchange, and the second
                                      // refreshes the popup's scroll text and button state.
                                      PopupEditRegistration.ReminderEditRegistration(() =>
                                      {
                                          hideaction?.Invoke();

                                          // The requester must still be among the other avatars,
                                          // because their MunObjSync supplies the name for the
                                          // log.
                                          Transform otherlist = SingletonMonoBehaviour<OtherAvatarManager>.Instance?.OtherList?.transform;

                                          // A missing avatar list or an empty requester uuid goes
                                          // to the else branch and its error popup.
                                          if (otherlist != null && logInfo.to_uuid != null && logInfo.to_uuid != "")
                                          {
                                              bool check = false;
                                              foreach (Transform other in otherlist)
                                              {
                                                  MunObjSync playersyncobj = other.GetComponent<MunObjSync>();
                                                  if (playersyncobj.CharacterID == logInfo.to_uuid)
                                                  {
                                                      string myuuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

                                                      string myname = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountName ?? "";

                                                      // 0 is sent when there is no event ticket info.
                                                      int eventID = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventId ?? 0;

                                                      BaseRequestData baseRequestData = new BaseRequestData();
                                                      baseRequestData.AddField("event_id", eventID.ToString());
                                                      baseRequestData.AddField("target_character_uuid", logInfo.to_uuid);
                                                      // The exchange runs on the server with the event id
                                                      // and the requester's uuid. Only a success callback
                                                      // is passed, and no error callback.
                                                      SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/profile/exchange", WebRequestManager.ReceiveType.Json, baseRequestData, () =>
                                                      {
                                                          // Parsed as Load.LoadResponse, which is only used
                                                          // for its __bas and __err fields.
                                                          Load.LoadResponse loadResponse = JsonUtility.FromJson<Load.LoadResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                                          bool apply_flag = false;
                                                          // The receive UI gets its cover switched on and
                                                          // stops taking raycasts whatever the result, so it
                                                          // cannot be tapped again.
                                                          if (ui_profileTradeRecv != null)
                                                          {
                                                              if (ui_profileTradeRecv.cover != null)
                                                              {
                                                                  ui_profileTradeRecv.cover.SetActive(true);
                                                              }

                                                              if(ui_profileTradeRecv.nodeprofilesmall != null)
															{
                                                                  ui_profileTradeRecv.nodeprofilesmall.raycastTarget = false;
                                                              }
                                                          }

                                                          // On success, logInfo is overwritten in place. It is
                                                          // the same object the invite node holds, so the
                                                          // node's to_name and msg change as well.
                                                          if (loadResponse.__bas.result == "OK")
                                                          {
                                                              //相手のリアルタイムログに「情報交換しました」を記録する。
                                                              logInfo.to_uuid = playersyncobj.CharacterID;
                                                              logInfo.to_name = playersyncobj.GetPlayerName();
                                                              logInfo.msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_8_1");
                                                              string log = JsonUtility.ToJson(logInfo);
                                                              new RTLogData(0, 0, 0, 0, myuuid, "", (ushort)PacketData.OpCode.OP_PROFILE_APPLY, null, log, "");

                                                              // 相手に名刺交換完了を送信する
                                                              SendProfileTradeAppComp(logInfo.to_uuid, myuuid, myname);
                                                              // Selects the success message for the popup below;
                                                              // it stays false on any non-OK result.
                                                              apply_flag = true;
                                                          }

                                                          // On failure, the server's error popup appears, and
                                                          // the generic failure popup below opens too.
                                                          if (loadResponse.__bas.result != "OK")
                                                          {
                                                              Debug.Log("名刺交換に失敗");
                                                              ErrorPopup.CreateTypeAPI(loadResponse.__err.errMsg, loadResponse.__err.errCode);
                                                          }

                                                          // A single result popup whose message depends on
                                                          // apply_flag.
                                                          PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", false);
                                                          if (apply_flag == true)
                                                          {
                                                              popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                                               Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_2_1"));
                                                          }
                                                          else
														{
                                                              popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                                               Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_3_1"));   // 交換に失敗しました。
                                                          }
                                                      }, null);

                                                      // Set as soon as the asynchronous request is
                                                      // started, not when it succeeds; the result is
                                                      // handled in the callback above.
                                                      check = true;
                                                      break;
                                                  }
                                              }

                                              // No avatar matched the requester, so the exchange
                                              // is not attempted.
                                              if (check == false)
                                              {
                                                  // 交換の申請に失敗したときのポップアップ
                                                  PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", false);
                                                  popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                                               Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_4_1"));   // 対象のキャラクターがいません。
                                                  return;
                                              }


                                          }
                                          else
                                          {
                                              // 交換の申請に失敗したときのポップアップ
                                              PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", false);
                                              // Shown when the avatar list is missing or the
                                              // requester uuid is empty.
                                              popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                                           Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_5_1"));   // ログインしていないため、交換処理中にエラーが発生しました。
                                                  return;

                                          }
                                      }, () =>
                                      {
                                          // Refreshes the scroll text from the cached
                                          // questionnaire and resets the first button's settings.
                                          popup?.SetScrollMsgArea(SingletonMonoBehaviour<UserInfoManager>.Instance.userQuestionnaire);
                                          popup?.SetButtonParam1();
                                      });

                                  }, SingletonMonoBehaviour<UserInfoManager>.Instance.isRegistered, "se_common_ok"),
                                  new CommonNameTradeButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), () =>
                                  {
                                      hideaction?.Invoke();
                                  }, true, "se_common_cancel"),
                                  new CommonNameTradeButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uirtlognode_1_4"), () =>
                                  {
                                      // The third button opens the requester's profile and does
                                      // not close the node.
                                      ProfilePopup popup = PopupManager.Instance.OpenPopup<ProfilePopup>("Prefab/Menu/PopUp/Profile_user");

                                      popup?.Initialize(logInfo.to_uuid, ProfilePopup.Mode.Normal);
                                  }, false, "se_common_ok"));
            };

            // The questionnaire is refetched only when the cached event id differs from the
            // current ticket's event id. The id is stored before the request, so a second call
            // made while it is pending does not start another fetch.
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID != SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId)
            {
                // アンケート回答を取得する
                SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = SingletonMonoBehaviour<UserInfoManager>.Instance?.eventTicketInfo?.eventId ?? 0;
                BaseRequestData baseRequestData = new BaseRequestData();
                string character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                baseRequestData.AddField("character_uuid", character_uuid);
                // The same event id just cached is sent, with 0 as the fallback.
                baseRequestData.AddField("event_id", SingletonMonoBehaviour<UserInfoManager>.Instance?.getQuestionnaireEventID ?? 0);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/profile/exchange/detail", WebRequestManager.ReceiveType.Json, baseRequestData, () =>
                {
                    ProfileExchangeContainer.LoadResponse loadResponse = JsonUtility.FromJson<ProfileExchangeContainer.LoadResponse>(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    if (loadResponse.__bas.result == "OK")
                    {
                        // Stored for the popup's scroll area and for later sends by
                        // SendProfileTradeApp.
                        SingletonMonoBehaviour<UserInfoManager>.Instance.userQuestionnaire = loadResponse.__dat.exchangeInfo;
                    }

                    if (loadResponse.__bas.result != "OK")
                    {
                        // Resetting to the ERROR status makes the next call to ProfileTradePop
                        // refetch.
                        SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = (int)QuestionnaireRequestStatus.ERROR;
                        ErrorPopup.CreateTypeAPI(loadResponse.__err.errMsg, loadResponse.__err.errCode);
                    }
                    // Runs after both OK and non-OK results, so the popup still opens (with the
                    // old text) after an error popup.
                    profiletradepopaction();
                }, (errorCode, container) =>
                {
                    // Missing-name-card errors still open the exchange popup. The action is then
                    // set to null, so this branch runs it at most once.
                    if (errorCode == NOT_EXIST_NAMECARD)
                    {
                        // かんたんログインの場合はメッセージを送信しない。
                        if (profiletradepopaction != null)
                        {
                            profiletradepopaction();
                            profiletradepopaction = null;
                        }
                    }
                    else
                    {
                        // Other errors reset the cached id so a later call retries, and show the
                        // code and message without opening the exchange popup.
                        SingletonMonoBehaviour<UserInfoManager>.Instance.getQuestionnaireEventID = (int)QuestionnaireRequestStatus.ERROR;
                        PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", false);
                        popup.Initialize(errorCode.ToString() ?? "", container?.errMsg ?? "");
                    }
                    // Runs after both error branches, clearing the request manager's pending
                    // requests.
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                });
                // The popup is deferred to the request callbacks above.
                return;
            }
            // The questionnaire is already cached for this event, so the popup opens at once.
            profiletradepopaction();
        }
       
    }


}
