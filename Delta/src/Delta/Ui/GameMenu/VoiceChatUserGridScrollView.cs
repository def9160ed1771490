/*
 * Lays out voice chat users in a reusable scroll grid and keeps each cell's microphone icon,
 * speaking state, position and camera image in step with shared voice chat managers. UpdateSize
 * picks the grid geometry from the web camera size, GetContentHeight turns that geometry and the
 * cell count into a height, and the update methods walk the live cell list to refresh cells in
 * place.
 */
using Delta.Core.Utility;
using Delta.Ui.GameMenu.VoiceChat;
using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using static Delta.Avatar.UserInfoManager;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// ボイスチャットユーザーグリッドスクロールビュー
	/// </summary>
	public class VoiceChatUserGridScrollView : GridScrollView<VoiceChatUserGridScrollCell, VoiceChatUserGridScrollData>
	{
		/// <summary>
		/// 全体の高さを取得.
		/// </summary>
		public float GetContentHeight()
		{
			// Rows are rounded up by integer division: with 5 cells and mFixedCount 2, (5 + 2 - 1)
			// / 2 = 3 rows, giving 0 + (168 + 5) * 3 = 519 in the Normal layout. Spacing is
			// counted after the last row too.
			return mPadding.top + (mCellSize.y + mSpacing.y) * (float)((this.mCellList.Count + this.mFixedCount - 1) / this.mFixedCount);
		}

		/// <summary>
		/// UserBaseInfoDisplay（ユーザー情報）を更新.
		/// </summary>
		public void UpdateUserBaseInfoDisplay(string uuid = null)
		{
			foreach (var cell in this.mCellList)
			{
				// An empty uuid refreshes every cell; otherwise only cells with user info whose
				// uuid matches are redrawn from their current index and data.
				if (string.IsNullOrEmpty(uuid) ||
					((null != cell.node.info) && (uuid == cell.node.info.userBaseInfoDisplayController.uuid)))
				{
					cell.UpdateData(cell.index, cell.data);
				}
			}
		}

		/// <summary>
		/// ボイスチャットアイコン表示更新(1セル毎).
		/// </summary>
		void UpdateVoiceChatIcon(VoiceChatUserGridScrollCell cell, VoiceChatMode selfPlayerVoiceChatMode)
		{
			if (null != cell)
			{
				var voiceChatInfo = cell.data.uiInfo.voiceChatInfo;

				if (null != voiceChatInfo)
				{
					NodeVoiceChatUser.IconId iconId = NodeVoiceChatUser.IconId.mic_other;

					if (voiceChatInfo.isExistChannelParticipant ||
						voiceChatInfo.isSelfPlayer)
					{
						// ボイスチャット参加中
						if (voiceChatInfo.isMicMuted)
						{
							// ボイスチャットミュート中
							if (voiceChatInfo.voiceChatMode == VoiceChatMode.Loudspeaker)
							{
								iconId = NodeVoiceChatUser.IconId.mic_loudspeaker_mute;
							}
							else
							{
								iconId = NodeVoiceChatUser.IconId.mic_same_mute;
							}
						}
						else if (voiceChatInfo.voiceChatMode == VoiceChatMode.Loudspeaker)
						{
							iconId = NodeVoiceChatUser.IconId.mic_loudspeaker;
						}
						else
						{
							iconId = NodeVoiceChatUser.IconId.mic_same;
						}

						// When the local player is in Normal mode and 3D voice is disabled,
						// participants fall back to the plain other-user icons, keeping only the
						// mute state.
						if ((VoiceChatMode.Normal == selfPlayerVoiceChatMode) && SingletonMonoBehaviour<MMVVServiceManager>.Instance.is3dVoiceDisabled)
						{
							if (voiceChatInfo.isMicMuted)
							{
								iconId = NodeVoiceChatUser.IconId.mic_other_mute;
							}
							else
							{
								iconId = NodeVoiceChatUser.IconId.mic_other;
							}
						}
					}
					else if (voiceChatInfo.isMicMuted)
					{
						iconId = NodeVoiceChatUser.IconId.mic_other_mute;
					}
					else
					{
						iconId = NodeVoiceChatUser.IconId.mic_other;
					}

					cell.node.SetIcon(iconId);
					cell.node.SetVocalization(voiceChatInfo.isExistRecvBuffer);

					// カメラサイズが小さいならアイコンの移動は無し
					if (VoiceChatInfoManager.WebCameraSize.Normal == SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize)
					{
						if (voiceChatInfo.isExistRecvBuffer)
						{
							var nodePos = cell.node.transform.localPosition;
							// A speaking user's icon moves left by half the left padding: with
							// 168-pixel cells and padding 52 that is x = 110 instead of 136.
							nodePos.x = mCellSize.x * 0.5f + mPadding.left * 0.5f;
							cell.node.transform.localPosition = nodePos;
						}
						else
						{
							var nodePos = cell.node.transform.localPosition;
							nodePos.x = this.mCellSize.x * 0.5f + mPadding.left;
							cell.node.transform.localPosition = nodePos;
						}
					}
				}
			}
		}

		/// <summary>
		/// ボイスチャットアイコン表示更新(一覧).
		/// </summary>
		public void UpdateVoiceChatIcon()
		{
			// Normal is kept when there is no local player info, so the 3D voice override in the
			// per-cell update can still apply.
			VoiceChatMode selfPlayerVoiceChatMode = VoiceChatMode.Normal;
			VoiceChatInfo selfPlayerVoiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.selfPlayerVoiceChatInfo;

			if (null != selfPlayerVoiceChatInfo)
			{
				selfPlayerVoiceChatMode = selfPlayerVoiceChatInfo.voiceChatMode;
			}

			foreach (var cell in this.mCellList)
			{
				UpdateVoiceChatIcon(cell, selfPlayerVoiceChatMode);
			}
		}

		public void UpdateSize()
		{
			// Only sets fields: Normal size gives two 168-pixel square columns, any other size one
			// column of 400 by 40 rows, so mFixedCount is 2 or 1 after this call.
			if(SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Normal)
            {
				mPadding.left = 52;
				mPadding.right = 0;
				mPadding.top = 0;
				mPadding.bottom = 0;
				mSpacing.x = 5;
				mSpacing.y = 5;
				mCellSize.x = 168;
				mCellSize.y = 168;
				mFixedCount = 2;
			}
			else
            {
				mPadding.left = 50;
				mPadding.right = 0;
				mPadding.top = 0;
				mPadding.bottom = 0;
				mSpacing.x = 0;
				mSpacing.y = 5;
				mCellSize.x = 400;
				mCellSize.y = 40;
				mFixedCount = 1;
			}
		}

		public void SetWebCamImage(uint appUserIntId, ImageDistribution.WebCamImage webCamImage)
        {
			foreach (var v in this.mCellList)
			{
				// Cells are matched by the hash code of their uuid compared with the id cast to
				// int; cells without user info or uuid are skipped.
				if (null != v.node.info 
					&& !string.IsNullOrEmpty(v.node.info.userBaseInfoDisplayController.uuid)
					&& v.node.info.userBaseInfoDisplayController.uuid.GetHashCode() == (int)appUserIntId)
				{
					v.node.SetWebCamImage(webCamImage);
				}
			}
		}

	}
}
