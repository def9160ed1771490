/*
 * Switches "wildcard" local-notify actions on thumbnails between display modes (web view, browser,
 * PDF, web video, image, shared camera and Pike viewer), and also holds world-level accessors,
 * ambient lighting helpers, server-time access and object lookups. Each ChangeWildcardTo method
 * walks the thumbnail's trigger list and uses only the first trigger that has an
 * IW_GimmickTriggerCluster. It takes that cluster's first LocalNotify action and requires
 * IsWildCardNotify. It then removes the components of competing modes and finally retargets the
 * action. The methods share the registries webVideoPlayerList_, webVideoPlayerMenuInsList,
 * webVideoScreenInsList, pdfDisplayList_, shareCameraList_ and shareCameraPlayerMenuInsList. The
 * delete helpers find menus and screens by comparing their monitorName with the thumbnail's
 * GimmickName.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.RideOn;
using System;
using IwSdk.Component.Mark;
using Delta.Avatar;
using Delta.Device;
using Delta.Core.Utility;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using Delta.Network.Container;
using Delta.Ui.GameMenu;

namespace Delta.VtClient.Gimmick
{
	/// <summary>
	/// <para dev="">ワールド情報の管理クラス</para>
	/// </summary>
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		/// <summary>
		/// Holds the video player menus created by ChangeWildcardToADVPro. DeleteWebVideoPlayerComp
		/// removes entries from it by matching monitorName against the thumbnail's GimmickName, and
		/// when several entries match, the last one is removed.
		/// </summary>
		private List<WebVideoPlayerMenu> webVideoPlayerMenuInsList = new List<WebVideoPlayerMenu>();

		/// <summary>
		/// ローカルにある通知先のURLを開きます
		/// </summary>
		/// <param name="rBase">開始ギミック</param>
		/// <param name="rThis">アクション</param>
		private void LocalNotify_WildCard_OpenWebView(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
		{
			/// URLを再開します
			if (rThis.NotifyType == IW_LocalNotifyType.LocalNotifyTypePD_Pike)
			{
				// Pike notify types open the Pike viewer URL, and every other notify type opens
				// the plain web view URL.
				OpenByWebView(rThis.GetPikeViewerOpenURL(), true);
			}
			else
			{
				OpenByWebView(rThis.GetWebViewURL(), true);
			}
		}
		
		/// <summary>
		/// ローカルにある通知先のURLを開きます(ブラウザ)
		/// </summary>
		/// <param name="rBase">開始ギミック</param>
		/// <param name="rThis">アクション</param>
		private void LocalNotify_WildCard_OpenBrowser(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
		{
			/// URLを再開します
			DeltaUtility.OpenUrl(rThis.GetBrowserURL());
		}

		/// <summary>
		/// ローカルにある通知先のURLを開きます(pdf)
		/// </summary>
		/// <param name="rBase">開始ギミック</param>
		/// <param name="rThis">アクション</param>
		private void LocalNotify_WildCard_OpenPDF(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
		{
			IW_PDFDisplay pdf;
			// If the starting gimmick has no IW_PDFDisplay, the action does nothing.
			if (rBase.TryGetComponent<IW_PDFDisplay>(out pdf))
			{
				/// URLを再開します
				SetPDFFullScreenView(pdf);
			}
		}

		/// <summary>
		/// ローカルにある通知先を開きます(Image)
		/// </summary>
		/// <param name="rBase">開始ギミック</param>
		/// <param name="rThis">アクション</param>
		private void LocalNotify_WildCard_OpenImage(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
		{
			///画像URLを直接指示する場合には、ファイルをすべて取得して処理します
			var download = new ImageDownloadFinish();
			string url = rThis.GetImageURL();
			string fileNameWithExtention = null;
			uint actualSize;

			// Fills in the file name and size for the URL, so that the download below and any
			// reservation are keyed by the same file name.
			PDFOverrideURLtoFileName(url, out fileNameWithExtention, out actualSize);

			// When AddNewThumbnailDownloadURL returns false, no new download is registered, so the
			// finish handler is reserved under the file name and runs once that file is loaded.
			if (!AddNewThumbnailDownloadURL(url, fileNameWithExtention, actualSize, false, download))
			{
				/// ダウンロード処理が継続していた場合は画像読み込み後付加を追加する
				AddLoadReserve(fileNameWithExtention, download);
			}
		}

		/// <summary>
		/// ワイルドカードの実装
		/// </summary>
		///<param name="thumbnail">サムネイルを登録したアタッチ先</param>
		private void ChangeWildcardDefault(IW_Thumbnail thumbnail)
		{
			// Only the first trigger that carries a cluster is handled, because the loop breaks
			// after it whether or not an action was found.
			foreach (GameObject findTrigger in thumbnail.GetTriggerList())
			{
				/// 付与されていたものを拾ってくる
				if (findTrigger.TryGetComponent<IW_GimmickTriggerCluster>(out var cluster))
				{
					/// 通知アクションを拾ってくる
					var findAction = cluster.FindActionFirst(IW_GimmickActionType.GimmickActionTypeLocalNotify);
					IW_GimmickAction_LocalNotify	act = findAction as IW_GimmickAction_LocalNotify;

					// Video, PDF and shared-camera components are removed only for a wildcard
					// action. The reset below, however, runs for any LocalNotify action, including
					// one that is not a wildcard.
					if (act != null && act.IsWildCardNotify())
					{
						/// WebVideo再生の削除
						DeleteWebVideoPlayerComp(thumbnail);

						/// PDF表示の削除
						DeletePDFDisplayComp(thumbnail);

						/// 共有カメラプレイヤーの削除
						DeleteShareCameraPlayerMenu(thumbnail);
					}

					if (act != null)
					{
						act.ChangeWildCardDefault();
					}
					break;
				}
			}
		}

		/// <summary>
		/// ワイルドカードの実装
		/// </summary>
		///<param name="thumbnail">サムネイルを登録したアタッチ先</param>
		///<param name="openURL">置き換えるURL</param>
		private void ChangeWildcardToWebView(IW_Thumbnail thumbnail, string openURL)
		{
			foreach (GameObject findTrigger in thumbnail.GetTriggerList())
			{
				/// 付与されていたものを拾ってくる
				if (findTrigger.TryGetComponent<IW_GimmickTriggerCluster>(out var cluster))
				{
					/// 通知アクションを拾ってくる
					var findAction = cluster.FindActionFirst(IW_GimmickActionType.GimmickActionTypeLocalNotify);
					IW_GimmickAction_LocalNotify act = findAction as IW_GimmickAction_LocalNotify;
					// A missing or non-wildcard action ends the whole search with nothing changed,
					// and unlike ChangeWildcardDefault the action is not reset here.
					if (!(act != null && act.IsWildCardNotify()))
					{
						break;
					}

					/// WebVideo再生の削除
					DeleteWebVideoPlayerComp(thumbnail);

					/// PDF表示の削除
					DeletePDFDisplayComp(thumbnail);

					/// 共有カメラプレイヤーの削除
					DeleteShareCameraPlayerMenu(thumbnail);

					// All three competing modes were torn down first, so the thumbnail keeps no
					// video, PDF or shared-camera component once it opens as a web view.
					act.ChangeWebView(openURL);
					break;
				}
			}
		}

		/// <summary>
		/// ワイルドカードの実装webViewで開くURLを、ブラウザで開くURLへ差し替える
		/// </summary>
		/// <param name="thumbnail">サムネイルを登録したアタッチ先</param>
		/// <param name="openURL">置き換えるURL</param>
		private void ChangeWildcardToBrowser(IW_Thumbnail thumbnail, string openURL)
		{
			foreach (GameObject findTrigger in thumbnail.GetTriggerList())
			{
				/// 付与されていたものを拾ってくる
				if (findTrigger.TryGetComponent<IW_GimmickTriggerCluster>(out var cluster))
				{
					/// 通知アクションを拾ってくる
					var findAction = cluster.FindActionFirst(IW_GimmickActionType.GimmickActionTypeLocalNotify);
					IW_GimmickAction_LocalNotify act = findAction as IW_GimmickAction_LocalNotify;
					if (!(act != null && act.IsWildCardNotify()))
					{
						break;
					}

					/// WebVideo再生の削除
					DeleteWebVideoPlayerComp(thumbnail);

					/// PDF表示の削除
					DeletePDFDisplayComp(thumbnail);

					/// 共有カメラプレイヤーの削除
					DeleteShareCameraPlayerMenu(thumbnail);

					// As with the web view case, all competing components are removed before the
					// action is pointed at the browser URL.
					act.ChangeBrowser(openURL);
					break;
				}
			}
		}

		/// <summary>
		/// ワイルドカードの実装PDFで開く
		/// </summary>
		///<param name="thumbnail">サムネイルを登録したアタッチ先</param>
		///<param name="pdfURL">開く対象のURL</param>
		///<param name="isSave">ローカル保存する場合はTrue</param>
		///<param name="isSync">ページの同期を行う場合はTrue</param>
		///<param name="isAvailableToAllUsers">すべてのユーザーが操作を行う場合はtrue</param>
		private void ChangeWildcardToPDF(IW_Thumbnail thumbnail, string pdfURL, bool isSave, bool isSync, bool isAvailableToAllUsers)
		{
			foreach (GameObject findTrigger in thumbnail.GetTriggerList())
			{
				/// 付与されていたものを拾ってくる
				if (findTrigger.TryGetComponent<IW_GimmickTriggerCluster>(out var cluster))
				{
					/// 通知アクションを拾ってくる
					var findAction = cluster.FindActionFirst(IW_GimmickActionType.GimmickActionTypeLocalNotify);
					IW_GimmickAction_LocalNotify act = findAction as IW_GimmickAction_LocalNotify;
					if (!(act != null && act.IsWildCardNotify()))
					{
						break;
					}

					// The URL is appended to the PDF list before the component is fetched, and the
					// returned index is the only thing that links the component to this document.
					int pdfIndex = AppendPDFList(pdfURL, isSave);
					/// PDFコンポーネントを取得する
					/// (コンポーネント持っていなかったら追加)
					IW_PDFDisplay component;
					// A thumbnail without a PDF component gets a new one named after its gimmick.
					// That component receives one file-name override slot and is registered in
					// pdfDisplayList_, so DeletePDFDisplayComp can remove it later.
					if (!thumbnail.TryGetComponent<IW_PDFDisplay>(out component))
					{
						component = thumbnail.gameObject.AddComponent<IW_PDFDisplay>();
						component.ChangeGimmickName(thumbnail.GimmickName);
						/// ファイル名とファイル名キャッシュの増設を行う
						component.AdjustPdfFileNameOverrideList(1);
						pdfDisplayList_.Add(component);
					}
					var pdfIndexList = new List<int>();
					pdfIndexList.Add(pdfIndex);
					// Replaces any earlier index list with a single entry, so an existing
					// component now shows only this PDF.
					component.Index = pdfIndexList;

					// The PDF component is kept here, and only the video and shared-camera modes
					// are removed.
					DeleteWebVideoPlayerComp(thumbnail);

					/// 共有カメラプレイヤーの削除
					DeleteShareCameraPlayerMenu(thumbnail);

					// The flags are passed as integers, so isSync true becomes 1 and
					// isAvailableToAllUsers false becomes 0.
					act.ChangePDF(pdfURL, pdfIndex, Convert.ToInt32(isSync), Convert.ToInt32(isAvailableToAllUsers));
					break;
				}
			}
		}

		/// <summary>
		/// Sets up or reconfigures the web video player for a wildcard thumbnail. It links the
		/// player to the thumbnail's video area and removes the PDF and shared-camera modes. The
		/// loop setting goes through the static VideoSelector, not the player component.
		/// </summary>
		private void ChangeWildcardToADVPro(GimmickSettingPopup.GimmickType gimmickType, IW_Thumbnail thumbnail, string monitorName, float distance, bool isSync, bool isLoop, bool isAutoPlay, bool isWorldMessage = false)
		{
			foreach (GameObject findTrigger in thumbnail.GetTriggerList())
			{
				/// 付与されていたものを拾ってくる
				if (findTrigger.TryGetComponent<IW_GimmickTriggerCluster>(out var cluster))
				{
					/// 通知アクションを拾ってくる
					var findAction = cluster.FindActionFirst(IW_GimmickActionType.GimmickActionTypeLocalNotify);
					IW_GimmickAction_LocalNotify act = findAction as IW_GimmickAction_LocalNotify;
					if (!(act != null && act.IsWildCardNotify()))
					{
						break;
					}

					/// 表示可能状態距離の設定
					thumbnail.OperatingDistance = distance;
					
					/// WebVideoコンポーネントを取得する
					/// (コンポーネント持っていなかったら追加)
					IW_WebVideoPlayer component = null;
					// A new player starts with TryPlay false and is registered in
					// webVideoPlayerList_. A menu and a screen are created under the thumbnail's
					// Transform, and the screen's MeshRenderer, when it has one, becomes the
					// player's monitor mesh.
					if (!thumbnail.TryGetComponent<IW_WebVideoPlayer>(out component))
					{
						component = thumbnail.gameObject.AddComponent<IW_WebVideoPlayer>();
						component.TryPlay = false;
						component.SettedDistance = distance;
						/// モニター名を設定
						component.SetMonitorName(monitorName);

						webVideoPlayerList_.Add(component);

						/// 動画のLoopを設定する
						VideoSelector.SetVideoLoop(isLoop);
						component.AutoPlay = isAutoPlay;							/// 開始時に動画再生を開始するか
						component.MovieSync = isSync;							/// 動画を同期するか


						Transform thumbTransform = thumbnail.GetComponent<Transform>();

						WebVideoPlayerMenu webPlayerMenuIns = WebVideoPlayerMenu.CreateWebPlayerMenu(thumbTransform);
						webPlayerMenuIns.Initialize(monitorName, isSync);

						webVideoPlayerMenuInsList.Add(webPlayerMenuIns);

						WebVideoScreen webVideoScreenIns = WebVideoScreen.CreateWebVideoScreen(thumbTransform);
						webVideoScreenIns.Initialize(monitorName);

						webVideoScreenInsList.Add(webVideoScreenIns);

						MeshRenderer meshRenderer;
						if (webVideoScreenIns.TryGetComponent<MeshRenderer>(out meshRenderer))
						{
							component.SetMonitorMesh(meshRenderer);
						}
					}
					else if (thumbnail.TryGetComponent<IW_WebVideoPlayer>(out component))
					{
						// For an existing player, playback is stopped before its distance, monitor
						// name, loop, auto-play and sync settings are overwritten.
						StopPlayVideoSetup(component);

						component.TryPlay = false;
						component.SettedDistance = distance;
						/// モニター名を設定
						component.SetMonitorName(monitorName);
						/// 動画のLoopを設定する
						VideoSelector.SetVideoLoop(isLoop);
						component.AutoPlay = isAutoPlay;                  /// 開始時に動画再生を開始するか
						component.MovieSync = isSync;                                                                   /// 動画を同期するか


						// Existing menus whose monitorName equals the new name are re-initialized
						// with the new sync flag. New menu and screen instances are created only
						// when the menu list is completely empty, so a list that holds menus for
						// other monitors only gets no new ones here.
						if(webVideoPlayerMenuInsList.Count > 0)
						{
							foreach(var menu in webVideoPlayerMenuInsList)
							{
								if(menu.monitorName == monitorName)
								{
									menu.Initialize(monitorName, isSync);
								}
							}
						}
						else
						{
							
							Transform thumbTransform = thumbnail.GetComponent<Transform>();

							WebVideoPlayerMenu webPlayerMenuIns = WebVideoPlayerMenu.CreateWebPlayerMenu(thumbTransform);
							webPlayerMenuIns.Initialize(monitorName, isSync);

							webVideoPlayerMenuInsList.Add(webPlayerMenuIns);

							WebVideoScreen webVideoScreenIns = WebVideoScreen.CreateWebVideoScreen(thumbTransform);
							webVideoScreenIns.Initialize(monitorName);

							webVideoScreenInsList.Add(webVideoScreenIns);

							MeshRenderer meshRenderer;
							if (webVideoScreenIns.TryGetComponent<MeshRenderer>(out meshRenderer))
							{
								component.SetMonitorMesh(meshRenderer);
							}
						}
					}

					/// WEB動画のフルスクリーン表示の初期化
					SetDispMovieFullScreenUi(gimmickType, component, isSync);

					/// PDF表示の削除
					DeletePDFDisplayComp(thumbnail);

					/// 共有カメラプレイヤーの削除
					DeleteShareCameraPlayerMenu(thumbnail);
					
					// Without a video player area the player is not registered with one, but
					// SetColliderArea below still receives the null area.
					if(thumbnail.VideoPlayerArea != null)
					{
						Debug.LogError("新しくhumbを追加");
						thumbnail.VideoPlayerArea.SetWebVideoPlayer(component);
					}

					component.SetColliderArea(thumbnail.VideoPlayerArea);

					/// WEB動画の設定
					act.ChangeADVPro(monitorName);
					break;
				}
			}
		}

		/// <summary>
		/// ワイルドカードの実装Imageで開く
		/// </summary>
		///<param name="thumbnail">サムネイルを登録したアタッチ先</param>
		///<param name="isFullScreen">フルスクリーン表示の場合はTrue</param>
		///<param name="imageURL">開く対象のURL</param>
		///<param name="dispImageRange">画像表示距離</param>
		private void ChangeWildcardToImage(IW_Thumbnail thumbnail, bool isFullScreen, string imageURL, float dispImageRange)
		{
			// Applies the image mode to the first trigger that carries a cluster.
			foreach (GameObject findTrigger in thumbnail.GetTriggerList())
			{
				/// 付与されていたものを拾ってくる
				if (findTrigger.TryGetComponent<IW_GimmickTriggerCluster>(out var cluster))
				{
					/// 通知アクションを拾ってくる
					var findAction = cluster.FindActionFirst(IW_GimmickActionType.GimmickActionTypeLocalNotify);
					IW_GimmickAction_LocalNotify act = findAction as IW_GimmickAction_LocalNotify;
					// For a wildcard action, the display range is set and all three competing
					// modes are removed. The action becomes an image action only in full-screen
					// mode.
					if (act != null && act.IsWildCardNotify())
					{
						/// 表示可能状態距離の設定
						thumbnail.OperatingDistance = dispImageRange;

						/// WebVideo再生の削除
						DeleteWebVideoPlayerComp(thumbnail);

						/// PDF表示の削除
						DeletePDFDisplayComp(thumbnail);

						/// 共有カメラプレイヤーの削除
						DeleteShareCameraPlayerMenu(thumbnail);

						if (isFullScreen)
						{
							act.ChangeImage(imageURL);
						}
					}

					// Full-screen mode stops here. Otherwise any found action, wildcard or not, is
					// reset to default, so for example isFullScreen false with a wildcard action
					// removes the components and leaves the action in its default state.
					if (isFullScreen)
					{
						break;
					}

					if (act != null)
					{
						act.ChangeWildCardDefault();
					}
					break;
				}
			}
		}

		/// <summary>
		/// ワイルドカードの実装共有カメラで開く
		/// </summary>
		///<param name="thumbnail">サムネイルを登録したアタッチ先</param>
		///<param name="range">画像表示距離</param>
		///<param name="bitrate">ビットレート</param>
		///<param name="isAvailableToAllUsers">すべてのユーザーが操作を行う場合はtrue</param>
		private void ChangeWildcardToShareCamera(IW_Thumbnail thumbnail, float range, int bitrate, bool isAvailableToAllUsers)
		{
			// Any running webcam share on this thumbnail is stopped first, even when no wildcard
			// action is found afterwards.
			SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.StopShareWebCam(thumbnail.gameObject, true);
			foreach (GameObject findTrigger in thumbnail.GetTriggerList())
			{
				/// 付与されていたものを拾ってくる
				if (findTrigger.TryGetComponent<IW_GimmickTriggerCluster>(out var cluster))
				{
					/// 通知アクションを拾ってくる
					var findAction = cluster.FindActionFirst(IW_GimmickActionType.GimmickActionTypeLocalNotify);
					IW_GimmickAction_LocalNotify act = findAction as IW_GimmickAction_LocalNotify;
					if (!(act != null && act.IsWildCardNotify()))
					{
						break;
					}

					/// 表示可能状態距離の設定
					thumbnail.OperatingDistance = range;

					// The shared-camera menu is added before the video and PDF components are
					// removed. Unlike the other modes, this one does not call
					// DeleteShareCameraPlayerMenu.
					AddShareCameraPlayerMenu(thumbnail);

					/// WebVideo再生の削除
					DeleteWebVideoPlayerComp(thumbnail);

					/// PDF表示の削除
					DeletePDFDisplayComp(thumbnail);
					
					/// 共有カメラプレイヤーの設定
					act.ChangeShareCamera(range, Convert.ToInt32(isAvailableToAllUsers), bitrate);
					break;
				}
			}
		}

		/// <summary>
		/// ワイルドカードの実装PikeVieweで開く
		/// </summary>
		///<param name="thumbnail">サムネイルを登録したアタッチ先</param>
		///<param name="pdfURL">開く対象のURL</param>
		///<param name="isSave">ローカル保存する場合はTrue</param>
		///<param name="openURL">開く対象のURL</param>
		private void ChangeWildcardToPikeViewer(IW_Thumbnail thumbnail, string pdfURL, bool isSave, string openURL)
		{
			foreach (GameObject findTrigger in thumbnail.GetTriggerList())
			{
				/// 付与されていたものを拾ってくる
				if (findTrigger.TryGetComponent<IW_GimmickTriggerCluster>(out var cluster))
				{
					/// 通知アクションを拾ってくる
					var findAction = cluster.FindActionFirst(IW_GimmickActionType.GimmickActionTypeLocalNotify);
					IW_GimmickAction_LocalNotify act = findAction as IW_GimmickAction_LocalNotify;
					if (!(act != null && act.IsWildCardNotify()))
					{
						break;
					}

					// Uses the same PDF setup as ChangeWildcardToPDF. Only pdfURL is appended to
					// the PDF list, while openURL is handed only to the action.
					int pdfIndex = AppendPDFList(pdfURL, isSave);
					/// PDFコンポーネントを取得する
					/// (コンポーネント持っていなかったら追加)
					IW_PDFDisplay component;
					if (!thumbnail.TryGetComponent<IW_PDFDisplay>(out component))
					{
						component = thumbnail.gameObject.AddComponent<IW_PDFDisplay>();
						component.ChangeGimmickName(thumbnail.GimmickName);
						/// ファイル名とファイル名キャッシュの増設を行う
						component.AdjustPdfFileNameOverrideList(1);
						pdfDisplayList_.Add(component);
					}
					var pdfIndexList = new List<int>();
					pdfIndexList.Add(pdfIndex);
					component.Index = pdfIndexList;

					/// WebVideo再生の削除
					DeleteWebVideoPlayerComp(thumbnail);

					/// 共有カメラプレイヤーの削除
					DeleteShareCameraPlayerMenu(thumbnail);

					// The action receives both URLs and the PDF index, so the Pike viewer and the
					// PDF display refer to the same list entry.
					act.ChangePikeViewer(pdfURL, openURL, pdfIndex);

					break;
				}
			}
		}

		/// <summary>
		/// Decides whether seeking is allowed through DisableProgressBar. Gimmick types other than
		/// the two handled here leave the current setting unchanged.
		/// </summary>
		private void SetDispMovieFullScreenUi(GimmickSettingPopup.GimmickType gimmickType, IW_WebVideoPlayer webvideo, bool isSync)
		{
			switch (gimmickType)
			{
				case GimmickSettingPopup.GimmickType.MovieOnDemand:		// ビデオオンデマンド
					// For synchronized on-demand video, only users whose own StaffInfo grade is
					// exhibitor, staff, owner or master keep the progress bar. Any other grade, or
					// no StaffInfo for the login character UUID, disables it, while unsynchronized
					// on-demand video always allows seeking.
					if (isSync)											// 同期再生ならシーク不可
					{
						string myId = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
						StaffInfo	staff = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(myId);
						if (staff != null)
						{
							switch(staff.gradeId)
							{
								case StaffInfo.GradeId.Exhibitor:		// 出展者
								case StaffInfo.GradeId.Staff:			// スタッフ
								case StaffInfo.GradeId.Owner:			// オーナー
								case StaffInfo.GradeId.Master:			// 管理者
									webvideo.DisableProgressBar = false;
									break;

								default:
									webvideo.DisableProgressBar = true;
									break;
							}
						}
						else
						{
							webvideo.DisableProgressBar = true;
						}
					}
					else
					{
						webvideo.DisableProgressBar = false;
					}
					break;
				case GimmickSettingPopup.GimmickType.MovieLive:
					// Live video never allows seeking.
					webvideo.DisableProgressBar = true;		// ライブ動画はシーク不可
					break;
			}
		}

		private void DeleteWebVideoPlayerComp(IW_Thumbnail thumbnail)
		{
			// Runs only when the thumbnail has a web video player, and stops playback before
			// anything is destroyed.
			if (thumbnail.GetComponent<IW_WebVideoPlayer>())
			{
				StopPlayVideoSetup(thumbnail.GetComponent<IW_WebVideoPlayer>());

				WebVideoPlayerMenu webMenuIns = null;
				foreach (var webVideoMenu in webVideoPlayerMenuInsList)
				{
					// The menu and screen are found by comparing their monitorName with
					// GimmickName, so ones created under a different monitor name are not removed
					// here.
					if (webVideoMenu.monitorName == thumbnail.GimmickName)
					{
						webMenuIns = webVideoMenu;
					}
				}

				if (webMenuIns)
				{
					webVideoPlayerMenuInsList.Remove(webMenuIns);
					webMenuIns.Destroy();
				}

				WebVideoScreen webScreenIns = null;
				foreach (var webVideoScreen in webVideoScreenInsList)
				{
					if (webVideoScreen.monitorName == thumbnail.GimmickName)
					{
						webScreenIns = webVideoScreen;
					}
				}

				if (webScreenIns)
				{
					webVideoScreenInsList.Remove(webScreenIns);
					webScreenIns.Destroy();
				}

				IW_WebVideoPlayer component = thumbnail.GetComponent<IW_WebVideoPlayer>();
				RenderHeads.Media.AVProVideo.ApplyToMesh applyToMesh = thumbnail.GetComponent<RenderHeads.Media.AVProVideo.ApplyToMesh>();
				
				// The player is removed from webVideoPlayerList_ before it is destroyed, together
				// with the AVPro ApplyToMesh component on the same object.
				webVideoPlayerList_.Remove(component);
				Destroy(component);
				Destroy(applyToMesh);
			}
		}

		/// <summary>
		/// Removes only the PDF component and its pdfDisplayList_ entry, and leaves entries added
		/// by AppendPDFList in place.
		/// </summary>
		private void DeletePDFDisplayComp(IW_Thumbnail thumbnail)
		{
			if (thumbnail.GetComponent<IW_PDFDisplay>())
			{
				IW_PDFDisplay	comp = thumbnail.GetComponent<IW_PDFDisplay>();
				pdfDisplayList_.Remove(comp);

				Destroy(comp);
			}
		}

		/// <summary>
		/// shareCameraList_ prevents duplicate registration, so each thumbnail gets at most one
		/// shared-camera menu. That menu is initialized with GimmickName, which is the name
		/// DeleteShareCameraPlayerMenu later matches on.
		/// </summary>
		private void AddShareCameraPlayerMenu(IW_Thumbnail thumbnail)
		{
			if (!shareCameraList_.Contains(thumbnail))
			{
				shareCameraList_.Add(thumbnail);

				ShareCameraPlayerMenu playerMenuIns = ShareCameraPlayerMenu.CreateShareCameraPlayerMenu(thumbnail.GetComponent<Transform>());
				playerMenuIns.Initialize(thumbnail.GimmickName);

				shareCameraPlayerMenuInsList.Add(playerMenuIns);
			}
		}

		/// <summary>
		/// 共有カメラプレイヤーのスクリプトを削除する
		/// </summary>
		private void DeleteShareCameraPlayerMenu(IW_Thumbnail thumbnail)
		{
			// Acts only on thumbnails registered by AddShareCameraPlayerMenu. It stops their
			// webcam share, unregisters them and destroys the menu whose monitorName equals
			// GimmickName, and when several menus match, the last one is destroyed.
			if (shareCameraList_.Contains(thumbnail))
			{
				SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.StopShareWebCam(thumbnail.gameObject, true);
				shareCameraList_.Remove(thumbnail);
				
				ShareCameraPlayerMenu playerMenuIns = null; 
				foreach(var menuInstance in shareCameraPlayerMenuInsList)
				{
					if (menuInstance.monitorName == thumbnail.GimmickName)
					{
						playerMenuIns = menuInstance;
					}
					
				}

				if (playerMenuIns)
				{
					shareCameraPlayerMenuInsList.Remove(playerMenuIns);
					playerMenuIns.Destroy();
				}
			}
		}

		/// <summary>
		/// <para dev="">インスタンスを設定します</para>
		/// </summary>
		public	List<GameObject>					Gimmicks				{ get { return gimmicks_; } }
		/// <summary>
		/// <para dev="">インスタンスを設定します</para>
		/// </summary>
		public 	GameObject							CameraBank				{ set { cameraBank_ = value; } }
		/// <summary>
		/// <para dev="">インスタンスを返却します</para>
		/// </summary>
		public	IW_BoothTeleport							BoothTeleport			{ get { return boothTeleport_; } }
		/// <summary>
		/// <para dev="誰でもが設置できるギミックまでを拾ってくるようにした">インスタンスを設定して返却します</para>
		/// </summary>
		public	GameObject							FindStaticInWorld()
		{
			/// ワールドに存在する静的オブジェクトを拾ってきます
			if (staticInWorld_ == null)
			{
				// Resources.FindObjectsOfTypeAll also returns inactive objects and loaded assets,
				// so the lookup can find the static world object even when it is disabled.
				var allObject = Resources.FindObjectsOfTypeAll(typeof(GameObject));
				foreach (GameObject prefab in allObject)
				{
					if(prefab != null)
					{
						if (prefab.name == IW_BinaryConstant.IW_WORLD_STATIC_OBJECT)
						{
							// The first object whose name matches is cached. When nothing matches,
							// the cache stays null and the full search repeats on the next call.
							staticInWorld_ = prefab;
							break;
						}
					}
				}
			}

			return staticInWorld_;
		}

		/// <summary>
		/// 誰でもが設置できるギミックを返します
		/// </summary>
		public GameObject GetStaticInWorld()
		{
			// Returns the cache without searching, so the result stays null until
			// FindStaticInWorld has found the object.
			return staticInWorld_;
		}

		public List<IW_RideOnTarget> RideOnTargetList {
			get { return rideOnTargetList_; }
			set { rideOnTargetList_ = value; }
		}
		///<summary>タッチ位置インスタンスを設定して返却します</summary>
		public static GameObject								HitObject				{ get { return hitObj_; } }

		/// <summary>
		/// <para dev="">サーバ時刻の確認ステップ設定</para>
		/// </summary>
		public static ServerTimerCheckStep							ServerTimeStep			{ get { return serverTimeStep_; } set { serverTimeStep_ = value; } }

		/// <summary>
		/// <para dev="">ギミック用サーバ時刻取得</para>
		/// <para dev="">サーバ確認ステップが「通常監視」でなければ０を返す</para>
		/// </summary>
		/// <returns>サーバ時刻(秒)</returns>
		public static double ServerTimeToGimmick()
		{
			// Returns 0 while the server-time check is not in its normal monitoring step, and the
			// current server time only after that step is reached.
			if (ServerTimeStep != ServerTimerCheckStep.Normal)
				return 0;
			return IWTime.GetCurrentTimeIfReceiveTime();
		}

		/// <summary>
		/// <para dev="">ギミック時間設定済フラグ</para>
		/// </summary>
		public bool IsGimmickTimeSet					{ get { return isGimmickTimeSet; } set { isGimmickTimeSet = value; } }
		/// <summary>
		/// <para dev="">ルーム初期化時のサーバタイム</para>
		/// </summary>
		public double ServerTimeInRoomInit				{ get { return serverTimeInRoomInit_; } set { serverTimeInRoomInit_ = value; } }

		/// <summary>
		/// <para dev="">会場プレゼントギミック一覧</para>
		/// </summary>
		public List<IW_Present> RoomPresentGimmick { get { return roomPresentGimmick_; } set { roomPresentGimmick_ = value; } }

		/// <summary>
		/// <para dev="">会場プレゼントギミックを取得する</para>
		/// </summary>
		/// <param name="gmkId">指定のプレゼントギミック</param>
		/// <returns>指定のプレゼントギミック</returns>
		public IW_Present GetRoomPresentGimmick(long gmkId)
		{
			// Returns the first present whose id, widened to Int64, equals gmkId. Null entries are
			// skipped, and the result is null when nothing matches.
			return roomPresentGimmick_.Find(e =>
			{
				if (e != null)
				{
					return (Int64)e.PresentGimmickId == gmkId;
				}
				return false;
			});
		}

		private	void ResetAmbient()
		{
			// Restores the mode and color last captured by InitAmbient, so InitAmbient must run
			// before SetAmbient for this to return the scene to its own lighting.
			RenderSettings.ambientMode = originAmbientMode;
			RenderSettings.ambientLight = originAmbientColor;
		}

		/// <summary>
		/// <para dev="">Ambient初期化</para>
		/// </summary>
		public	void InitAmbient()
		{
			originAmbientMode = RenderSettings.ambientMode;
			originAmbientColor = RenderSettings.ambientLight;
		}
		/// <summary>
		/// <para dev="">Ambient設定</para>
		/// </summary>
		public	void SetAmbient(AmbientMode mode, Color color)
		{
			RenderSettings.ambientMode = mode;
			RenderSettings.ambientLight = color;
		}

		/// <summary>
		/// <para dev="">動的に生成されるオブジェクトの基盤設定を行います</para>
		/// </summary>
		public void SetupDynamicCreateObject()
		{
			// Nothing is created until the world parameter exists.
			if (worldParamter_ == null)
			{
				return;
			}

			/// 会場アプリ側の場合のみ初期化を行います
			if (AppConfig.projectId == AppConfig.ProjectId.Pike)
			{
				// The Pike book prefab is instantiated once as a base and registered as the last
				// clone action. A second copy of that base becomes the synchronized reference
				// object.
				var obj = Instantiate(Resources.Load<GameObject>("Pike/Pike_PickupBook"));
				obj.name = "pikeBookBase";
				pikeBookAssign_ = worldParamter_.AddCloneActionLast(obj);

				pikeBookObject_ = Instantiate(obj);
				pikeBookObject_.name = "pikeBookReference";
				IW_GimmickBase.BuildSynchronize(pikeBookObject_);

				/// 一度非表示にしておきます
				obj.SetActive(false);
				// Both copies are hidden only after the reference has been cloned, so the
				// reference starts as a copy of an active base.
				pikeBookObject_.SetActive(false);
			}
		}

		/// <summary>
		/// <para dev="">カメラの位置を設定して返却します</para>
		/// </summary>
		/// <param name="position">対象位置</param>
		/// <returns>値が取得できたかどうか</returns>
		public static bool GetMainCameraPosition(ref Vector3 position)
		{
			// Writes the position and returns true only when the device camera exists. Otherwise
			// the position passed by ref is left unchanged.
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_ != null)
			{
				position = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.position;
				return true;
			}

			return false;
		}

		/// <summary>
		/// <para dev="コピー時に見つからないことがあったので再帰呼び出しに変更した">指定の名前のオブジェクトを再帰的に検索して返却します</para>
		/// </summary>
		private Transform FindRecursive(Transform kore, string search)
		{
			// Searches depth-first and checks each node before its children, so the node itself is
			// returned when its name matches. Otherwise the first match in child order is
			// returned, and null when no node in the subtree matches.
			if(kore.gameObject.name == search)
			{
				return kore;
			}
			else
			{
				for (int i = 0; i < kore.childCount; i++)
				{
					var result = FindRecursive(kore.GetChild(i), search);
					if(result != null)
					{
						return result;
					}
				}
			}
			return null;
		}
	}
}
