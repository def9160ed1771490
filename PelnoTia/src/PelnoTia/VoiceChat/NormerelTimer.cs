using UnityEngine;
using System;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// This is the timer class used by the voice chat system.
	/// </summary>
	public class NormerelTimer {
		/// <summary>
		/// The callback delegate.
		/// </summary>
		/// <param name="arg">Argument.</param>
		public delegate void CallBackDelegate(System.Object arg);
		/// <summary>
		/// The on timer call back.
		/// </summary>
		public CallBackDelegate onTimer = delegate(System.Object arg){ };

		private DateTime m_startTime;
		private readonly int m_nInterval;
		private System.Object m_argParam;
		private bool m_isEnable;

		/// <summary>
		/// Initializes a new instance of the <see cref="NormerelTimer"/> class.
		/// </summary>
		/// <param name="startTime">Start time.</param>
		/// <param name="nInterval">N interval.</param>
		/// <param name="initEnable">If set to <c>true</c> init enable.</param>
		/// <param name="param">Parameter.</param>
		public NormerelTimer(DateTime startTime , int nInterval , bool initEnable = false , System.Object param = null  ){
			m_startTime 	= startTime;
			m_nInterval 	= nInterval;
			m_isEnable 		= initEnable;
			m_argParam 		= param;
		}

		/// <summary>
		/// Gets the interval ms
		/// </summary>
		/// <value>The interval.</value>
		public int Interval{get{ return m_nInterval; } }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="NormerelTimer"/> is enable.
		/// </summary>
		/// <value><c>true</c> if enable; otherwise, <c>false</c>.</value>
		public bool Enable{ 
			get{ return m_isEnable; }
			set{
				m_isEnable = value;
			}
		}


		/// <summary>
		/// Sets the start time.
		/// </summary>
		/// <param name="startTime">Start time.</param>
		public void SetStartTime( DateTime startTime ){
			m_startTime = startTime;
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		public void Update(){
			if(m_isEnable)
			{
				// Wall-clock time via DateTime.Now, not game time, so it keeps running while the
				// game is paused.
				double diff = (DateTime.Now - m_startTime).TotalMilliseconds;
				// Fires on every Update after the interval has passed until the start time is
				// reset or the timer is disabled; it does not rearm itself.
				if( diff >= m_nInterval)
				{
					this.onTimer(m_argParam);
				}
			}
		}
	}
}
