/*
 * Invite card for an incoming private text message request. Open fills the header and profile from
 * the NodeData and wires the button to the manager's RecvRequest with the sender's uuid. The
 * no-argument Close also pops the head of the manager's shared NodeData queue. Close(from_uuid)
 * closes only a card whose sender matches. OnDestroy takes the card out of the manager's invite
 * list.
 */
using Delta.Core.Utility;
using System.Linq;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class PrivateTextChatInvite : ReceiveInviteRequestBase
	{
		private void OnDestroy()
		{
			// リストから削除
			for (int i = 0;
				i < PrivateTextChatManager.Instance.getPtciList.Count;
				i++)
			{
				if (PrivateTextChatManager.Instance.getPtciList[i] == this)
				{
					// Break right after Remove, so the index loop never keeps walking the shifted
					// list.
					PrivateTextChatManager.Instance.getPtciList.Remove(this);
					break;
				}
			}
		}

		public override void Open(NodeData _data)
		{
			base.Open(_data);

			if (headertext != null)
			{
				headertext.text = "プライベートメッセージ申請";
			}

			NodeProfileSmall.ProfileInfo profileInfo = new NodeProfileSmall.ProfileInfo();
			// The sender's name is wrapped in a rich text color tag taken from
			// AppConfig.OtherNameTextColor.
			profileInfo.name = string.Format("<color={0}>{1}さん</color>から\nプライベートメッセージ申請が届きました。", AppConfig.OtherNameTextColor, _data.RoomUserInfo.name);
			profileInfo.uuId = _data.RoomUserInfo.characterUuid;
			profileInfo.isOfficial = _data.RoomUserInfo.isOfficial;
			profileInfo.isOnline = _data.RoomUserInfo.isOnline;

			nodeProfileSmall.SetInfo(profileInfo);

			button.AddAction(() =>
			{
				PrivateTextChatManager.Instance.RecvRequest(_data.PrivateTextChatLogInfo.from_uuid);
			});
		}

		public override void Close()
		{
			base.Close();
			
				if (PrivateTextChatManager.Instance.getNodeDataList != null)
				{
					if (PrivateTextChatManager.Instance.getNodeDataList.FirstOrDefault() != null)
					{
						// Always removes index 0, whichever card is closing, so the queue stays in
						// step only if cards close in arrival order.
						PrivateTextChatManager.Instance.getNodeDataList.RemoveAt(0);

					}
				}
			}


			public void Close(string from_uuid)
		{
			if (myNodeData == null || myNodeData.PrivateTextChatLogInfo == null)
			{
				return;
			}

			// Only a card whose stored sender equals from_uuid closes. This path goes to
			// base.Close directly and does not pop the shared queue.
			if (from_uuid == myNodeData.PrivateTextChatLogInfo.from_uuid)
			{
				base.Close();
			}
		}

		/// <summary>
		/// リストの先頭にあるデータ
		/// </summary>
		/// <returns></returns>
		public NodeData GetHeadNodeData()
		{
			// Null when the manager's queue is empty.
			NodeData data = null;

			if (PrivateTextChatManager.Instance.getNodeDataList.Count > 0)
			{
				data = PrivateTextChatManager.Instance.getNodeDataList[0];
			}

			return data;
		}
	}
}
