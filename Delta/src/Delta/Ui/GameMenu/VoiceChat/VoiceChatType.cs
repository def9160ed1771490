/*
 * Voice chat kinds numbered 0 to 2, with None set to -1 even though it is declared last.
 */
namespace Delta.Ui.GameMenu.VoiceChat
{
	public enum VoiceChatType
	{
		OpenVoiceChat,
		PrivateVoiceChat,
		AreaVoiceChat,
		None = -1
	}
}
