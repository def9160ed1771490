/*
 * Coordinates entity holdership for gimmick actions and manages the thumbnail image pipeline for
 * world objects. SendHolder requests holdership of every entity that an action's receivers need,
 * and parks the check until RecieveHolder resolves it; the actions run only if this player ends up
 * holding all of them. Thumbnails use a cache table of file names and times, which AwakeThumbnail
 * decrypts from disk and CheckThumbnail re-encrypts and saves through a chain of asynchronous
 * callbacks guarded by SaveFlag. DisplayThumbnail looks for a texture in this order: the texture
 * manager, a pending download, a pending local load, and finally a new load reservation.
 * WatchNewThumbnailDownload and WatchNewThumbnailLoading move queued entries into running lists
 * capped at two downloads and four loads, and the completion callbacks build a texture and apply
 * it to a mesh or a sprite. AwakeThumbnail must run before the other thumbnail methods, because
 * they use its managers without null checks.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;

using Delta.Core.Utility;
using Delta.VtClient.Gimmick.PDF;
using Delta.VtClient.Gimmick.Thumbnail;
using Delta.Network.RealTime;

using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common;
using System.Text;
using System.Linq;

namespace Delta.VtClient.Gimmick
{
	/// <summary>
	/// Vtクライアント側のギミック周りの機能達のファサード。
	/// 各種のギミック処理からゲームの特定の処理への橋渡し。
	/// </summary>
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		#region HOLDER管理
		// 通知を出す
		private void SendHolder(GimmickHolderCheck check, IW_GimmickActionCluster[] actions)
		{
			// 対象リスト
			foreach (var action in actions)
			{
				// Only actions flagged as needing a holder contribute entities. Each receiver's
				// sync entity ID is added once, and receivers with no sync or with a zero ID are
				// skipped.
				if (action.NeedHolder)
				{
					foreach (var target in action.GetReceiver())
					{
						var sync = GetGimmickSynchronize(target);
						if (sync && 0 < sync.EntityID && !check.Holder.Contains(sync.EntityID))
						{
							check.Holder.Add(sync.EntityID);
						}
					}
				}
			}
			// With at least one entity, holdership of each is requested and the check stays
			// pending until RecieveHolder settles it. With none, only a warning is logged, and
			// this check's actions are not run from here.
			if (0 < check.Holder.Count)
			{
				check.Holder.ForEach(h => IWClient.Instance.SetEntityHolder(h));
				holderChecks.Add(check);
			}
			else
			{
				IwSdk.Common.IWLog.Warning("Check Holder Error: " + check.Gimmick.gameObject, 4294967296ul);
			}
		}
		//*************************************
		// HOLDER通知を受ける
		public void RecieveHolder(ulong server_eid, ulong holder_eid)
		{
			var syncOrg = IW_GimmickSynchronize.GetSynchronizeByEntityID(server_eid);
			List< GimmickHolderCheck > executeChecks = new List<GimmickHolderCheck>();
			// For each pending check waiting on server_eid: if this player became the holder, the
			// entity is struck off and the check is ready once its set is empty. If another player
			// (a non-zero id) became the holder, the check is collected with entities still
			// listed. Example: a check waits on {10, 11}; a self notice for 10 leaves {11}; a self
			// notice for 11 empties it and queues it.
			foreach (var check in holderChecks)
			{
				if (check.Holder.Contains(server_eid))
				{
					if (holder_eid == IWClient.Instance.PlayerEntityID)
					{
						check.Holder.Remove(server_eid);
						if (check.Holder.Count == 0)
						{
							executeChecks.Add(check);
						}
					}
					else
					if (0 < holder_eid)
					{
						executeChecks.Add(check);
					}
				}
			}
			// Removal happens after the loop because holderChecks cannot be changed while it is
			// enumerated. Every collected check is dropped, but only those whose set emptied run
			// their actions, so a check lost to another player is discarded without executing.
			if (0 < executeChecks.Count)
			{
				executeChecks.ForEach(x =>
				{
					holderChecks.Remove(x);
					// 所有者を除く全プレイヤにアクション実行
					if (x.Holder.Count == 0)
					{
						// 実行
						ExecuteActions(x.Gimmick, x.Action);
					}
				}
				);
			}
			// HolderID is updated whether or not any check matched, so IsHolderSelf always
			// reflects the latest notice for this entity.
			var syncCur = IW_GimmickSynchronize.GetSynchronizeByEntityID(server_eid);
			if (syncCur)
			{
				Debug.Log(">. set Holder Id: " + holder_eid + " server_eid:" + server_eid + " obj:" + syncCur.gameObject.name);
				syncCur.HolderID = holder_eid;
			}
			else
			{
				IwSdk.Common.IWLog.Warning("RecieveHolder Missing: " + server_eid, 4294967296ul);
			}
		}

		/// <summary>
		/// True when IWClient.isWorldCheck is set, or when the HolderID last recorded by
		/// RecieveHolder equals this player's entity ID. A null sync gives false unless the flag is
		/// set.
		/// </summary>
		private bool IsHolderSelf(IW_GimmickSynchronize sync)
		{
			// テスト
			return IWClient.isWorldCheck || (sync && sync.HolderID == IWClient.Instance.PlayerEntityID);
		}
		//----
		private void SetHolder(IW_GimmickSynchronize sync)
		{
			// オーナーアバターが近くにいる
			if (sync && SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar)
			{
				// Holdership is only requested while the own avatar is within IWClient.FarDistance
				// of the gimmick; farther away nothing is sent.
				var dist = IWClient.ComputeNearcastDistance(SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.position, sync.transform.position);
				if (dist < IWClient.FarDistance)
				{
					IWClient.Instance.SetEntityHolder(sync.EntityID);
				}
			}
		}
		//-----
		private void ReleaseHolder(IW_GimmickSynchronize sync)
		{
			if (sync)
			{
				IWClient.Instance.ReleaseHolder(sync.EntityID);
			}
		}
		// ギミック同期を得る
		public static IW_GimmickSynchronize GetGimmickSynchronize(GameObject obj)
		{
			if (obj)
			{
				// With several sync components on one object, the first one that is not an
				// IW_HolderSynchronize wins. If all of them are holder syncs, the loop finds none
				// and null is returned. With zero or one component, FirstOrDefault gives null or
				// that single component.
				var syncs = obj.GetComponents<IW_GimmickSynchronize>();
				if (1 < syncs.Length)
				{
					foreach (var s in syncs)
					{
						// ホルダーでないものを優先する
						if (s is IwSdk.Component.Gimmick.IW_HolderSynchronize == false)
						{
							return s;
						}
					}
				}
				else
				{
					return syncs.FirstOrDefault();
				}
			}
			return null;
		}
		#endregion


		/// <summary>
		/// 現在、ワールド内で生きているサムネイル物体のリスト。
		/// </summary>
		public List<IW_Thumbnail> WorldThumbnails => worldThumnails_;
		public ThumbnailOnOffManager GetThumbnailOnOffManager()
		{
			return thumbnailOnOffManager_;
		}
		public ThumbnailTextureManager GetThumbnailTextureManager()
		{
			return thumbnailTextureManager_;
		}


		/// <summary>
		/// Removes the whole folder that downloads, local loads and the cache-ID table all share.
		/// </summary>
		public static void DeleteThumbnailCacheFolder()
		{
			IwSdk.Common.ThreadFileLoaderManager.DeleteCacheFolder(GetThumbnailFilePath());
		}
		/// <summary>
		/// ギミック──デフォルトの操作範囲。
		/// </summary>
		public float GetDefaultOperatingDistance => 20.0f;
		/// <summary>
		/// ブースポスター操作範囲。
		/// </summary>
		public float GetBoothPosterDistance => boothPosterDistance_;



		private void AwakeThumbnail()
		{
			// Runs once: the encrypted table is read from the thumbnail folder, decrypted with
			// PDF_ID_IVVEC and the ASCII bytes of PDF_ID_KEY, and parsed as UTF-8 JSON. Missing,
			// empty or undecryptable data leaves the dictionary empty, and SynchroSaveLoadDate is
			// still called.
			if (thumbnailCacheIdManager_ == null)
			{
				thumbnailCacheIdManager_ = new Delta.VtClient.Gimmick.PDF.PDFCacheIDManager();
				//キャッシュチェック
				byte[] readBuf = SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().BlockLoad(THUMBNAILCHACHE_BIN, GetThumbnailFilePath());
				if (readBuf != null && readBuf.Length > 0)
				{
					byte[] bynaryData = IW_CryptManager.Decrypt(readBuf, PDF_ID_IVVEC, Encoding.ASCII.GetBytes(PDF_ID_KEY));
					if (bynaryData != null)
					{
						string jsonStr = Encoding.UTF8.GetString(bynaryData);
						thumbnailCacheIdManager_.JsonToDicsionary(jsonStr);
					}
				}
				thumbnailCacheIdManager_.SynchroSaveLoadDate();
			}
			if (thumbnailOnOffManager_ == null)
			{
				// Both managers are added as components on this same GameObject, so their lifetime
				// follows it.
				thumbnailOnOffManager_ = this.gameObject.AddComponent<ThumbnailOnOffManager>();
			}
			if (thumbnailTextureManager_ == null)
			{
				thumbnailTextureManager_ = this.gameObject.AddComponent<Delta.VtClient.Gimmick.Thumbnail.ThumbnailTextureManager>();
			}
		}
		private void CheckThumbnail()
		{
			// SaveFlag marks a save in flight, and no new save starts while it is set. It is
			// cleared by IDEncryptedThumbnail when encryption fails, or by ThumbnailIDSaveDelegate
			// when the write ends. Encryption uses the same key and IV as the read in
			// AwakeThumbnail, so the file can be decoded on the next start.
			if (thumbnailCacheIdManager_.SaveFlag == false)
			{
				if (thumbnailCacheIdManager_.IsModifiedData() == true)
				{
					//さいごにファイル記録
					string jsonStr = thumbnailCacheIdManager_.DictionaryToJson();
					byte[] keyStr = Encoding.ASCII.GetBytes(PDF_ID_KEY);
					SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetCryptManager().StartEncrypt(Encoding.UTF8.GetBytes(jsonStr), keyStr, PDF_ID_IVVEC, IDEncryptedThumbnail, null, null);
					// SynchroSaveLoadDate is called as soon as encryption starts, before the
					// encrypted bytes are written.
					thumbnailCacheIdManager_.SynchroSaveLoadDate();
					thumbnailCacheIdManager_.SaveFlag = true;
				}
			}
		}
		public void ExitThumbnail()
		{
			//アプリ終了時に後始末
			thumbnailTextureManager_.Clear();
			thumbnailOnOffManager_.Clear();
		}
		/// <summary>
		/// IDキャッシュを書き込み
		/// </summary>
		/// <param name="result"></param>
		/// <param name="contextt"></param>
		public void IDEncryptedThumbnail(byte[] result, CallbackContext contextt)
		{
			// Null or empty ciphertext ends the chain here and clears SaveFlag, so a later
			// CheckThumbnail can start again.
			if ((result != null) && (result.Length > 0))
			{
				SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartSave(THUMBNAILCHACHE_BIN, GetThumbnailFilePath(), result, ThumbnailIDSaveDelegate, null);
			}
			else
			{
				thumbnailCacheIdManager_.SaveFlag = false;
				Debug.LogError("ID符号化に失敗");
			}
		}
		/// <summary>
		/// ＩＤキャッシュ書き込み終了時のデリゲート
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="filePath"></param>
		/// <param name="result"></param>
		/// <param name="reason"></param>
		/// <param name="seqId"></param>
		/// <param name="context"></param>
		public void ThumbnailIDSaveDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
		{
			// Cleared whatever reason the loader reports, so the next CheckThumbnail may start
			// another save.
			if (thumbnailCacheIdManager_ != null)
			{
				thumbnailCacheIdManager_.SaveFlag = false;
			}
		}

		/// <summary>
		/// ロード予約に加える
		/// </summary>
		/// <param name="fileName">生成したファイル名</param>
		/// <param name="finish">ロードの終了時に実行される処理</param>
		public LoadingCachedThumbnail AddLoadReserve(string fileName, FinishExecute finish)
		{
			// Appended to the end of the load queue. The returned object stays shared with the
			// caller, so fields such as loadEndDisplayThumbnail_ can still be set before
			// WatchNewThumbnailLoading picks it up.
			LoadingCachedThumbnail result = new LoadingCachedThumbnail();
			result.fileName_ = fileName;
			result.finish_ = finish;
			loadReserveNewThumbnail_.Add(result);
			return result;
		}
		/// <summary>
		/// サムネイル画像に切り替え
		/// </summary>
		/// <param name="thumbnail"></param>
		/// <param name="isDisp"></param>
		public void DisplayThumbnail(IW_Thumbnail thumbnail, bool isDisp)
		{
			if (isDisp)
			{
				// An empty file name does nothing. A texture found by IncrementIfFind has its
				// count raised with the Countdown delete type and is applied at once.
				if (!string.IsNullOrEmpty(thumbnail.ThumbnailFileName))
				{
					//ほんとにキャッシュに入ってるか
					bool isNative;
					Texture2D new_tex = thumbnailTextureManager_.IncrementIfFind(thumbnail.ThumbnailFileName, ThumbnailTextureManager.TexturePosition.DeleteType.Countdown, out isNative);
					if (new_tex == null)
					{
						//ダウンロード中
						ThumbnailWebDownloadReserve searchTask = SearchDownloadingNewThumbnail(thumbnail.ThumbnailFileName);
						if (searchTask != null)
						{
							// A download has one owner, so a later call for the same file replaces
							// the earlier thumbnail as the one shown on completion.
							searchTask.downloadOwner_ = thumbnail;
							return;
						}
						//読み込み中
						LoadingCachedThumbnail loading = SearchMediaLoadingNewThumbnail(thumbnail.ThumbnailFileName);
						if (loading == null)
						{
							//読み込み予約
							loading = AddLoadReserve(thumbnail.ThumbnailFileName, new FinishExecute_LoadEnd(thumbnail));
						}
						// Set on both found and new reservations, overwriting any earlier target,
						// so whichever thumbnail asked last is displayed when the load ends.
						loading.loadEndDisplayThumbnail_ = thumbnail;
					}
					else
					{
						ApplyThumbnailRenderer(new_tex, thumbnail, isNative);
					}
				}
			}
			else
			{
				HideThumbnailMesh(thumbnail);
			}
		}
		/// <summary>
		/// 「再ダウンロード」。URLを書き換えて（＝＞サーバー側のダウンロード日付を無視して）。
		/// </summary>
		/// <param name="url"></param>
		/// <param name="gimmickName"></param>
		public void RedownloadThumbnail(string url, string gimmickName)
		{
			foreach (IW_Thumbnail t in worldThumnails_)
			{
				if (t.GimmickName == gimmickName)
				{
					string filename = "";
					uint unixtime;
					PDFOverrideURLtoFileName(url, out filename, out unixtime);
					AddNewThumbnailDownloadURL(url, filename, unixtime, true, new FinishExecute_Reload());
					t.ThumbnailFileName = filename;
					break;
				}
			}
		}
		/// <summary>
		/// サムネイルコンポーネントの情報をリセットする。
		/// </summary>
		/// <param name="thumbnail"></param>
		public void ResetThumbnail(IW_Thumbnail thumbnail)
		{
			// Null is ignored. Clearing the file name makes DisplayThumbnail a no-op until a new
			// name is set.
			if (thumbnail == null)
			{
				return;
			}
			HideThumbnailMesh(thumbnail);
			thumbnailOnOffManager_.ThumbnailUnManageOnOff(thumbnail.gameObject, true);
			thumbnail.ThumbnailFileName = string.Empty;
		}

		/// <summary>
		/// 絶対パス。サムネイルファイルのパスを返す。
		/// </summary>
		/// <returns></returns>
		public static string GetThumbnailFilePath()
		{
			string filePath = Application.persistentDataPath + "/Thumbnail/";
			return filePath;
		}
		/// <summary>
		/// URLからファイル名を生成、キャッシュ日付に対してURLの日付が新しかったらダウンロードリストに加える。
		/// </summary>
		/// <param name="url"></param>
		/// <param name="filenameSection"></param>
		/// <param name="utime"></param>
		public bool AddNewThumbnailDownloadURL(string url, string filenameSection, uint utime, bool ignoreDate = false, FinishExecute finish = null)
		{
			bool isReserve = false;
			try
			{
				// A download is queued when ignoreDate is set, when the cache has no entry, or
				// when the cached time is older than utime. Example: cached 1000, utime 1200 is
				// queued; utime 1000 is not, because equal is not newer. No check is made for a
				// duplicate already in the queue. Exceptions are logged and give false.
				PDFCacheDictionaryData data = this.thumbnailCacheIdManager_.SearchData(filenameSection);
				if (ignoreDate || (data == null || data.unixTime_ < utime))
				{
					this.downloadNewThumbnailReserveList_.Add(new ThumbnailWebDownloadReserve(url, filenameSection, utime, finish));
					Debug.Log("NewThumnail : DownloadRegist");
					isReserve = true;
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError("AddThumbnailDownloadURL : Error : " + e.ToString());
			}
			return isReserve;
		}
		//------------------------------ DOWNLOAD ---------------------------------
		/// <summary>
		///  サムネイルのダウンロード。
		/// </summary>
		private void WatchNewThumbnailDownload()
		{
			// At most one download starts per call, and only while fewer than two are running.
			// Index 0 goes first, which is why the search methods move a wanted entry to the
			// front. The folder is created if missing before the coroutine writes into it.
			if (this.downloadNewThumbnailReserveList_.Count == 0)
			{
				return;
			}
			if (currentNewThumbnailDownloadingList_.Count >= 2)
			{
				return;
			}
			ThumbnailWebDownloadReserve downTarget = this.downloadNewThumbnailReserveList_[0];
			this.currentNewThumbnailDownloadingList_.Add(downTarget);
			this.downloadNewThumbnailReserveList_.RemoveAt(0);
			string thumbnailFilePath = GetThumbnailFilePath();
			if (!System.IO.Directory.Exists(thumbnailFilePath))
			{
				System.IO.Directory.CreateDirectory(thumbnailFilePath);
			}
			StartCoroutine(NewThumbnailDownloadCoroutine__(downTarget));
		}
		/// <summary>
		/// ダウンロードのSearch
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		private ThumbnailWebDownloadReserve SearchDownloadingNewThumbnail(string fileName)
		{
			// A queued match is moved to the front so it starts next; a running match is returned
			// as is; null means the file is neither queued nor downloading.
			ThumbnailWebDownloadReserve searchReserved = null;
			foreach (ThumbnailWebDownloadReserve r in this.downloadNewThumbnailReserveList_)
			{
				if (r.fileName_ == fileName)
				{
					searchReserved = r;
					break;
				}
			}
			if (searchReserved != null)
			{
				this.downloadNewThumbnailReserveList_.Remove(searchReserved);
				this.downloadNewThumbnailReserveList_.Insert(0, searchReserved);
				return searchReserved;
			}
			foreach (ThumbnailWebDownloadReserve r in this.currentNewThumbnailDownloadingList_)
			{
				if (r.fileName_ == fileName)
				{
					return r;
				}
			}
			return null;
		}
		private IEnumerator NewThumbnailDownloadCoroutine__(ThumbnailWebDownloadReserve downTarget)
		{
			string url = downTarget.fullURL_;
			bool cancel = false;
			using (PDFWebRequest www = new PDFWebRequest(url))
			{
				www.SendWebRequest();
				Debug.Log("Downloading thumbnail... " + url);
				// Polls once per frame. On an error the entry leaves the running list, freeing a
				// slot, and nothing is saved or shown.
				while (!www.isDone)
				{
					yield return null;
					if (cancel)
					{
						break;
					}
				}
				if (www == null || !string.IsNullOrEmpty(www.error) || !www.isDone || cancel == true)
				{
					Debug.LogError("Thumbnail download Error:" + www.error);
					currentNewThumbnailDownloadingList_.Remove(downTarget);
					yield break;
				}
				// On success the bytes go to an asynchronous save. The reservation stays in the
				// running list until NewThumbnailSaveDoneDelegate__ removes it, so the two-slot
				// limit also covers the save.
				ThumbnailSaveTaskContext context = new ThumbnailSaveTaskContext();
				context.fileName_ = downTarget.fileName_;
				context.unixTime_ = downTarget.unixTime_;
				context.webDownloadReserve_ = downTarget;
				context.savedByte_ = www.bytes;
				context.finish_ = downTarget.finishExecute_;
				SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartSave(downTarget.fileName_, GetThumbnailFilePath(), www.bytes, NewThumbnailSaveDoneDelegate__, context);
			}
		}
		/// <summary>
		/// ダウンロードしたサムネイルの保存完了時に呼び出されるメソッド。
		/// </summary>
		/// <param name="fileName">保存したサムネイル名.</param>
		/// <param name="filePath">サムネイルが置いてあるディレクトリ</param>
		/// <param name="result">ダウンロードしてきたバイトデータ</param>
		/// <param name="context">流しのコンテキスト。ダウンロードに予約情報を渡している</param>
		public void NewThumbnailSaveDoneDelegate__(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
		{
			ThumbnailSaveTaskContext targetContext = (ThumbnailSaveTaskContext)context;
			// Only a successful save records the file name and time in the cache table. The finish
			// action and the owner display run only while IWClient reports inRoom. The entry
			// leaves the running list in every case, and the byte reference is dropped.
			if (reason == ThreadFileLoader.Reason.NONE)
			{
				thumbnailCacheIdManager_.SetFileName(targetContext.fileName_, targetContext.unixTime_);
				if (IWClient.Instance.inRoom == true)
				{
					if (targetContext.finish_ != null)
					{
						targetContext.finish_.Exec(this, targetContext.savedByte_, targetContext.fileName_);
					}
					if (targetContext.webDownloadReserve_.downloadOwner_ != null)
					{
						Debug.Log("ダウンロード後即表示");
						MakeAndRegistNewThumbnailTexture(targetContext.savedByte_, targetContext.webDownloadReserve_.downloadOwner_);
					}
				}
			}
			else
			{
				Debug.LogError("サムネイル保存失敗 : " + reason.ToString());
			}
			currentNewThumbnailDownloadingList_.Remove(targetContext.webDownloadReserve_);
			targetContext.savedByte_ = null;
		}

		//------------------------------ LOAD ---------------------------------
		private void WatchNewThumbnailLoading()
		{
			// Same scheme as downloads, with up to four loads running at once and index 0 started
			// first.
			if (loadReserveNewThumbnail_.Count == 0)
			{
				return;
			}
			if (nowLoadingNewThumbnail_.Count >= 4)
			{
				return;
			}
			LoadingCachedThumbnail loadTask = loadReserveNewThumbnail_[0];
			nowLoadingNewThumbnail_.Add(loadTask);
			loadReserveNewThumbnail_.RemoveAt(0);
			ThumbnailLoadTaskContext context = new ThumbnailLoadTaskContext();
			context.loading_ = loadTask;
			SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartLoad(loadTask.fileName_, GetThumbnailFilePath(), NewThumbnailLoaded, context);
		}
		/// <summary>
		/// サムネイルコンポーネントファイル情報から、キャッシュからロードした内容を処理する関数
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="filePath"></param>
		/// <param name="result"></param>
		/// <param name="context"></param>
		private void NewThumbnailLoaded(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
		{
			ThumbnailLoadTaskContext targetContext = (ThumbnailLoadTaskContext)context;
			// The entry leaves the running list before the reason is checked, whatever the
			// outcome. On success with data, the finish action runs first, then the waiting
			// thumbnail is displayed.
			if (nowLoadingNewThumbnail_.Contains(targetContext.loading_))
			{
				nowLoadingNewThumbnail_.Remove(targetContext.loading_);
			}
			if (reason == ThreadFileLoader.Reason.NONE)
			{
				if (result != null && result.Length > 0)
				{
					if (targetContext.loading_.finish_ != null)
					{
						targetContext.loading_.finish_?.Exec(this, result, targetContext.loading_.fileName_);
					}
					if (targetContext.loading_.loadEndDisplayThumbnail_ != null)
					{
						MakeAndRegistNewThumbnailTexture(result, targetContext.loading_.loadEndDisplayThumbnail_);
					}
				}
				else
				{
					Debug.LogError("ThumbnailLoad fail. " + reason.ToString() + "   File = " + fileName);
				}
			}
			else if (reason == ThreadFileLoader.Reason.NOT_EXIST_IN_PERSISTENT_DATA_PATH)
			{
				// When the cached file is gone and a thumbnail is waiting, the file is queued for
				// download again ignoring the date, and that thumbnail becomes the download owner;
				// the search also moves the new entry to the front. With no waiting thumbnail,
				// nothing more happens.
				if (targetContext.loading_.loadEndDisplayThumbnail_ != null)
				{
					Debug.LogError("ユーザーが消したので再ダウン");
					IW_Thumbnail thumbBehaviour = targetContext.loading_.loadEndDisplayThumbnail_;
					if (this.AddNewThumbnailDownloadURL(thumbBehaviour.ThumbnailURL, thumbBehaviour.ThumbnailFileName, thumbBehaviour.ThumbnailUnixTime, true))
					{
						ThumbnailWebDownloadReserve searchTask = SearchDownloadingNewThumbnail(thumbBehaviour.ThumbnailFileName);
						if (searchTask != null)
						{
							searchTask.downloadOwner_ = thumbBehaviour;
							return;
						}
					}
				}
			}
			else
			{
				Debug.LogError("ThumbnailLoad fail. " + reason.ToString() + "   File = " + fileName);
			}
		}

		/// <summary>
		/// サムネイルのファイル名から探す
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		private LoadingCachedThumbnail SearchMediaLoadingNewThumbnail(string fileName)
		{
			// Mirrors SearchDownloadingNewThumbnail for the load lists: a queued match is moved to
			// the front, a running match is returned unchanged, and otherwise null.
			LoadingCachedThumbnail searchReserved = null;
			foreach (LoadingCachedThumbnail r in this.loadReserveNewThumbnail_)
			{
				if (r.fileName_ == fileName)
				{
					searchReserved = r;
					break;
				}
			}
			if (searchReserved != null)
			{
				this.loadReserveNewThumbnail_.Remove(searchReserved);
				this.loadReserveNewThumbnail_.Insert(0, searchReserved);
				return searchReserved;
			}
			foreach (LoadingCachedThumbnail r in this.nowLoadingNewThumbnail_)
			{
				if (r.fileName_ == fileName)
				{
					return r;
				}
			}
			return null;
		}
		/// <summary>
		/// バイトデータからテクスチャを生成する。
		/// </summary>
		/// <param name="result"></param>
		/// <param name="isNative"></param>
		/// <returns></returns>
		private Texture2D MakeTexture(byte[] result, out bool isNative)
		{
			Texture2D newTex = null;
			isNative = false;
			int headerFormat;
			int width, height;
			// Header codes 1 and 5 take the DDS path, with 5 passed as the flag, and isNative is
			// set so ApplyTexture flips V. Anything else is decoded by LoadImage, which resizes
			// the 1x1 RGBA32 placeholder to the image size.
			headerFormat = TextureUtility.IsDDSHeader(result, out width, out height);
			if (headerFormat == 1
				|| headerFormat == 5)
			{
				// DDS。ZLIBなし
				newTex = TextureUtility.MakeDDSTexture(result, width, height, headerFormat == 5);
				isNative = true;
			}
			else
			{
				newTex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
				newTex.LoadImage(result);
				newTex.filterMode = FilterMode.Bilinear;
				newTex.anisoLevel = 1;
			}
			return newTex;
		}
		/// <summary>
		/// サムネイル表示状態に遷移した、あるいは遷移しているサムネイルコンポーネントにダウンロードしたサムネイルデータをセットする。
		/// </summary>
		/// <param name="result"></param>
		/// <param name="loading"></param>
		private void MakeAndRegistNewThumbnailTexture(byte[] result, IW_Thumbnail loading)
		{
			Texture2D new_tex = null;
			bool isNative;
			new_tex = MakeTexture(result, out isNative);
			if (loading != null)
			{
				// Applied first, then registered under the thumbnail's file name, so later
				// DisplayThumbnail calls find it in the texture manager.
				ApplyThumbnailRenderer(new_tex, loading, isNative);
				thumbnailTextureManager_.RegistImmidiate(new_tex, loading.ThumbnailFileName, ThumbnailTextureManager.TexturePosition.DeleteType.Countdown, isNative);
			}
		}
		/// <summary>
		/// 画像をサムネイルコンポーネント表示部分に適用する
		/// </summary>
		/// <param name="newTex">貼る画像。</param>
		/// <param name="thumbnail"></param>
		public void ApplyTexture(Texture2D newTex, IW_Thumbnail thumbnail, bool isNative)
		{
			// A mesh takes precedence over a sprite. The texture goes into the named property if
			// it is non-empty and the material has it; otherwise it goes into mainTexture.
			if (thumbnail.DisplayMesh != null)
			{
				string textureName = thumbnail.DisplayMeshTextureName;
				if (textureName != "" && thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.HasProperty(textureName))
				{
					Texture tex = thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.GetTexture(textureName);
					thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.SetTexture(textureName, newTex);
				}
				else
				{
					Texture tex = thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTexture;
					thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTexture = newTex;
				}
				// 無駄な処理だが一通りはやっておく。
				if (isNative)
				{
					// DDS textures get a V scale of -1, and all others get +1.
					thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1.0f, -1.0f);
				}
				else
				{
					thumbnail.DisplayMesh.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1.0f, 1.0f);
				}

				// 初期サイズでの割合
				Vector3 parentLossyScale = thumbnail.DisplayMesh.transform.parent == null ? Vector3.one : thumbnail.DisplayMesh.transform.parent.lossyScale;
				Vector3 invertInit = new Vector3(
					parentLossyScale.x == 0 ? 0 : 1.0f / parentLossyScale.x,
					parentLossyScale.y == 0 ? 0 : 1.0f / parentLossyScale.y,
					parentLossyScale.z == 0 ? 0 : 1.0f / parentLossyScale.z);
				Vector3 aspectInit = thumbnail.InitLossyScale;
				// 縦長横長
				float image_aspect = newTex.height > newTex.width ? (float)newTex.width / newTex.height : (float)newTex.height / newTex.width;
				Vector3 proto_only_aspect = newTex.height > newTex.width ? new Vector3(image_aspect, 1.0f, 1.0f) : new Vector3(1.0f, image_aspect, 1.0f);
				thumbnail.DisplayMesh.transform.localScale = new Vector3(proto_only_aspect.x * aspectInit.x * invertInit.x, proto_only_aspect.y * aspectInit.y * invertInit.y, proto_only_aspect.z * aspectInit.z * invertInit.z);

				if (!thumbnail.gameObject.activeSelf)
				{
					thumbnail.gameObject.SetActive(true);
				}
			}
			else if (thumbnail.DisplaySprite != null)
			{
				Sprite old_spr = thumbnail.DisplaySprite.sprite;
				Texture2D sprite_tex = newTex;
				// A null texture returns before the sprite or scale change.
				if (sprite_tex == null)
				{
					return;
				}
				Sprite new_spr = Sprite.Create(sprite_tex, new Rect(0, 0, sprite_tex.width, sprite_tex.height), new Vector2(0.5f, 0.5f));
				thumbnail.DisplaySprite.sprite = new_spr;
				// スケール補正
				Vector2 spriteScale = new Vector2(1, 1);
				// Scale comes from GetScaleByMesh when a reference mesh is set. Otherwise
				// DisplaySpriteSizeDirect is used if either of its components is non-zero, and
				// (1,1) if not.
				if (thumbnail.SpriteSizeReferenceMesh != null)
				{
					// ↓メッシュ見て自動調整する方式
					float referScale = GetScaleByMesh(new Vector2(sprite_tex.width, sprite_tex.height), thumbnail.SpriteSizeReferenceMesh.gameObject);
					spriteScale.x = referScale;
					spriteScale.y = referScale;
				}
				else
				{
					// ↓自動計算さておく方式
					if (thumbnail.DisplaySpriteSizeDirect.x != 0 || thumbnail.DisplaySpriteSizeDirect.y != 0)
					{
						spriteScale = thumbnail.DisplaySpriteSizeDirect;
					}
				}
				thumbnail.DisplaySprite.transform.localScale = new Vector3(spriteScale.x, spriteScale.y, 1);

				if (!thumbnail.gameObject.activeSelf)
				{
					thumbnail.gameObject.SetActive(true);
				}
			}
		}
		/// <summary>
		/// 画像を適用した後に、前のサムネイル画像リソースを開放する。この順序でないと、
		/// UVアニメ中の貼りかえの場合に瞬間的に真っ白になる。
		/// </summary>
		/// <param name="newTex"></param>
		/// <param name="thumbnail"></param>
		public void ApplyThumbnailRenderer(Texture2D newTex, IW_Thumbnail thumbnail, bool isNative)
		{
			// IsOn is read before the texture is applied, and the texture entry under
			// ThumbnailFileName is counted down only if the thumbnail was already on beforehand.
			bool wasOn = thumbnail.IsOn;
			ApplyTexture(newTex, thumbnail, isNative);

			thumbnail.IsOn = true;
			if (wasOn)
			{
				// 描画中に描画先テクスチャが開放されて死ぬことがあり得る。
				thumbnailTextureManager_.Unregist(thumbnail.ThumbnailFileName, ThumbnailTextureManager.TexturePosition.DeleteType.Countdown);
			}
		}
	}
}
