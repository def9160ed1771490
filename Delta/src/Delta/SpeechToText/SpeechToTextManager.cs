/*
 * Tracks private voice chat membership and each member's translation mode, and shows received
 * translated speech as scrolling log entries. Each frame, Update polls the private voice chat
 * connection. While connected, it syncs members from the room engine and starts or stops the
 * speech client. On its first connected frame it builds the UI, and on disconnect it clears room,
 * codes and members. Translation modes and texts travel by RPC on the own avatar. They arrive
 * through the Receive methods, which drop anything not addressed to the current room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using Delta.Avatar;
using Delta.RozettaAPI;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;

namespace Delta.SpeechToText
{
	public class SpeechToTextManager : SingletonMonoBehaviour<SpeechToTextManager>
	{
		/// <summary>
		/// Own mode: OFF hides the log, and EnToJp or JpToEn picks which received text is shown.
		/// </summary>
		[Header("自分の翻訳機能利用状況")]
		[SerializeField] private TranslationType translationType;

		/// <summary>
		/// Set on the first connected frame of Update and cleared on disconnect; sends, receives
		/// and the one-time UI setup all depend on it.
		/// </summary>
		[Header("プライベートボイスチャット中かどうかのフラグ")]
		[SerializeField] private bool pvcConnectionFlag = false;

		[Header("プライベートボイスチャット中のルームID")]
		[SerializeField] private string appRoomId = "";

		[Header("現在参加中プライベートボイスチャットメンバーリスト")]
		[SerializeField] private List<PvcPlayerElement> pvcPlayerList = new List<PvcPlayerElement>();

		[Header("表示されたログのリスト格納用")]
		[SerializeField] private List<GameObject> speechToTextList = new List<GameObject>();

		[Header("自動翻訳用UI表示用Canvas格納用")]
		[SerializeField] private SpeechToTextCanvas speechToTextCanvas;

		[Header("翻訳モード切替ウィンドウ格納用")]
		[SerializeField] private SpeechToTextArea speechToTextArea;

		[Header("翻訳前の文字コード")]
		[SerializeField] private string oldLanguageCode = "";

		[Header("翻訳後の文字コード")]
		[SerializeField] private string updateLanguageCode = "";

		//コルーチン格納用
		private IEnumerator setScrollRect;

		public TranslationType getTranslationType
		{
			get { return translationType; }
		}

		public string getAppRoomId
		{
			get { return appRoomId; }
		}

		//初期化処理
		public void Initialize()
		{
			// Resets mode, flag, members and log, but leaves appRoomId, the language codes and the
			// UI objects as they are.
			translationType = TranslationType.OFF;
			pvcConnectionFlag = false;
			pvcPlayerList.Clear();
			for (int i = 0; i < speechToTextList.Count; i++)
			{
				// Destroyed Unity objects compare equal to null, so entries already gone are
				// skipped.
				if (speechToTextList[i] != null) { Destroy(speechToTextList[i]); }
			}
			speechToTextList.Clear();
		}

		void Update()
		{
			// All per-frame handling runs only for the Life project.
			if (AppConfig.projectId != AppConfig.ProjectId.Life) { return; }
			if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Connected)
			{
				// Members are resynced every connected frame, before the speech client decision
				// reads their translation modes.
				SetPvcPlayerListSync();
				//全体公開で自分の翻訳機能を利用しているプレイヤーが居るかFlagを取得し、
				//居る場合は翻訳API用のソケット接続を行う
				//居ない場合は、ソケット接続を切る
				if (GetNawTranslationFlag() == true)
				{
					string oldcode = oldLanguageCode;
					string updatecode = updateLanguageCode;

					// If either code is still empty, the client is stopped even though a member
					// wants translation.
					if (!string.IsNullOrEmpty(oldcode) && !string.IsNullOrEmpty(updatecode))
					{
						SingletonMonoBehaviour<RozettaProgramManager>.Instance.StartSpeechClient(RozettaProgramManager.FIELDIDS["全体"], oldcode, updatecode);
					}
					else
					{
						SingletonMonoBehaviour<RozettaProgramManager>.Instance.StopSpeechClient();
					}
				}
				else
				{
					SingletonMonoBehaviour<RozettaProgramManager>.Instance.StopSpeechClient();
				}

				// Runs once per connection, because the flag stays true until the disconnect
				// branch clears it.
				if (pvcConnectionFlag == false)
				{
					pvcConnectionFlag = true;
					//初期UI生成
					if (speechToTextCanvas == null) { speechToTextCanvas = Instantiate(Resources.Load("Prefab/SpeechToText/SpeechToTextCanvas") as GameObject, transform)?.GetComponent<SpeechToTextCanvas>(); }
					if (speechToTextArea == null && speechToTextCanvas != null) 
					{ 
						// The area is parented under the canvas's first child, so the canvas
						// prefab needs at least one child.
						speechToTextArea = Instantiate(Resources.Load("Prefab/SpeechToText/SpeechToTextArea") as GameObject, speechToTextCanvas.transform.GetChild(0).transform)?.GetComponent<SpeechToTextArea>();
						if (speechToTextArea != null)
						{
							speechToTextArea.OffButtonPush();
						}
					}
					if (speechToTextArea != null) { speechToTextArea.gameObject.SetActive(true); }
				}
			}
			else
			{
				//接続が無い状態だったら
				if (pvcConnectionFlag == true)
				{
					// Runs only on the first frame after losing the connection, because the flag
					// is then false until the next connection.
					pvcConnectionFlag = false;
					oldLanguageCode = "";
					updateLanguageCode = "";
					//プライベートボイスチャット接続なしで、翻訳後の文字列を流し込むのを防ぐため
					appRoomId = "";
					if (speechToTextArea != null) { speechToTextArea.OffButtonPush(); speechToTextArea.gameObject.SetActive(false); }
					if (pvcPlayerList.Count > 0) { pvcPlayerList.Clear(); }
					SingletonMonoBehaviour<RozettaProgramManager>.Instance.StopSpeechClient();
				}
				return;
			}
		}

		//プライベートチャットメンバーリスト取得処理
		public void SetPvcPlayerListSync()
		{
			if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState != ConnectionState.Connected) { return; }
			mmvv.MMVVEngine mMVEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(MMVVServiceManager.ConnectionType.PrivateWorld);
			if (mMVEngine != null)
			{
				appRoomId = mMVEngine.appRoomId;
				List<PvcPlayerElement> deletelist = new List<PvcPlayerElement>(); 
				//参加メンバーチェック
				if (pvcPlayerList.Count != mMVEngine.members.Count)
				{
					for (int i = 0; i < pvcPlayerList.Count; i++)
					{
						bool deleteflag = true;
						foreach (mmvv.RoomMember member in mMVEngine.members)
						{
							// A member whose user info cannot be found matches nothing, so an
							// entry kept only for that member gets removed.
							RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(member.appUserIntId);
							if (roomUserinfo != null && pvcPlayerList[i].userUUID == roomUserinfo.characterUuid)
							{
								deleteflag = false;
								break;
							}
						}

						if (deleteflag == true)
						{
							// Removals are collected and applied after the scan so that the list
							// is not shrunk while it is being indexed.
							deletelist.Add(pvcPlayerList[i]);
						}
					}

					//削除対象があればリストから削除
					for (int i = 0; i < deletelist.Count; i++)
					{
						pvcPlayerList.Remove(deletelist[i]);
					}

					//翻訳機能使用フラグを再配信
					SendTranslationType();
				}

				//リストに追加
				foreach (mmvv.RoomMember member in mMVEngine.members)
				{
					// Members without user info are not added; the others are added once, keyed by
					// character UUID.
					RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(member.appUserIntId);
					if (roomUserinfo != null)
					{
						bool addflag = false;
						for (int i = 0; i < pvcPlayerList.Count; i++)
						{
							if (pvcPlayerList[i].userUUID == roomUserinfo.characterUuid)
							{
								addflag = true;
								break;
							}
						}

						if (addflag == false)
						{
							// A new entry's translation mode is set only when a
							// ReceiveTranslationType for that UUID arrives.
							PvcPlayerElement pvcPlayerElement = new PvcPlayerElement();
							pvcPlayerElement.userUUID = roomUserinfo.characterUuid;
							pvcPlayerElement.userName = roomUserinfo.name;
							pvcPlayerList.Add(pvcPlayerElement);
						}
					}
				}
			}
		}

		//自分の翻訳機能使用状態切替処理
		public void SetTranslationType(TranslationType type)
		{
			translationType = type;

			if(speechToTextCanvas != null)
			{
				if (translationType == TranslationType.OFF)
				{
					// Every mode other than OFF shows the log.
					speechToTextCanvas.SetLogDisplay(false);
				}
				else
				{
					speechToTextCanvas.SetLogDisplay(true);
				}
			}

			//プライベートボイスチャットに接続中であれば
			if (pvcConnectionFlag == true)
			{
				// Outside a connection the mode is only stored locally.
				SendTranslationType();
			}
		}

		//自動翻訳文章をテキストUIに流し込む処理
		public void SetAutoTranslationLog(string text)
		{
			//チャットログ格納用テキストUIがなければログを見る必要ないので処理を終了
			if (speechToTextCanvas == null)
			{
				Debug.Log("SpeechToTextManager.cs SetAutoTranslationLog() : 自動翻訳用UI表示用Canvasオブジェクトが設定されてません。");
				return;
			}

			//オブジェクトが非アクティブの場合はログを見ないので処理を終了
			if (speechToTextCanvas.getTextContent.gameObject.activeInHierarchy == false)
			{
				// While the log content is inactive, nothing is instantiated or stored, so that
				// text is lost.
				return;
			}

			//翻訳表記発声の生成
			var element = Instantiate(Resources.Load("Prefab/SpeechToText/SpeechToTextElement") as GameObject, speechToTextCanvas.getTextContent);
			// Only direct children are searched by name; if none matches, the entry is still
			// added, with its text unset.
			Text ShowText = null;
			foreach (Transform trans in element.transform)
			{
				if (trans.name == "Text_LifeFrame")
				{
					ShowText = trans?.GetComponent<Text>();
					break;
				}
			}

			//翻訳文をテキストUIに反映
			if (ShowText != null)
			{
				ShowText.text = text;
			}

			//表示オブジェクトをリストに格納
			speechToTextList.Add(element);

			//Scrollバーを最下限にする
			if (setScrollRect != null) { StopCoroutine(setScrollRect); setScrollRect = null; }
			// Each new entry cancels any pending scroll and starts one that waits a single frame
			// before moving to the bottom.
			setScrollRect = SetScrollRectDown(1); //1フレームだけ待って格納
			if (setScrollRect != null) { StartCoroutine(setScrollRect); }

		}

		/// <summary>
		/// 翻訳前、翻訳後の文字コードを、格納する
		/// </summary>
		public void SetLanguageCode(string oldlanguagecode, string updatelanguagecode)
		{
			// Empty arguments keep the current code, so only the disconnect branch of Update
			// clears the codes.
			if (string.IsNullOrEmpty(oldlanguagecode) == false)
			{
				oldLanguageCode = oldlanguagecode;
			}

			if (string.IsNullOrEmpty(updatelanguagecode) == false)
			{
				updateLanguageCode = updatelanguagecode;
			}
		}

		//一番下までスクロールバーを移動させるとき用の処理
		private IEnumerator SetScrollRectDown(int waitframe)
		{
			// With waitframe 1, the canvas is checked once, one frame passes, and then the scroll
			// is set. A value of 0 or less scrolls at once without the null check.
			while (waitframe > 0)
			{
				//格納先がnullなら終了処理
				if (speechToTextCanvas == null || speechToTextCanvas.getScrollRect == null)
				{
					StopCoroutine(setScrollRect);
					setScrollRect = null;
					yield break;
				}
				waitframe--;
				yield return null;
			}
			// A normalized position of 0 is the bottom of the vertical range.
			speechToTextCanvas.getScrollRect.verticalNormalizedPosition = 0;
			StopCoroutine(setScrollRect);
			// Clearing the handle lets the next log entry tell that no scroll is pending.
			setScrollRect = null;
		}

		//翻訳機能を利用中のメンバーが居るかどうかの取得処理
		public bool GetNawTranslationFlag()
		{
			bool flag = false;
			// Always false while not connected.
			if (pvcConnectionFlag == true)
			{
				for (int i = 0; i < pvcPlayerList.Count; i++)
				{
					if (pvcPlayerList[i].userTranslationType != TranslationType.OFF)
					{
						flag = true;
						break;
					}
				}
			}
			return flag;
		}

		//自分の翻訳機能使用状態のデータ送信処理
		private void SendTranslationType()
		{
			// Any missing link in the chain sends an empty UUID.
			string uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_SpeechToTextTranslation(appRoomId, uuid, translationType);
		}

		//他ユーザーの翻訳機能使用状態のデータ受信処理
		public void ReceiveTranslationType(string receiveapproomid, string receiveuuid, TranslationType receivetype)
		{
			// Drops updates when not connected, when no room is known or when they come from
			// another room.
			if (pvcConnectionFlag == false || string.IsNullOrEmpty(appRoomId) || appRoomId != receiveapproomid)
			{
				return;
			}

			//参考メンバーリストを最新状態にする
			SetPvcPlayerListSync();

			// The sync above lets a sender who has just joined get an entry first; an unknown UUID
			// is ignored.
			for (int i = 0; i < pvcPlayerList.Count; i++)
			{
				if (pvcPlayerList[i].userUUID == receiveuuid)
				{
					pvcPlayerList[i].userTranslationType = receivetype;
					break;
				}
			}
		}

		//翻訳前と翻訳後の文章を共有する処理
		public void SendSpeechToText(string jptext, string entext)
		{
			// Nothing is sent unless both texts and a room ID are present during a connection.
			if (pvcConnectionFlag == false || string.IsNullOrEmpty(jptext) ||
				string.IsNullOrEmpty(entext) || string.IsNullOrEmpty(appRoomId))
			{
				return;
			}

			string uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			// Each missing value becomes an empty string, so the RPC still goes out.
			string name = SingletonMonoBehaviour<UserInfoManager>.Instance?.myProfileData?.accountName ?? "";
			SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_SpeechToText(appRoomId, uuid, name, jptext, entext);
		}

		/// <summary>
		/// 他ユーザーの翻訳前と翻訳後の文章を受け取る処理
		/// </summary>
		public void ReceveSpeechToText(string receiveapproomid, string receiveuuid, string receivename, string jptext, string entext)
		{
			if (pvcConnectionFlag == false || string.IsNullOrEmpty(appRoomId) || appRoomId != receiveapproomid) 
			{
				return; 
			}
			
			// EnToJp shows the Japanese text and JpToEn the English one, each as "name : text";
			// with OFF, nothing is shown.
			switch (translationType)
			{
				//各言語に翻訳して表示する
				case TranslationType.EnToJp:
					SetAutoTranslationLog(receivename + " : " + jptext);
					break;
				case TranslationType.JpToEn:
					SetAutoTranslationLog(receivename + " : " + entext);
					break;
			}
		}
	}
}
