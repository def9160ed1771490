namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// ボイスチャットの参加者
	/// </summary>
	public class NormerelPlayer
	{
		/// <summary>
		/// ルーム内のプレイヤーID（送信先の指定に使う）
		/// </summary>
		public int ID { get; set; }
	}
}
