namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// ボイスチャット・ミュージック配信コンポーネントの共通の型
	/// </summary>
	public interface IVoiceChatBase
	{
	}
}
