/*
 * Moves PDFs and their thumbnails from the web into an on-disk cache and from there onto in-world
 * displays and full-screen viewers. A download request waits in a reserve list and then moves to
 * an in-progress list. A coroutine fetches it, and the file is saved; a PDF is encrypted before
 * saving, a thumbnail is not. The save time is then recorded in a cache id manager. A local load
 * also moves from a reserve list to an in-progress list. A loaded PDF is decrypted, parsed into a
 * PDFDocument and stored in the pdfEmbededList_ slot of its bank index. Each request waiting on
 * that load is then served by its ViewerType. Each Watch method starts at most one job per call,
 * so the queues only drain if the Watch methods are called repeatedly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.Common;
using Delta.VtClient.Gimmick.PDF;
using IwSdk.Common;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.World;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.VtClient.Gimmick
{
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		/// <summary>
		/// Puts every display target back to its initial texture or sprite, then releases the
		/// texture shown there from pdfTextureManager_. Thumbnails are released with the Countdown
		/// delete type and full pages with Manual, matching how each was registered.
		/// </summary>
		private void HidePDFMesh(IW_PDFDisplay display)
		{
			// The display state is read once, before the loop, so the release below uses the PDF
			// and page the display held on entry.
			bool currentDisplayed = display.IsDisplayed();
			int currentPDFNum = display.CurrentPDF();
			int currentPage = display.CurrentPage();
			for (int i = 0; i < display.GetDisplayTargetList().Count; i++)
			{
				IW_PDFDisplayBase.InitTargetData initData = display.GetInitTargetData(i);
				if (display.GetDisplayTargetList()[i].displayMesh_ != null)
				{
					string texName = display.GetDisplayTargetList()[i].displayMeshTextureName_;
					// A target with an empty texture name, or whose material lacks that property,
					// has its initial texture set as mainTexture instead.
					if (texName != "" && display.GetDisplayTargetList()[i].displayMesh_.GetComponent<MeshRenderer>().material.HasProperty(texName))
					{
						display.GetDisplayTargetList()[i].displayMesh_.GetComponent<MeshRenderer>().material.SetTexture(texName, initData.initTexture_);
					}
					else
					{
						display.GetDisplayTargetList()[i].displayMesh_.GetComponent<MeshRenderer>().material.mainTexture = initData.initTexture_;
					}
				}

				if (display.GetDisplayTargetList()[i].displaySprite_ != null)
				{
					display.GetDisplayTargetList()[i].displaySprite_.sprite = initData.initSprite_;
				}
			}

			if (currentDisplayed)
			{
				// Only a display that was showing something registered a texture, so nothing is
				// released when currentDisplayed is false.
				pdfTextureManager_.Unegist(display.GetBankIndex(currentPDFNum), currentPage, display.IsThumbnail ? PDFTextureManager.TexturePosition.DeleteType.Countdown : PDFTextureManager.TexturePosition.DeleteType.Manual);
			}
		}
		
		//20230107 IW対応 DL ここから
		private void ThumbnailLoaded(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, UInt64 seqId, CallbackContext context)
		{
			// The context is the PDFLoadTaskContext built in WatchThumbnailLoading. The entry
			// leaves nowLoadingThumbnail_ whatever the outcome, which frees one of the four load
			// slots.
			PDFLoadTaskContext pdfContext = (PDFLoadTaskContext)context;

			//ロード中リストからロード対象を削除
			if (nowLoadingThumbnail_.Contains(pdfContext.loading_))
			{
				nowLoadingThumbnail_.Remove(pdfContext.loading_);
			}

			// Only an OK read with non-empty bytes becomes a texture; any other reason ends here
			// and the waiting displays are left as they were.
			if (reason == ThreadFileLoader.Reason.OK)
			{
				if (result != null && result.Length > 0)
				{
					//ロードに成功
					MakeAndRegistThumbnailTexture(result, pdfContext.loading_);
				}
				else
				{
					Debug.LogError("サムネイルロードに失敗");
				}
			}
		}

		/// <summary>
		/// Decodes the image bytes into one texture and shares it among every display waiting on
		/// this load. Each display is told it shows a one-page item. The texture is registered with
		/// the texture manager once per waiting display, with the Countdown delete type.
		/// </summary>
		private void MakeAndRegistThumbnailTexture(byte[] result, LoadingCachedPDF loading)
		{
			//テクスチャ化成功
			Texture2D thumbnailTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
			// LoadImage replaces the 1x1 placeholder size with the decoded image's own width and
			// height.
			thumbnailTexture.LoadImage(result);
			thumbnailTexture.filterMode = FilterMode.Bilinear;
			thumbnailTexture.anisoLevel = 1;
			// bankAssign_ is a global bank index; each display turns it into its own local index
			// with BankIndexToLocalIndex.
			int bankAssign = loading.bankAssign_;
			foreach (LoadEndDisplayPDF il in loading.loadEndDisplayList_)
			{
				IW_PDFDisplay dt = il.displayTarget_;
				int page = il.page_;
				ApplyTextureMesh(thumbnailTexture, dt);

				//サムネイルテクスチャを貼り付け指示
				dt.SetCurrentDisplay(true, dt.BankIndexToLocalIndex(bankAssign), page, 1);

				//テクスチャマネージャに保持
				pdfTextureManager_.RegistImmidiate(thumbnailTexture, bankAssign, page, PDFTextureManager.TexturePosition.DeleteType.Countdown);
			}
		}
		//20230107 IW対応 DL ここまで
		
		
		//20230108 IW対応 DL ここから
		private string GetEmbeddedFolderName()
		{
			//PDF埋め込みフォルダ名はイベントID（存在しなければNoEvent）
			string embededFolderName = "NoEvent/";
			// Falls back to "NoEvent/" unless a room manager exists and has current event area
			// info. The trailing slash matters because callers append this name straight onto
			// GetPDFFilePath(): event id 42 gives ".../PDF/42/".
			if (RoomInfoManager.HasInstance && RoomInfoManager.Instance._nowEventAreaInfo != null)
			{
				embededFolderName = RoomInfoManager.Instance._nowEventAreaInfo.id.ToString() + "/";
			}
			return embededFolderName;
		}

		/// <summary>
		/// Looks for a local PDF load by file name, first in the reserve queue and then among loads
		/// in progress. A queued match is moved to index 0 so WatchPDFLoading starts it next.
		/// Returns null when the name is in neither list.
		/// </summary>
		private LoadingCachedPDF SearchMediaLoadingPDF(string fileName)
		{
			LoadingCachedPDF trgetLoading = null;

			foreach (var loadDelegate in loadReservePDF_)
			{
				//該当があれば
				if (loadDelegate.fileName_ == fileName)
				{
					trgetLoading = loadDelegate;
					break;
				}
			}

			//該当があれば
			if (trgetLoading != null)
			{
				//設定した見やすい場所に移動させる
				loadReservePDF_.Remove(trgetLoading);
				// Only the first match moves to the front; later entries with the same name keep
				// their places.
				loadReservePDF_.Insert(0, trgetLoading);
				return trgetLoading;
			}

			//ロード中のものから検索
			foreach (var loadDelegate in nowLoadingPDF_)
			{
				//該当があれば
				if (loadDelegate.fileName_ == fileName)
				{
					return loadDelegate;
				}
			}

			return null;
		}

		/// <summary>
		/// Starts the oldest reserved PDF load, as long as fewer than two loads are running. It
		/// reads from the PDF cache folder plus the request's folder name, and the result arrives
		/// in PDFMediaLoadDoneDelegate.
		/// </summary>
		private void WatchPDFLoading()
		{
			//予約がなければ何もしない
			if (loadReservePDF_.Count == 0)
			{
				return;
			}

			//ロード最大数に達していたら何もしない
			if (nowLoadingPDF_.Count >= 2)
			{
				return;
			}

			//ロード中リストに予約を移動
			LoadingCachedPDF loadTarget = loadReservePDF_[0];
			// The entry goes into nowLoadingPDF_ before StartLoad, so SearchMediaLoadingPDF can
			// find it while the read is in flight.
			nowLoadingPDF_.Add(loadTarget);
			loadReservePDF_.RemoveAt(0);

			PDFLoadTaskContext context = new PDFLoadTaskContext();
			context.loading_ = loadTarget;

			SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartLoad(loadTarget.fileName_, IW_BridgeGimmick.GetPDFFilePath() + loadTarget.folderName_, PDFMediaLoadDoneDelegate, context);
		}

		/// <summary>
		/// Frees the load slot, then branches on the read result. OK starts decryption with the
		/// ASCII bytes of PDF_ID_KEY and PDF_ID_IVVEC. NotFound means the cached file is missing,
		/// so a fresh download is queued. Any other reason drops the request.
		/// </summary>
		private void PDFMediaLoadDoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, UInt64 seqId, CallbackContext context)
		{
			PDFLoadTaskContext pdfContext = (PDFLoadTaskContext)context;
			//ロード中リストからロード対象を削除
			if (nowLoadingPDF_.Contains(pdfContext.loading_))
			{
				nowLoadingPDF_.Remove(pdfContext.loading_);
			}

			if (reason == ThreadFileLoader.Reason.OK)
			{
				// The same key and IV are used by the encryption in NewPDFDownloadCoroutine, so
				// files saved there can be read back here.
				byte[] keyAsciiBytes = System.Text.Encoding.ASCII.GetBytes(PDF_ID_KEY);
				SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetCryptManager().StartDecrypt(result, keyAsciiBytes, PDF_ID_IVVEC, PDFDecrypted, null, context);
			}
			else if (reason == ThreadFileLoader.Reason.NotFound)
			{
				//再度予約に登録しなおす
				PDFWebDownloadReserve retryReserve = new PDFWebDownloadReserve(pdfContext.loading_.url_, pdfContext.loading_.fileName_, pdfContext.loading_.unixTime_, pdfContext.loading_.folderName_, pdfContext.loading_.bankAssign_);
				// The original load object rides along as preDisplayReserve_. When the download is
				// saved, NewPDFSaveDoneDelegate serves the same waiting display list.
				retryReserve.preDisplayReserve_ = pdfContext.loading_;
				AddNewDownloadReserve(retryReserve);

				Debug.LogWarning("NotFoundだったので再ダウンロード登録");
			}
		}

		/// <summary>
		/// Parses the decrypted bytes into a PDFDocument and caches the bytes and document in the
		/// pdfEmbededList_ slot named by bankAssign_. It then hands the document to
		/// LoadAfterDisplayPDF. On empty or null output it only logs, and the waiting displays get
		/// nothing.
		/// </summary>
		public void PDFDecrypted(byte[] result, CallbackContext context)
		{
			PDFLoadTaskContext pdfContext = (PDFLoadTaskContext)context;
			if (result != null && result.Length > 0)
			{
				PDFDocument doc = new PDFDocument(result);
				int bankAssign = pdfContext.loading_.bankAssign_;
				pdfEmbededList_[bankAssign].bytes_ = result;
				pdfEmbededList_[bankAssign].document_ = doc;
				LoadAfterDisplayPDF(pdfContext.loading_, doc);
			}
			else
			{
				Debug.LogError("PDF復号に失敗 " + pdfContext.loading_.fileName_);
			}
		}

		/// <summary>
		/// Serves every request that waited on this PDF, by viewer type. OldViewer builds a viewer
		/// on the IW_PDFBank under the static in-world object. FullScreen opens the shared-content
		/// viewer. None draws the page onto the display target. A null document serves nothing.
		/// </summary>
		private void LoadAfterDisplayPDF(LoadingCachedPDF loaded, PDFDocument document)
		{
			if (document != null)
			{
				//ロード終了後の処理を行う
				foreach (var eli in loaded.loadEndDisplayList_)
				{
					switch (eli.viewerType_)
					{
						case ViewerType.OldViewer:
							{
								GameObject gameObject = GetStaticInWorld();
								if (gameObject != null)
								{
									IW_PDFBank bank;
									if ((bank = gameObject.GetComponentInChildren<IW_PDFBank>()) != null)
									{
										// The in-world viewer is built only when the static object
										// exists and has an IW_PDFBank among its children;
										// otherwise the request is skipped.
										MakeViewer(loaded.bankAssign_, eli.page_, eli.isLocal_, bank);

										//IWプロジェクト用ポップアップにデリゲート登録
										if (AppConfig.projectId == AppConfig.ProjectId.Pike)
										{
											if (popup != null)
											{
												// NextAction steps the page down and PrevAction
												// steps it up. Both wrap around: with 10 pages, page
												// 0 goes to 9 and page 9 goes to 0. They start from
												// the page captured here and remember the page shown,
												// so each press moves one page further.
												int viewPage = eli.page_;
												// viewPage is one variable captured by all three
												// lambdas, so a page change made by Next or Prev is
												// what OnUpdate reopens later. These assignments
												// overwrite the popup's delegates, so the last
												// OldViewer request served here is the one the popup
												// drives.
												IW_BridgeGimmick.instance.popup.NextAction = () =>
												{
													int page = viewPage - 1;
													if (page < 0)
													{
														page = document.GetPageCount() - 1;
													}
													viewPage = page;
													MakeViewer(loaded.bankAssign_, page, eli.isLocal_, bank);
												};
												IW_BridgeGimmick.instance.popup.PrevAction = () =>
												{
													int page = viewPage + 1;
													if (page >= document.GetPageCount())
													{
														page = 0;
													}
													viewPage = page;
													MakeViewer(loaded.bankAssign_, page, eli.isLocal_, bank);
												};
												// Rebuilds the viewer at the last page shown when
												// the popup becomes active, and clears the bank when
												// it becomes inactive.
												IW_BridgeGimmick.instance.popup.OnUpdate = (active) =>
												{
													if (active)
													{
														MakeViewer(loaded.bankAssign_, viewPage, eli.isLocal_, bank);
													}
													else
													{
														bank.Clear();
													}
												};
											}
										}
									}
								}
								break;
							}
						case ViewerType.FullScreen:
							{
								ExecuteFullScreen(eli.displayTarget_, loaded.bankAssign_);
								break;
							}
						case ViewerType.None:
							{
								ApplyPDF(document, eli.displayTarget_, loaded.bankAssign_, eli.page_);
								// The full page count is passed here, whereas the thumbnail path
								// passes 1.
								eli.displayTarget_.SetCurrentDisplay(true, eli.displayTarget_.BankIndexToLocalIndex(loaded.bankAssign_), eli.page_, document.GetPageCount());
								break;
							}
					}
				}
			}
		}

		public PDFThumbnailCacheManager GetPDFThumbnailCacheManager()
		{
			return pdfThumbnailCacheManager_;
		}

		public PDFTextureManager GetPDFTextureManager()
		{
			return pdfTextureManager_;
		}

		/// <summary>
		/// idの保存を終えた瞬間が来たら呼ばれる
		/// </summary>
		public void IDSaveDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, UInt64 seqId, CallbackContext context)
		{
			// Runs when the id list save finishes and clears SaveFlag. The loader's result and
			// reason are ignored.
			if(this.pdfCacheIdManager_ != null)
				this.pdfCacheIdManager_.SaveFlag = false;
		}
		
		/// <summary>
		/// Queues a PDF download, keeping at most one queued request per bank slot. A request with
		/// a negative bankAssign_ is dropped. An older queued request for the same slot is removed,
		/// and the new one goes to the back of the queue. Downloads already in progress are left
		/// alone.
		/// </summary>
		private void AddNewDownloadReserve(PDFWebDownloadReserve add)
		{
			if (add.bankAssign_ < 0)
			{
				return;
			}

			//同一番号が新規予約にあれば、上書きするために削除しておく
			PDFWebDownloadReserve trgetLoading = null;

			foreach (var loadDelegate in newDownloadReserveList_)
			{
				//該当があれば
				if (loadDelegate.bankAssign_ == add.bankAssign_)
				{
					trgetLoading = loadDelegate;
					break;
				}
			}

			//該当があれば
			if (trgetLoading != null)
			{
				//予約されていたものを削除
				newDownloadReserveList_.Remove(trgetLoading);
			}

			newDownloadReserveList_.Add(add);
		}

		/// <summary>
		/// Same search-and-promote pattern as SearchMediaLoadingPDF, applied to the download queue
		/// and the in-progress downloads.
		/// </summary>
		private PDFWebDownloadReserve SearchDownloadingPDF(string fileName)
		{
			PDFWebDownloadReserve trgetLoading = null;

			foreach (var loadDelegate in newDownloadReserveList_)
			{
				//該当があれば
				if (loadDelegate.fileName_ == fileName)
				{
					trgetLoading = loadDelegate;
					break;
				}
			}

			//該当があれば
			if (trgetLoading != null)
			{
				//設定した見やすい場所に移動させる
				newDownloadReserveList_.Remove(trgetLoading);
				newDownloadReserveList_.Insert(0, trgetLoading);
				return trgetLoading;
			}

			//ロード中のものから検索
			foreach (var loadDelegate in currentDownloadingList_)
			{
				//該当があれば
				if (loadDelegate.fileName_ == fileName)
				{
					return loadDelegate;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Removes every OldViewer request from the display lists of all four PDF queues. Jobs that
		/// finish later then open no in-world viewer, though they still run and still serve
		/// FullScreen and None requests.
		/// </summary>
		private void EraseAllBufferingPDFViewer()
		{
			//3D空間上のPDF表示を取り消し
			foreach (var reserve in this.newDownloadReserveList_)
			{
				// Iterating backwards keeps RemoveAt from shifting an unvisited entry into the
				// index just checked.
				for (int i = reserve.preDisplayReserve_.loadEndDisplayList_.Count - 1; i >= 0; i--)
				{
					if (reserve.preDisplayReserve_.loadEndDisplayList_[i].viewerType_ == ViewerType.OldViewer)
					{
						reserve.preDisplayReserve_.loadEndDisplayList_.RemoveAt(i);
					}
				}
			}
			foreach (var reserve in this.currentDownloadingList_)
			{
				for (int i = reserve.preDisplayReserve_.loadEndDisplayList_.Count - 1; i >= 0; i--)
				{
					if (reserve.preDisplayReserve_.loadEndDisplayList_[i].viewerType_ == ViewerType.OldViewer)
					{
						reserve.preDisplayReserve_.loadEndDisplayList_.RemoveAt(i);
					}
				}
			}
			foreach (var reserve in this.loadReservePDF_)
			{
				for (int i = reserve.loadEndDisplayList_.Count - 1; i >= 0; i--)
				{
					if (reserve.loadEndDisplayList_[i].viewerType_ == ViewerType.OldViewer)
					{
						reserve.loadEndDisplayList_.RemoveAt(i);
					}
				}
			}
			foreach (var reserve in this.nowLoadingPDF_)
			{
				for (int i = reserve.loadEndDisplayList_.Count - 1; i >= 0; i--)
				{
					if (reserve.loadEndDisplayList_[i].viewerType_ == ViewerType.OldViewer)
					{
						reserve.loadEndDisplayList_.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Root of the PDF cache under Unity's persistent data path; folder names such as
		/// "NoEvent/" are appended to it.
		/// </summary>
		public static string GetPDFFilePath()
		{
			return Application.persistentDataPath + "/PDF/";
		}

		public static void DeletePDFCacheFolder()
		{
			ThreadFileLoaderManager.DeleteCacheFolder(GetPDFFilePath());
		}

		/// <summary>
		/// Starts the oldest queued PDF download once IW_Bridge reports that the PDF info has been
		/// received, and only while fewer than two downloads run. It creates the cache root and the
		/// request's subfolder before the coroutine starts.
		/// </summary>
		private void WatchPDFDownload()
		{
			//idキャッシュリストのロードが終わる前なら何もしない
			if (!SingletonMonoBehaviour<IW_Bridge>.HasInstance || !SingletonMonoBehaviour<IW_Bridge>.Instance.EndReceivePDFInfo)
			{
				return;
			}

			//予約がなければ何もしない
			if (newDownloadReserveList_.Count == 0)
			{
				return;
			}

			//ダウンロード最大数に達していたら何もしない
			if (currentDownloadingList_.Count >= 2)
			{
				return;
			}

			//ダウンロード中リストに予約を移動
			PDFWebDownloadReserve downloadTarget = newDownloadReserveList_[0];
			currentDownloadingList_.Add(downloadTarget);
			newDownloadReserveList_.RemoveAt(0);

			//ファイル保存先確認
			string pfilepath = GetPDFFilePath();
			if (!System.IO.Directory.Exists(pfilepath))
			{
				System.IO.Directory.CreateDirectory(pfilepath);
			}
			if (!string.IsNullOrEmpty(downloadTarget.folderName_))
			{
				string trgetPfilepath = GetPDFFilePath() + downloadTarget.folderName_;
				if (!System.IO.Directory.Exists(trgetPfilepath))
				{
					System.IO.Directory.CreateDirectory(trgetPfilepath);
				}
			}
			// The in-progress entry added above is removed by the coroutine on failure, by
			// PDFEncrypted on encryption failure, or by NewPDFSaveDoneDelegate after the save.
			StartCoroutine(NewPDFDownloadCoroutine(downloadTarget));
		}

		/// <summary>
		/// Yields once per frame until the request is done. On an error it drops the entry from
		/// currentDownloadingList_ and ends without retrying. On success it encrypts the bytes, and
		/// PDFEncrypted saves them.
		/// </summary>
		private IEnumerator NewPDFDownloadCoroutine(PDFWebDownloadReserve downTarget)
		{
			var urll = downTarget.fullURL_;
			Debug.Log("Start Download document " + urll);

			bool cancel = false;
			using (var www = new PDFWebRequest(urll))
			{
				www.SendWebRequest();
				Debug.Log("Downloading document... " + urll);
				while (!www.isDone)
				{
					yield return null;
					if (cancel)
					{
						break;
					}
				}
				if ((www == null) || !string.IsNullOrEmpty(www.error) || !www.isDone || cancel)
				{
					currentDownloadingList_.Remove(downTarget);
					yield break;
				}

				PDFSaveTaskContext context = new PDFSaveTaskContext();
				context.fileName_ = downTarget.fileName_;
				context.folderName_ = downTarget.folderName_;
				context.unixTime_ = downTarget.unixTime_;
				context.webDownloadReserve_ = downTarget;
				// The unencrypted bytes are kept in the context so the document can be shown after
				// saving without reading and decrypting the file again.
				context.savedByte_ = www.bytes;

				byte[] keyAsciiBytes = System.Text.Encoding.ASCII.GetBytes(PDF_ID_KEY);
				SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetCryptManager().StartEncrypt(www.bytes, keyAsciiBytes, PDF_ID_IVVEC, PDFEncrypted, null, context);
			}
		}

		/// <summary>
		/// Saves the encrypted bytes under the request's folder in the PDF cache and continues in
		/// NewPDFSaveDoneDelegate. Empty output ends the job and frees its download slot.
		/// </summary>
		public void PDFEncrypted(byte[] result, CallbackContext context)
		{
			PDFSaveTaskContext pdfContext = (PDFSaveTaskContext)context;
			if (result != null && result.Length > 0)
			{
				//暗号化できたので書き込み開始
				SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartSave(pdfContext.fileName_, IW_BridgeGimmick.GetPDFFilePath() + pdfContext.folderName_, result, NewPDFSaveDoneDelegate, context);
			}
			else
			{
				currentDownloadingList_.Remove(pdfContext.webDownloadReserve_);
				Debug.LogError("ID符号化に失敗");
			}
		}
		
		/// <summary>
		/// On a successful save, records folder plus file name with the server time in the cache id
		/// manager. If the client is still in a room and a display request is attached, it shows
		/// the document. On any outcome it frees the download slot and drops the byte buffer.
		/// </summary>
		public void NewPDFSaveDoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, UInt64 seqId, CallbackContext context)
		{
			PDFSaveTaskContext pdfContext = (PDFSaveTaskContext)context;
			if (reason == ThreadFileLoader.Reason.OK)
			{
				pdfCacheIdManager_.SetFileName(pdfContext.folderName_ + pdfContext.fileName_, pdfContext.unixTime_);

				//まだ表示対象であれば表示も行う
				if (IWClient.Instance.inRoom && !string.IsNullOrEmpty(pdfContext.webDownloadReserve_.preDisplayReserve_.fileName_))
				{
					// The document is built from the plain bytes kept in the context, not from the
					// encrypted result that was written to disk.
					PDFDocument doc = new PDFDocument(pdfContext.savedByte_);
					pdfEmbededList_[pdfContext.webDownloadReserve_.preDisplayReserve_.bankAssign_].bytes_ = pdfContext.savedByte_;
					pdfEmbededList_[pdfContext.webDownloadReserve_.preDisplayReserve_.bankAssign_].document_ = doc;
					LoadAfterDisplayPDF(pdfContext.webDownloadReserve_.preDisplayReserve_, doc);
				}
			}
			else
			{
				Debug.LogError("PDF保存失敗 : " + reason);
			}

			//処理が終わったので予約削除
			currentDownloadingList_.Remove(pdfContext.webDownloadReserve_);
			pdfContext.savedByte_ = null;
		}

		/// <summary>
		/// Thumbnail counterpart of WatchPDFDownload, with the same limit of two downloads. It does
		/// not wait for the PDF info flag, and it creates only the thumbnail root folder.
		/// </summary>
		private void WatchPDFThumbnailDownload()
		{
			//予約がなければ何もしない
			if (pdfDownloadThumbnailReserveList_.Count == 0)
			{
				return;
			}

			//ダウンロード最大数に達していたら何もしない
			if (currentThumbnailDownloadingList_.Count >= 2)
			{
				return;
			}

			//ダウンロード中リストに予約を移動
			PDFWebDownloadReserve downloadTarget = pdfDownloadThumbnailReserveList_[0];
			currentThumbnailDownloadingList_.Add(downloadTarget);
			pdfDownloadThumbnailReserveList_.RemoveAt(0);

			//ファイル保存先確認
			string pfilepath = GetThumbnailFilePath();
			if (!System.IO.Directory.Exists(pfilepath))
			{
				System.IO.Directory.CreateDirectory(pfilepath);
			}
			StartCoroutine(NewThumbnailDownloadCoroutine(downloadTarget));
		}

		/// <summary>
		/// Queues a thumbnail download only when the file is not cached or the server time is
		/// newer. With a cached time of 100, utime 150 queues a download and utime 100 skips it.
		/// The request gets an empty folder and bank -1, and any exception is logged and swallowed.
		/// </summary>
		public void AddPDFThumbnailDownloadURL(string url, string filenameSection, uint utime)
		{
			try
			{
				//idと時間を比較して必要であったら登録
				PDFCacheDictionaryData data = thumbnailCacheIdManager_.SearchData(filenameSection);
				if (data == null || data.unixTime_ < (long)utime)
				{
					pdfDownloadThumbnailReserveList_.Add(new PDFWebDownloadReserve(url, filenameSection, utime , "", -1));
				}
			}
			catch (Exception e)
			{
				Debug.LogError("AddThumbnailDownloadURL : Error : " + e);
			}
		}

		/// <summary>
		/// Same search-and-promote pattern, over the thumbnail download queue and the thumbnail
		/// downloads in progress.
		/// </summary>
		private PDFWebDownloadReserve SearchDownloadingThumbnail(string fileName)
		{
			PDFWebDownloadReserve trgetLoading = null;

			foreach (var loadDelegate in pdfDownloadThumbnailReserveList_)
			{
				//該当があれば
				if (loadDelegate.fileName_ == fileName)
				{
					trgetLoading = loadDelegate;
					break;
				}
			}

			//該当があれば
			if (trgetLoading != null)
			{
				//設定した見やすい場所に移動させる
				pdfDownloadThumbnailReserveList_.Remove(trgetLoading);
				pdfDownloadThumbnailReserveList_.Insert(0, trgetLoading);
				return trgetLoading;
			}

			//ロード中のものから検索
			foreach (var loadDelegate in currentThumbnailDownloadingList_)
			{
				//該当があれば
				if (loadDelegate.fileName_ == fileName)
				{
					return loadDelegate;
				}
			}

			return null;
		}

		/// <summary>
		/// Same search-and-promote pattern, over the thumbnail load queue and the thumbnail loads
		/// in progress.
		/// </summary>
		private LoadingCachedPDF SearchMediaLoadingThumbnail(string fileName)
		{
			LoadingCachedPDF trgetLoading = null;

			foreach (var loadDelegate in loadReserveThumbnail_)
			{
				//該当があれば
				if (loadDelegate.fileName_ == fileName)
				{
					trgetLoading = loadDelegate;
					break;
				}
			}

			//該当があれば
			if (trgetLoading != null)
			{
				//設定した見やすい場所に移動させる
				loadReserveThumbnail_.Remove(trgetLoading);
				loadReserveThumbnail_.Insert(0, trgetLoading);
				return trgetLoading;
			}

			//ロード中のものから検索
			foreach (var loadDelegate in nowLoadingThumbnail_)
			{
				//該当があれば
				if (loadDelegate.fileName_ == fileName)
				{
					return loadDelegate;
				}
			}

			return null;
		}

		/// <summary>
		/// Like NewPDFDownloadCoroutine, but the bytes are saved unencrypted under the thumbnail
		/// folder, and the job ends in NewThumbnailSaveDoneDelegate.
		/// </summary>
		private IEnumerator NewThumbnailDownloadCoroutine(PDFWebDownloadReserve downTarget)
		{
			var urll = downTarget.fullURL_;

			bool cancel = false;
			using (var www = new PDFWebRequest(urll))
			{
				www.SendWebRequest();
				Debug.Log("Downloading thumbnail... " + urll);
				while (!www.isDone)
				{
					yield return null;
					if (cancel)
					{
						break;
					}
				}
				if ((www == null) || !string.IsNullOrEmpty(www.error) || !www.isDone || cancel)
				{
					Debug.Log("Thumbnail download Error:" + www.error);

					currentThumbnailDownloadingList_.Remove(downTarget);
					yield break;
				}

				PDFSaveTaskContext context = new PDFSaveTaskContext();
				context.fileName_ = downTarget.fileName_;
				context.folderName_ = downTarget.folderName_;
				context.unixTime_ = downTarget.unixTime_;
				context.webDownloadReserve_ = downTarget;
				context.savedByte_ = www.bytes;

				//暗号化なしで保存を開始
				SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartSave(downTarget.fileName_, IW_BridgeGimmick.GetThumbnailFilePath() + downTarget.folderName_, www.bytes, NewThumbnailSaveDoneDelegate, context);
			}
		}
		
		/// <summary>
		/// Records the thumbnail's save time in thumbnailCacheIdManager_;
		/// AddPDFThumbnailDownloadURL compares against this time. If the client is still in a room
		/// and a display request is attached, it builds and applies the texture from the downloaded
		/// bytes. It always frees the download slot.
		/// </summary>
		public void NewThumbnailSaveDoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, UInt64 seqId, CallbackContext context)
		{
			PDFSaveTaskContext pdfContext = (PDFSaveTaskContext)context;
			if (reason == ThreadFileLoader.Reason.OK)
			{
				thumbnailCacheIdManager_.SetFileName(pdfContext.folderName_ + pdfContext.fileName_, pdfContext.unixTime_);
			
				//まだ表示対象であれば表示も行う
				if (IWClient.Instance.inRoom && !string.IsNullOrEmpty(pdfContext.webDownloadReserve_.preDisplayReserve_.fileName_))
				{
					MakeAndRegistThumbnailTexture(pdfContext.savedByte_, pdfContext.webDownloadReserve_.preDisplayReserve_);
				}
			}
			else
			{
				Debug.LogError("サムネイル保存失敗 : " + reason);
			}
			
			//処理が終わったので予約削除
			currentThumbnailDownloadingList_.Remove(pdfContext.webDownloadReserve_);
			pdfContext.savedByte_ = null;
		}

		/// <summary>
		/// Starts the oldest reserved thumbnail load, as long as fewer than four are running. It
		/// reads straight from the Thumbnail folder without a request folder, and the result
		/// arrives in ThumbnailLoaded.
		/// </summary>
		private void WatchThumbnailLoading()
		{
			//予約がなければ何もしない
			if (loadReserveThumbnail_.Count == 0)
			{
				return;
			}

			//ロード最大数に達していたら何もしない
			if (nowLoadingThumbnail_.Count >= 4)
			{
				return;
			}

			//ロード中リストに予約を移動
			LoadingCachedPDF loadTarget = loadReserveThumbnail_[0];
			nowLoadingThumbnail_.Add(loadTarget);
			loadReserveThumbnail_.RemoveAt(0);

			PDFLoadTaskContext context = new PDFLoadTaskContext();
			context.loading_ = loadTarget;

			SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartLoad(loadTarget.fileName_, Application.persistentDataPath + "/Thumbnail/", ThumbnailLoaded, context);
		}

		/// <summary>
		/// Reopens the full-screen view when the display recorded by ExecuteFullScreen has since
		/// moved to another PDF or page. For example, recorded page 3 with the display now on page
		/// 4 triggers SetPDFFullScreenView.
		/// </summary>
		private void CheckPDFFullScreen()
		{
			if (this.pdfFull_current.display != null)
			{
				if (this.pdfFull_current.assign != this.pdfFull_current.display.CurrentPDF() || this.pdfFull_current.page != this.pdfFull_current.display.CurrentPage())
				{
					this.SetPDFFullScreenView(this.pdfFull_current.display);
				}
			}
		}

		/// <summary>
		/// Turns the display's current PDF into a bank index and ignores it when it is negative or
		/// past the end of pdfEmbededList_. A document already in that slot opens at once.
		/// Otherwise the request goes through GetPDFListMember with the FullScreen viewer type.
		/// </summary>
		public void SetPDFFullScreenView(IW_PDFDisplay display)
		{
			int bankSection = display.GetBankIndex(display.CurrentPDF());
			if (this.pdfEmbededList_!=null && bankSection >= 0 && pdfEmbededList_.Count > bankSection)
			{
				if (this.pdfEmbededList_[bankSection].document_ != null)
				{
					ExecuteFullScreen(display, bankSection);
				}
				else
				{
					GetPDFListMember(null, bankSection, display.CurrentPage(), true, display, ViewerType.FullScreen);
				}
			}
		}

		/// <summary>
		/// Opens the shared-content viewer for the display's current page. When the project id is
		/// not Pike, staff, exhibitor, owner and master grades get the Host UI and every other
		/// grade gets General, with default screen and pointer settings. Pike uses the PdfBook
		/// content type instead.
		/// </summary>
		private void ExecuteFullScreen(IW_PDFDisplay display, int bankIndex)
		{
			SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName = display.GimmickName;
			PDFDocument doc = GetPDFListMember(null, bankIndex, display.CurrentPage(), false, display, ViewerType.FullScreen);

			if (AppConfig.projectId != AppConfig.ProjectId.Pike)
			{
				PdfContentViewer.uiType type = PdfContentViewer.uiType.None;
				switch ((StaffInfo.GradeId)ShareContentManager.Instance.GetMyGradeIdByMySelf())
				{
					case StaffInfo.GradeId.Staff:
					case StaffInfo.GradeId.Exhibitor:
					case StaffInfo.GradeId.Owner:
					case StaffInfo.GradeId.Master:
						{
							type = PdfContentViewer.uiType.Host;
							break;
						}

					default:
						{
							type = PdfContentViewer.uiType.General;
							break;
						}
				}
				ShareContentManager.ContentParam param = new ShareContentManager.ContentParam(
				ShareContentManager.ContentType.Pdf,
				type,
				new PdfContentViewer.PdfParam(
					doc,
					bankIndex,
					display.CurrentPage()
				),
				new PdfContentViewer.ScreenParam(
					PdfContentViewer.ScreenParam.SCREEN_DEFAULT_POSITION_,
					PdfContentViewer.ScreenParam.SCREEN_DEFAULT_SCALE_
				),
				new PdfContentViewer.RayPointerParam(
					PdfContentViewer.RayPointerParam.POINTER_DEFAULT_POSITION_
				)
			);
				SetSharaContentsView(param, () => { });
			}
			else
			{
				ShareContentManager.ContentParam param = new ShareContentManager.ContentParam(
					ShareContentManager.ContentType.PdfBook,
					new PdfBookContentViewer.PdfBookParam(doc, bankIndex, display.CurrentPage()));
				SetSharaContentsView(param, () => { });
			}
			// These values are what CheckPDFFullScreen compares against, so they are recorded only
			// after the viewer has opened.
			pdfFull_current.display = display;
			pdfFull_current.assign = display.CurrentPDF();
			pdfFull_current.page = display.CurrentPage();
		}
		
		//20230108 IW対応 DL ここまで
	}
}
