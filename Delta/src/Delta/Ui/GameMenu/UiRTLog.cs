using System;
using System.Collections.Generic;
using UnityEngine;
using Delta.Network.RealTime;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// The realtime (public) chat log: its rows are UiRTLogNode children of this object, one for each chat line of
	/// RTLogManager's room log, made from nodePrefab under content and kept as the log adds, removes and clears.
	/// </summary>
	public class UiRTLog : MonoBehaviour
	{
		[SerializeField] private Transform content = null;
		[SerializeField] private UiRTLogNode nodePrefab = null;

		private readonly List<UiRTLogNode> nodes_ = new List<UiRTLogNode>();
		/// <summary>
		/// The newest log id already looked at; ids only grow, so a deleted row does not come back.
		/// </summary>
		private uint lastLogId_ = 0;

		/// <summary>
		/// ログメニューを生成. Null when the prefab is missing.
		/// </summary>
		public static GameObject CreateUILogMenu(Vector3 position)
		{
			var prefab = Resources.Load(UIPrefabPath.LogMenu) as GameObject;
			if (prefab == null)
			{
				return null;
			}
			return Instantiate(prefab, position, Quaternion.identity);
		}

		private void OnEnable()
		{
			var logManager = RTLogManager.Instance;
			logManager.OnAddRoomLogDeleg += OnAddRoomLog;
			logManager.OnRemoveRoomLogDeleg += UpdateNodes;
			logManager.OnClearRoomLogDeleg += UpdateNodes;
			UpdateNodes();
		}

		private void OnDisable()
		{
			if (RTLogManager.isNull)
			{
				return;
			}
			var logManager = RTLogManager.Instance;
			logManager.OnAddRoomLogDeleg -= OnAddRoomLog;
			logManager.OnRemoveRoomLogDeleg -= UpdateNodes;
			logManager.OnClearRoomLogDeleg -= UpdateNodes;
		}

		private void OnAddRoomLog(RTLogData data)
		{
			UpdateNodes();
		}

		/// <summary>
		/// Rows of lines gone from the room log (removed, cleared or pushed out) go; new chat lines get a row.
		/// </summary>
		private void UpdateNodes()
		{
			var logs = RTLogManager.Instance.GetRTLog(RTLogType.Room);
			nodes_.RemoveAll(node =>
			{
				if (node != null && Array.IndexOf(logs, node.GetLogNodeData().dat_) >= 0)
				{
					return false;
				}
				if (node != null)
				{
					Destroy(node.gameObject);
				}
				return true;
			});
			foreach (var log in logs)
			{
				if (log.GetID() <= lastLogId_)
				{
					continue;
				}
				lastLogId_ = log.GetID();
				if (log.nearcast_type == (ushort)MunObjSync.NearcastType.CHAT_TEXT)
				{
					CreateNode(log);
				}
			}
		}

		private void CreateNode(RTLogData log)
		{
			if (nodePrefab == null || content == null)
			{
				return;
			}
			var data = new UiRTLogNode.UiRTLogNodeData();
			data.log_id = log.GetID();
			data.log_data_type = log.nearcast_type;
			data.log_node_type = UiRTLogNode.LogNodeType.Comment;
			data.color_typ = UiRTLogNode.LogNodeColorType.Normal;
			data.msg_uuid = log.msg_uuid;
			data.character_uuid = log.character_uuid;
			data.account_name = log.GetAccountName();
			data.text = log.msg;
			data.recvGameUnixTime = log.recvGameUnixTime;
			data.isSystemMessage = log.isSystemMessage;
			data.isBehaviorMessage = log.isBehaviorMessage;
			data.dat_ = log;
			var node = Instantiate(nodePrefab.gameObject, content).GetComponent<UiRTLogNode>();
			node.gameObject.SetActive(true);
			node.Initialize(data);
			nodes_.Add(node);
		}

		/// <summary>
		/// メッセージの行を削除
		/// </summary>
		public void DeleteSlotNode(string msg_uuid)
		{
			foreach (var node in GetComponentsInChildren<UiRTLogNode>(true))
			{
				if (node.GetLogNodeData().msg_uuid == msg_uuid)
				{
					Destroy(node.gameObject);
				}
			}
		}
	}
}
