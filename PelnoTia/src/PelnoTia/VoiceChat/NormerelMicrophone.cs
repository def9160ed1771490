/*
 * Reads microphone input from a looping Unity clip. IsRecording depends only on m_frequency, so
 * after StartRecording, Read keeps running even when the device is lost. On a loss, Read reports
 * the error once, then calls Begin at most once per retry interval, and calls onMicrophoneRestart
 * when Begin succeeds. m_isError keeps the error callback to one call per outage.
 */
using System.Collections.Generic;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// マイク入力。録音clipの新しいサンプルを読み出し、デバイスが失われたら録音を再開する
	/// </summary>
	[UnityEngine.AddComponentMenu("Normerel Voice Chat/Normerel Microphone")]
	public class NormerelMicrophone : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// 録音を開始・継続できない時に呼ばれる
		/// </summary>
		public delegate void OnMicrophoneError(string deviceName);
		/// <summary>
		/// The empty default delegates let the code call the callbacks without null checks.
		/// </summary>
		public OnMicrophoneError onMicrophoneError = delegate(string deviceName) { };

		/// <summary>
		/// 失われた録音を再開できた時に呼ばれる
		/// </summary>
		public delegate void OnMicrophoneRestart(string deviceName);
		public OnMicrophoneRestart onMicrophoneRestart = delegate(string deviceName) { };

		/// <summary>
		/// 録音デバイス名（空なら既定のデバイス）
		/// </summary>
		[UnityEngine.SerializeField] private string m_DeviceName = null;
		/// <summary>
		/// 録音clipの長さ(秒)。この時間内に読み出さないとサンプルが上書きされる
		/// </summary>
		[UnityEngine.SerializeField] private int m_RecordSec = 1;
		/// <summary>
		/// 録音が失われた時に再開を試みる間隔(秒)
		/// </summary>
		[UnityEngine.SerializeField] private float m_RetryIntervalSec = 1f;

		private UnityEngine.AudioClip m_clip = null;
		private int m_frequency = 0;
		/// <summary>
		/// The next unread sample position per channel in the looping clip.
		/// </summary>
		private int m_readPos = 0;
		private bool m_isError = false;
		private float m_nextRetryTime = 0f;

		public string DeviceName { get { return m_DeviceName; } set { m_DeviceName = value; } }

		/// <summary>
		/// 録音中（StartRecording後、StopRecording前）かどうか。デバイスを失っている間もtrue
		/// </summary>
		public bool IsRecording { get { return m_frequency > 0; } }

		/// <summary>
		/// 録音clipのチャンネル数
		/// </summary>
		public int Channels { get { return (m_clip != null) ? m_clip.channels : 1; } }

		/// <summary>
		/// 録音clipの周波数
		/// </summary>
		public int Frequency { get { return (m_clip != null) ? m_clip.frequency : m_frequency; } }

		/// <summary>
		/// 録音を始める。失敗したらonMicrophoneErrorを呼んでfalse（以後Readが再開を試みる）
		/// </summary>
		public bool StartRecording(int frequency)
		{
			// m_frequency is set before Begin, so a failed start still counts as recording and
			// Read keeps retrying.
			m_frequency = frequency;
			return Begin();
		}

		public void StopRecording()
		{
			if (m_clip != null)
			{
				UnityEngine.Microphone.End(m_DeviceName);
			}
			m_clip = null;
			m_frequency = 0;
			m_isError = false;
		}

		/// <summary>
		/// 前回から録音された分を samples の末尾に加え、加えたfloat数を返す
		/// </summary>
		public int Read(List<float> samples)
		{
			if (!IsRecording)
			{
				return 0;
			}

			if (m_clip == null || !UnityEngine.Microphone.IsRecording(m_DeviceName))
			{
				// 録音が失われた（デバイスが外れた等）: 一定間隔で再開を試みる
				if (!m_isError)
				{
					// The first time a loss is noticed, the clip is dropped, the error is reported
					// and the retry time is set. The restart attempt waits for a later Read.
					m_clip = null;
					m_isError = true;
					m_nextRetryTime = UnityEngine.Time.unscaledTime + m_RetryIntervalSec;
					onMicrophoneError(m_DeviceName);
					return 0;
				}
				if (UnityEngine.Time.unscaledTime < m_nextRetryTime)
				{
					return 0;
				}
				// The next retry time is set before trying, so a failed Begin waits a full
				// interval; Begin does not report again because m_isError is still true.
				m_nextRetryTime = UnityEngine.Time.unscaledTime + m_RetryIntervalSec;
				if (!Begin())
				{
					return 0;
				}
				onMicrophoneRestart(m_DeviceName);
			}

			int pos = UnityEngine.Microphone.GetPosition(m_DeviceName);
			// Adding the clip length handles the wrap. For a 16000-sample clip, m_readPos 15000
			// and pos 1000 give (1000 − 15000 + 16000) % 16000 = 2000.
			int count = (pos - m_readPos + m_clip.samples) % m_clip.samples;
			if (count == 0)
			{
				return 0;
			}
			// count is per channel, so the buffer holds count × channels floats.
			float[] buffer = new float[count * m_clip.channels];
			m_clip.GetData(buffer, m_readPos);
			samples.AddRange(buffer);
			m_readPos = pos;
			return buffer.Length;
		}

		private bool Begin()
		{
			m_clip = UnityEngine.Microphone.Start(m_DeviceName, true, m_RecordSec, m_frequency);
			// A new clip starts recording at 0, so the read position restarts with it.
			m_readPos = 0;
			if (m_clip == null)
			{
				if (!m_isError)
				{
					m_isError = true;
					m_nextRetryTime = UnityEngine.Time.unscaledTime + m_RetryIntervalSec;
					onMicrophoneError(m_DeviceName);
				}
				return false;
			}
			m_isError = false;
			return true;
		}

		private void OnDestroy()
		{
			StopRecording();
		}
	}
}
