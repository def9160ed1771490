/*
 * Converts between float samples and their raw bytes with Buffer.BlockCopy, four bytes per float,
 * in the host's byte order. For example, voice_size 10 gives 2 floats, and only 8 bytes are
 * copied.
 */
using System;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// 音声データの配列変換（Opusを使わない時の送受信用。floatをそのままのバイト列で運ぶ）
	/// </summary>
	public static class ArrayConverter
	{
		public static byte[] FloatArrayToByteArray(float[] voice)
		{
			byte[] output = new byte[voice.Length * sizeof(float)];
			Buffer.BlockCopy(voice, 0, output, 0, output.Length);
			return output;
		}

		/// <summary>
		/// voice の先頭 voice_size バイトをfloat配列に戻す（端数のバイトは捨てる）
		/// </summary>
		public static float[] ByteArrayToFloatArray(byte[] voice, int voice_size)
		{
			float[] output = new float[voice_size / sizeof(float)];
			Buffer.BlockCopy(voice, 0, output, 0, output.Length * sizeof(float));
			return output;
		}
	}
}
