/*
 * Shares a PDF page between players. The host side stores the bank, page, scale, image position
 * and pointer in one parameter object. It then sends them either to each id in a private member
 * list or by broadcast, and also pushes the page to every PDF display gimmick with the matching
 * name. The guest side receives the same values and opens, recreates or redraws the share popup.
 * The host UUID (empty when nobody hosts), the shared flag, the private flag and the member list
 * are read across all methods. Initilize, run from Awake, must come before any other call because
 * it creates the parameter object and finds the controller and popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Paroxe.PdfRenderer;
using Delta.VtClient;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using Delta.VtClient.Gimmick;
using Delta.Ui.ContentsShare;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Network.RealTime;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Network.Container;


namespace Delta.Ui.GameMenu
{
	public class ShareContentsManager : SingletonMonoBehaviour<ShareContentsManager>
	{
		// 共有PDFパラメータ格納クラス
		public class SharePDFParam
		{
			/// <summary>
			/// These fields hold the last values sent or received, so resends, the join handler and
			/// popup rebuilds all reuse the same bank, page, scale, image position and pointer.
			/// </summary>
			public int bankIdx;
			public int pageIdx;
			public float scale;
			public Vector3 imagePos;
			public Vector2 pointerPos;
		}

		// 画像位置初期値、スケール
		public Vector2 SHARECONTENTS_POINTER_DEFAULT_POSITION { get { return SHARECONTENTS_POINTER_DEFAULT_POSITION_; } }
		/// <summary>
		/// The properties are instance members, but the values behind them are static and shared by
		/// every instance.
		/// </summary>
		private static readonly Vector2 SHARECONTENTS_POINTER_DEFAULT_POSITION_ = new Vector2( -32f, -32f );
		public Vector3 SHARECONTENTS_SCREEN_DEFAULT_POSITION { get { return SHARECONTENTS_SCREEN_DEFAULT_POSITION_; } }
		private static readonly Vector3 SHARECONTENTS_SCREEN_DEFAULT_POSITION_ = new Vector3( 0,0,0 );
		public float SHARECONTENTS_SCREEN_DEFAULT_SCALE { get { return SHARECONTENTS_SCREEN_DEFAULT_SCALE_; } }
		private static readonly float SHARECONTENTS_SCREEN_DEFAULT_SCALE_ = 1.0f;

		// prefabへのパス
		private static readonly string SHARECONTENTS_MANAGER_PREFAB_PATH = "Prefab/Menu/_Main/ShareContentsManager";

		// 状態
		private bool isShared_;
		/// <summary>
		/// Write-only. The callback stored here runs when this client overrides another host, on
		/// stopping, on a received stop, on a host switch and when a player who is not the host
		/// leaves.
		/// </summary>
		public System.Action SetOverridePDFCallback { set { overridePDFCallback_ = value; } }
		public Popup_ShareContents popupShareContents { get { return popupShareContents_; } }
		public PDFController pdfController { get { return pdfController_; } }
		public bool isShared { get { return isShared_; } }
		public bool isPrivate { get { return isPrivate_; } }
		/// <summary>
		/// An empty string means no host. The methods compare it with this client's character UUID
		/// to tell host from guest.
		/// </summary>
		public string hostUuid { get { return hostUuid_; } }
		public string pdfDispGimmoickName { set { pdfDispGimmoickName_ = value; } }

		// ホストのUUID
		private string hostUuid_ = "";
		// PDFDisplayのギミック名　（一旦URLからだけ共有するために保存）
		private string pdfDispGimmoickName_ = "";
		// 人数管理用
		List<int> shareUserList_ = new List<int>();	// 共有しているユーザのリスト
		/// <summary>
		/// When true, messages go to each id in shareUserList_ only. When false, they are broadcast
		/// and also sent to the matching PDF displays.
		/// </summary>
		private bool isPrivate_;

		// 共有資料状態管理用
		private PDFController pdfController_;
		private Popup_ShareContents popupShareContents_;
		private ShareContentStopInfo shareStopInfo_;		// 資料共有終了ポップアップ
		private ShareContentRestart shareRestartInfo_;	// 資料共有中ポップアップ
		private GameObject shareContentsObj_;

		private System.Action overridePDFCallback_ = null;
		// 現在送信してる内容取得用データ
		SharePDFParam sharePdfParam_;
		/// <summary>
		/// This is the OK popup opened on a host switch. It is closed and cleared when a stop is
		/// received while a share popup is open.
		/// </summary>
		PopupCommonOk popupShareUpdate_ = null;

		// 初期化
		public void Awake()
		{
			// Awake only delegates, so calling Initilize later resets all sharing state and finds
			// the popups again.
			Initilize();
		}

		// 初期化
		public void Initilize()
		{
			sharePdfParam_ = new SharePDFParam();
			isShared_ = false;
			isPrivate_ = false;
			hostUuid_ = "";
			pdfDispGimmoickName_ = "";
			shareUserList_ = new List<int>();		// リスト初期化
			pdfController_ = null;
			popupShareContents_ = null;
			shareStopInfo_ = null;
			shareRestartInfo_ = null;
			shareContentsObj_ = null;
			overridePDFCallback_ = null;

			// The component is added only when absent, so running Initilize again does not stack a
			// second PDFController.
			if( gameObject.GetComponent<PDFController>() == null )
			{	// PDFコントローラを付与しておく
				gameObject.AddComponent<PDFController>();
			}

			// MainMenu.Instance must already have a FullFrame child holding both info popups;
			// otherwise the Find chains below throw NullReferenceException.
			pdfController_ = gameObject.GetComponent<PDFController>();

			// メインメニューからPopupの親を取得
			Transform parent = MainMenu.Instance.transform.Find("FullFrame");

			// 資料共有終了Popupを取得しておく
			shareStopInfo_ = parent.transform.Find("ShareContentStopInfo").GetComponent<ShareContentStopInfo>();		// 非アクティブでも取得できる
			shareStopInfo_.Initialize();

			// 資料共有中Popupを取得しておく
			shareRestartInfo_ = parent.transform.Find("ShareContentRestartInfo").GetComponent<ShareContentRestart>();	// 非アクティブでも取得できる
			shareRestartInfo_.Initialize();
		}

		// 資料共有Popup作成
		public void CreateSharePDFContents( int bankIdx, int curPage, float scaleValue, Vector3 imgPos, Vector2 pointerPos, Popup_ShareContents.UI_STATE state, Action closeAction = null )
		{
			// An existing popup makes this return without applying the passed values. Callers that
			// need a redraw use SetPDFImage on the open popup instead.
			if( popupShareContents_ )
			{	// 二重起動しない
				return;
			}

			// While a download runs, nothing is created and no retry is scheduled.
			if( pdfController_.isDownload )
			{	// 　ダウンロード中は　作らない
				return;
			}


			// A null document defers the popup. The coroutine waits for the download and then
			// opens it with PdfData.document, so popupShareContents_ stays null until that
			// happens.
			var pdf = pdfController_.MakePdfDocument( bankIdx );
			if( pdf == null )
			{	// Nullだったら　バンクがダウンロード中だから　復活

				StartCoroutine(pdfController_.WaitDownloadEnd( () =>
				{
					popupShareContents_ = PopupManager.Instance.OpenPopup( "Prefab/ShareContent/ShareContentsPopup" ) as Popup_ShareContents;
					popupShareContents_.Initialize( pdfController_.PdfData.document, bankIdx, curPage, scaleValue, imgPos, pointerPos, state, closeAction );
				} ));

				return;
			}

			popupShareContents_ = PopupManager.Instance.OpenPopup( "Prefab/ShareContent/ShareContentsPopup" ) as Popup_ShareContents;
			popupShareContents_.Initialize( pdf, bankIdx, curPage, scaleValue, imgPos, pointerPos, state, closeAction );
		}


		// 資料共有 開始
		public void SendStartPDFContent( Action callback, int bankId, int pageId, float scaleValue, Vector3 imgPos, Vector2 pointerPos, bool isPrivate )
		{
			// パラメータ保存
			sharePdfParam_.bankIdx = bankId;
			// The values are saved before the confirm popup appears, so its OK action sends
			// whatever is stored at the moment OK is pressed.
			sharePdfParam_.pageIdx = pageId;
			sharePdfParam_.scale = scaleValue;
			sharePdfParam_.imagePos = imgPos;
			sharePdfParam_.pointerPos = pointerPos;



			// 自分はUUID
			string myuuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

			// 現在共有しているのがいたら　確認モードでダウンロードさせて　その後にターゲットのBank
			if( hostUuid_ != "" && hostUuid_ != myuuid)
			{	// 他の人が共有中の場合
				(PopupManager.Instance.OpenPopup( "Prefab/Menu/_Main/PopupCommon_2Button", true ) as Common2ButtonPopup).Initialize(
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecontentsmanager_1_1"),
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecontentsmanager_1_2"),
					new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecontentsmanager_1_3"), 		// 実行する
						() =>
						{	
							// PDFを取得してると　やめさせる
							if( overridePDFCallback_ != null )
							{
								// This runs only after confirming over another host: the override
								// callback fires and the restart popup closes before this client
								// takes the host role.
								overridePDFCallback_();
							}

							// 再開Popupを閉じる
							shareRestartInfo_.Close();

							// Cancel never reaches here, so hostUuid_, isPrivate_ and isShared_
							// stay unchanged and callback is not called.
							hostUuid_ = myuuid;
							isPrivate_ = isPrivate;

							// プライベートなら
							if( isPrivate_ )
							{
								// 共有メンバーに対して呼び出し
								foreach( int otherUserid in shareUserList_ )
								{
									// One RPC goes to each character id. With an empty list
									// nothing is sent, but isShared_ still becomes true below.
									NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents( hostUuid_, otherUserid, sharePdfParam_.bankIdx, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos, sharePdfParam_.pointerPos );
								}
							}
							else
							{	// ブロードキャスト
								// =================================================
								// ブロードキャスト
								// =================================================
								// PDFDisplayの数分　ループして　バンクを送信していく
								//  ⇒　以下は　一旦URLからのみ配信するきとで
								IW_BridgeGimmick gimmick = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick;
								// Only displays whose GimmickName equals pdfDispGimmoickName_ get
								// the page. With no match, only the broadcast RPC below goes out.
								foreach( IW_PDFDisplay pdfdisplay in gimmick.pdfDisplayList )
								{	// ギミック名が一致したら
									// BankIndexToLocalIndex turns the global bank index into that
									// display's own index before SendPDFDisplay.
									if( pdfdisplay.GimmickName == pdfDispGimmoickName_ )
									{
										// ローカルインデックスに合わせる
										int localIndex = pdfdisplay.BankIndexToLocalIndex( sharePdfParam_.bankIdx );
										// 送信
										gimmick.SendPDFDisplay( pdfdisplay.gameObject, true, localIndex, sharePdfParam_.pageIdx, IW_BridgeGimmick.ViewerType.None, true );
									}	
								}

								// 自分以外にブロードキャストでメッセージを送信		(Action:ここから共有をスタートする)
								NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContentsByBroadCast( hostUuid_, sharePdfParam_.bankIdx, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos, sharePdfParam_.pointerPos );
							}

							// 共有開始
							isShared_ = true;

							// コールバック呼び出し
							if( callback != null )
							{
								// The callback runs after isShared_ is set, so it already sees the
								// share as started.
								callback();
							}
						} ),
					new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel") )
				); 

			}		
			else
			{
				// With no host, or this client already hosting, sharing starts at once without a
				// confirm popup and follows the same sending steps.
				hostUuid_ = myuuid;
				isPrivate_ = isPrivate;

				// プライベートなら
				if( isPrivate_ )
				{
					// 共有メンバーに対して呼び出し
					foreach( int otherUserid in shareUserList_ )
					{
						NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents( hostUuid_, otherUserid, sharePdfParam_.bankIdx, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos, sharePdfParam_.pointerPos );
					}
				}
				else
				{	// ブロードキャスト
					// =================================================
					// ブロードキャスト
					// =================================================
					// PDFDisplayの数分　ループして　バンクを送信していく
					IW_BridgeGimmick gimmick = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick;
					foreach( IW_PDFDisplay pdfdisplay in gimmick.pdfDisplayList )
					{	// ギミック名が一致したら
						if( pdfdisplay.GimmickName == pdfDispGimmoickName_ )
						{
							// ローカルインデックスに合わせる
							int localIndex = pdfdisplay.BankIndexToLocalIndex( sharePdfParam_.bankIdx );
							// 送信
							gimmick.SendPDFDisplay( pdfdisplay.gameObject, true, localIndex, sharePdfParam_.pageIdx, IW_BridgeGimmick.ViewerType.None, true );
						}	
					}
					//=============================


					// 自分以外にブロードキャストでメッセージを送信		(Action:ここから共有をスタートする)
					NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContentsByBroadCast( hostUuid_, sharePdfParam_.bankIdx, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos, sharePdfParam_.pointerPos );
				}

				// 共有開始
				isShared_ = true;

				// コールバック呼び出し
				if( callback != null )
				{
					callback();
				}
			}		
		}

		// 共有の設定を送信			(ポインタ移動、スクロール、バンク、ページ)
		public void SendParamPDFContent( int bankId, int pageId, float scaleValue, Vector3 imgPos, Vector2 pointerPos, bool isPrivate )
		{
			// パラメータ保存
			sharePdfParam_.bankIdx = bankId;
			// The values are saved even when nothing is sent, so a later player join resends the
			// newest page.
			sharePdfParam_.pageIdx = pageId;
			sharePdfParam_.scale = scaleValue;
			sharePdfParam_.imagePos = imgPos;
			sharePdfParam_.pointerPos = pointerPos;
			// isPrivate_ is overwritten unconditionally and decides recipients for this and later
			// sends.
			isPrivate_ = isPrivate;


			// Sending happens only while shared and while the restart popup is hidden. hostUuid_
			// is used as stored.
			if( isShared && ( ! shareRestartInfo_.isView_ ))
			{	
				// プライベートなら
				if( isPrivate_ )
				{
					// 共有メンバーに対して呼び出し
					foreach( int otherUserid in shareUserList_ )
					{
						// Updates reuse the start RPCs; no separate update message exists here.
						NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents( hostUuid_, otherUserid, sharePdfParam_.bankIdx, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos, sharePdfParam_.pointerPos );
					}
				}
				else
				{	// ブロードキャスト

					// =================================================
					// ブロードキャスト
					//  ⇒　以下は　一旦URLからのみ配信するきとで
					IW_BridgeGimmick gimmick = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick;
					foreach( IW_PDFDisplay pdfdisplay in gimmick.pdfDisplayList )
					{	// ギミック名が一致したら
						if( pdfdisplay.GimmickName == pdfDispGimmoickName_ )
						{
							// ローカルインデックスに合わせる
							int localIndex = pdfdisplay.BankIndexToLocalIndex( sharePdfParam_.bankIdx );
							// 送信
							gimmick.SendPDFDisplay( pdfdisplay.gameObject, true, localIndex, sharePdfParam_.pageIdx, IW_BridgeGimmick.ViewerType.None, true );
						}	
					}

					// 自分以外にブロードキャストでメッセージを送信		(Action:ここから共有をスタートする)
					NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContentsByBroadCast( hostUuid_, sharePdfParam_.bankIdx, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos, sharePdfParam_.pointerPos );					
				}
			}
		}

		// 資料共有をやめる
		public void StopSharePDFContent( bool isPrivate )
		{
			// プライベート設定
			isPrivate_ = isPrivate;

			// 閉じる
			if( isShared_ )
			{
				// プライベートなら
				if( isPrivate_ )
				{	// 共有メンバーに対して呼び出し
					// Recipients follow the isPrivate argument, not how the share began. When not
					// shared, only isPrivate_ changes.
					foreach( int otherUserid in shareUserList_ )
					{
						NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StopSharePDFContents( hostUuid_, otherUserid );
					}
				}
				else
				{
					// 自分以外にブロードキャストでメッセージを送信		(ここから共有の停止)
					NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StopSharePDFContentsByBroadcast( hostUuid_ );
				}


				// PDFを取得してると　やめさせる
				if( overridePDFCallback_ != null )
				{
					overridePDFCallback_();
				}

				// hostUuid_ is cleared only after the stop RPCs above, which carry it.
				hostUuid_ = "";		// 共有ホストを終了

				// 共有しているかどうか
				isShared_ = false;

				// プライベート
				isPrivate_ = false;

				// Popupクリア
				popupShareContents_ = null;		// クリック中はClickEvent内で破棄されてるので
			}	
		}

		/// <summary>
		/// This is the guest handler. It saves the values, marks the share active and picks a path:
		/// host switch, joining mid-share, or opening the guest popup.
		/// </summary>
		public void ReceiveStartSharePDFContent( string hostuuid, int bankId, int pageId, float scaleValue, Vector3 imgPos, Vector2 pointerPos, bool isOnTheWayJoin = false )
		{
			// パラメータ保存
			sharePdfParam_.bankIdx = bankId;
			sharePdfParam_.pageIdx = pageId;
			sharePdfParam_.scale = scaleValue;
			sharePdfParam_.imagePos = imgPos;
			sharePdfParam_.pointerPos = pointerPos;


			// HOST情報を保存	まずUUIDだけ
			// isSharedをTrue 共有開始
			isShared_ = true;

			// Example: if hostUuid_ is "A" and "C" arrives, this takes the switch path. If
			// hostUuid_ is empty, as for a first share, the else path runs.
			if( hostuuid != "" && hostUuid_ != "" &&  hostUuid_ != hostuuid)
			{	// (シチュエーション) AさんがB1を表示してるときにCさんも表示して、AさんがB1を閉じて(C表示のまま) CさんがDを表示する。Bさんに資料を表示するとCさんのを表示してしまうので、OpenPoup状態になるのを変更しています。
				// 現テキスト（資料共有）使いまわし文言　です
				// 		「指定できるURLは1つだけです。」	　⇒　資料提供開始者が変わりましたので、資料共有を切り替えました。Aさんから資料共有を受けられます。
				//OKのみ
				hostUuid_ = hostuuid;
				// The refresh waits for OK, and sharePdfParam_ is read at that point. Updates
				// received meanwhile are therefore what gets shown.
				popupShareUpdate_ = PopupManager.Instance.OpenPopup( "Prefab/Menu/_Main/PopupCommon_ok", true ) as PopupCommonOk;
				popupShareUpdate_.Initialize(
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecontentsmanager_1_1"),
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_sharecontentsmanager_1_4"),
					()=> 
					{
						// PDFを取得してると　やめさせる
						if( overridePDFCallback_ != null )
						{
							overridePDFCallback_();
						}

						// 再開Popupを閉じる
						shareRestartInfo_.Close();


						// An open popup gets its pointer, guest UI state and page redrawn; a
						// closed one is rebuilt through CreateSharePDFContents.
						if( popupShareContents_ && isShared_)
						{
							popupShareContents_.SetPointerPos( sharePdfParam_.pointerPos );

							// 表示　状態更新
							popupShareContents_.SetupUI( Popup_ShareContents.UI_STATE.UI_STATE_GUEST_SHARING );

							// This uses the same null-document deferral as CreateSharePDFContents,
							// redrawing once the download ends.
							var pdf = pdfController_.MakePdfDocument( sharePdfParam_.bankIdx );
							if( pdf == null )
							{	// Nullだったら　バンクがダウンロード中だから　復活
								StartCoroutine(pdfController_.WaitDownloadEnd( () =>
								{	
									// PDF画像更新
									pdfController_.SetPDFImage( pdfController_.PdfData.document, popupShareContents_.screen_, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos );
								} ));

							}
							else
							{
								// PDF画像更新
								pdfController_.SetPDFImage( pdf, popupShareContents_.screen_, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos );
							}
						}	
						// 閉じているときは
						// isSharedで検索している前提処理
						else if( ! popupShareContents_ && isShared_ )
						{
							// 再生成
							CreateSharePDFContents( sharePdfParam_.bankIdx, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos, sharePdfParam_.pointerPos, 
							Popup_ShareContents.UI_STATE.UI_STATE_GUEST_SHARING, () => {
								// The guest popup's close action unloads the PDF resources.
								pdfController_.UnloadPdfResources();
							} );		// ゲスト用
						}
					} );
			}
			else
			{
				// When joining mid-share, no share popup opens. ShareRestartView clears the popup
				// reference and shows the restart popup instead.
				if( isOnTheWayJoin )
				{	// よそから来た場合
					// URLが書き変わってるのでHOSTを可変にする
					hostUuid_ = hostuuid;
					ShareRestartView();
				}
				else
				{	// ゲスト側でPDFを開いて 共有を受け入れる
					// If the restart popup is visible, only the host UUID changes and nothing is
					// drawn.
					hostUuid_ = hostuuid;

					// ******************************
					// まず　Popupを作る
					// ******************************
						// 現在表示していなければ
					if( ! shareRestartInfo_.isView_ )	
					{
						// 再生成
						// ******************************************************************************
						// ★★★　ちょっとハック　状態がゲスト共有に移ってから　閉じないと中で空参照するので
						//  以下、　引数　pdfController_.UnloadPdfResources()を渡しておくと　コールバックで処理される場所あり
						// ******************************************************************************
						CreateSharePDFContents( sharePdfParam_.bankIdx, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos, sharePdfParam_.pointerPos, Popup_ShareContents.UI_STATE.UI_STATE_GUEST_SHARING, () => {
							pdfController_.UnloadPdfResources();;
						} );		// ゲスト用

						// ******************************
						// その後　PDF更新
						// ******************************
						// ポッップアップをみてる状況の場合
						if( popupShareContents_ && isShared_)
						{
							// If the popup already existed, Create returned early and this block
							// redraws it with the new values. If creation was deferred for a
							// download, the reference is still null and this block is skipped.
							popupShareContents_.SetPointerPos( sharePdfParam_.pointerPos );

							var pdf = pdfController_.MakePdfDocument( sharePdfParam_.bankIdx );
							if( pdf == null )
							{	// Nullだったら　バンクがダウンロード中だから　復活
								StartCoroutine(pdfController_.WaitDownloadEnd( () =>
								{	
									// PDF画像更新
									pdfController_.SetPDFImage( pdfController_.PdfData.document, popupShareContents_.screen_, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos );
								} ));

							}
							else
							{
								// PDF画像更新
								pdfController_.SetPDFImage( pdf, popupShareContents_.screen_, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos );
							}

						}	// 見てない状態は更新しない
					}
				}

			}
		}

		/// <summary>
		/// Handles a stop: closes the restart and share popups, notifies guests, fires the override
		/// callback and clears host and shared state. isPrivate_ is left as is.
		/// </summary>
		public void ReceiveStopSharePDFContent( string hostuuid )
		{
			// Popupを閉じる
			if( shareRestartInfo_ )
			{
				shareRestartInfo_.Close();
			}

			if( popupShareContents_ )
			{
				// 共有されている PDFPopupを閉じる処理
				popupShareContents_.Close( () => {
					// The update popup closes only after the share popup finishes closing, and
					// each reference is cleared in its own close callback.
					if( popupShareUpdate_ )
					{
						popupShareUpdate_.Close(() => {
							popupShareUpdate_ = null;
						});
					}
					popupShareContents_ = null;
				} );
			}


			// Only when the stopping host is another player does the stop notice appear; the host
			// itself gets none.
			if( SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid != hostuuid )
			{
				// 終了Popup
				shareStopInfo_.Open(ShareContent.ShareContentManager.ContentType.Pdf);
			}

			// PDFを取得してると　やめさせる
			if( overridePDFCallback_ != null )
			{
				overridePDFCallback_();
			}

			hostUuid_ = "";		// 共有ホストを終了

			// 共有しているかどうか
			isShared_ = false;

		}


		// 終了　メニュー等から離脱時など
		public void Destroy()
		{
			// Popupを閉じて破棄
			if( shareRestartInfo_ )
			{
				// 共有再開のPOPを閉じる
				shareRestartInfo_.Close();
			}

			// このオブジェクトを破棄
			Destroy( gameObject );
		}


		/**@brief	共有資料 再開Popupを表示する	*/
		public void ShareRestartView()
		{
			// ここから　なかったら作る
			popupShareContents_ = null;

			// 再開Popupを開く
			shareRestartInfo_.Open();
		}

		/**@brief	共有資料 再開Popupが表示できるかどうか	*/
		public bool isShareRestartView()
		{
			// Only the private flag matters here, so a public share, or no share at all, returns
			// true.
			if( isPrivate_ )
			{	// プライベート共有は　再開できない
				return false;
			}

			return true;
		}

		// 通話関連
		public bool isPrivateVoiceChat()
		{
			// Every state other than Connected yields false; the Disconnected branch matches that
			// default.
			bool ret = false;
			if( SingletonMonoBehaviour<Delta.Ui.GameMenu.PrivateVoiceChatManager>.Instance.connectionState ==  ConnectionState.Connected )
			{	// つながってる
				ret = true;
			}
			else if( SingletonMonoBehaviour<Delta.Ui.GameMenu.PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Disconnected )
			{	// 切断されている⇒　一時切断も含まれるが　再開希望しない
				ret = false;
			}

			return ret;
		}
		
		/**
		 * @brief	サムネイルかどうかを調べる
		 */
		public bool IsThumbnailByPDFDisplay()
		{
			// If several displays share the name, the last one in the list decides. No match
			// returns false.
			bool ret = false;

			// PDFDisplay一覧から 対象のギミック名を探す
			foreach( IW_PDFDisplay pdfdisplay in SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfDisplayList )
			{
				if( pdfdisplay.GimmickName == pdfDispGimmoickName_ )
				{
					ret = pdfdisplay.IsThumbnail;
				}
			}

			return ret;
		}

		/// <summary>
		/// This coroutine registers a private member at once, then after waitTimer seconds (default
		/// 1) sends the current values to that one player. It sends only when isView is true, a
		/// share is active and this client is the host.
		/// </summary>
		public IEnumerator OnOtherPlayerJoin( string uuid, float waitTimer = 1, bool isPrivate=false, bool isView=false )
		{
			// ルームからユーザ情報を取得
			RoomUserinfo userInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo( uuid );
		    int otherUserid = userInfo.characterId;

			// プライベートの場合はリストを作っておく
			if( isPrivate )
			{
				if( ! shareUserList_.Contains( otherUserid ))
				{	// リストに入ってない場合は　登録
					shareUserList_.Add( otherUserid );
				}
			}

			// The id is added to shareUserList_ before the wait, so sends made during the wait
			// already include it.
			yield return new WaitForSeconds( waitTimer );


			// 資料を共有中の場合は　対象ユーザに送る
			string myuuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
			if( isView && isShared_ && hostUuid_ != "" && hostUuid_ == myuuid )
			{
				// This targets only the joining player, even for a public share, and passes an
				// extra true.
				NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents( hostUuid_, otherUserid, sharePdfParam_.bankIdx, sharePdfParam_.pageIdx, sharePdfParam_.scale, sharePdfParam_.imagePos, sharePdfParam_.pointerPos, true );

				// 資料共有開始はしているが　念のため
				isShared_ = true;
			}

			yield return null;
		}

		/// <summary>
		/// An unknown uuid ends the coroutine at once, leaving the list and sharing state
		/// untouched.
		/// </summary>
		public IEnumerator OnOtherPlayerLeave( string uuid, bool isPrivate=false )
		{
			// プレイヤーが居なくなった
			RoomUserinfo userInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo( uuid );
			if( userInfo == null )
			{
				yield break;
			}
		    int otherUserid = userInfo.characterId;

			// プライベートの場合はリストから外す
			if( isPrivate )
			{
				// Join never adds duplicates, so this single Remove clears the id fully.
				if( shareUserList_.Contains( otherUserid ))
				{	// リストに入ってる場合は　削除
					shareUserList_.Remove( otherUserid );
				}
			}

			// 共有していたら
			if( hostUuid_ == uuid )
			{
				if( isShared_ )
				{
					// プライベートチャット自体やめてる状態

					// ストップイベント 発行
					ReceiveStopSharePDFContent( hostUuid_ );
				}
			}
			else
			{
				// 共有ホストを再開する(HOSTじゃない場合)
				// ⇒　別ルームに移動しない場合　送った人が抜けた場合 共有先がなくなることなど 

				// 現在表示していれば
				if( shareRestartInfo_ && shareRestartInfo_.isView_ )	
				{
					// When someone other than the host leaves, the restart popup closes and the
					// override callback fires, but the shared state is kept.
					shareRestartInfo_.Close();	// 一旦破棄
				}

				// PDFを取得してると　やめさせる
				if( overridePDFCallback_ != null )
				{
					overridePDFCallback_();
				}
			}

			yield return null;
		}
	}
}
