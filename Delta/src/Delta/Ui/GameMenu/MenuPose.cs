/*
 * Shows a scroll list of the poses the user owns, and clicking an entry makes the local avatar
 * play that pose. Initialize fills the localized labels, wires the close collider and starts
 * GetPoseData, which closes the menu at once when emotes are disabled and otherwise waits for the
 * emote master data and for EmoteList.jsonData to hold text before building the list. Update and
 * FailedPoseList build the list from the same JSON, and the getPoseListFlag_ flag set by PoseList
 * stops Update and GetPoseData from building it again. Closing plays the popup close animation
 * before the base close runs.
 */
using Delta.Ui.Common;
using Delta.Network.Container;
using Delta.Avatar.Emote;
using System;
using System.Collections;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Network;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Delta.Sound;
using Delta.Network.Master;
using Delta.Avatar;
using Delta.Device;
using Delta.VtClient.Gimmick;

namespace Delta.Ui.GameMenu
{
	public class MenuPose : MenuBase
	{
		[SerializeField] private UiColliderCallbacker close;
        [SerializeField] private PoseScrollView mView;
		[SerializeField] private Animator popupAnimator;

		const float POSE_CHANGE_TIME = 0.25f;
		/// <summary>
		/// Coroutine handle that EndCoroutine stops and clears; EndCoroutine does nothing while it
		/// is null.
		/// </summary>
		private IEnumerator playPose;

		/// <summary>
		/// Filled by SetUITexts in the order of the TEXT_UI_POSEWINDOW enum names.
		/// </summary>
		[SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POSEWINDOW))] private Text[] localizeTexts;

		public override void Initialize(string option = null)
		{
			Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POSEWINDOW)));
			// The cancel sound plays first, then Close starts the animated close.
			close.Callback = () => { IWAudioManager.Instance.PlaySound("se_common_cancel"); Close(); };

			StartCoroutine(GetPoseData());
		}

		public override void Open()
		{
			base.Open();

			ScrollReset(mView.transform);
		}

		public override void Close()
		{
			StartCoroutine(CloseAsync());
		}

		private IEnumerator CloseAsync()
		{
			// Without an animator the base close runs on the same frame.
			if (popupAnimator != null)
			{
				popupAnimator.Play("MenuWindow_PopUp_Close");
				// 再生が終わるまで待機
				do
				{
					// The do-while yields one frame before the first check, so the state read
					// follows the Play call; normalizedTime reaches 1 once layer 0's current state
					// has played through.
					yield return null;
				} while (popupAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
			}

			base.Close();

			// Only the Pike project moves the camera UI buttons after closing; every other project
			// stops here.
			if (AppConfig.projectId != AppConfig.ProjectId.Pike)
			{
				yield break;
			}

			if (SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance != null)
			{
				SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.MoveButtonUIs();
			}

			yield return null;
		}

        private bool getPoseListFlag_ = false;

		IEnumerator GetPoseData()
		{
			// Acts as an if: with emotes disabled the menu closes and the coroutine ends without
			// building the list.
			while (!AppConfig.Instance.EmoteEnabled)
			{
				Close();
				yield break;
			}

			while (!SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<EmoteMaster>().IsLoaded)
			{
				yield return null;
			}

			while (EmoteList.jsonData == "")
			{
				yield return null;
			}

			// Update may already have built the list while this coroutine was waiting.
			if (!getPoseListFlag_)
			{
				PoseList(EmoteList.GetResponse(EmoteList.jsonData));
			}
		}

		/// <summary>
		/// Checks every frame until the list is built, so the list can appear as soon as the JSON
		/// has text, even before the master-data wait in GetPoseData ends.
		/// </summary>
		void Update()
		{
			if (!getPoseListFlag_)
			{
				if (EmoteList.jsonData != "")
				{
					PoseList(EmoteList.GetResponse(EmoteList.jsonData));
				}
			}
		}

		public IEnumerator FailedPoseList()
		{
			// Returns at once while mView is assigned; only without a view does it wait for the
			// JSON and build the list.
			while (mView != null)
            {
				yield break;
            }

			while (EmoteList.jsonData == "")
			{
				yield return null;
			}

			PoseList(EmoteList.GetResponse(EmoteList.jsonData));
		}

		void OnIconClick(PoseScrollData data)
        {
            EmoteManager emote = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;

			SingletonMonoBehaviour<MoveManager>.Instance.VoiceChatEmoteStop();
			// Returns to idle first when a looping emote is playing, or a one-shot emote that is
			// not a pose, so the new pose does not stack on it.
			if (emote.animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote) ||
				(emote.animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) && !SingletonMonoBehaviour<MoveManager>.Instance.IsPose))
			{
				SingletonMonoBehaviour<UserInfoManager>.Instance.PlayIdleAnimation();
			}

			SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameter(SingletonMonoBehaviour<MoveManager>.Instance.HandParam, false);
			IW_BridgeGimmick.instance.DestroyPikeBook();
			// Hand parameter cleared and any book gimmick removed before the selected pose plays
			// by its master ID.
			emote.PlayPose(data.mMaster.ID, 2f);
        }

        public void EndCoroutine() {
        	if(playPose == null)
        		return;
            StopCoroutine(playPose);
            playPose = null;
        }

		/// <summary>
		/// Keeps only the user's entries that DataCheck accepts as poses, finds each one's
		/// EmoteData in the pose master by ID, copies the user's isUsable flag onto it, and gives
		/// the nodes to the view in the order the response listed them.
		/// </summary>
		private void PoseList(EmoteListResponse response) {
            var datas = EmoteMasterData.Load(EmoteMasterData.DataType.Pose);

			List<EmoteUserInfo> userEmoteInfo = new List<EmoteUserInfo>(response.__dat.userEmoteList);
			List<EmoteUserInfo> AtariEmoteInfo = new List<EmoteUserInfo>();
			for (int i = 0; i < userEmoteInfo.Count; i++)
			{
				if(EmoteMasterData.DataCheck(userEmoteInfo[i].emoteId, EmoteMasterData.DataType.Pose))
				{
					AtariEmoteInfo.Add(userEmoteInfo[i]);
				}
			}
			userEmoteInfo = AtariEmoteInfo;
            var nodes = new List<PoseScrollData>();
            if (userEmoteInfo != null)
            {
                foreach (var info in userEmoteInfo)
                {
                    var data = Array.Find<EmoteData>(datas, d => d.ID == info.emoteId);
                    data.isUsable = info.isUsable;
                    nodes.Add(new PoseScrollData(data));
                }
            }
            mView.Initialize(nodes, -1, PoseScrollView.SpecifiedPositionType.FIT);
            mView.OnIconClickFunc = OnIconClick;
            // Set last, so Update and GetPoseData stop rebuilding only after the view is filled
            // and the click handler is attached.
            getPoseListFlag_ = true;
            return;
		}
	}
}
