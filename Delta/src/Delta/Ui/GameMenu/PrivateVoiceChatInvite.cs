/*
 * Invite card for an incoming private voice chat request. Open sets localized header and profile
 * text and wires the button to the manager's RecvApply with the sender and channel. The
 * no-argument Close pops the head of the manager's shared NodeData queue. Close(channelId) closes
 * only a card for that channel. OnDestroy removes the card from the manager's invite list.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using System.Linq;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class PrivateVoiceChatInvite : ReceiveInviteRequestBase
	{
		private void OnDestroy()
		{
			// リストから削除
			for (int i = 0;
				i < PrivateVoiceChatManager.Instance.getPvciList.Count;
				i++)
			{
				if (PrivateVoiceChatManager.Instance.getPvciList[i] == this)
				{
					// Break right after Remove, so the loop never continues over the shifted list.
					PrivateVoiceChatManager.Instance.getPvciList.Remove(this);
					break;
				}
			}
		}

		public override void Open(NodeData _data)
		{
			base.Open(_data);

			if (headertext != null)
			{
				headertext.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatinvite_3_1");
			}

			NodeProfileSmall.ProfileInfo profileInfo = new NodeProfileSmall.ProfileInfo();
			// The localized format text receives the name color as {0} and the sender's name as
			// {1}.
			profileInfo.name = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatinvite_4_1"), AppConfig.OtherNameTextColor, _data.RoomUserInfo.name);
			profileInfo.uuId = _data.RoomUserInfo.characterUuid;
			profileInfo.isOfficial = _data.RoomUserInfo.isOfficial;
			profileInfo.isOnline = _data.RoomUserInfo.isOnline;

			nodeProfileSmall.SetInfo(profileInfo);

			// Without a button, the card shows the invite but has no action.
			if (button != null)
			{
				button.AddAction(() =>
				{
					PrivateVoiceChatManager.Instance.RecvApply(_data.PrivateVoiceChatLogInfo.from_uuid, _data.PrivateVoiceChatLogInfo.channelId);
				});
			}
		}

		public override void Close()
		{
			base.Close();

			if (PrivateVoiceChatManager.Instance.getNodeDataList != null)
			{
				if (PrivateVoiceChatManager.Instance.getNodeDataList.FirstOrDefault() != null)
				{
					// Always removes index 0, so the queue matches the cards only when they close
					// in arrival order.
					PrivateVoiceChatManager.Instance.getNodeDataList.RemoveAt(0);
				}
			}

		}

		public void Close(string _channelId)
		{
			if (myNodeData == null || myNodeData.PrivateVoiceChatLogInfo == null)
			{
				return;
			}

			// Matched by channel id, unlike the text invite, which matches by sender; this path
			// skips the queue pop.
			if (_channelId == myNodeData.PrivateVoiceChatLogInfo.channelId)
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
			// Null when the queue is empty.
			NodeData data = null;

			if (PrivateVoiceChatManager.Instance.getNodeDataList.Count > 0)
			{
				data = PrivateVoiceChatManager.Instance.getNodeDataList[0];
			}

			return data;
		}
	}
}
