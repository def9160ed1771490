/*
 * Decodes Opus packets with Concentus into interleaved floats. Initialize must succeed before
 * Decode returns data. Until then, and after Release, Decode returns null. Frame length follows
 * from rate and duration: 48000 Hz at 20 ms gives 960 samples per channel, and 1920 floats in
 * stereo.
 */
using System;
using UnityEngine;

namespace PelnoTia.VoiceChat.Codec.Opus
{
	/// <summary>
	/// Opusデコーダ（Concentusで復号する）。出力はインターリーブされたfloat
	/// </summary>
	public class OpusCodecDecoder
	{
		private Concentus.Structs.OpusDecoder m_decoder = null;
		private int m_channels;
		private int m_frameSamples;		// 1フレームの1chあたりのサンプル数

		/// <summary>
		/// デコーダを生成する。周波数かチャンネル数をOpusが受け付けなければfalse
		/// </summary>
		public bool Initialize(int channels, int samplingRate, int bitsPerSample, int compressedBitRate, int frameSizeMs)
		{
			try
			{
				m_decoder = new Concentus.Structs.OpusDecoder(samplingRate, channels);
			}
			catch (Exception e)
			{
				Debug.LogError("OpusCodecDecoder.Initialize() :: " + e.Message);
				m_decoder = null;
				return false;
			}
			m_channels = channels;
			// Integer math per channel: 48000 × 20 / 1000 = 960.
			m_frameSamples = samplingRate * frameSizeMs / 1000;
			return true;
		}

		/// <summary>
		/// 1フレームの総サンプル数（全チャンネル、リングバッファ1要素の長さ）
		/// </summary>
		public int GetRingBufLength()
		{
			return m_frameSamples * m_channels;
		}

		/// <summary>
		/// 1パケットを output に復号する。decodedSize は書き込んだ総サンプル数。失敗時はnull
		/// </summary>
		public float[] Decode(byte[] voice, int voice_size, float[] output, out int decodedSize)
		{
			// The out parameter is set before any return, so failed calls report 0.
			decodedSize = 0;
			if (m_decoder == null || output == null)
			{
				return null;
			}
			try
			{
				// Concentus takes the space available per channel and returns samples per channel,
				// which is multiplied by channels to give total floats. For example, 960 stereo
				// samples gives 1920.
				decodedSize = m_decoder.Decode(voice, 0, voice_size, output, 0, output.Length / m_channels, false) * m_channels;
			}
			catch (Exception e)
			{
				Debug.LogError("OpusCodecDecoder.Decode() :: " + e.Message);
				decodedSize = 0;
				return null;
			}
			return output;
		}

		/// <summary>
		/// 前回までの復号状態を捨てる
		/// </summary>
		public void Flush()
		{
			if (m_decoder != null)
			{
				m_decoder.ResetState();
			}
		}

		public void Release()
		{
			m_decoder = null;
		}
	}
}
