using UnityEngine;
using UnityEngine.Audio;

using System;
using System.Collections.Generic;

using PelnoTia.VoiceChat;
using PelnoTia.VoiceChat.Codec.Opus;


namespace PelnoTia.VoiceChat {
	/// <summary>
	/// This component runs encode voice curl routine after receive voice records.
	/// </summary>
	[RequireComponent (typeof(AudioSource))]
	[RequireComponent(typeof(NormerelMicrophone))]
	[RequireComponent(typeof(NormerelStreamingPlayer))]
	[AddComponentMenu("Normerel Voice Chat/Normerel Voice")]
	public class NormerelVoice : NormerelVoiceBase
	{
		[SerializeField] private StreamType m_SendStreamType;	// 音声送信タイプ

		/// <summary>
		///	音声送信タイプ
		/// </summary>
		public StreamType SendStreamType { get { return m_SendStreamType; } set{ m_SendStreamType = value; } }

		/// <summary>
		/// The on voice data bps.
		/// </summary>
		public delegate void OnVoiceDataBPS(int bps);
		NormerelVoice.OnVoiceDataBPS m_onVoiceDataBps = delegate(int bps) {  };

		private List<int> m_MulticastPlayerIdList = new List<int>();				// マルチキャスト対象者管理

		/// <summary>
		/// Adds the multicast target.[MultiCast時に音声送信者を追加]
		/// </summary>
		/// <param name="targetPlayerId">Target player identifier.</param>
		public void AddMulticastTarget(int targetPlayerId){
			if( ! m_MulticastPlayerIdList.Contains( targetPlayerId ) ){
				m_MulticastPlayerIdList.Add(targetPlayerId);
			}
		}

		/// <summary>
		/// Adds the multicast target.[MultiCast時に音声送信者を追加]
		/// </summary>
		/// <param name="targetPlayer">Target player.</param>
		public void AddMulticastTarget(NormerelPlayer targetPlayer){
			if (targetPlayer != null) {
				AddMulticastTarget (targetPlayer.ID);
			}
		}

		/// <summary>
		/// Remoces the multicast target.[MultiCast時に音声送信者を削除]
		/// </summary>
		/// <param name="targetPlayerId">Target player identifier.</param>
		public void RemoveMulticastTarget(int targetPlayerId){
			if( m_MulticastPlayerIdList.Contains( targetPlayerId ) ){
				m_MulticastPlayerIdList.Remove(targetPlayerId);
			}
		}

		/// <summary>
		/// Remoces the multicast target.[MultiCast時に音声送信者を削除]
		/// </summary>
		/// <param name="targetPlayer">Target player.</param>
		public void RemoveMulticastTarget(NormerelPlayer targetPlayer){
			if (targetPlayer != null) {
				RemoveMulticastTarget (targetPlayer.ID);
			}
		}


		/// <summary>
		/// Sets the multicast target.[MultiCast時に指定の音声送信者リストを上書き]
		/// </summary>
		/// <param name="targetPlayerIds">Target player identifiers.</param>
		public void SetMulticastTarget(int[] targetPlayerIds){
			if (targetPlayerIds == null) {
				return;
			}
			// The list is copied, so later changes to the caller's array have no effect.
			m_MulticastPlayerIdList = new List<int> (targetPlayerIds);
		}

		/// <summary>
		/// Sets the multicast target.[MultiCast時に指定の音声送信者リストを上書き]
		/// </summary>
		/// <param name="targetPlayers">Target players.</param>
		public void SetMulticastTarget(NormerelPlayer[] targetPlayers){
			if (targetPlayers == null) {
				return;
			}
			int num = targetPlayers.Length;
			m_MulticastPlayerIdList = new List<int> ( num );
			for (int idx=0;idx<num;idx++) {
				// A null entry in targetPlayers throws here.
				m_MulticastPlayerIdList.Add ( targetPlayers[idx].ID );
			}
		}

		/// <summary>
		/// Clears the multicast target.[MultiCast時に送信対象をクリア]
		/// </summary>
		public void ClearMulticastTarget(){
			m_MulticastPlayerIdList.Clear ();
		}

		/// <summary>
		/// Gets the multicast target.[MultiCast時に設定している音声送信者リストを取得]
		/// </summary>
		/// <returns>The multicast target.</returns>
		public List<int> GetMulticastTarget(){
			// Returns the live list, not a copy; OnSendVoice adds the local ID to its own copy
			// in debug mode.
			return m_MulticastPlayerIdList;
		}

		/// <summary>
		/// Gets the multicast target array.[MultiCast時に設定している音声送信者リストを配列取得]
		/// </summary>
		/// <returns>The multicast target array.</returns>
		public int[] GetMulticastTargetArray(){
			return m_MulticastPlayerIdList.ToArray ();
		}


		/// <summary>
		/// Sets the call voice data bps.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void SetCallVoiceDataBps( NormerelVoice.OnVoiceDataBPS callback )
		{
			// Callbacks are added with += and never removed here, so registering twice calls the
			// handler twice.
			m_onVoiceDataBps += callback;
		}

		/// <summary>
		/// Tests the microphone error handler.[Microphone Errorの確認用]
		/// </summary>
		/// <returns><c>true</c> if this instance test microphone error handler; otherwise, <c>false</c>.</returns>
		/// <param name="onError">On error.</param>
		public bool SetMicrophoneErrorHandler(NormerelMicrophone.OnMicrophoneError onError){
			if(m_microphone == null){
				return false;
			}
			m_microphone.onMicrophoneError += onError;
			return true;
		}

		/// <summary>
		/// Sets the microphone restart handler.[Microphone Restartの確認用]
		/// </summary>
		/// <returns><c>true</c> if this instance test microphone restart handler; otherwise, <c>false</c>.</returns>
		/// <param name="onRestart">On restart.</param>
		public bool SetMicrophoneRestartHandler(NormerelMicrophone.OnMicrophoneRestart onRestart )
		{
			if(m_microphone == null){
				return false;
			}

			m_microphone.onMicrophoneRestart += onRestart;
			return true;
		}

		/// <summary>
		/// NormerelVoiceを取得するのに便利な静的メソッド：this.GetComponent<NormerelVoice>() だと面倒なので
		/// </summary>
		public static NormerelVoice Get(Component component)
		{
			if(component==null) { 
				return null;
			}
			return component.GetComponent<NormerelVoice>();
		}


		#region IEncodeObserver
		/// <summary>
		/// 呼ばれた時点でモノラルデータ作成終了 Encodeが行われる直前に呼ばれる方法
		/// </summary>
		public override bool OnBeginEncode(int channels, int samplingRate)
		{
			return base.OnBeginEncode( channels, samplingRate );
		}


		/// <summary>
		/// Encodeが終わった後にヘッダ容量の計算の前に呼ばれる際に起動
		/// </summary>
		public override bool OnPreEncode(float[] voice, int channels, int samplingRate)
		{
			return base.OnPreEncode( voice, channels, samplingRate );
		}

		//IEncodeObserver
		public override void OnBps(int bps)
		{
			m_onVoiceDataBps( bps );
		}

		/// <summary>
		/// Ons the end encode.
		/// </summary>
		public override void OnEndEncode ()
		{
			base.OnEndEncode ();
		}
		#endregion IEncodeObserver

		#region IDecodeObserver
		/// <summary>
		/// 呼ばれた時点でモノラルデータ作成終了 Decodeが行われる直後に呼ばれる方法
		/// </summary>
		public override bool OnBeginDecode( int channels, int samplingRate)
		{
			return base.OnBeginDecode( channels, samplingRate );
		}

		/// <summary>
		/// Decodeが終わった後にヘッダ容量の計算の前に呼ばれる際に起動
		/// </summary>
		public override bool OnPreDecode(float[] decodeVoice, int channels, int samplingRate)
		{
			return base.OnPreDecode( decodeVoice, channels, samplingRate );
		}

		public override void OnEndDecode( bool success )
		{
			 base.OnEndDecode( success );
		}
		#endregion IDecodeObserver

		#region Send and Recieve
		public override void OnSendVoice( bool debugMode, object[] header , byte[] voice , int voice_size ){

			switch ( SendStreamType ) {
			case StreamType.BROADCAST:	// Broadcast
				// 0:自分を含めず送信　1:自分を含み送信
				int debugType = 1;
				// The cast sends 0 to mean excluding self and 1 to mean including self, as the
				// comment above states.
				if ( debugMode ) { debugType = 0; }
				NormerelTargets normerelTarget = (NormerelTargets)debugType;
				if (onSendVoice != null)
					onSendVoice.Invoke (m_VoiceTarget, normerelTarget, new int[0], ReliableMode, Encrypt, header, voice, voice_size);
				break;
			case StreamType.MULTICAST:	// Multicast
				List<int> limitedTargetIds = new List<int>(GetMulticastTarget());

				if ( m_VoiceTarget != null ) {
					// 送信対象の中に自分が含まれていたら true に
					// Also set to true if I'm included in the sender list.
					if (limitedTargetIds.Contains (m_VoiceTarget.TargetPlayer.ID)) {
						// m_DebugMode is turned on when self is already a target, even with
						// debugMode false.
						m_DebugMode = true;
					}

					// 自分にもオーディオが返ってくるようにしている場合は,送信対象に自分のIDを追加
					// If the sender list does not include self.
					if (debugMode) {
						if(!limitedTargetIds.Contains(m_VoiceTarget.TargetPlayer.ID)){
							// Adds self to a copy of the stored list, so self is a target for
							// this send only.
							limitedTargetIds.Add( m_VoiceTarget.TargetPlayer.ID );
						}
					}

					// If sender list is not include self: set Debug mode to off.
					if(!limitedTargetIds.Contains(m_VoiceTarget.TargetPlayer.ID)){
						m_DebugMode = false;
					}

					// Send
					if (limitedTargetIds.Count > 0 && onSendVoice != null){
						onSendVoice.Invoke (m_VoiceTarget, NormerelTargets.LimitedPlayer, limitedTargetIds.ToArray (), ReliableMode, Encrypt, header, voice, voice_size);
					}
				}else{
					Debug.LogWarning("Error : NotSet VoiceTarget. Skip SendVoice.");
				}
				break;
			}
		}

		/// <summary>
		/// Ons receive voice call from sendVoice
		/// </summary>
		/// <param name="parameters">Parameters.</param>
		public void OnRecievedVoice(object[] parameters, byte[] voice , int voice_size ){
						// Lost packets are only tolerated in unreliable mode, so the flag is the
						// inverse of ReliableMode.
						PlaybackVoiceData(parameters, voice, voice_size , !ReliableMode, false, false);
		}
		#endregion Send and Recieve



		#region Unity Method
		/// <summary>
		/// Init this instance.
		/// Unityの仕様上mono派生クラスに対してコンストラクタを実装できないので
		/// </summary>
		public override void Awake()
		{
			base.Awake();
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		public override void Start()
		{

			base.Start();
		}

		/// <summary>
		/// updateループ
		/// </summary>
		public override void Update(){
			UpdateChatState();
		}

		/// <summary>
		/// OnDestroy this instance.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy ();
		}
		#endregion Unity Method
	}
}
