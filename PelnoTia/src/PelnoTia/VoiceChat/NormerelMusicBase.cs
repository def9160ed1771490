/*
 * A Unity component that holds Opus codec and transport settings for one player's audio stream,
 * set in the constructor for full-band 48 kHz music, and copies them into a
 * NormerelStreamingPlayer on the same GameObject in Awake. Outgoing frames go through OnSendVoice,
 * which picks either broadcast or a multicast player-ID list and passes everything to the
 * onSendVoice delegate. Incoming packets enter through OnRecievedVoice or PlaybackVoiceData, which
 * check the header and then decode and queue the frame on the player, either directly or through a
 * sequence-tracking path that pads gaps. m_requireIndex and m_MaxLostIndex carry sequence state
 * from one packet to the next, and virtual hooks for the encode and decode steps can be overridden
 * to filter or inspect audio.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PelnoTia.VoiceChat.Codec.Opus;

namespace PelnoTia.VoiceChat
{
	public class NormerelMusicBase : UnityEngine.MonoBehaviour, IVoiceChatBase
	{
		public NormerelMusicBase ()
		{
			// Voice-oriented defaults are written to the fields first, and the lines below then
			// overwrite most of them through the properties with music settings; values saved on
			// the component replace both sets when Unity deserializes it.
			m_Application = PelnoTia.VoiceChat.Codec.Opus.Application.VoIP;
			m_OpusSignal = PelnoTia.VoiceChat.Codec.Opus.OpusSignal.Voice;
			m_EncodeMode = PelnoTia.VoiceChat.Codec.Opus.EncodeMode.VBR;
			m_compressedBitRatePreset = PelnoTia.VoiceChat.Codec.Opus.CompressedBitRatePreset.VoipLow;
			m_nCompressedBitRate = 32000;
			m_bandWidth = PelnoTia.VoiceChat.Codec.Opus.OpusBandwidth.WideBand;
			m_samplingRatePreset = PelnoTia.VoiceChat.Codec.Opus.SampligRatePreset.Medium;
			m_encodeSamplingRate = 16000;
			m_decodeSamplingRatePreset = PelnoTia.VoiceChat.Codec.Opus.DecodeSamplingRatePreset.Preset_16000Hz;
			m_complexity = 10;
			m_FrameSizeMs = PelnoTia.VoiceChat.FrameSizeMs.FrameSize40ms;
			m_TalkingThreshold = -30;
			m_VADLatitude = 5;
			m_ReliableMode = true;
			m_OpusEnabled = true;
			m_DelayedRecoverySilentTime = 500;
			// An empty handler lets OnBps invoke m_onVoiceDataBps without a null check; callbacks
			// from SetCallVoiceDataBps are combined onto it.
			if (m_onVoiceDataBps == null)
			{
				m_onVoiceDataBps = delegate(int bps) {
				};
			}
			m_MulticastPlayerIdList = new List<int>();
			// Reference level for ConvertLinearToDb: an RMS of 0.1 maps to 0 dB.
			m_fReferance = 0.1f;

			// The codec must exist before the SampligRatePreset setter below runs, because that
			// setter calls OpusCodec.GetSamplingRate.
			m_opusCodec = new OpusCodec ();

			//コーデック設定の初期化
			this.Application = PelnoTia.VoiceChat.Codec.Opus.Application.Audio;
			this.OpusSignal = PelnoTia.VoiceChat.Codec.Opus.OpusSignal.Music;
			this.EncodeMode = PelnoTia.VoiceChat.Codec.Opus.EncodeMode.VBR;
			this.CompressedBitRatePreset = PelnoTia.VoiceChat.Codec.Opus.CompressedBitRatePreset.MusicLow;
			this.CompressedBitRate = 128000;
			this.OpusBandwidth = PelnoTia.VoiceChat.Codec.Opus.OpusBandwidth.FullBand;
			// The setter fills EncodeSamplingRate and DecodeSamplingRatePreset from the codec's
			// table for Full; the next two lines then set them again explicitly to 48000 and the
			// 48 kHz preset.
			this.SampligRatePreset = PelnoTia.VoiceChat.Codec.Opus.SampligRatePreset.Full;
			this.EncodeSamplingRate = 48000;
			this.DecodeSamplingRatePreset = PelnoTia.VoiceChat.Codec.Opus.DecodeSamplingRatePreset.Preset_48000Hz;
			this.Complexity = 10;
			// At 48 kHz, 20 ms frames are 960 samples, the size used for the silent filler frame
			// in PlaybackVoice_ForUnreliable.
			this.FrameSizeMs = PelnoTia.VoiceChat.FrameSizeMs.FrameSize20ms;

			isLocalPlayer = false;
		}

		public static bool AutoRecording;

		/// <summary>
		/// PlaybackVoiceData drops packets whose header version differs from this value, through
		/// IsValidVersion.
		/// </summary>
		protected const ushort version = 0x1100;
		public ushort Version { get { return version; } }

		private OpusApi m_opusApi;

		protected readonly OpusCodec m_opusCodec;
		public OpusCodec OpusCodec { get { return m_opusCodec; } }

		[UnityEngine.SerializeField]
		protected Application m_Application;
		public Application Application
		{
			get { return m_Application; }
			set { m_Application = value; }
		}

		[UnityEngine.SerializeField]
		protected OpusSignal m_OpusSignal;
		public OpusSignal OpusSignal
		{
			get { return m_OpusSignal; }
			set { m_OpusSignal = value; }
		}

		[UnityEngine.SerializeField]
		protected EncodeMode m_EncodeMode;
		public EncodeMode EncodeMode
		{
			get { return m_EncodeMode; }
			set { m_EncodeMode = value; }
		}

		[UnityEngine.SerializeField]
		protected CompressedBitRatePreset m_compressedBitRatePreset;
		public CompressedBitRatePreset CompressedBitRatePreset
		{
			get
			{
				return m_compressedBitRatePreset;
			}
			set
			{
				m_compressedBitRatePreset = value;
			}
		}

		[UnityEngine.SerializeField]
		protected int m_nCompressedBitRate;
		public int CompressedBitRate
		{
			get { return m_nCompressedBitRate; }
			set { m_nCompressedBitRate = value; }
		}

		[UnityEngine.SerializeField]
		protected OpusBandwidth m_bandWidth;
		public OpusBandwidth OpusBandwidth
		{
			get { return m_bandWidth; }
			set { m_bandWidth = value; }
		}

		[UnityEngine.SerializeField]
		protected SampligRatePreset m_samplingRatePreset;
		public SampligRatePreset SampligRatePreset
		{
			get
			{
				return m_samplingRatePreset;
			}
			set
			{
				m_samplingRatePreset = value;
				// Changing the preset also overwrites the encode rate and the decode preset from
				// the codec's table, so set those two after this one if they must differ.
				SamplingRateInfo sampling_rate_info = this.OpusCodec.GetSamplingRate(m_samplingRatePreset);
				this.EncodeSamplingRate = sampling_rate_info.encodeSamplingRate;
				this.DecodeSamplingRatePreset = sampling_rate_info.decodeSamplingRate;
			}
		}

		[UnityEngine.SerializeField]
		protected int m_encodeSamplingRate;
		public int EncodeSamplingRate
		{
			get { return m_encodeSamplingRate; }
			set { m_encodeSamplingRate = value; }
		}

		[UnityEngine.SerializeField]
		protected DecodeSamplingRatePreset m_decodeSamplingRatePreset;
		public DecodeSamplingRatePreset DecodeSamplingRatePreset
		{
			get { return m_decodeSamplingRatePreset; }
			set { m_decodeSamplingRatePreset = value; }
		}

		[UnityEngine.SerializeField]
		protected int m_complexity;
		public int Complexity
		{
			get { return m_complexity; }
			set { m_complexity = value; }
		}

		[UnityEngine.SerializeField]
		protected FrameSizeMs m_FrameSizeMs;
		public FrameSizeMs FrameSizeMs
		{
			get { return m_FrameSizeMs; }
			set { m_FrameSizeMs = value; }
		}

		[UnityEngine.SerializeField]
		protected bool m_Surround3D;
		public bool Surround3D
		{
			get { return m_Surround3D; }
			set { m_Surround3D = value; }
		}

		[UnityEngine.SerializeField]
		protected bool m_VoiceActivityDetector;
		public bool VAD
		{
			get { return m_VoiceActivityDetector; }
			set { m_VoiceActivityDetector = value; }
		}

		[UnityEngine.SerializeField]
		protected int m_TalkingThreshold;
		public int TalkingThreshold
		{
			get { return m_TalkingThreshold; }
			set { m_TalkingThreshold = value; }
		}

		[UnityEngine.SerializeField]
		protected int m_VADLatitude;
		public int VADLatitude
		{
			get { return m_VADLatitude; }
			set { m_VADLatitude = value; }
		}

		[UnityEngine.SerializeField]
		protected bool m_ReliableMode;
		public bool ReliableMode
		{
			get { return m_ReliableMode; }
			set { m_ReliableMode = value; }
		}

		[UnityEngine.SerializeField]
		protected bool m_Encrypt;
		public bool Encrypt
		{
			get { return m_Encrypt; }
			set { m_Encrypt = value; }
		}

		[UnityEngine.SerializeField]
		protected bool m_DebugMode;
		public bool DebugMode
		{
			get { return m_DebugMode; }
			set { m_DebugMode = value; }
		}

		public bool ShowVoiceDataBps
		{
			get { return m_ShowVoiceDataBps; }
			set { m_ShowVoiceDataBps = value; }
		}

		[UnityEngine.SerializeField]
		public bool m_ShowVoiceDataBps;

		public bool PlaybackVoiceLocalNoCheck
		{
			get { return m_PlaybackVoiceLocalNoCheck; }
			set { m_PlaybackVoiceLocalNoCheck = value; }
		}

		[UnityEngine.SerializeField]
		public bool m_PlaybackVoiceLocalNoCheck;

		[UnityEngine.SerializeField]
		public bool m_OpusEnabled;

		public NormerelStreamingPlayer StreamingPlayer { get { return m_player; } }
		protected NormerelStreamingPlayer m_player;

		public IVoiceTarget VoiceTarget
		{
			get { return m_VoiceTarget; }
			set { m_VoiceTarget = value; }
		}
		protected IVoiceTarget m_VoiceTarget;

		protected System.Collections.Hashtable customProperties { get; set; }

		protected bool isLocalPlayer { get; set; }

		/// <summary>
		/// False when no voice target is assigned; OnBeginEncode and PlaybackVoiceData use it to
		/// recognise the local player's own stream.
		/// </summary>
		public bool isLocal 
		{
			get { return (null != m_VoiceTarget) ? m_VoiceTarget.IsLocal : false; }
		}

		/// <summary>
		/// The target-ID array passed through this delegate is never null in this class: broadcast
		/// passes an empty array and multicast passes the resolved ID list.
		/// </summary>
		public delegate void SendVoiceHandler(IVoiceTarget target, NormerelTargets targets, int[] targetPlayerIds, bool reliable, bool encrypt, object[] header, byte[] voice, int voiceSize);
		public SendVoiceHandler onSendVoice;

		public bool IsEnableAudioLog
		{
			get
			{
				return null != m_player && m_player.IsEnableAudioLog;
			}
			set
			{
				// Without a player the value is discarded, so setting it before Awake has found
				// the player has no effect.
				if (null != m_player)
					m_player.IsEnableAudioLog = value;
			}
		}
		/// <summary>
		/// Next sequence index expected on the unreliable path; 0 means nothing has been received
		/// yet, so any index is accepted.
		/// </summary>
		protected uint m_requireIndex = 0;
		/// <summary>
		/// Filler frame played for missing packets; it is allocated on the first gap and reused
		/// afterwards, and its elements are never written, so it plays as silence.
		/// </summary>
		private float[] m_missingDecodeFrame = null;

		/// <summary>
		/// 音声欠損復旧中の無音期間(単位：msec)
		/// </summary>
		public uint DelayedRecoverySilentTime
		{
			get { return m_DelayedRecoverySilentTime; }
			set { m_DelayedRecoverySilentTime = value; }
		}
		/// <summary>
		/// Last sequence index of the current recovery window, or 0 for no window; it is set in
		/// PlaybackVoiceData's finally block while playback runs.
		/// </summary>
		private uint m_MaxLostIndex = 0;

		[UnityEngine.SerializeField]
		private uint m_DelayedRecoverySilentTime = 500;

		protected UnityEngine.Coroutine m_CallVoiceDataBps = null;
		[UnityEngine.SerializeField]
		private StreamType m_SendStreamType = StreamType.BROADCAST;
		public StreamType SendStreamType
		{
			get { return m_SendStreamType; }
			set { m_SendStreamType = value; }
		}

		public delegate void VoiceDataBpsHandler(int bps);
		private VoiceDataBpsHandler m_onVoiceDataBps;
		private List<int> m_MulticastPlayerIdList;

		public void AddMulticastTarget(int targetPlayerId)
		{
			// Duplicates are skipped, so an ID added this way appears at most once.
			if (!m_MulticastPlayerIdList.Contains(targetPlayerId))
				m_MulticastPlayerIdList.Add(targetPlayerId);
		}

		public void AddMulticastTarget(NormerelPlayer targetPlayer)
		{
			if (targetPlayer != null)
				AddMulticastTarget(targetPlayer.ID);
		}

		public void RemoveMulticastTarget(int targetPlayerId)
		{
			if (m_MulticastPlayerIdList.Contains(targetPlayerId))
				m_MulticastPlayerIdList.Remove(targetPlayerId);
		}

		public void RemoveMulticastTarget(NormerelPlayer targetPlayer)
		{
			if (targetPlayer != null)
				RemoveMulticastTarget(targetPlayer.ID);
		}

		public void SetMulticastTarget(int[] targetPlayerIds)
		{
			if (targetPlayerIds == null)
				return;
			// Replaces the list with a copy of the array; a null argument keeps the current list.
			m_MulticastPlayerIdList = new List<int>(targetPlayerIds);
		}

		public void SetMulticastTarget(NormerelPlayer[] targetPlayers)
		{
			if (targetPlayers == null)
				return;
			// Each element must be non-null, since its ID is read without a check.
			int cnt = targetPlayers.Length;
			m_MulticastPlayerIdList = new List<int>(cnt);
			for (int i = 0; i < cnt; ++i)
				m_MulticastPlayerIdList.Add(targetPlayers[i].ID);
		}

		public void ClearMulticastTarget()
		{
			m_MulticastPlayerIdList.Clear();
		}

		public List<int> GetMulticastTarget()
		{
			// Returns the live list, so callers that modify it change future multicast targets;
			// GetMulticastTargetArray returns a copy instead.
			return m_MulticastPlayerIdList;
		}

		public int[] GetMulticastTargetArray()
		{
			return m_MulticastPlayerIdList.ToArray();
		}

		public void SetCallVoiceDataBps(VoiceDataBpsHandler callback)
		{
			// Handlers accumulate, and each OnBps call invokes every one registered so far.
			this.m_onVoiceDataBps += callback;
		}

		public static NormerelVoice Get(UnityEngine.Component component)
		{
			if (component == null)
				return null;
			// Looks up a NormerelVoice on the same GameObject; a null component gives null.
			return component.GetComponent<NormerelVoice>();
		}

		public virtual bool OnBeginEncode(int channels, int samplingRate)
		{
			// Encoding is allowed only for a local target; with no target, isLocal is false.
			return isLocal;
		}

		public virtual bool OnPreEncode(float[] voice, int channels, int samplingRate)
		{
			return true;
		}

		public virtual void OnBps(int bps)
		{
			this.m_onVoiceDataBps(bps);
		}

		public virtual void OnEndEncode()
		{
		}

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

		public virtual void OnSendVoice(bool debugMode, object[] header, byte[] voice, int voice_size)
		{
			// Any stream type other than the two cases below sends nothing.
			switch(SendStreamType)
			{
				case StreamType.BROADCAST :
				{
					// In debug mode a broadcast includes the sender so it can hear itself;
					// otherwise only the other players receive it.
					NormerelTargets targets = debugMode ? NormerelTargets.All : NormerelTargets.Others;
					if(null != this.onSendVoice)
						this.onSendVoice(this.m_VoiceTarget, targets, new int[0], this.ReliableMode, this.Encrypt, header, voice, voice_size);
				}
				break;
				case StreamType.MULTICAST :
				{
					List<int> multicastTarget = new List<int>(GetMulticastTarget());
					if(m_VoiceTarget != null)
					{
						// m_DebugMode becomes true when the sender's ID is in the stored list and
						// false when it is not among this send's targets; when the ID is added
						// only for debug, the flag keeps its prior value, and PlaybackVoiceData
						// reads it to allow own-voice playback.
						if(multicastTarget.Contains(m_VoiceTarget.TargetPlayer.ID))
							m_DebugMode = true;
						// Self is added to a copy of the stored list, so for debug it is a target
						// of this send only.
						if(debugMode && multicastTarget.Contains(m_VoiceTarget.TargetPlayer.ID) == false)
							multicastTarget.Add(m_VoiceTarget.TargetPlayer.ID);
						if(multicastTarget.Contains(m_VoiceTarget.TargetPlayer.ID) == false)
							m_DebugMode = false;
						// An empty target list sends nothing.
						if(multicastTarget.Count > 0)
						{
							if(null != this.onSendVoice)
								this.onSendVoice(this.m_VoiceTarget, NormerelTargets.LimitedPlayer, multicastTarget.ToArray(), this.ReliableMode, this.Encrypt, header, voice, voice_size);
						}
					}
					else
						UnityEngine.Debug.LogWarning("送信先が確定できません");
				}
				break;
			}

			return;
		}

		public virtual void OnRecievedVoice(object [] parameters, byte [] voice, int voice_size)
		{
			// The ReliableMode setting, not the packet itself, chooses the path: unreliable mode
			// goes through sequence-gap handling.
			PlaybackVoiceData(parameters, voice, voice_size, !this.ReliableMode, false, false);
		}

		/// このプレイヤーにひもづくデコーダーが起動中かどうかを返します
		public bool isDecoderStarting
		{
			get
			{
				return ((null != m_player) ? m_player.isPlayerStarting : false);
			}
		}

		/// <summary>
		/// プレイヤーから返却されるボイスチャットバージョンをチェック
		/// </summary>
		/// <param name="cmpVersion">プレイヤーから返されたバージョン</param>
		/// <returns></returns>
		protected internal bool IsValidVersion(ushort cmpVersion)
		{
			return ( version == cmpVersion );
		}

		protected internal bool IsReliableUDP()
		{
			return m_ReliableMode;
		}

		/// <summary>
		/// コーデックをする
		/// </summary>
		/// <param name="index">データシーケンスの順序イデンティファイア</param>
		/// <param name="channels">チャンネル数</param>
		/// <param name="samplingRate">サンプリングレート</param>
		/// <param name="voice">ボイスデータ</param>
		/// <param name="error">エラー時の値が入る(現時点では発生可能性のあるエラーのうちencode途中でのエラーはすべてあり得ないとしている)</param>
		/// <returns></returns>
		protected internal float [] VoiceDecoder(uint index, int channels, int samplingRate, byte [] voice, int voice_size, out int error)
		{
			// Error is -1 only when no player exists; a failed reconfiguration returns null with
			// error 0, and the player's Decode result is returned as it is.
			error = 0;
			if(null == m_player)
			{
				error = -1;
				return null;
			}

			// チャネル数かサンプルレートに差異があったら再初期化
			if(m_player.SamplingRateProp != samplingRate || m_player.DecodeChannels != channels)
			{
				// Settings follow the sender's header, so a stream that changes rate or channel
				// count reconfigures the player before it decodes.
				bool ret = m_player.SetPlaybackSettings(channels, samplingRate);
				if(false == ret)
					return null;
			}

			return m_player.Decode(voice, voice_size);
		}

		/// <summary>
		/// 音声再生
		/// </summary>
		/// <param name="voice"></param>
		/// <param name="delay_playback"></param>
		/// <returns>実際に書き込まれたか否か</returns>
		protected internal bool PlayVoice(float [] voice, bool delay_playback=false)
		{
			if(null == m_player)
				return false;

			return m_player.PlayVoice(voice, delay_playback);
		}

		/// <summary>
		/// 信頼性UDP方式によるボイスデータの再生
		/// </summary>
		/// <param name="voice"></param>
		/// <param name="channels"></param>
		/// <param name="samplingRate"></param>
		/// <returns></returns>
		private bool PlaybackVoice_ForReliable(uint indexOfSequence, int channels, int samplingRate, byte [] voice, int voice_size, bool delay_playback=false)
		{
			int error = 0;
			float [] decodeVoice = VoiceDecoder(indexOfSequence, channels, samplingRate, voice, voice_size, out error);
			if(null == decodeVoice)
			{
				// A null result with error 0, meaning a decode or reconfiguration failure, ends
				// here too: there is no frame to play.
				if(-1 == error) // ここに入る場合はプレイヤーオブジェクトが不正なので抜ける
				{
					UnityEngine.Debug.LogError("setup phase");
					return false;
				}
				return false;
			}
			// A subclass hook may veto playback of the decoded frame; the frame is then dropped
			// and false is returned.
			if(false == OnPreDecode(decodeVoice, channels, samplingRate))
				return false;

			bool ret = PlayVoice(decodeVoice, delay_playback);
			if(false == ret)
				UnityEngine.Debug.LogError("再生失敗一応想定可！");

			// Returns true even when queueing failed, so the caller still reports a successful
			// decode.
			return true;
		}

		/// <summary>
		/// 非信頼性UDP方式によるボイスデータの再生
		/// </summary>
		/// <param name="voice"></param>
		/// <param name="channels"></param>
		/// <param name="samplingRate"></param>
		/// <returns></returns>
		private bool PlaybackVoice_ForUnreliable(uint indexOfSequence, int channels, int samplingRate, byte [] voice, int voice_size, bool delay_playback=false)
		{
			// PlaybackVoice_ForReliableを呼ぶ場所で存在するブロックを抜ける条件
			if(0 == m_requireIndex || m_requireIndex == indexOfSequence)
			{
				// Example: expected 7, received 7, so the next expected index becomes 8 and the
				// frame plays normally.
				m_requireIndex = indexOfSequence+1;
				return PlaybackVoice_ForReliable(indexOfSequence, channels, samplingRate, voice, voice_size, delay_playback);
			}

			// このスコープに入っているということは
			// 何かしらの理由でパケットの抜けが発生しているので
			// 抜けたパケットに対応する区間を再生で埋める
			if(null == m_missingDecodeFrame)
			{
				// 欠損フレームのサイズはデコーダーが受け付けた設定でのみ決める
				if((m_player.SamplingRateProp != samplingRate || m_player.DecodeChannels != channels)
				&& false == m_player.SetPlaybackSettings(channels, samplingRate))
					return false;
				// The FrameSizeMs enum value is used as milliseconds, so 48000 Hz with 20 gives
				// 960 samples; a non-positive result leaves no filler and the packet is dropped.
				int sampleingCount_per_Frame = (samplingRate * (int)m_FrameSizeMs)/1000;
				if(sampleingCount_per_Frame <= 0)
					return false;
				m_missingDecodeFrame = new float [sampleingCount_per_Frame];
			}

			// Late packets whose index is below the expected one are dropped without playback.
			if(m_requireIndex > indexOfSequence)
			{
				return false;
			}

			// diffIndex counts the missing frames: expected 10, received 13 gives 3 filler frames,
			// then frame 13 itself.
			uint diffIndex = indexOfSequence - m_requireIndex;
			float [] recommendedRecoverFrame = null;
			// With exactly one frame missing, the current packet is decoded and used as the filler
			// instead of silence, so it is queued once here and again by the decode below; if that
			// decode fails, silence is used.
			if(1 == diffIndex)
			{
				int error = 0;
				recommendedRecoverFrame = VoiceDecoder(indexOfSequence, channels, samplingRate, voice, voice_size, out error);
			}
			if(null == recommendedRecoverFrame)
				recommendedRecoverFrame = m_missingDecodeFrame;
			
			// 欠損分再生させる(再生バッファに収まる分まで)
			uint fillCount = diffIndex;
			// Filler is capped at the player's buffer count when that count is nonzero, so a
			// 50-frame gap with a 4-frame buffer plays only 4 filler frames.
			uint bufferCount = (uint)m_player.BufferCount;
			if(bufferCount != 0 && fillCount > bufferCount)
				fillCount = bufferCount;
			for(uint i=0;i<fillCount;++i)
			{
				bool ret = PlayVoice(recommendedRecoverFrame, delay_playback);
				if(false == ret)
					UnityEngine.Debug.LogError("再生失敗一応想定可！");
			}

			// 次期待フレームを更新
			m_requireIndex = indexOfSequence+1;

			// 現在のフレームを再生
			return PlaybackVoice_ForReliable(indexOfSequence, channels, samplingRate, voice, voice_size, delay_playback);
		}

		public long RemainSamples
		{
			get
			{
				if(null == m_player)
					return 0;
				return m_player.RemainSamples;
			}
		}

		public double RemainTime
		{
			get
			{
				if(null == m_player)
					return 0;
				return m_player.RemainTime;
			}
		}

		public long TotalWriteSample
		{
			get
			{
				if(null == m_player)
					return 0;
				return m_player.TotalWriteSample;
			}
		}

		public void PlaybackVoice ()
		{
			if(null == m_player)
				return;
			m_player.Play();
		}

		/// <summary>
		/// ネットワーク経由で受け取ったボイスデータを再生する
		/// </summary>
		/// <param name="parameters">エンコード時に付加したヘッダ情報</param>
		/// <param name="voice">ボイスデータ本体</param>
		public void PlaybackVoiceData(object [] parameters, byte [] voice, int voice_size, bool unreliable=false, bool delay_playback=false, bool ignore_allow_lag=false)
		{
			// Skips the local player's own stream unless PlaybackVoiceLocalNoCheck or debug mode
			// is set; OnSendVoice's multicast branch can switch m_DebugMode.
			if(false == this.m_PlaybackVoiceLocalNoCheck
			&& isLocal && false == m_DebugMode)
				return;

			if(false == isDecoderStarting)
				return;

			// 送られてきたデータをデコードする
			if(parameters.Length < 4)
				return;

			// Missing or empty payloads are dropped before any sequence state changes.
			if(null == voice || 0 == voice.Length || 0 == voice_size)
				return;

			// These casts unbox, so the header entries must be boxed as exactly ushort, uint, int
			// and byte, or an InvalidCastException is thrown.
			ushort version = (ushort)parameters[0];
			uint indexOfSequence = (uint)parameters[1];
			int samplingRate = (int)parameters[2];
			int channels = (byte)parameters[3];

			// Captured before decoding, and the finally block uses this value, so the recovery
			// window is extended only when playback was already running when the packet arrived.
			bool isPlaying = m_player.isPlaying;

			// 再生禁止フラグがオフでかつ欠損中（再生されていない）の場合
			if(false == ignore_allow_lag && false == isPlaying && 0 < m_MaxLostIndex)
			{
				// 欠損区間内であれば再生しない
				if(indexOfSequence <= m_MaxLostIndex)
				{
					// Both branches yield indexOfSequence+1, so the unreliable path resumes right
					// after the dropped packet instead of treating the window as a gap.
					m_requireIndex = ((indexOfSequence != m_requireIndex) ? indexOfSequence+1 : m_requireIndex+1);
					return;
				}

				// 解除時間を過ぎていたら再生する
				if(this.IsEnableAudioLog)
					UnityEngine.Debug.LogWarning(mrs.DateTime.Now() + " 欠損終了 : " + indexOfSequence + " ," + m_MaxLostIndex + " ," + m_DelayedRecoverySilentTime);

				// Leaving the window clears it, and this packet restarts playback.
				m_MaxLostIndex = 0;
			}

			try
			{
				// A version mismatch returns early, but the finally block still runs.
				if(false == IsValidVersion(version))
					return;

				if(false == OnBeginDecode(channels, samplingRate))
				{
					OnEndDecode(false);
					return;
				}

				if(unreliable)
				{
					if(false == PlaybackVoice_ForUnreliable(indexOfSequence, channels, samplingRate, voice, voice_size, delay_playback))
					{
						OnEndDecode(false);
						return;
					}
				}
				else
				{
					if(false == PlaybackVoice_ForReliable(indexOfSequence, channels, samplingRate, voice, voice_size, delay_playback))
					{
						OnEndDecode(false);
						return;
					}
				}
				OnEndDecode(true);
			}
			finally
			{
				// Runs on every exit from the try, including the early returns, whenever playback
				// was running at entry.
				if(isPlaying)
				{
					// 数秒後に再生が始まるように計算
					uint bufferCount = (uint)m_player.BufferCount;
					// Converts the silent time into frames and rounds down to a multiple of the
					// buffer count: 500 ms at 20 ms with 4 buffers gives 25, then 6 * 4 = 24, so
					// if playback stalls, packets up to index+24 are discarded; a buffer count of
					// 0 makes the window end at this packet's own index.
					uint recoveryCount = (uint)(( bufferCount != 0 ) ? (uint)((m_DelayedRecoverySilentTime / (uint)m_player.FrameSizeMsProp / bufferCount) * bufferCount) : 0);
					m_MaxLostIndex = indexOfSequence + recoveryCount;
				}
			}
		}

		/// <summary>
		/// 再生一時停止
		/// </summary>
		public void PauseVoice()
		{
			if(null != m_player)
				m_player.PauseVoice();
		}

		/// <summary>
		/// 再生終了
		/// </summary>
		public void StopVoice()
		{
			if(null != m_player)
				m_player.StopVoice();
		}

		/// <summary>
		/// 送信タイミングに定期的に送信を送るメソッド
		/// </summary>
		/// <param name="param">送信用のパラメーター</param>
		public virtual void OnTimer(object param)
		{
		}

		/// <summary>
		/// 線形データをdb(デシベル)に変換する。
		/// </summary>
		/// <param name="voice">音声データ</param>
		/// <param name="fVolume">dB(デシベル)変換された値が入る</param>
		/// <returns>失敗した場合はfalseを返す。</returns>
		public bool ConvertLinearToDb(float [] voice, ref float fVolume)
		{
			// Empty input returns false and leaves fVolume unchanged.
			if(voice.Length == 0)
				return false;
		
			float sum = 0;
			for(int i = 0;i < voice.Length;i++)
				sum += voice[i] * voice[i];
			float rms = UnityEngine.Mathf.Sqrt(sum / voice.Length);
			// Computes 20 * log10(rms / 0.1): an RMS of 0.01 gives -20 dB, and all-zero input
			// gives negative infinity, which is clamped to -160 next.
			fVolume = 20 * UnityEngine.Mathf.Log10(rms / m_fReferance);
			if(fVolume < -160)
				fVolume = -160;
			return true;
		}

		private float m_fReferance;

		public float CalcReferance(float value, float from_1, float to_1, float from_2, float to_2)
		{
			// Maps value linearly from the range from_1..to_1 onto from_2..to_2, so 5 in 0..10
			// onto 0..100 gives 50; from_1 equal to to_1 divides by zero.
			return ((value - from_1) / (to_1 - from_1)) * (to_2 - from_2) + from_2;
		}

		public virtual void Awake ()
		{
			m_opusApi = new OpusApi ();
			if (m_opusApi == null) {
				UnityEngine.Debug.LogError ("CModule start failed.");
				return;
			}

			// ストリーミング再生
			m_player = this.GetComponent<NormerelStreamingPlayer>();
			if(null == m_player)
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
			m_opusCodec.SamplingRateInfo = new SamplingRateInfo() {
				encodeSamplingRate = m_encodeSamplingRate,
				decodeSamplingRate = m_decodeSamplingRatePreset
			};
			m_opusCodec.Complexity = m_complexity;
			m_opusCodec.FrameSizeMs = m_FrameSizeMs;
			m_player.OpusCodecProp = m_opusCodec;
			// Bandwidth changes reported by the codec are forwarded to the player.
			m_opusCodec.onChangeBandWidth += m_player.OnChangeBandWidth;

			m_player.enabled = true;
			m_player.Surround3D = m_Surround3D;
			m_player.FrameSizeMsProp = m_FrameSizeMs;
			m_player.DebugModeProp = this.DebugMode;
			m_player.OpusEnabled = this.m_OpusEnabled;
		}

		public virtual void Start ()
		{
		}

		public virtual void Update ()
		{
		}

		public virtual void OnDestroy()
		{
		}
	}
}
