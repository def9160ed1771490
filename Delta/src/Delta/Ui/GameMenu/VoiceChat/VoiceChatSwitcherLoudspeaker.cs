/*
 * Shows whether the local character holds a shared microphone and lets them put it back. Update
 * polls every frame once a room is entered and voice login is done. It sets the button to on
 * whenever HasMic reports a mic for character_uuid. A click while the button is on finds the held
 * channel and puts the mic back into the area or the world, depending on the loudspeaker area.
 */
using Delta.Core.Utility;
using Delta.Network.RealTime;
using UnityEngine;

namespace Delta.Ui.GameMenu.VoiceChat
{
	public class VoiceChatSwitcherLoudspeaker : VoiceChatSwitcherBase
	{
		public override void Initialize()
		{
			base.Initialize();
		}
		public override void WorldJoinSetUp(bool reconnect = false)
		{
			base.WorldJoinSetUp(reconnect);
			if (reconnect)
			{
				return;
			}
		
			SetButtonOn2Off(false);
		}

		void Awake()
        {
        }

        void Start()
        {
       
        }

		public override void Update()
		{
			if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
			{
				if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
				{
					if (mmvv.MMVVEngineManager.Instance.loginState == mmvv.MMVVEngineManager.LoginState.LoggedIn)
					{
						bool isLoudspeaker = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
						// HasMic gets !isLoudspeaker, so the same lookup checks the area or the
						// world scope to match the player's position.
						bool b = SingletonMonoBehaviour<MMVVServiceManager>.Instance.HasMic(character_uuid, !isLoudspeaker);
						bool active = IsActiveButtonOn2Off();
						// The button is written only on a change, so a steady state costs no UI
						// call per frame.
						if (active != b)
						{
							SetButtonOn2Off(b);
						}
					}
				}
			}

		}

		/// <summary>
		/// ボタン操作
		/// </summary>
		public override void OnClickButton()
		{
			if (IsActiveButtonOn2Off())
			{
				bool isLoudspeaker = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
				int channel = SingletonMonoBehaviour<MMVVServiceManager>.Instance.FindMicHolder(character_uuid, !isLoudspeaker);
				if (isLoudspeaker)
					SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.PutMic_Area(channel);
				else
					SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.PutMic_World(channel);
			}
		}

		/// <summary>
		/// Pushes the mic-holding state in from outside. It writes the button only when the state
		/// differs, like Update.
		/// </summary>
		public void SetHasMic(bool hasMic)
		{
			if (IsActiveButtonOn2Off() != hasMic)
			{
				
				SetButtonOn2Off(hasMic);
			}
		}
	}

}
