/*
 * Runs the private text chat request flow for the local player. SendRequest confirms in a popup,
 * checks the target is still in the room and sends a request RPC. Incoming invites become
 * PrivateTextChatInvite clones, tracked in ptciList, with their NodeData queued in nodeDataList.
 * Accepting on either side goes through CommonAccept once per uuid. CommonAccept adds a badge and
 * a ParticipationInfo and refreshes the private user list UI. Clear, called through WorldJoinSetUp
 * unless reconnecting, drops participants and closes invite cards.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.Title;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	public class PrivateTextChatManager : SingletonMonoBehaviour<PrivateTextChatManager>
	{
		/// <summary>参加者情報の要素</summary>
		public class ParticipationInfo
		{
			/// <summary>
			/// Name stays empty when the user is not found in the room at accept time.
			/// </summary>
			public string uuid = "";
			public string name = "";

			public ParticipationInfo(string uuid, string name)
			{
				this.uuid = uuid;
				this.name = name;
			}
		}

		/// <summary>
		/// Live invite cards; each card removes itself from this list in its OnDestroy.
		/// </summary>
		[Header("PrivateTextChatInviteのリスト")]
		[SerializeField]
		private List<PrivateTextChatInvite> ptciList = new List<PrivateTextChatInvite>();

		/// <summary>参加者情報</summary>
		private List<ParticipationInfo> participationInfos_ = new List<ParticipationInfo>();
		public List<ParticipationInfo> participationInfos => participationInfos_;

		/// <summary>PrivateTextChatInviteの情報</summary>	
		private List<NodeData> nodeDataList = new();
		/// <summary>
		/// FIFO of invite data shared with the cards, whose no-argument Close removes index 0.
		/// </summary>
		public List<NodeData> getNodeDataList => nodeDataList;

		/// <summary>PrivateTextChatInviteのプレハブ</summary>
		[SerializeField]
		private PrivateTextChatInvite privateTextChatInvite;
		/// <summary>
		/// Prefab cloned for each invite; its parent is the fallback spawn position in AddInvite.
		/// </summary>
		public PrivateTextChatInvite getPrivateTextChatInvite => privateTextChatInvite;

		/// <summary>PrivateTextChatInviteインスタンスリスト</summary>
		public List<PrivateTextChatInvite> getPtciList => ptciList;

		/// <summary> プライベートテキストチャット用招待メッセージの同時に待機させる数 </summary>
		private const int InviteListMax = 100;

		#region UnityEvent

		private void Start()
		{
		}

		private void Update()
		{

		}

		private void OnDestroy()
		{

		}

		#endregion UnityEvent

		/// <summary>
		/// Participants are always dropped. Invite cards are closed only when the queue has at
		/// least one entry.
		/// </summary>
		public void Clear()
		{
			participationInfos_.Clear();

			// プライベートチャット用招待メッセージがすでに生成されているかどうか
			// 全部のリストに対して行うとnullになるもの（ほかのサーバで生成された分）に対してCloseInviteViewを実行してしまい例外が発生するのでつけてる
			if (nodeDataList.FirstOrDefault() != null)
			{
				// プライベートテキストチャット用招待メッセージ終了処理
				for (int i = 0; i < ptciList.Count; ++i)
				{
					// Each close runs as a coroutine on this manager, so it stops if the manager
					// is disabled or destroyed first.
					StartCoroutine(ptciList[i].CloseInviteView(5));
				}
				// The queue is emptied at once, before the close coroutines finish; ptciList
				// entries go only when each card is destroyed.
				nodeDataList.Clear();
			}
		}

		/// <summary>
		/// On reconnect, participants and pending invites are kept; any other join resets them
		/// through Clear.
		/// </summary>
		public void WorldJoinSetUp(bool reconnect = false)
		{
			if (reconnect)
			{
				return;
			}

			// ワールドから出るときは全部消す
			Clear();
		}

		/// <summary>
		/// 申請
		/// </summary>
		/// <param name="to_uuid"></param>
		public void SendRequest(string to_uuid)
		{
			// ポップアップ準備
			Common2ButtonPopup popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
			// OK closes all popups and then does the work; Cancel has no action.
			popup?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "プライベートメッセージを\n申請しますか？", new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
			{
				// The room check runs after the popups close, so a target who left while the
				// dialog was open gets the failure popup and no RPC.
				PopupManager.Instance.CloseAllPopup(() =>
				{
					// 返信が来る前に相手がエリア外に移動した場合の対処(返信パケットが届くまで拒否できないので)
					if (RoomInfoManager.Instance.GetRoomUserinfo(to_uuid) == null)
					{
						PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
						popupCommonOk.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "相手がエリア外に移動したため\n申請できませんでした。");

						return;
					}

					// Falls back to an empty uuid when any part of the login chain is null.
					string self_uuid = (UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");

					NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateTextChat_Request(self_uuid, to_uuid);

					PopupCommonOk popupSendOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
					popupSendOk?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "申請しました。");
				});
			}, true, "se_common_ok"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"), 1000);
		}

		/// <summary>
		/// 申請者から申請を受け取る
		/// </summary>
		/// <param name="from_uuid"></param>
		public void RecvRequest(string from_uuid)
		{
			// Null or empty sender is ignored.
			if (string.IsNullOrEmpty(from_uuid))
			{
				return;
			}

			ProfilePopup popup = (ProfilePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false, false);
			// Opens the sender's profile in ApplyPrivateTextChat mode instead of accepting
			// directly.
			popup.Initialize(from_uuid, ProfilePopup.Mode.ApplyPrivateTextChat);
		}

		/// <summary>
		/// 許可を送る
		/// </summary>
		/// <param name="to_uuid"></param>
		public void SendAccept(string to_uuid)
		{
			// In cloud gaming on the Life project, the title UI is disabled and nothing is sent.
			if (AppConfig.IsCloudGaming &&
				AppConfig.projectId == AppConfig.ProjectId.Life)
			{
				TitleUi.Disabled();
				return;
			}

			int i;
			// Matching cards close before the room check, so they close even when the accept then
			// fails because the user left.
			for (i = 0; i < ptciList.Count; ++i)
			{
				ptciList[i].Close(to_uuid);
			}

			// 返信が来る前に相手がエリア外に移動した場合の対処(返信パケットが届くまで拒否できないので)
			RoomUserinfo roomUserinfo = RoomInfoManager.Instance.GetRoomUserinfo(to_uuid);
			if (roomUserinfo == null)
			{
				PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
				popupCommonOk.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "相手がエリア外に移動したため\n許可できませんでした。");

				return;
			}

			string self_uuid = (UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");
			NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateTextChat_Accept(self_uuid, to_uuid);

			// Only the Life project shows the accept confirmation popup.
			if (AppConfig.projectId == AppConfig.ProjectId.Life)
			{
				PopupCommonOk popupSendOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
				popupSendOk?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "許可しました。");
			}

			// SendAccept and RecvAccept both check this first, so a uuid is added to the
			// participants only once.
			if (GetParticipationInfo(to_uuid) == null)
			{
				CommonAccept(to_uuid);
			}
		}

		/// <summary>
		/// 誰かが申請を許可したら受け取る
		/// </summary>
		/// <param name="from_uuid"></param>
		public void RecvAccept(string from_uuid)
		{
			PopupCommonOk popupSendOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
			popupSendOk?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "許可されました。");

			if (GetParticipationInfo(from_uuid) == null)
			{
				CommonAccept(from_uuid);
			}
		}

		/// <summary>
		/// 許可されたときの共通処理
		/// </summary>
		/// <param name="uuid"></param>
		public void CommonAccept(string uuid)
		{
			// A child badge keyed by the uuid is created and registered only when the Private
			// badge exists, has a child list, and has no badge for that key yet.
			BadgeController badgeController = MainMenu.Instance.badgeManager.GetBadgeController(MainMenu.BadgeId.Private);
			if (badgeController != null)
			{
				if (badgeController.childBadgeControllers != null)
				{
					string badgeKey = MainMenu.Instance.badgeManager.MakeKey(uuid);
					BadgeController childBadgeController = MainMenu.Instance.badgeManager.GetBadgeController(badgeKey);
					if (childBadgeController == null)
					{
						childBadgeController = new BadgeController(BadgeController.DisplyType.Number, badgeKey, null);
						MainMenu.Instance.badgeManager.AddBadgeController(badgeKey, childBadgeController);
						badgeController.childBadgeControllers.Add(childBadgeController);
					}
				}
			}

			ParticipationInfo participationInfo = new ParticipationInfo(uuid, "");

			RoomUserinfo roomUserinfo = RoomInfoManager.Instance.GetRoomUserinfo(uuid);
			if (roomUserinfo != null)
			{
				participationInfo.name = roomUserinfo.name;
			}

			// Added even with an empty name; UpdateName can fill it in the list UI later.
			participationInfos_.Add(participationInfo);

			UpdatePrivateTextChatUserList();

			// Pileupコメント更新
			MainMenu.Instance.PileUp.UpdateCommentMessage();
		}

		/// <summary>
		/// 申請を拒否(今は拒否できないように修正しているので不要な処理となっている)
		/// </summary>
		/// <param name="to_uuid"></param>
		public void SendReject(string to_uuid)
		{
			// Same card closing as SendAccept, but with no room check before the reject RPC.
			for (int i = 0; i < ptciList.Count; ++i)
			{
				ptciList[i].Close(to_uuid);
			}

			string self_uuid = (UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");
			NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateTextChat_Reject(self_uuid, to_uuid);

			PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
			popupCommonOk?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "拒否しました。");
		}

		/// <summary>
		/// 誰かが申請を拒否(今は拒否できないように修正しているので不要な処理となっている)
		/// </summary>
		/// <param name="from_uuid"></param>
		public void RecvReject(string from_uuid)
		{
			// Null or empty sender shows no popup.
			if (string.IsNullOrEmpty(from_uuid))
			{
				return;
			}

			PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
			popupCommonOk?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "拒否されました。");
		}

		/// <summary>
		/// 申請者から申請を受け取る
		/// </summary>
		/// <param name="_roomUserinfo"></param>
		/// <param name="_privateTextChatLogInfo"></param>
		public void RecvPrivateTextChatInvite(RoomUserinfo _roomUserinfo, PrivateTextChatLogInfo _privateTextChatLogInfo)
		{
			// Only forwards to AddInvite.
			AddInvite(_roomUserinfo, _privateTextChatLogInfo);
		}

		/// <summary>
		/// プライベートテキストチャット用招待メッセージを生成生成
		/// </summary>
		/// <param name="_roomUserinfo"></param>
		public void AddInvite(RoomUserinfo _roomUserinfo, PrivateTextChatLogInfo _privateTextChatLogInfo)
		{
			// Spawn under MainMenu's invite position, else under the prefab's parent; with
			// neither, no invite is created or queued.
			Transform transform = MainMenu.Instance?.getReceiveInviteRequestPos ?? null;
			if (transform == null)
			{
				transform = privateTextChatInvite?.transform?.parent ?? null;
				if (transform == null)
				{
					return;
				}
			}

			// プライベートテキストチャット用招待メッセージ生成
			PrivateTextChatInvite privateTextChatInviteClone = Instantiate(privateTextChatInvite.gameObject, transform).GetComponent<PrivateTextChatInvite>();
			if (privateTextChatInviteClone.baseRectTransform != null)
			{
				// Shifts the pivot down by one unit, for example from (0.5, 1) to (0.5, 0).
				privateTextChatInviteClone.baseRectTransform.pivot -= new Vector2(0, 1);
			}

			// 必要なデータ設定
			NodeData nodeData = new NodeData();
			nodeData.RoomUserInfo = _roomUserinfo;
			nodeData.PrivateTextChatLogInfo = _privateTextChatLogInfo;
			nodeData.NodeState = State.Wait;

			// The card is tracked whether or not InviteListAdd then accepts its data.
			if (privateTextChatInviteClone != null)
			{
				// プライベートテキストチャット用招待リストに追加
				ptciList.Add(privateTextChatInviteClone);
			}

			InviteListAdd(nodeData, privateTextChatInviteClone);
		}

		/// <summary>
		/// 順番待ちリストに追加
		/// </summary>
		/// <param name="_data"></param>
		/// <param name="ptci"></param>
		private void InviteListAdd(NodeData _data, PrivateTextChatInvite ptci)
		{
			// The check is <=, so the queue takes data while it holds up to 100 entries, reaching
			// 101. After that, new data is dropped and its card is not opened.
			if (nodeDataList.Count <= InviteListMax)
			{
				nodeDataList.Add(_data);

				// Unity's bool check on the component, false for null or destroyed objects.
				if (ptci)
				{
					ptci.Open(_data);
				}
			}
		}

		/// <summary>
		/// True for an empty uuid when no login info is available.
		/// </summary>
		private bool IsSelfUUID(string character_uuid)
		{
			string self_uuid = (UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");
			return character_uuid == self_uuid;
		}
		/// <summary>
		/// Compares a numeric id against the string hash of the local uuid.
		/// </summary>
		private bool IsSelfUUID(uint appUserIntId)
		{
			string self_uuid = (UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "");
			return appUserIntId == self_uuid.GetHashCode();
		}

		/// <summary>
		/// 参加者情報を取得
		/// </summary>
		/// <param name="character_uuid"></param>
		/// <returns></returns>
		public ParticipationInfo GetParticipationInfo(string character_uuid)
		{
			// Linear scan; returns the first match or null.
			foreach (ParticipationInfo info in participationInfos_)
			{
				if (info.uuid == character_uuid)
				{
					return info;
				}
			}
			return null;
		}

		/// <summary>
		/// プライベート中のユーザーリストを取得する
		/// </summary>
		/// <returns></returns>
		public PrivateTextChatUserList GetPrivateTextChatUserList()
		{
			// Walks PileUp's private user list UI to the tab flagged PrivateUserList and returns
			// its content's component. Returns null if any step is missing.
			GameObject pileUpLeftUi = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.UserList, PileUpArea.SubType.Private);
			if (pileUpLeftUi != null)
			{
				PileupTabMenu pileupTabMenu = pileUpLeftUi.GetComponent<PileupTabMenu>();
				if (pileupTabMenu != null)
				{
					foreach (UiPileupTab item in pileupTabMenu.pileupTabs)
					{
						if (item.pileupTabFlag == PileupTabFlag.PrivateUserList)
						{
							return item.content.GetComponent<PrivateTextChatUserList>();
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// プライベート中のユーザーリストを更新する
		/// </summary>
		public void UpdatePrivateTextChatUserList()
		{
			// No-op when the user list UI is not found.
			PrivateTextChatUserList list = GetPrivateTextChatUserList();
			if (list != null)
			{
				list.UpdateList();
			}
		}

		/// <summary>
		/// プライベート中のユーザーネームを更新
		/// </summary>
		/// <param name="character_uuid"></param>
		/// <param name="character_name"></param>
		public void UpdateName(string character_uuid, string character_name)
		{
			PrivateTextChatUserList list = GetPrivateTextChatUserList();
			if (list != null)
			{
				// No-op when the user list UI is not found.
				list.UpdateName(character_uuid, character_name);
			}
		}

		/// <summary>
		/// プライベート中のユーザーの基本情報をすべて更新
		/// </summary>
		public void UpdateUserBaseInfoDisplay(string uuid = null)
		{
			PrivateTextChatUserList list = GetPrivateTextChatUserList();
			if (list != null)
			{
				// A null uuid is passed through to the list unchanged.
				list.UpdateUserBaseInfoDisplay(uuid);
			}
		}
	}
}
