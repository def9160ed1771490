/*
 * Plays one remote voice stream by turning Opus packets, or raw bytes when Opus is off, into float
 * samples and writing them into a looping AudioClip that an AudioSource plays as a ring.
 * SetPlaybackSettings, called from Start, releases any earlier decoder and ring buffer, builds new
 * ones, sizes the clip and resets the counters. PlayVoice writes each decoded block at a wrapping
 * write offset, keeps an unwrapped per-channel total of written samples, and starts the source
 * once BufferCount blocks are queued. Update compares the unwrapped playhead from PlaySamplePos
 * with that total, stopping on underrun or jumping forward when playback lags too far. PauseVoice
 * and StopVoice use the source and decoder without null checks, so SetPlaybackSettings must have
 * succeeded first.
 */
using UnityEngine;
using UnityEngine.Audio;
using System;

using PelnoTia;
using PelnoTia.VoiceChat;
using PelnoTia.VoiceChat.Codec.Opus;

namespace PelnoTia.VoiceChat
{
    /// <summary>
    /// 各プレイヤー毎の再生を実施するクラス
    /// </summary>
    public sealed partial class NormerelStreamingPlayer : MonoBehaviour {

        /// <summary>
        /// 再生中のclip
        /// </summary>
        private NativeInternalBufferAudioClip m_clip = null;

        /// <summary>
        /// デコーダ
        /// </summary>
        private OpusCodecDecoder m_decoder = null;

        /// <summary>
        /// 再生を実施するAudioSource
        /// </summary>
        private AudioSource m_audioSource = null;

        // Ring buffer 使用するバッファ長は Opus encode結果は固定ビットレートなので mixBuffer.LengthをQueue Lengthに割り当てる
        private InternalBuffer.RingBuffer<float> m_RingBuf = null;

        /// <summary>
        /// Audio再生ヘッドのオフセット
        /// </summary>
        private int m_nWriteOffset = 0;

        /// <summary>
        /// 現在の再生サンプル総数
        /// </summary>
        private long m_nTotalWriteSample = 0;

        /// <summary>
        /// audio再生位置オーバーフローカウント
        /// </summary>
        private UInt32 m_nPlayCount = 0;

        /// <summary>
        /// 最後に再生したaudioの読み出し位置
        /// </summary>
        private int m_nLastPcmPos = 0;

        /// <summary>
        /// バッファリング中のフレーム数
        /// </summary>
        private int m_nBufferingCount = 0;

        /// <summary>
        /// 再生用CLIPに確保するsample長
        /// </summary>
        private int m_nSampleLength = 0;

        /// <summary>
        /// 1フレームの総サンプル数
        /// </summary>
        private int m_frameSamples = 0;

        /// <summary>
        /// Per-channel length of the clip, read back from the clip; it is the modulus for the write
        /// offset and the playhead.
        /// </summary>
        private int m_clipSamples = 0;

        /// <summary>
        /// 出力方式を3Dにするかどうか
        /// </summary>
        private bool m_is3DSurround = true;

        /// <summary>
        /// 現在の音量（デシベル）
        /// </summary>
        [SerializeField]
        [Range(-96, 96)]
        private int m_CurrentGainDecibel = 0;

        /// <summary>
        /// バッファリング数
        /// </summary>
        [SerializeField]
        private int m_BufferCount = 10;

        /// <summary>
        /// 遅延の許容時間(ms)
        /// </summary>
        [SerializeField]
        private int m_AllowLagMs = 500;

        /// <summary>
        /// 遅延の許容サンプル数
        /// </summary>
        private int m_nAllowLagSamples = 0;

        /// <summary>
        /// ClipPlayback秒数
        /// </summary>
        [SerializeField]
        private int m_ClipPlaybackSec = 3;

        /// <summary>
        /// バッファリング開始してから再生開始までの遅延サンプル数
        /// </summary>
        private int m_nDelaySamples = 0;

		//----- bool series
		/// <summary>
		/// decoder開始済みかどうか(外部から参照) 
		/// </summary>
		public bool isPlayerStarting { get; private set; }

		/// <summary>
		/// 再生中かどうか(外部から参照)
		/// </summary>
		public bool isPlaying { get { return m_audioSource != null ? m_audioSource.isPlaying : false; } }

		/// <summary>
		/// debug用ログ出力を有効にする場合はtrue
		/// </summary>
		private bool m_IsEnableAudioLog;

		//----- I/F parameters
		public OpusCodec OpusCodecProp { get; set; }
		/// <summary>
		/// Its integer value is used as milliseconds per frame, e.g. 20 at 48000 Hz gives 48000 *
		/// 20 / 1000 = 960 samples per channel.
		/// </summary>
		public FrameSizeMs FrameSizeMsProp { get; set; }
		/// <summary>
		/// Read only inside SetPlaybackSettings, so a change takes effect on the next call to it.
		/// </summary>
		public bool Surround3D { get { return m_is3DSurround; } set { m_is3DSurround = value; } }

		//----- porpaty
		public bool DebugModeProp { get; set; }
		internal long TotalWriteSample { get { return m_nTotalWriteSample; } }

		/// <summary>
		/// リモートで保持している残りサンプル数
		/// </summary>
		public long RemainSamples { get { return m_nTotalWriteSample - PlaySamplePos; } }

		/// <summary>
		/// リモートで保持している残りの再生時間
		/// [note]送ったっきり戻ってこないデータがある場合は指定時間にならない可能性がある
		/// When there is data that will not return beyond sending, there is a possibility that it will not be the specified time
		/// </summary>
		public double RemainTime { get { return (double)this.RemainSamples / (double)this.SrcSampleRate; } }

		/// <summary>
		/// 現在の最新ゲイン値（デシベル）
		/// </summary>
		public int CurrentGainDecibel { get { return m_CurrentGainDecibel; } set { m_CurrentGainDecibel = value; } }

		/// <summary>
		/// バッファリングフレーム数
		/// </summary>
		public int BufferCount { get { return m_BufferCount; } set { m_BufferCount = value; } }

		/// <summary>
		/// 許容できる最大の遅延サイズ
		/// </summary>
		public int AllowLagMs { get { return m_AllowLagMs; } set { m_AllowLagMs = value; } }

		/// <summary>
		/// Clip時間 
		/// </summary>
		public int ClipPlaybackSec { get { return m_ClipPlaybackSec; } set { m_ClipPlaybackSec = value; } }

		/// <summary>
		/// Decode_機能を実施させるかどうか
		/// </summary>
		public bool OpusEnabled { get; set; }

		/// <summary>
		/// チャンネル数
		/// </summary>
		public int DecodeChannels { get; private set; }

		/// <summary>
		/// サンプリングレート
		/// </summary>
		public int DecodeSamplingRate { get; private set; }

		/// <summary>
		/// BitPerSample
		/// </summary>
		public int DecodeBitsPerSample { get; private set; }

		/// <summary>
		/// 圧縮転送レート
		/// </summary>
		public int DecodeCompressedBitRate { get; private set; }

		/// <summary>
		/// 遅延ログ出力を行うかどうか
		/// </summary>
		public bool IsEnableAudioLog { get { return m_IsEnableAudioLog;} set { m_IsEnableAudioLog = value;} }

		public NormerelStreamingPlayer()
		{
			isPlayerStarting	= false;
			m_IsEnableAudioLog	= false;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Awake()
		{
		}

		/// <summary>
		/// 開始処理（再生の準備）
		/// </summary>
		public void Start()
		{
			// OpusCodecProp and FrameSizeMsProp must be assigned before Unity calls Start, or this
			// line throws.
			this.SetPlaybackSettings(this.OpusCodecProp.Channels, this.OpusCodecProp.GetDecodeSamplingRate(this.OpusCodecProp.SamplingRateInfo.decodeSamplingRate));
		}

		/// <summary>
		/// 再生用のパラメータ設定
		/// </summary>
		public bool SetPlaybackSettings(int settingChannels, int settingSamplingRate)
		{

			// 初回:未設定 2回目以降 前回設定されている内容を解放する
			if(m_RingBuf != null)
			{
				// Dispose the previous ring buffer so a repeated call does not keep the old buffer
				// alive.
				m_RingBuf.Dispose();
				m_RingBuf = null;
			}

			if(m_decoder != null)
			{
				m_decoder.Release();
				m_decoder = null;
			}

			if(m_audioSource != null)
			{
				// Only the reference is dropped; the component stays on the GameObject and is
				// fetched again below.
				m_audioSource = null;
			}


			//----- 各値を一時保存
			this.SrcChannels = settingChannels;
			this.SrcSampleRate = settingSamplingRate;
			this.SrcBitsPerSample = OpusCodecProp.BitsPerSample;
			this.SrcCompressedBitRate = OpusCodecProp.CompressedBitRate;
			// Per-channel samples in one frame; all position arithmetic in this class counts per
			// channel.
			this.m_frameSamples 	 = settingSamplingRate * (int)FrameSizeMsProp / 1000;
			// Lag tolerance in samples, e.g. 500 ms at 48000 Hz is 24000.
			this.m_nAllowLagSamples  = m_AllowLagMs * settingSamplingRate / 1000;
			// Samples queued before play starts plus one frame, e.g. (10 + 1) * 960 = 10560.
			this.m_nDelaySamples     = BufferCount * this.m_frameSamples + this.m_frameSamples;

			// 設定値が有効かチェックするために一時保管する
			this.DecodeChannels 	   = settingChannels;
			// DecodeChannels also divides interleaved block lengths in PlayVoice, so it must match
			// the channel layout the decoder outputs.
			this.DecodeSamplingRate    = settingSamplingRate;
			this.DecodeBitsPerSample   = OpusCodecProp.BitsPerSample;
			this.DecodeCompressedBitRate = OpusCodecProp.CompressedBitRate;

			//----- Decoder初期化
			this.m_decoder = new OpusCodecDecoder();

			if(m_decoder == null)
			{
				Debug.LogError("DecBase class create miss.");
				// Each failure return leaves isPlayerStarting as it was and the counters not
				// reset.
				return false;
			}

			//Opus用の各設定項目をデコーダにセットする
			bool bRet = m_decoder.Initialize( DecodeChannels, DecodeSamplingRate, DecodeBitsPerSample, DecodeCompressedBitRate , (int)FrameSizeMsProp );

			if( bRet == false)
			{
				Debug.LogError("NormerelVoice.awakePlayback() :: Decoder.initialize() is miss.");
				return false;
			}
			// end Decoder初期化;


			//----- RingBuffer初期化
			m_RingBuf = new InternalBuffer.RingBuffer<float>( m_decoder.GetRingBufLength() , 10 );	// AudioDataの単位がfloatなのでバッファの単位はfloatで

			if(m_RingBuf == null)
			{
				Debug.LogError("m_RingBuf = new RingBuffer<byte>() :: miss. ");
				return false;
			}


			//----- AudioClip初期化
			m_nSampleLength	 	 = this.SrcSampleRate * this.SrcChannels * m_ClipPlaybackSec;
			// The requested length is rate * channels * seconds, e.g. 48000 * 2 * 3 = 288000.
			m_clip 				 = NativeInternalBufferAudioClip.Create( m_nSampleLength,  this.SrcChannels, this.SrcSampleRate );



			if (m_clip == null)
			{
				Debug.LogError("m_clip = NativeInternalBufferAudioClip.Create() :: miss. ");
				return false;
			}
			// Taken from the clip rather than recomputed, so wrap arithmetic uses the length the
			// clip really has.
			m_clipSamples	   	 = m_clip.samples;

			// Reuse an AudioSource already on the GameObject, otherwise add one and fetch it.
			m_audioSource = this.GetComponent<AudioSource>();
			if (m_audioSource == null)
			{
				this.gameObject.AddComponent<AudioSource>();
				m_audioSource = this.GetComponent<AudioSource>();
				if (m_audioSource == null)
				{
					Debug.LogError("gameObject.AddComponent<AudioSource>() :: miss.");
					return false;
				}
			}

			m_audioSource.clip 		  = m_clip.nativeClip;
			m_audioSource.Stop();
			m_audioSource.timeSamples = 0; //音源放生ポイントの初期化
			// Looping makes the clip behave as a ring that PlayVoice keeps overwriting ahead of
			// the playhead.
			m_audioSource.loop 		  = true;
			// spatialBlend 1 makes the source fully 3D, 0 fully 2D.
			m_audioSource.spatialBlend= m_is3DSurround == false ? 0.0f : 1.0f;	//3D音声にするかのフラグ管理　true なら 3D  false なら 2D
			

			isPlayerStarting = true;



			//ステータスの初期化
			m_nWriteOffset 	   = 0;
			// A zero total makes the next PlayVoice start a new buffering countdown.
			m_nTotalWriteSample= 0;
			m_nBufferingCount  = 0;
			m_nLastPcmPos	   = 0;
			m_nPlayCount	   = 0;

			return true;	//成功したら出抜ける
		}

		/// <summary>
		/// 再生位置
		/// </summary>
		/// <value>The position sample.</value>
		public int PlaySamplePos
		{
			get
			{
				if(m_audioSource == null)
				{
					return 0;
				}

				// Unwraps the looping playhead: a smaller timeSamples than last read is counted as
				// one wrap, e.g. clip 144000, last 143000, now 1000 gives 1 * 144000 + 1000 =
				// 145000. Reading it changes state, so it must be read at least once per loop of
				// the clip to stay correct.
				int nPcmPos = m_audioSource.timeSamples;

				if (nPcmPos < m_nLastPcmPos)
				{
					m_nPlayCount++;
				}
				m_nLastPcmPos = nPcmPos;
				return (int)m_nPlayCount * m_clipSamples + nPcmPos;
			}

			set{
				if(m_audioSource == null)
				{
					return;
				}
				// Splits an absolute position into wrap count and clip position, e.g. 300000 with
				// a 144000 clip gives position 12000 and count 2.
				int nPcmPos = value % m_clipSamples;
				if (nPcmPos < 0)
				{
					nPcmPos = (int)m_clipSamples + 0;
				}
				// m_nLastPcmPos is set too, so the next getter call does not mistake the jump for
				// a wrap.
				m_audioSource.timeSamples = m_nLastPcmPos = nPcmPos;
				m_nPlayCount = (uint)(value / m_clipSamples);

			}
		}
			
		/// <summary>
		/// フレーム内に確保されている総サンプル数取得
		/// </summary>
		/// <returns>The count of total frame sample.</returns>
		public int GetCountOfTotalFrameSample()
		{
			// Whole frames the clip holds, e.g. 144000 / 960 = 150.
			return m_clipSamples / m_frameSamples;
		}

		/// <summary>
		/// playbackの継続動作　GameObjectに登録済の PlaybackスクリプトのUpdate()で呼ばれる事を想定している
		/// </summary>
		public void Update()
		{
			//直前に再生位置と再生した総計の誤差が見られた場合切り捨てから再生を続ける処理
			if (m_audioSource != null && m_audioSource.isPlaying)
			{
				//timeSamples進んだ先でDecode進捗を超えたら、再生を停める
				int nPcmPos = PlaySamplePos;

				// The playhead is within one frame of the last written sample, so there is nothing
				// left to play; stopping resets everything for fresh buffering.
				if (nPcmPos > m_nTotalWriteSample - m_frameSamples)
				{
					if(m_IsEnableAudioLog==true)
					{
						Debug.LogError(mrs.DateTime.Now() + "; StopVoice();" + nPcmPos + "<" + m_nTotalWriteSample + "," + (m_nTotalWriteSample - nPcmPos )+ "," + m_frameSamples + "," + m_BufferCount + "," +  m_clipSamples );
					}
					StopVoice();
				}
				else if (m_audioSource.isPlaying)
				{
					//再生がタイムアウトしているかもしれないと判断した場合の回避
					long tmp = (m_nTotalWriteSample - m_nDelaySamples - m_nAllowLagSamples) ;

                    //タイムアウトしている可能性が高いので再生位置をバッファ位置に戻している
                    if (nPcmPos < tmp)
					{
						if(m_IsEnableAudioLog==true)
						{
							Debug.LogError(mrs.DateTime.Now() + "; TimeOut" + nPcmPos + "<" + m_nTotalWriteSample + "," + (m_nTotalWriteSample - nPcmPos) + "," + m_frameSamples + "," + m_BufferCount + "," +  m_clipSamples + "," + tmp + "=" + m_nDelaySamples +"-"+ m_nAllowLagSamples);
						}
						// Playback fell too far behind: jump to the same distance behind the
						// writer as at start, e.g. total 100000, delay 10560, lag 24000 gives a
						// threshold of 65440, and a playhead of 60000 moves to 89440.
						nPcmPos = (int)(m_nTotalWriteSample - m_nDelaySamples);
						PlaySamplePos = nPcmPos;
					}
				}
			}
        }

        private void OnDestroy()
		{
			if(m_audioSource != null && m_audioSource.clip != null)
			{
				// Destroys the clip object assigned to the source; the ring buffer is disposed
				// only on this path.
				Destroy(m_audioSource.clip);

				if(m_RingBuf != null)
				{
					m_RingBuf.Dispose();
					m_RingBuf = null;
				}
			}
		}

		//----- decode用I/F method

		/// <summary>
		/// Opusデコードを行う
		/// </summary>
		/// <returns>デコードされたfloat配列</returns>
		/// <param name="voice">デコードするbyte配列</param>
		/// <param name="voice_size">デコードするbyte配列のデータ長</param>
		public float[] Decode(byte[] voice, int voice_size)
		{
			if( m_decoder == null)
			{
				return null;
			}

			if(this.OpusEnabled == true)
			{
				// The decoder writes into a ring buffer slot and that slot is returned; the
				// decoder's own return value only signals success or failure.
				float[] decodedVoiceBuffer			= m_RingBuf.Write();
				int decodedVoiceBufferSizeByCSV		= 0;
				float[] decodedVoice				= m_decoder.Decode(voice,voice_size, decodedVoiceBuffer, out decodedVoiceBufferSizeByCSV); // Opusデータのデコード実施

				if(decodedVoice == null || decodedVoiceBufferSizeByCSV == 0)
				{
					Debug.LogError("decoder.Decode() :: miss.");	//decodedDataSizeByCSVが0の時も再生対象がないので止まる
					return null;
				}

				 return decodedVoiceBuffer;
			}

			//Opusが無効ならシンプルにそのまま戻す 
 			float[] output = ArrayConverter.ByteArrayToFloatArray( voice, voice_size );

			return output;
		}
			 
		//--- From Playback
		public void Play()
		{
			// Starts playback manually, e.g. after PlayVoice was called with delay_playback set.
			if (m_audioSource.isPlaying)
			{
				return ;
			}
			m_audioSource.Play();
		}

		/// <summary>
		/// PlaybackStart
		/// </summary>
		/// <returns><c>true</c> if get playback voice ; otherwise, <c>false</c>.</returns>
		/// <param name="voice">Voice.</param>
		public bool PlayVoice(float[] voice, bool delay_playback = false)
		{
			if(m_audioSource == null)
			{
				return false;
			}

			//clipが有効でないならnativeClipを作り直す
			if (m_audioSource.clip == null && m_clip != null && m_clip.nativeClip != null)
			{
				m_audioSource.clip = m_clip.nativeClip;
			}

			//バッファリング開始
			if (m_nTotalWriteSample == 0)
			{
				// A zero total marks the first block after a reset, so a new countdown of
				// BufferCount blocks begins.
				m_nBufferingCount = m_BufferCount;
			}

			//ゲイン変換
			if (m_CurrentGainDecibel != 0)
			{
				// Converts decibels to a linear factor, e.g. +6 dB gives about 1.995 and -20 dB
				// gives 0.1; the caller's array is scaled in place.
				float ratio = Mathf.Pow(10f, ((float)m_CurrentGainDecibel / 20f));
				SetGain(voice, ratio);
			}

			//clipにデータを書き込み
			m_clip.AudioWrite(voice, m_nWriteOffset);
			// voice is interleaved, so its length divided by channels is the per-channel advance,
			// e.g. 1920 floats in stereo is 960.
			m_nWriteOffset += voice.Length / DecodeChannels;//1chあたりのバッファ長を加算（チャンネル数で割る）
			m_nWriteOffset %= m_clipSamples;//再生ヘッドは、バッファの終端より終端の手前になる
			// Unlike the write offset this total never wraps; Update and RemainSamples compare it
			// with the unwrapped playhead.
			m_nTotalWriteSample += voice.Length / DecodeChannels;//送ったデータの片チャンネル分の長さを加算

			//バッファ確保済みでなければカウントダウン
			if (!m_audioSource.isPlaying)
			{
				//カウントダウンが０になったタイミングで再生を開始する
				m_nBufferingCount--;
				// The countdown is decremented on the same call that set it, so with BufferCount
				// 10 playback starts on the tenth block. With delay_playback true the countdown
				// still runs but starting is left to Play.
				if (m_nBufferingCount <= 0)
				{
					if(delay_playback==false)
					{
						m_audioSource.Play();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// 再生一時停止
		/// </summary>
		public void PauseVoice()
		{

			if (m_audioSource.isPlaying)
			{
				m_audioSource.Pause();

				// Rebuilds the absolute position from the counters last updated by PlaySamplePos,
				// then writes it back to the paused source.
				int nPcmPos = (int)(m_nPlayCount* m_clipSamples) + m_nLastPcmPos;

					// Flush runs before playback resumes so the decoder does not continue from
					// pre-pause data.
					m_decoder.Flush();             // Flushは前回までのBufferデータの確保しているエリアを座標属性のリセットと同等の処理

				m_nLastPcmPos = nPcmPos % m_clipSamples;

				m_audioSource.timeSamples = m_nLastPcmPos;
				m_nPlayCount = (uint) (nPcmPos / m_clipSamples);

				//バッファリング開始
				m_nBufferingCount = m_BufferCount;
			}
		}
			

		/// <summary>
		/// 再生停止
		/// </summary>
		public void StopVoice()
		{
			if (m_audioSource.isPlaying)
			{
				m_audioSource.Stop();
				m_audioSource.timeSamples = 0;

				// All counters return to zero, so the next PlayVoice writes from offset 0 and
				// rebuffers; nothing happens if the source is already stopped.
				m_decoder.Flush();
				m_nWriteOffset = 0;
				m_nTotalWriteSample = 0;
				m_nBufferingCount = 0;
				m_nLastPcmPos = 0;
				m_nPlayCount = 0;
			}
		}

		/// <summary>
		/// 帯域変更の通知
		/// </summary>
		/// <param name="bw">Bw.</param>
		public void OnChangeBandWidth(OpusBandwidth bw)
		{
		}

		//内部処理
		private void SetGain(float[] voice, float ratio)
		{
			int length = voice.Length;
			for (int i = 0; i < length; i++)
			{
				// Scales every sample in place without clamping, so a large gain can push values
				// outside -1 to 1.
				voice[i] *= ratio;
			}
		}
    }
}
