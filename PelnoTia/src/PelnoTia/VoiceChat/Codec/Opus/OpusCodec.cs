/*
 * Holds the Opus settings and maps sampling-rate presets to Hz. The constructor sets defaults:
 * mono, 32000 bps VBR, VoIP with a voice signal, 48 kHz, complexity 10 and 20 ms frames.
 * GetSamplingRate turns a preset into an encode rate and a decode preset. GetDecodeSamplingRate
 * turns the decode preset back into Hz, so Full gives 48000 and then 48000 again. BandWidth raises
 * onChangeBandWidth only on a real change.
 */
namespace PelnoTia.VoiceChat.Codec.Opus
{
	/// <summary>
	/// サンプリング周波数の組（エンコード時の周波数とデコード時のプリセット）
	/// </summary>
	public struct SamplingRateInfo
	{
		public int encodeSamplingRate;
		public DecodeSamplingRatePreset decodeSamplingRate;
	}

	/// <summary>
	/// Opusコーデックの設定値（エンコーダ・デコーダ・プレイヤーが共有する）
	/// </summary>
	public class OpusCodec
	{
		/// <summary>
		/// 帯域変更の通知
		/// </summary>
		public delegate void ChangeBandWidthHandler(OpusBandwidth bw);
		/// <summary>
		/// Null until a listener is assigned; the BandWidth setter checks for null before calling
		/// it.
		/// </summary>
		public ChangeBandWidthHandler onChangeBandWidth;

		/// <summary>
		/// Starts at FullBand without raising the event, so setting FullBand on a new instance
		/// notifies no one.
		/// </summary>
		private OpusBandwidth m_bandWidth = OpusBandwidth.FullBand;

		/// <summary>
		/// 符号化するチャンネル数（ボイスはモノラルで送る）
		/// </summary>
		public int Channels { get; set; }
		public int BitsPerSample { get; set; }
		public int CompressedBitRate { get; set; }
		public Application Application { get; set; }
		public OpusSignal OpusSignal { get; set; }
		public EncodeMode EncodeMode { get; set; }
		public SamplingRateInfo SamplingRateInfo { get; set; }
		public int Complexity { get; set; }
		public FrameSizeMs FrameSizeMs { get; set; }

		/// <summary>
		/// 帯域幅。値が変わった時だけ onChangeBandWidth に通知する
		/// </summary>
		public OpusBandwidth BandWidth
		{
			get { return m_bandWidth; }
			set
			{
				// Assigning the current value returns here, so listeners see one call per real
				// change.
				if (m_bandWidth == value)
				{
					return;
				}
				m_bandWidth = value;
				if (onChangeBandWidth != null)
				{
					onChangeBandWidth(value);
				}
			}
		}

		public OpusCodec()
		{
			Channels = 1;
			BitsPerSample = 16;
			CompressedBitRate = 32000;
			Application = Application.VoIP;
			OpusSignal = OpusSignal.Voice;
			EncodeMode = EncodeMode.VBR;
			// The encode rate and decode preset are set as a matching pair;
			// GetDecodeSamplingRate(Preset_48000Hz) returns the same 48000.
			SamplingRateInfo = new SamplingRateInfo() { encodeSamplingRate = 48000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_48000Hz };
			Complexity = 10;
			FrameSizeMs = FrameSizeMs.FrameSize20ms;
		}

		/// <summary>
		/// プリセットからエンコード周波数とデコードプリセットを求める（Opusの帯域名に合わせる）。Freeは現在の設定のまま
		/// </summary>
		public SamplingRateInfo GetSamplingRate(SampligRatePreset preset)
		{
			switch (preset)
			{
				case SampligRatePreset.Full:
					return new SamplingRateInfo() { encodeSamplingRate = 48000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_48000Hz };
				case SampligRatePreset.SuperWide:
					return new SamplingRateInfo() { encodeSamplingRate = 24000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_24000Hz };
				case SampligRatePreset.Wide:
					return new SamplingRateInfo() { encodeSamplingRate = 16000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_16000Hz };
				case SampligRatePreset.Medium:
					return new SamplingRateInfo() { encodeSamplingRate = 12000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_12000Hz };
				case SampligRatePreset.Narrow:
				// Narrow and SuperNarrow share one result: both encode and decode at 8000 Hz.
				case SampligRatePreset.SuperNarrow:
					return new SamplingRateInfo() { encodeSamplingRate = 8000, decodeSamplingRate = DecodeSamplingRatePreset.Preset_8000Hz };
				// Any preset not listed above returns the current SamplingRateInfo unchanged.
				default:
					return SamplingRateInfo;
			}
		}

		/// <summary>
		/// デコードプリセットの周波数(Hz)
		/// </summary>
		public int GetDecodeSamplingRate(DecodeSamplingRatePreset preset)
		{
			switch (preset)
			{
				case DecodeSamplingRatePreset.Preset_24000Hz: return 24000;
				case DecodeSamplingRatePreset.Preset_16000Hz: return 16000;
				case DecodeSamplingRatePreset.Preset_12000Hz: return 12000;
				case DecodeSamplingRatePreset.Preset_8000Hz: return 8000;
				// Preset_48000Hz and any unlisted value both give 48000.
				default: return 48000;
			}
		}
	}
}
