/*
 * Wraps a non-streaming AudioClip whose length comes from a float count. Create divides by
 * channels and drops any remainder: 9600 floats in stereo gives 4800 samples per channel.
 */
using UnityEngine;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// 再生用の内部バッファを持つAudioClip。書き込みはclipの終端で先頭に戻る
	/// </summary>
	public sealed class NativeInternalBufferAudioClip
	{
		/// <summary>
		/// AudioSourceに設定するclip
		/// </summary>
		public AudioClip nativeClip { get; private set; }

		/// <summary>
		/// 1chあたりのサンプル数
		/// </summary>
		public int samples { get { return nativeClip.samples; } }

		/// <summary>
		/// bufferLength（全チャンネル分のfloat数）のclipを作る。値が不正ならnull
		/// </summary>
		public static NativeInternalBufferAudioClip Create(int bufferLength, int channels, int frequency)
		{
			// The last check rejects lengths shorter than one sample per channel; for example, 1
			// float in stereo gives null.
			if (channels <= 0 || frequency <= 0 || bufferLength / channels <= 0)
			{
				return null;
			}
			NativeInternalBufferAudioClip clip = new NativeInternalBufferAudioClip();
			clip.nativeClip = AudioClip.Create("NativeInternalBufferAudioClip", bufferLength / channels, channels, frequency, false);
			return clip;
		}

		/// <summary>
		/// インターリーブされた voice を1chあたりの位置 offset から書き込む
		/// </summary>
		public void AudioWrite(float[] voice, int offset)
		{
			// The offset counts samples per channel, not floats.
			nativeClip.SetData(voice, offset);
		}
	}
}
