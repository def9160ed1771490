/*
 * Shows the local user's row in the voice-chat list: name, one active icon out of six, and a
 * speaking indicator. Awake hides everything and starts on mic_other. WorldJoinSetUp stores the
 * character uuid on a first join and fills in the name. While in a room and logged in to voice,
 * Update reads that uuid's VoiceChatInfo every frame. It picks one of four icons from muted ×
 * loudspeaker mode and shows the indicator while a receive buffer exists.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using mmvv;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
	public class VoiceChatUser : MonoBehaviour
	{
		[SerializeField] public UserBaseInfoDisplayController userBaseInfoDisplayController;

		/// <summary>
		/// Indexed by (int)IconId, so the array order must match the enum.
		/// </summary>
		[SerializeField][EnumNamedArray(typeof(IconId))] private GameObject[] icons;
		[SerializeField] private GameObject vocalization;

		/// <summary>
		/// Empty until WorldJoinSetUp runs. It is the key Update uses for the VoiceChatInfo lookup.
		/// </summary>
		string character_uuid_ = "";


		public enum IconId
		{
			mic_same,
			mic_other,
			mic_loudspeaker,
			mic_same_mute,
			mic_other_mute,
			mic_loudspeaker_mute,
		}

		public void WorldJoinSetUp(bool reconnect = false)
		{
			if (reconnect)
			{
				return;
			}
			// Any missing link in the chain leaves an empty uuid.
			character_uuid_ = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			UpdateName();
		}

		void Awake()
		{
			foreach (GameObject go in this.icons)
			{
				go.SetActive(false);
			}
			vocalization.SetActive(false);
			icons[(int)IconId.mic_other].SetActive(true);
		}

		void Start()
		{
		}

		void Update()
		{
			if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
			{
				if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance
					&& SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom
					&& MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn)
				{
					// Example: muted in Loudspeaker mode gives mic_loudspeaker_mute. Unmuted in
					// any other mode gives mic_same.
					IconId iconId = IconId.mic_other;
					VoiceChatInfo voiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.GetVoiceChatInfo(character_uuid_);
					if (voiceChatInfo.isMicMuted)
					{
						if (voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
						{
							iconId = IconId.mic_loudspeaker_mute;
						}
						else
						{
							iconId = IconId.mic_same_mute;
						}
					}
					else
					{
						if (voiceChatInfo.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
						{
							iconId = IconId.mic_loudspeaker;
						}
						else
						{
							iconId = IconId.mic_same;
						}
					}

					SetIcon(iconId);
				
					SetVocalization(voiceChatInfo.isExistRecvBuffer);
				}
			}
		}

		public void UpdateName()
		{
			// Re-reads the uuid and account name directly, so it can refresh on its own. Missing
			// values become empty strings.
			string characterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			string nickname = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountName ?? "";
			userBaseInfoDisplayController.Setup(nickname, characterUuid);
		}
		public void SetIcon(IconId iconId)
		{
			// Exactly one icon ends up active. SetActive is called only where the state changes.
			for (int i = 0; i < icons.Length; ++i)
			{
				GameObject icon = icons[i];
				if (i == (int)iconId)
				{
					if (!icon.activeSelf)
					{
						icon.SetActive(true);
					}
				}
				else
				{
					if (icon.activeSelf)
					{
						icon.SetActive(false);
					}
				}
			}
		}
		public void SetVocalization(bool active)
		{
			if (vocalization.activeSelf != active)
			{
				vocalization.SetActive(active);
			}
		}
	}
}
