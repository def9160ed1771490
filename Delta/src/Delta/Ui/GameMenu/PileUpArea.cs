using System;
using UnityEngine;
using UnityEngine.UI;

using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.Common;
using IwSdk.Common.Constant;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// The pile-up area: the left panels (chat log, user list, side tab menu), the chat input
	/// and the "to latest" marks of the log.
	/// </summary>
	public class PileUpArea : MenuBase
	{
		public enum Type
		{
			ChatLog,
			UserList,
			SideTabMenu,
		}

		public enum SubType
		{
			None,
			Area,
			Private,
		}

		public enum UserListMode
		{
			Normal,
		}

		/// <summary>
		/// One left panel. A panel with SubType None answers every sub type of its type.
		/// </summary>
		[Serializable]
		public class LeftUi
		{
			public Type type = Type.ChatLog;
			public SubType subType = SubType.None;
			public GameObject root = null;
		}

		[SerializeField] private LeftUi[] leftUis = new LeftUi[0];

		/// <summary>入力欄</summary>
		public GameObject inputField = null;
		/// <summary>最新へ（表示中の方）</summary>
		[NonSerialized] public GameObject toLastest = null;
		public GameObject toLastest1 = null;
		public GameObject toLastest2 = null;
		/// <summary>ログ表示枠</summary>
		public RectTransform frameAreaPileupContents = null;
		[SerializeField] private ScrollRect logScrollRect = null;

		private Vector2 frameAreaPileupContentsOffsetMin_;
		private Vector2 frameAreaPileupContentsOffsetMax_;
		/// <summary>Offsets of the log frame as laid out in the scene, kept at Awake.</summary>
		public Vector2 frameAreaPileupContentsOffsetMin { get { return frameAreaPileupContentsOffsetMin_; } }
		public Vector2 frameAreaPileupContentsOffsetMax { get { return frameAreaPileupContentsOffsetMax_; } }

		private GameObject requestScrollTarget_ = null;

		private void Awake()
		{
			toLastest = toLastest1;
			if (frameAreaPileupContents != null)
			{
				frameAreaPileupContentsOffsetMin_ = frameAreaPileupContents.offsetMin;
				frameAreaPileupContentsOffsetMax_ = frameAreaPileupContents.offsetMax;
			}
		}

		private void LateUpdate()
		{
			// A log node that opened its buttons asks for its row to be seen; the newest row is
			// at the bottom, so the log is scrolled to the end for it.
			if (requestScrollTarget_ != null)
			{
				if (logScrollRect != null && requestScrollTarget_.transform.GetSiblingIndex() == requestScrollTarget_.transform.parent.childCount - 1)
				{
					logScrollRect.verticalNormalizedPosition = 0f;
				}
				requestScrollTarget_ = null;
			}
		}

		/// <summary>
		/// 左側のUIが表示中か
		/// </summary>
		public bool IsLeftUiActive
		{
			get
			{
				foreach (var ui in leftUis)
				{
					if (ui.root != null && ui.root.activeSelf)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// 左側のUIを取得. Null when no panel of that type is set.
		/// </summary>
		public GameObject GetPileUpLeftUI(Type type, SubType subType = SubType.None)
		{
			foreach (var ui in leftUis)
			{
				if (ui.type == type && (ui.subType == SubType.None || subType == SubType.None || ui.subType == subType))
				{
					return ui.root;
				}
			}
			return null;
		}

		public PileupTabMenu GetPileupTabMenu(Type type, SubType subType)
		{
			var ui = GetPileUpLeftUI(type, subType);
			return ui != null ? ui.GetComponent<PileupTabMenu>() : null;
		}

		/// <summary>
		/// 左側のUIを開く. Only the panels of that type stay shown; a tab menu on the panel
		/// chooses its start tab.
		/// </summary>
		public void OpenPileUpLeft(Type type, UserListMode mode)
		{
			gameObject.SetActive(true);
			foreach (var ui in leftUis)
			{
				if (ui.root != null)
				{
					ui.root.SetActive(ui.type == type);
				}
			}
			var tabMenu = GetPileupTabMenu(type, SubType.None);
			if (tabMenu != null)
			{
				tabMenu.Initialize();
			}
		}

		/// <summary>
		/// 左側のUIを閉じる
		/// </summary>
		public void ClosePileUpLeft()
		{
			foreach (var ui in leftUis)
			{
				if (ui.root != null)
				{
					ui.root.SetActive(false);
				}
			}
		}

		public override void Close()
		{
			ClosePileUpLeft();
			base.Close();
		}

		/// <summary>
		/// チャット欄を開く
		/// </summary>
		public void OnClickChatBoxOpen()
		{
			OpenPileUpLeft(Type.ChatLog, UserListMode.Normal);
		}

		/// <summary>
		/// 公開メッセージの使用レベル: -1 none, 0 read only (this user may not send), 1 send.
		/// </summary>
		public int GetOpenMessageUsageEnabledLevel()
		{
			switch (AppConfig.OpenMessageUsageEnabledId)
			{
				case AppConfig.MessageUsageEnabledId.All:
					return 1;
				case AppConfig.MessageUsageEnabledId.Organizer:
					return UserInfoManager.getInstance.userRoomAuthority != IW_AuthorityType.IW_ROOM_USER ? 1 : 0;
				default:
					return -1;
			}
		}

		public void SetRequestScrollTargetObject(GameObject target)
		{
			requestScrollTarget_ = target;
		}

		/// <summary>
		/// チャットログのコメントの表示を更新
		/// </summary>
		public void UpdateCommentMessage()
		{
			var chatLog = GetPileUpLeftUI(Type.ChatLog);
			if (chatLog != null)
			{
				foreach (var node in chatLog.GetComponentsInChildren<UiRTLogNode>(true))
				{
					node.UpdateCommentMessage();
				}
			}
		}

		/// <summary>
		/// 他のプレイヤーの簡易表示を開く
		/// </summary>
		public void OpenPileSimpleOtherPlayer(string name, string uuid)
		{
			var simple = MainMenu.Instance.SimpleOtherPlayerController;
			if (simple != null)
			{
				simple.userBaseInfoDisplayController.Setup(name, uuid);
				simple.gameObject.SetActive(true);
			}
		}

		public void ClosePileSimpleOtherPlayer()
		{
			var simple = MainMenu.Instance.SimpleOtherPlayerController;
			if (simple != null)
			{
				simple.gameObject.SetActive(false);
			}
		}
	}
}
