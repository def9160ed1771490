using PelnoTia.VoiceChat;
using UnityEngine;

/// <summary>
/// Normerel内で使用できるボイスチャットのラッパークラス
/// </summary>
public class NormerelVoiceWrapper : NormerelVoice
{
	/// <summary>
	/// マイクの最小値（実音量の値）
	/// </summary>
	public const float MIC_VOLUME_MIN = -30.0f;

	/// <summary>
	/// マイクの最大値（実音量の値）
	/// </summary>
	public const float MIC_VOLUME_MAX = 40.0f;

	/// <summary>
	/// マイクの現在の音量
	/// </summary>
	public float MicVolume { get; private set; }
	
	#region オーバーライドメソッド

	/// <summary>
	/// エンコード通知・通知受信時にボイスの大きさを紐付けて返す
	/// </summary>
    public override bool OnPreEncode(float[] voice, int channels, int samplingRate)
    {
		// RMS of all samples across all channels; an empty buffer gives 0/0 = NaN.
		float sum = 0.0f;
		for (int i = 0; i < voice.Length; i++)
		{
			sum += voice[i] * voice[i];
		}

		float voiceLevel = Mathf.Sqrt(sum / voice.Length);

		//音量ゲージ[dB]
		MicVolume = 20 * Mathf.Log10(voiceLevel / 0.01f);

		//一応呼ぶ
		return base.OnPreEncode(voice, channels, samplingRate);
    }

    #endregion

}
