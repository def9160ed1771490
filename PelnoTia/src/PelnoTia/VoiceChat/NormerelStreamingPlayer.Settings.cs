namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// 各プレイヤー毎の再生を実施するクラス（再生設定の保存値）
	/// </summary>
	public sealed partial class NormerelStreamingPlayer
	{
		/// <summary>
		/// 再生中のストリームのチャンネル数
		/// </summary>
		public int SrcChannels { get; private set; }

		/// <summary>
		/// 再生中のストリームのサンプリングレート
		/// </summary>
		public int SrcSampleRate { get; private set; }

		public int SrcBitsPerSample { get; private set; }

		public int SrcCompressedBitRate { get; private set; }

		/// <summary>
		/// 再生設定のサンプリングレート（受信したストリームと違えば設定し直す）
		/// </summary>
		public int SamplingRateProp { get { return SrcSampleRate; } }
	}
}
