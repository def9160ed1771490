/*
 * Records the local player's microphone, cuts the capture into fixed-length frames, averages and
 * resamples each to mono at the encode rate, and encodes it with Opus (or sends raw float bytes
 * when Opus is off). Each frame goes with a four-item header to the subclass's OnSendVoice.
 * PlaybackVoiceData checks that header on received frames, reconfigures the attached
 * NormerelStreamingPlayer when the rate or channel count changes, then decodes and plays them.
 * Awake must run first: it finds the microphone and player on the same object and gives one
 * configured OpusCodec to both the encoder input and the player. Update then drives recording
 * every engine frame, and virtual hooks let subclasses veto or inspect each frame.
 */
using System;
using System.Collections.Generic;
using PelnoTia.VoiceChat.Codec.Opus;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// ボイスチャットの基底。ローカルのプレイヤーならマイクを録音し、1フレームずつエンコードしてOnSendVoiceに渡す。
	/// 受信したボイスはデコードしてNormerelStreamingPlayerで再生する（NormerelMusicBaseと同じ項目を持つ）
	/// </summary>
	public abstract class NormerelVoiceBase : UnityEngine.MonoBehaviour, IVoiceChatBase
	{
		/// <summary>
		/// Defaults for the serialized settings are VoIP Opus at 16 kHz wideband, 32 kbps VBR,
		/// complexity 10, 40 ms frames, reliable sending and Opus on. The readonly codec is created
		/// once here.
		/// </summary>
		public NormerelVoiceBase()
		{
			m_Application = PelnoTia.VoiceChat.Codec.Opus.Application.VoIP;
			m_OpusSignal = PelnoTia.VoiceChat.Codec.Opus.OpusSignal.Voice;
			m_EncodeMode = PelnoTia.VoiceChat.Codec.Opus.EncodeMode.VBR;
			m_nCompressedBitRate = 32000;
			m_bandWidth = PelnoTia.VoiceChat.Codec.Opus.OpusBandwidth.WideBand;
			m_encodeSamplingRate = 16000;
			m_decodeSamplingRatePreset = PelnoTia.VoiceChat.Codec.Opus.DecodeSamplingRatePreset.Preset_16000Hz;
			m_complexity = 10;
			m_FrameSizeMs = PelnoTia.VoiceChat.FrameSizeMs.FrameSize40ms;
			m_ReliableMode = true;
			m_OpusEnabled = true;
			m_opusCodec = new OpusCodec();
		}

		/// <summary>
		/// This is sent as the first header item, and PlaybackVoiceData drops any frame whose
		/// header carries a different value.
		/// </summary>
		protected const ushort version = 0x1100;
		public ushort Version { get { return version; } }

		protected readonly OpusCodec m_opusCodec;
		public OpusCodec OpusCodec { get { return m_opusCodec; } }

		[UnityEngine.SerializeField]
		protected Application m_Application;
		public Application Application { get { return m_Application; } set { m_Application = value; } }

		[UnityEngine.SerializeField]
		protected OpusSignal m_OpusSignal;
		public OpusSignal OpusSignal { get { return m_OpusSignal; } set { m_OpusSignal = value; } }

		[UnityEngine.SerializeField]
		protected EncodeMode m_EncodeMode;
		public EncodeMode EncodeMode { get { return m_EncodeMode; } set { m_EncodeMode = value; } }

		[UnityEngine.SerializeField]
		protected int m_nCompressedBitRate;
		public int CompressedBitRate { get { return m_nCompressedBitRate; } set { m_nCompressedBitRate = value; } }

		[UnityEngine.SerializeField]
		protected OpusBandwidth m_bandWidth;
		public OpusBandwidth OpusBandwidth { get { return m_bandWidth; } set { m_bandWidth = value; } }

		[UnityEngine.SerializeField]
		protected int m_encodeSamplingRate;
		public int EncodeSamplingRate { get { return m_encodeSamplingRate; } set { m_encodeSamplingRate = value; } }

		[UnityEngine.SerializeField]
		protected DecodeSamplingRatePreset m_decodeSamplingRatePreset;
		public DecodeSamplingRatePreset DecodeSamplingRatePreset { get { return m_decodeSamplingRatePreset; } set { m_decodeSamplingRatePreset = value; } }

		[UnityEngine.SerializeField]
		protected int m_complexity;
		public int Complexity { get { return m_complexity; } set { m_complexity = value; } }

		[UnityEngine.SerializeField]
		protected FrameSizeMs m_FrameSizeMs;
		public FrameSizeMs FrameSizeMs { get { return m_FrameSizeMs; } set { m_FrameSizeMs = value; } }

		[UnityEngine.SerializeField]
		protected bool m_Surround3D;
		public bool Surround3D { get { return m_Surround3D; } set { m_Surround3D = value; } }

		[UnityEngine.SerializeField]
		protected bool m_ReliableMode;
		public bool ReliableMode { get { return m_ReliableMode; } set { m_ReliableMode = value; } }

		[UnityEngine.SerializeField]
		protected bool m_Encrypt;
		public bool Encrypt { get { return m_Encrypt; } set { m_Encrypt = value; } }

		[UnityEngine.SerializeField]
		protected bool m_DebugMode;
		public bool DebugMode { get { return m_DebugMode; } set { m_DebugMode = value; } }

		/// <summary>
		/// trueなら1秒毎に送信量(bps)をOnBpsに通知する
		/// </summary>
		[UnityEngine.SerializeField]
		public bool m_ShowVoiceDataBps;
		public bool ShowVoiceDataBps { get { return m_ShowVoiceDataBps; } set { m_ShowVoiceDataBps = value; } }

		[UnityEngine.SerializeField]
		public bool m_PlaybackVoiceLocalNoCheck;
		public bool PlaybackVoiceLocalNoCheck { get { return m_PlaybackVoiceLocalNoCheck; } set { m_PlaybackVoiceLocalNoCheck = value; } }

		/// <summary>
		/// When false, frames are sent as raw float bytes instead of Opus packets, and recording
		/// goes on without checking for an encoder.
		/// </summary>
		[UnityEngine.SerializeField]
		public bool m_OpusEnabled;

		public NormerelStreamingPlayer StreamingPlayer { get { return m_player; } }
		protected NormerelStreamingPlayer m_player;

		protected NormerelMicrophone m_microphone;
		private NormerelStreamInputBase m_input;

		public IVoiceTarget VoiceTarget { get { return m_VoiceTarget; } set { m_VoiceTarget = value; } }
		protected IVoiceTarget m_VoiceTarget;

		/// <summary>
		/// ローカルのプレイヤー（録音して送る側）かどうか
		/// </summary>
		public bool isLocal { get { return (null != m_VoiceTarget) ? m_VoiceTarget.IsLocal : false; } }

		public delegate void SendVoiceHandler(IVoiceTarget target, NormerelTargets targets, int[] targetPlayerIds, bool reliable, bool encrypt, object[] header, byte[] voice, int voiceSize);
		public SendVoiceHandler onSendVoice;

		private uint m_sendIndex = 0;		// 送信したフレームの通し番号（最初の送信が1）
		private uint m_requireIndex = 0;	// 非信頼モードで次に期待する受信フレーム番号（0は未受信）
		private List<float> m_captured = new List<float>();	// 録音済みでまだエンコードしていないサンプル
		/// <summary>
		/// This frame buffer is reused and reallocated only when the per-frame sample count
		/// changes.
		/// </summary>
		private float[] m_captureFrame = null;
		private NormerelTimer m_bpsTimer = null;
		/// <summary>
		/// Counts the bytes handed to OnSendVoice since the last timer tick; OnTimer turns the
		/// count into bits per second and resets it.
		/// </summary>
		private int m_sentBytes = 0;

		#region IEncodeObserver
		/// <summary>
		/// エンコード開始の可否。既定ではローカルのボイスだけがエンコードする
		/// </summary>
		public virtual bool OnBeginEncode(int channels, int samplingRate)
		{
			return isLocal;
		}

		/// <summary>
		/// エンコードするモノラル1フレーム。falseならこのフレームは送らない
		/// </summary>
		public virtual bool OnPreEncode(float[] voice, int channels, int samplingRate)
		{
			return true;
		}

		public virtual void OnBps(int bps)
		{
		}

		public virtual void OnEndEncode()
		{
		}
		#endregion IEncodeObserver

		#region IDecodeObserver
		public virtual bool OnBeginDecode(int channels, int samplingRate)
		{
			return true;
		}

		public virtual bool OnPreDecode(float[] decodeVoice, int channels, int samplingRate)
		{
			return true;
		}

		public virtual void OnEndDecode(bool success)
		{
		}
		#endregion IDecodeObserver

		/// <summary>
		/// エンコードした1フレームを送信先に渡す
		/// </summary>
		/// <param name="debugMode">自分にも送り返すかどうか</param>
		/// <param name="header">[version(ushort), 通し番号(uint), サンプリングレート(int), チャンネル数(byte)]</param>
		public abstract void OnSendVoice(bool debugMode, object[] header, byte[] voice, int voice_size);

		/// <summary>
		/// 送信量の通知タイマー(1秒毎)
		/// </summary>
		public virtual void OnTimer(object param)
		{
			if (m_ShowVoiceDataBps)
			{
				// With the 1000 ms interval set in Awake, 4000 bytes sent in one tick gives
				// 4000*8*1000/1000 = 32000 bps.
				OnBps(m_sentBytes * 8 * 1000 / m_bpsTimer.Interval);
			}
			// The count is reset on every tick even when reporting is off, so switching reporting
			// on later starts from a fresh count.
			m_sentBytes = 0;
			m_bpsTimer.SetStartTime(DateTime.Now);
		}

		#region Recording and Send
		/// <summary>
		/// 毎フレームの処理：ローカルなら録音を始め、録音できた分を1フレームずつエンコードして送る。ローカルでなくなれば録音をやめる
		/// </summary>
		protected void UpdateChatState()
		{
			// The timer is advanced ahead of every early return below.
			m_bpsTimer.Update();
			if (null == m_microphone)
			{
				return;
			}
			// A voice that stops being local, or has no target, stops recording, and StopRecording
			// drops the buffered samples.
			if (!isLocal)
			{
				if (m_microphone.IsRecording)
				{
					StopRecording();
				}
				return;
			}
			if (!m_microphone.IsRecording)
			{
				StartRecording();
			}

			// Newly captured interleaved samples are appended here, and leftovers shorter than a
			// frame wait for the next Update.
			m_microphone.Read(m_captured);
			// With Opus on but no encoder, captured audio is discarded instead of being left to
			// grow.
			if (!m_input.IsExistEncoder() && m_OpusEnabled)
			{
				m_captured.Clear();
				return;
			}

			int channels = m_microphone.Channels;
			int captureRate = m_microphone.Frequency;
			// The FrameSizeMs value is used as milliseconds, so a 48000 Hz stereo capture with 40
			// gives 48000*40/1000*2 = 3840 interleaved samples. The loop guard stops at 0, because
			// RemoveRange of zero samples would never shrink the list.
			int captureFrameSamples = captureRate * (int)m_FrameSizeMs / 1000 * channels;
			// Encodes as many whole frames as are buffered, which can be several after a long
			// engine frame.
			while (captureFrameSamples > 0 && m_captured.Count >= captureFrameSamples)
			{
				if (null == m_captureFrame || m_captureFrame.Length != captureFrameSamples)
				{
					m_captureFrame = new float[captureFrameSamples];
				}
				// The frame is copied out before removal because EncodeFrame takes a fixed-size
				// array.
				m_captured.CopyTo(0, m_captureFrame, 0, captureFrameSamples);
				m_captured.RemoveRange(0, captureFrameSamples);
				EncodeFrame(m_captureFrame, channels, captureRate);
			}
		}

		private void StartRecording()
		{
			// マイクが無くても録音状態になり、NormerelMicrophone.Readが再開を試みる。エンコーダは要求した周波数で作っておく
			m_captured.Clear();
			// RecordingStarted gets the microphone's reported channels and frequency, the same
			// values UpdateChatState uses to size frames.
			m_microphone.StartRecording(m_encodeSamplingRate);
			m_input.RecordingStarted(m_microphone.Channels, m_microphone.Frequency);
		}

		private void StopRecording()
		{
			m_microphone.StopRecording();
			m_input.RecordingStopped();
			// Clearing after the stop means no old samples are encoded on the next start.
			m_captured.Clear();
		}

		/// <summary>
		/// 録音1フレーム（インターリーブ）をエンコード周波数のモノラルにしてエンコードし、送る
		/// </summary>
		private void EncodeFrame(float[] capture, int channels, int captureRate)
		{
			int rate = m_encodeSamplingRate;
			// The input's ring buffer serves as the mono frame when its length already matches;
			// otherwise a new array is allocated for this call.
			float[] mono = m_input.GetRingBuffer();
			// This is the mono sample count per frame at the encode rate, for example
			// 16000*40/1000 = 640.
			int monoSamples = rate * (int)m_FrameSizeMs / 1000;
			if (null == mono || mono.Length != monoSamples)
			{
				mono = new float[monoSamples];
			}
			int captureSamples = capture.Length / channels;
			for (int i = 0; i < monoSamples; i++)
			{
				// チャンネルの平均、周波数が違えば最も近いサンプルを取る
				int src = (int)((long)i * captureSamples / monoSamples) * channels;
				float sum = 0f;
				for (int ch = 0; ch < channels; ch++)
				{
					sum += capture[src + ch];
				}
				mono[i] = sum / channels;
			}

			// Returning here skips OnEndEncode, so the end hook only runs for frames whose encode
			// began.
			if (false == OnBeginEncode(1, rate))
			{
				return;
			}
			if (OnPreEncode(mono, 1, rate))
			{
				int size = 0;
				// Raw mode converts the floats to bytes and takes the whole array length as the
				// size.
				byte[] data = m_OpusEnabled ? m_input.Encode(mono, out size) : ArrayConverter.FloatArrayToByteArray(mono);
				if (!m_OpusEnabled)
				{
					size = data.Length;
				}
				// Empty or failed encodes are not sent and do not advance the sequence number.
				if (null != data && 0 < size)
				{
					// The header order must match PlaybackVoiceData's unboxing: version as ushort,
					// sequence as uint, rate as int and channel count as byte (always 1 here). The
					// sequence is pre-incremented, so the first frame is 1.
					object[] header = new object[] { version, ++m_sendIndex, rate, (byte)1 };
					m_sentBytes += size;
					OnSendVoice(m_DebugMode, header, data, size);
				}
			}
			OnEndEncode();
		}
		#endregion Recording and Send

		#region Receive and Playback
		/// <summary>
		/// このプレイヤーにひもづくデコーダーが起動中かどうか
		/// </summary>
		public bool isDecoderStarting { get { return ((null != m_player) ? m_player.isPlayerStarting : false); } }

		/// <summary>
		/// ネットワーク経由で受け取ったボイスデータを再生する
		/// </summary>
		/// <param name="parameters">エンコード時に付加したヘッダ情報</param>
		/// <param name="voice">ボイスデータ本体</param>
		/// <param name="unreliable">非信頼モード：期待より古い（遅れて届いた）フレームは捨てる</param>
		public void PlaybackVoiceData(object[] parameters, byte[] voice, int voice_size, bool unreliable = false, bool delay_playback = false, bool ignore_allow_lag = false)
		{
			// 自分の声は自分に返さない（デバッグモードかチェック無し設定なら再生する）
			if (false == m_PlaybackVoiceLocalNoCheck && isLocal && false == m_DebugMode)
				return;
			// Frames are ignored until the player reports that it has started.
			if (false == isDecoderStarting)
				return;
			if (null == parameters || parameters.Length < 4)
				return;
			if (null == voice || 0 == voice.Length || 0 == voice_size)
				return;

			// Each header item must be boxed as exactly the type unboxed here, or the cast throws
			// InvalidCastException.
			ushort headerVersion = (ushort)parameters[0];
			uint indexOfSequence = (uint)parameters[1];
			int samplingRate = (int)parameters[2];
			int channels = (byte)parameters[3];

			if (version != headerVersion)
				return;
			if (unreliable)
			{
				// Frame order is kept by dropping anything older than expected. After frame 5,
				// m_requireIndex is 6, so a late 4 or a repeated 5 is dropped while 6 or a jump to
				// 9 plays; 0 means nothing has been received yet.
				if (0 != m_requireIndex && indexOfSequence < m_requireIndex)
					return;
				m_requireIndex = indexOfSequence + 1;
			}
			// Every exit from here on calls OnEndDecode exactly once, with false on refusal or
			// failure.
			if (false == OnBeginDecode(channels, samplingRate))
			{
				OnEndDecode(false);
				return;
			}

			// チャネル数かサンプルレートに差異があったら再初期化
			if ((m_player.SamplingRateProp != samplingRate || m_player.DecodeChannels != channels)
			&& false == m_player.SetPlaybackSettings(channels, samplingRate))
			{
				OnEndDecode(false);
				return;
			}
			float[] decodeVoice = m_player.Decode(voice, voice_size);
			if (null == decodeVoice || false == OnPreDecode(decodeVoice, channels, samplingRate))
			{
				OnEndDecode(false);
				return;
			}
			// The end hook receives whether PlayVoice accepted the samples.
			OnEndDecode(m_player.PlayVoice(decodeVoice, delay_playback));
		}

		public void PauseVoice()
		{
			if (null != m_player)
				m_player.PauseVoice();
		}

		public void StopVoice()
		{
			if (null != m_player)
				m_player.StopVoice();
		}
		#endregion Receive and Playback

		#region Unity Method
		public virtual void Awake()
		{
			// The timer is created before the player check, so it exists even when Awake returns
			// early.
			m_bpsTimer = new NormerelTimer(DateTime.Now, 1000, true);
			m_bpsTimer.onTimer = OnTimer;

			// A missing microphone only disables recording in UpdateChatState, while a missing
			// player stops setup here.
			m_microphone = this.GetComponent<NormerelMicrophone>();
			m_player = this.GetComponent<NormerelStreamingPlayer>();
			if (null == m_player)
			{
				UnityEngine.Debug.LogError("m_playerのセットに失敗しました");
				return;
			}

			// OpusCodec
			m_opusCodec.Application = m_Application;
			m_opusCodec.OpusSignal = m_OpusSignal;
			m_opusCodec.EncodeMode = m_EncodeMode;
			m_opusCodec.CompressedBitRate = m_nCompressedBitRate;
			m_opusCodec.BandWidth = m_bandWidth;
			// The property setters above only change the fields, and the codec gets their values
			// here.
			m_opusCodec.SamplingRateInfo = new SamplingRateInfo() {
				encodeSamplingRate = m_encodeSamplingRate,
				decodeSamplingRate = m_decodeSamplingRatePreset
			};
			m_opusCodec.Complexity = m_complexity;
			m_opusCodec.FrameSizeMs = m_FrameSizeMs;

			// The encoder input and the player share the one codec instance configured above.
			m_input = new NormerelStreamInputBase();
			m_input.OpusCodecProp = m_opusCodec;
			m_input.FrameSizeMsProp = m_FrameSizeMs;
			m_input.OpusEnabled = m_OpusEnabled;
			m_input.DebugModeProp = m_DebugMode;

			m_player.OpusCodecProp = m_opusCodec;
			m_opusCodec.onChangeBandWidth += m_player.OnChangeBandWidth;
			m_player.enabled = true;
			m_player.Surround3D = m_Surround3D;
			m_player.FrameSizeMsProp = m_FrameSizeMs;
			m_player.DebugModeProp = m_DebugMode;
			m_player.OpusEnabled = m_OpusEnabled;
		}

		public virtual void Start()
		{
		}

		public virtual void Update()
		{
			UpdateChatState();
		}

		public virtual void OnDestroy()
		{
			// Stopping here tells both the microphone and the input that recording has ended.
			if (null != m_microphone && m_microphone.IsRecording)
			{
				StopRecording();
			}
		}
		#endregion Unity Method
	}
}
