using System.Collections;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// Card for a received name card (profile) trade request; cards live in NameCardTradeManager's
	/// nctiList. The card closes itself after the log info's waittime.
	/// </summary>
	public class NameCardTradeInvite : ReceiveInviteRequestBase
	{
		/// <summary>
		/// このカードのデータ
		/// </summary>
		public NodeData getNodeData { get { return myNodeData; } }

		public override void Open(NodeData _data)
		{
			base.Open(_data);

			var logInfo = _data.NameCardTradeLogInfo;

			if (headertext != null)
			{
				headertext.text = logInfo.msg;
			}

			NodeProfileSmall.ProfileInfo profileInfo = new NodeProfileSmall.ProfileInfo();
			profileInfo.name = logInfo.to_name;
			profileInfo.uuId = logInfo.to_uuid;
			nodeProfileSmall.SetInfo(profileInfo);

			if (button != null)
			{
				// Tapping the card runs the trade action (the accept popup for this sender).
				button.AddAction(() => logInfo.action?.Invoke());
			}

			if (logInfo.waittime > 0f)
			{
				StartCoroutine(CloseAfter(logInfo.waittime));
			}
		}

		public override void Close()
		{
			base.Close();

			// NameCardTradeManager removes closed cards from its list by this flag.
			if (myNodeData != null && myNodeData.NameCardTradeLogInfo != null)
			{
				myNodeData.NameCardTradeLogInfo.closeFlag = true;
			}
		}

		private IEnumerator CloseAfter(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			Close();
		}
	}
}
