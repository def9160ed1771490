using UnityEngine;

using System;
using System.Collections.Generic;


using PelnoTia.VoiceChat.Codec.Opus;

/// <summary>
/// nameSpace for PelnoTia.VoiceChat
/// </summary>
namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// Normerel stream input base.
	/// </summary>
	public sealed class NormerelStreamInputBase {
		/// <summary>
		/// Pool of arrays keyed by exact length; one queue per length.
		/// </summary>
		private class MonoArrayPool<T> where T : struct
		{
			private Dictionary<int, Queue<T[]>> monoArrayPool = new Dictionary<int, Queue<T[]>>();

			public MonoArrayPool()
			{
			}

			public T[] GetOrNew(int size)
			{
				// 要求されたサイズとまったく同じ配列があるかどうかを確認し、
				// あればそれを使用します
				Queue<T[]> queue;
				// Only an exact size match is reused; any other size allocates a new array.
				if ( monoArrayPool.Count == 0 || !monoArrayPool.TryGetValue(size, out queue) || queue.Count == 0)
				{
					return new T[size];
				}
				else
				{
					T[] MonoIntPackets = queue.Dequeue();
					//クリア処理を行ってから返す
					Array.Clear( MonoIntPackets , (int)0, size);						
					return MonoIntPackets;
				}



			}

			public void Return( T[] MonoIntPackets)
			{
				//Check for improper use
				if (MonoIntPackets == null || MonoIntPackets.Length == 0)
				{
					return;
				}

				//Add the used list to the pool
				if (monoArrayPool.ContainsKey(MonoIntPackets.Length))
				{
					monoArrayPool[MonoIntPackets.Length].Enqueue(MonoIntPackets);
				}
				else
				{
					Queue<T[]> value = new Queue<T[]>();
					value.Enqueue( MonoIntPackets );
					monoArrayPool[MonoIntPackets.Length] = value;
				}


			}
		}

		#region members

		//----- define V8toFloatRatio
		private const float S8toFloatRatio  = 1f / 127f;
		private const float S16toFloatRatio = 1f / 32767f;

		//----- encoder用
		private OpusCodecEncoder m_encoder = null;

		//----- buffer relational
		public byte[] m_readBuffer ; //encode処理用の byte配列
		public int m_detectCountMax;
		public int m_detectCount;
		public bool m_isVoiceDetected;

		//activeな値を一時保存する
		public int m_frameSize;
		public int m_captureSamplingRate;

		// Ring buffer 使用するバッファ長は Opus encode結果は固定ビットレートなので mixBuffer.LengthをQueue Lengthに割り当てる
		// 多チャンネルのAudioInput→OpusEncode用Monoインターリーブバッファ向け
		private InternalBuffer.RingBuffer<float> m_RingBuf = null;

		//非インターリーブバッファ向け
		private InternalBuffer.RingBuffer<float> m_ConvertRingBuf = null;
		#endregion

		#region interface properties
		/// <summary>
		/// OpusCodecPropaty getter setter
		/// </summary>
		/// <value>The opus codec.</value>
		public OpusCodec OpusCodecProp {get; set; }

		/// <summary>
		/// Frames the size m.s.
		/// </summary>
		/// <value>The frame size M.s.</value>
		public FrameSizeMs FrameSizeMsProp { get; set; }

		//配信しているオーディオタイプを表示しよう
		public bool ShowVoiceDataBps {get;set;}
		public int  VoiceDataBps {get;set;}

		public int AudioInputDeviceId {get;set;}

		//無音声時に通信の流量オフ
		public bool VoiceActivityDetectorProp{get;set;}				//音声圧縮ON / OFF

		//閾値はNormerelVoice.NORMEREL_XXXで参照可
		public int TalkingThreshold {get;set;}

		public bool DebugModeProp {get; set;}

		#endregion
		/// <summary>
		/// 送信対象チャンネル数
		/// </summary>
		public int Channels {get; set; }

		/// <summary>
		/// 送信対象のサンプルレート
		/// </summary>
		public int SamplingRate{get; set; }

		/// <summary>
		/// BitsPerSample
		/// </summary>
		public int BitsPerSample{get; set; }

		/// <summary>
		/// The compressed bit rate.
		/// </summary>
		public int CompressedBitRate{get; set; }


		/// <summary>
		/// 変換対象アプリケーションフラグ
		/// </summary>
		public PelnoTia.VoiceChat.Codec.Opus.Application Application{get; set; }

		/// <summary>
		/// ビットレート選択要素 (※固定、低遅延等)
		/// </summary>
		public OpusSignal OpusSignal{get; set; }

		/// <summary>
		/// エンコードフォーマット
		/// </summary>
		public EncodeMode EncodeMode{get; set; }

		/// <summary>
		/// エンコード複雑度
		/// </summary>
		public int Complexity{get; set; }

		/// <summary>
		/// AutoRecording for noEncode mode
		/// </summary>
		/// <value><c>true</c> if auto recording; otherwise, <c>false</c>.</value>
		public bool AutoRecording {get;set; }

		/// <summary>
		/// encode enable calling
		/// </summary>
		#pragma warning disable
		public bool OpusEnabled {get; set;   }
		#pragma warning restore

		/// <summary>
		/// エンコーダが生成済みかどうか
		/// </summary>
		/// <returns>エンコーダがあれば true</returns>
		public bool IsExistEncoder()
		{
			if( m_encoder == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the size of the capture frame total.
		/// </summary>
		/// <returns>The capture frame total size.</returns>
		public int GetCaptureFrameTotalSize()
		{
			return m_encoder.GetEncodeByteMax();
		}

		/// <summary>
		/// 閾値を音声データＲＭＳと照合する周期を指定できるように設定できるようにする
		/// </summary>
		/// <param name="latitude">閾値判定の周期を値[s]指定</param>
		public void SetVADLatitude( int latitude ){
			m_detectCountMax = latitude;
		}


		//--------------------------------------------------

		/// <summary>
		/// 録音を始める準備をする。
		/// Prepare UnityAudioCall Encode processing
		/// </summary>
		public void RecordingStarted(int recChannels, int recRate)
		{

			// Called before any ring buffer is created below.
			InternalBuffer.Initialize();

			//------ 各種プロパティのコピー
			// OpusCodecProp
			Channels    		= recChannels;
			SamplingRate	   	= this.OpusCodecProp.SamplingRateInfo.encodeSamplingRate;
			BitsPerSample	 	= this.OpusCodecProp.BitsPerSample;
			CompressedBitRate 	= this.OpusCodecProp.CompressedBitRate;

			m_captureSamplingRate 	= recRate;
			Application 	   	= this.OpusCodecProp.Application;
			OpusSignal 		   	= this.OpusCodecProp.OpusSignal;
			EncodeMode 		   	= this.OpusCodecProp.EncodeMode;
			Complexity		   	= this.OpusCodecProp.Complexity;

			int bw				= (int)this.OpusCodecProp.BandWidth;




			//Encoder生成
			m_encoder = new OpusCodecEncoder();
			if ( m_encoder == null )
			{
				Debug.LogError("IsExistEncoder() is miss.");
				return;
			}

			bool bInitRet = m_encoder.Initialize( Channels, SamplingRate, BitsPerSample, CompressedBitRate, bw, (int)FrameSizeMsProp,  m_captureSamplingRate, Application, OpusSignal, EncodeMode, Complexity );

			if(bInitRet == false)
			{
				Debug.LogError("Initialize(true) is miss.");
				return;
			}

			//Ring Buffer (monoral Channel)
			int nMonoralFrameSamples = m_encoder.getRingBufLength();
			// Mono ring buffer with 10 slots of one encoder frame each; slots are reused in turn.
			m_RingBuf = new InternalBuffer.RingBuffer<float>( nMonoralFrameSamples , 10 );	// AudioDataの単位がfloatなのでバッファの単位はfloatで

			if(m_RingBuf == null)
			{
				Debug.LogError("m_RingBuf = new RingBuffer<byte>() :: miss. ");
				return ;
			}

			//samplerateが同一でないときのみ生成
			if( SamplingRate != m_captureSamplingRate )
			{
				//Ring Buffer (Multi Channel)
				int nFullSamples = m_encoder.GetCaptureFrameSampleCount();

				m_ConvertRingBuf = new InternalBuffer.RingBuffer<float>(nFullSamples, 10);
			}


			// Sized to the largest encoded frame, so one frame always fits.
			m_readBuffer = new byte[m_encoder.GetEncodeByteMax()];

			m_frameSize   = m_encoder.GetFrameSize();
		}



		/// <summary>
		/// EncodeしないモードでRingBufferの確認と対応情報取得する
		/// </summary>
		/// <returns>true is need re initialize</returns>
		public bool ConfirmRingBuffer()
		{
			// Recreates only the mono ring buffer. It needs an existing encoder, so it returns
			// false after RecordingStopped.
			if( m_RingBuf == null)
			{
				if(m_encoder == null)
				{
					return false;
				}

				int nMonoralFrameSamples = m_encoder.getRingBufLength();
				m_RingBuf 				 = new InternalBuffer.RingBuffer<float>( nMonoralFrameSamples , 10 );	// AudioDataの単位がfloatなのでバッファの単位はfloatで

				if(m_RingBuf == null)
				{
					return false;
				}
			}
			return true;
		}	
			
		/// <summary>
		/// リングバッファの参照できるようにする
		/// </summary>
		/// <returns>リングバッファ 配列</returns>
		public float[] GetRingBuffer()
		{
			if( m_RingBuf != null )
			{
				return m_RingBuf.Write();
			}
			return null;
		}

		/// <summary>
		/// 変換後の多チャンネル対応リングバッファの参照できるようにする
		/// </summary>
		/// <returns>変換リングバッファ 配列</returns>
		public float[] GetConvertRingBuffer()
		{
			if ( m_ConvertRingBuf != null ){
				return m_ConvertRingBuf.Write();
			}
			return null;
		}

		//----- End encode領域 I/F


		/// <summary>
		/// Opusエンコードを行う
		/// </summary>
		/// <returns>エンコードされた byte配列</returns>
		/// <param name="voice">エンコードする(Monoラウドネス)float配列（リングバッファ内のBUFFER単位）</param>
		/// <param name="nEncodeSize">戻り値に関連する byte列の配列数</param>
		public byte[] Encode( float[] voice, out int nEncodeSize)
		{
			if ( m_encoder != null )
			{
				byte[] encodedVoice	= m_encoder.Encode(voice, out nEncodeSize);						// Opusエンコード
				return encodedVoice;
			}
			nEncodeSize = 0;

			return null;
		}

		/// <summary>
		/// 録音を終了したタイミングで呼ばれる
		/// </summary>
		public void RecordingStopped()
		{

			// m_ConvertRingBuf is left as it is.
			if ( m_RingBuf != null )
			{
				m_RingBuf.Dispose();
			}

			if( m_encoder != null ) {
				m_encoder.Release();
			}

			m_RingBuf		= null;
			m_encoder		= null;

			Debug.Log("RecordingStopped() is called.");
		}
	};
}
