using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Delta.Avatar;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Log of private (direct) text chat messages. It keeps every message of this world and shows
	/// those exchanged with the chosen partner (userUUID).
	/// </summary>
	public class UiRTDirectTextChatLog : SingletonMonoBehaviour<UiRTDirectTextChatLog>
	{
		private class DirectLog
		{
			public string msg_uuid;
			public string send_uuid;
			public string send_name;
			public string to_uuid;
			public string to_name;
			public string text;
			public bool isRead;
			public UiRTLogNode node;
		}

		[SerializeField] private Transform content = null;
		[SerializeField] private UiRTLogNode nodePrefab = null;
		[SerializeField] private Text userNameText = null;

		private readonly List<DirectLog> logs_ = new List<DirectLog>();

		private string userUUID_ = "";
		/// <summary>
		/// 相手のUUID
		/// </summary>
		public string userUUID { get { return userUUID_; } }

		/// <summary>
		/// ワールド入室時の初期化. A reconnect keeps the log.
		/// </summary>
		public void WorldJoinSetUp(bool reconnect = false)
		{
			if (reconnect)
			{
				return;
			}
			ClearNodes();
			logs_.Clear();
			userUUID_ = "";
			if (userNameText != null)
			{
				userNameText.text = "";
			}
		}

		/// <summary>
		/// メッセージを記録. A message to or from the current partner is shown at once.
		/// </summary>
		public void LogSet(string uuid, string send_uuid, string my_name, string to_uuid, string to_name, string text)
		{
			var log = new DirectLog
			{
				msg_uuid = uuid,
				send_uuid = send_uuid,
				send_name = my_name,
				to_uuid = to_uuid,
				to_name = to_name,
				text = text,
				isRead = false,
			};
			logs_.Add(log);
			if (IsPartnerLog(log))
			{
				CreateNode(log);
			}
		}

		/// <summary>
		/// 相手を設定し、相手とのログを表示
		/// </summary>
		public void SetUserUUID(string uuid, string name)
		{
			userUUID_ = uuid ?? "";
			if (userNameText != null)
			{
				userNameText.text = name ?? "";
			}
			ClearNodes();
			foreach (var log in logs_)
			{
				if (IsPartnerLog(log))
				{
					CreateNode(log);
				}
			}
		}

		/// <summary>
		/// ユーザー情報の変更時. The shown messages of that user are redrawn; the partner stays.
		/// </summary>
		public void UpdateUserUUID(string uuid)
		{
			foreach (var log in logs_)
			{
				if (log.node != null && (string.IsNullOrEmpty(uuid) || log.send_uuid == uuid || log.to_uuid == uuid))
				{
					log.node.Initialize(MakeNodeData(log));
				}
			}
		}

		/// <summary>
		/// 通報されたメッセージを削除
		/// </summary>
		public void ReportSlotNode(string msg_uuid)
		{
			for (int i = logs_.Count - 1; i >= 0; i--)
			{
				if (logs_[i].msg_uuid == msg_uuid)
				{
					if (logs_[i].node != null)
					{
						Destroy(logs_[i].node.gameObject);
					}
					logs_.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// 全て既読
		/// </summary>
		public void AllRead()
		{
			foreach (var log in logs_)
			{
				log.isRead = true;
			}
		}

		private bool IsPartnerLog(DirectLog log)
		{
			return !string.IsNullOrEmpty(userUUID_) && (log.send_uuid == userUUID_ || log.to_uuid == userUUID_);
		}

		private UiRTLogNode.UiRTLogNodeData MakeNodeData(DirectLog log)
		{
			var data = new UiRTLogNode.UiRTLogNodeData();
			data.log_node_type = UiRTLogNode.LogNodeType.Comment;
			data.color_typ = UiRTLogNode.LogNodeColorType.Normal;
			data.msg_uuid = log.msg_uuid;
			data.character_uuid = log.send_uuid;
			data.account_name = log.send_name;
			data.text = log.text;
			return data;
		}

		private void CreateNode(DirectLog log)
		{
			if (nodePrefab == null || content == null)
			{
				return;
			}
			var node = Instantiate(nodePrefab.gameObject, content).GetComponent<UiRTLogNode>();
			node.gameObject.SetActive(true);
			node.Initialize(MakeNodeData(log));
			log.node = node;
		}

		private void ClearNodes()
		{
			foreach (var log in logs_)
			{
				if (log.node != null)
				{
					Destroy(log.node.gameObject);
					log.node = null;
				}
			}
		}
	}
}
