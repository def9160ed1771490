namespace PelnoTia.VoiceChat.Codec.Opus
{
	/// <summary>
	/// Opusライブラリの窓口。符号化はマネージド実装(Concentus)が行うので、読み込むネイティブライブラリも初期化もない
	/// </summary>
	public class OpusApi
	{
	}
}
