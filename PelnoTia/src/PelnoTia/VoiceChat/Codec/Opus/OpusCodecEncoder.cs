/*
 * Encodes mono frames with Concentus into standalone packets. Initialize builds the encoder from
 * the settings and computes two frame lengths: one at the encode rate for the encoder, one at the
 * capture rate for reading the microphone. Encode returns null until Initialize succeeds and after
 * Release. Each packet is first written into a reused 4000-byte scratch buffer, then copied out.
 */
using System;
using UnityEngine;

namespace PelnoTia.VoiceChat.Codec.Opus
{
	/// <summary>
	/// Opusエンコーダ（Concentusで符号化する）。入力はエンコード周波数のモノラル1フレーム
	/// </summary>
	public class OpusCodecEncoder
	{
		// 1パケットの最大バイト数(Opusの推奨値)
		private const int EncodeByteMax = 4000;

		private Concentus.Structs.OpusEncoder m_encoder = null;
		private byte[] m_encodeBuffer = new byte[EncodeByteMax];
		private int m_frameSize;			// 1フレームのサンプル数(エンコード周波数・モノラル)
		private int m_captureFrameSamples;	// 1フレームの録音サンプル数(録音周波数・全チャンネル)

		/// <summary>
		/// エンコーダを生成する。設定値をOpusが受け付けなければfalse
		/// </summary>
		public bool Initialize(int channels, int samplingRate, int bitsPerSample, int compressedBitRate, int bandWidth, int frameSizeMs,
			int captureSamplingRate, Application application, OpusSignal opusSignal, EncodeMode encodeMode, int complexity)
		{
			try
			{
				// The encoder is always created with one channel; the channels argument only
				// affects the capture frame count.
				m_encoder = new Concentus.Structs.OpusEncoder(samplingRate, 1, (Concentus.Enums.OpusApplication)application);
				m_encoder.Bitrate = compressedBitRate;
				m_encoder.Bandwidth = (Concentus.Enums.OpusBandwidth)bandWidth;
				m_encoder.SignalType = (Concentus.Enums.OpusSignal)opusSignal;
				// CBR turns VBR off. CONSTRAINED_VBR turns VBR on and constrained. VBR turns VBR
				// on and unconstrained.
				m_encoder.UseVBR = encodeMode != EncodeMode.CBR;
				m_encoder.UseConstrainedVBR = encodeMode == EncodeMode.CONSTRAINED_VBR;
				m_encoder.Complexity = complexity;
				// Depths outside 8 to 24 leave the encoder's own setting; the default of 16 from
				// OpusCodec is applied.
				if (bitsPerSample >= 8 && bitsPerSample <= 24)
				{
					m_encoder.LSBDepth = bitsPerSample;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("OpusCodecEncoder.Initialize() :: " + e.Message);
				m_encoder = null;
				return false;
			}
			// For example, 48000 Hz at 20 ms gives 960 samples.
			m_frameSize = samplingRate * frameSizeMs / 1000;
			// The division happens before the channel multiply: 44100 × 20 / 1000 = 882, and then
			// × 2 channels = 1764.
			m_captureFrameSamples = captureSamplingRate * frameSizeMs / 1000 * channels;
			return true;
		}

		public int GetEncodeByteMax()
		{
			return EncodeByteMax;
		}

		/// <summary>
		/// モノラル1フレームのサンプル数（リングバッファ1要素の長さ）
		/// </summary>
		public int getRingBufLength()
		{
			return m_frameSize;
		}

		/// <summary>
		/// 録音周波数での1フレームの総サンプル数（全チャンネル）
		/// </summary>
		public int GetCaptureFrameSampleCount()
		{
			return m_captureFrameSamples;
		}

		public int GetFrameSize()
		{
			return m_frameSize;
		}

		/// <summary>
		/// 1フレームを符号化する。戻り値は新しい配列で、nEncodeSizeがその長さ。失敗時はnull
		/// </summary>
		public byte[] Encode(float[] voice, out int nEncodeSize)
		{
			nEncodeSize = 0;
			// Input must hold at least one frame; samples past m_frameSize are ignored.
			if (m_encoder == null || voice == null || voice.Length < m_frameSize)
			{
				return null;
			}
			try
			{
				nEncodeSize = m_encoder.Encode(voice, 0, m_frameSize, m_encodeBuffer, 0, m_encodeBuffer.Length);
			}
			catch (Exception e)
			{
				Debug.LogError("OpusCodecEncoder.Encode() :: " + e.Message);
				nEncodeSize = 0;
				return null;
			}
			// The scratch buffer is overwritten by the next Encode, so the caller gets its own
			// copy sized exactly to the packet.
			byte[] packet = new byte[nEncodeSize];
			Array.Copy(m_encodeBuffer, packet, nEncodeSize);
			return packet;
		}

		public void Release()
		{
			m_encoder = null;
		}
	}
}
