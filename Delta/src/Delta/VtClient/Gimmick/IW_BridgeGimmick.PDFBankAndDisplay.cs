/*
 * Handles three jobs for world gimmicks: removing objects and syncing that removal over the
 * network, syncing OnTimer trigger times, and loading and showing PDFs from the world's PDF bank.
 * pdfEmbededList_ is the shared state for the PDF part, and an index into it (the "bank assign")
 * is kept equal to the matching index in the bank's PDFList_. MakeBuildedPDFList builds that list
 * first, and AppendPDFList and OverridePDFURL add to it or replace entries. SetPDFDisplay then
 * either drives the old viewer and its popup paging, or drives an IW_PDFDisplay mesh through
 * GetPDFListMember and the thumbnail texture cache. The network actions all follow the same shape:
 * a Send method packs a flag and values into a byte array for SendSynchronize, and the matching
 * Receive method unpacks them and applies them locally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.VtClient.Gimmick.PDF;
using IwSdk;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.World;
using Newtonsoft.Json;
using Paroxe.PdfRenderer;
using UnityEngine;
using VRM;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// IWのギミックからアクセスするクラスです。
    /// </summary>
	public partial class IW_BridgeGimmick : MonoBehaviour
    {
        #region プロパティ

        /// <summary>
        /// 埋め込みPDFリストを参照します。
        /// </summary>
        public List<BuildedPDF> pdfEmbededList { get { return pdfEmbededList_; } }
        /// <summary>
        /// ビルド時のPDF_Displayビューワーのリストを参照します。
        /// </summary>
        public List<IW_PDFDisplay> pdfDisplayList { get { return pdfDisplayList_; } }
        /// <summary>
        /// ギミックから操作している通常ビューワーの配列番号を参照します。
        /// </summary>
        public int previewViewerAssign { get { return previewViewerAssign_; } }

        #endregion

        #region Destroy系

        /// <summary>
        /// オブジェクトを削除する
        /// </summary>
        private void DestroyObject(GameObject obj, IW_GimmickAction_ObjectDestroy act, IW_GimmickBase gmk)
        {
            // Nothing at all is destroyed when the object has no sync component or when gmk is
            // null, not even locally.
            IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
            if (sync != null && gmk != null)
            {
                {
                    // When NeedCast is false, the object is only destroyed on this client and
                    // nothing is sent.
                    if (NeedCast(gmk))
                    {
                        // A UUID of 0 with no dynamic relation is handled by removing the entity.
                        // Any other case sends a destroy packet to the world instead.
                        if (sync.UUID == 0 && IW_GimmickSynchronize.GetDynamicRelation(sync) == null)
                        {//ワールドを基準にしたシンクロではない場合（クリエイトの管轄下）
                            DestroyCreateObject(sync);
                        }
                        else
                        {//ワールドを基準にしたシンクロの場合（キャストの場合 or 生成オブジェクト以外はワールドの管轄下）
                            DestroyWorldObject(sync);
                        }
                        // The local object is destroyed right after the removal or the send,
                        // without waiting for the packet to come back.
                        ObjectDestroy(obj.gameObject);
                    }
                    else
                    {//ローカルの場合。キャストの場合でもローカルの場合がある
                        ObjectDestroy(obj.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// ディレクターで作られたオブジェクトを削除する
        /// </summary>
        /// <param name="sync"></param>
        private void DestroyCreateObject(IW_GimmickSynchronize sync)
        {
            // The holder sync on the same GameObject has its own EntityID, so it is removed as a
            // second entity.
            IWClient.Instance.RemoveEntity(sync.EntityID);

            IW_HolderSynchronize holderSync = ((Component)sync).gameObject.GetComponent<IW_HolderSynchronize>();
            if (holderSync != null)
            {
                IWClient.Instance.RemoveEntity(((IW_GimmickSynchronize)holderSync).EntityID);
            }
        }

        /// <summary>
        /// ワールド配置のオブジェクトを削除する
        /// </summary>
        /// <param name="sync"></param>
        private void DestroyWorldObject(IW_GimmickSynchronize sync)
        {
            {
                    // The buffer is created once, at the size the action cluster gives for
                    // ObjectDestroy, and is reused on every call. Its content never changes
                    // because only the leading flag is written.
                    if (destroyObjectBuffer_ == null)
                    {
                        //オブジェクトが削除されることが確定している, 次の内容をもつ byte 配列を作成し、
                        destroyObjectBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.ObjectDestroy)];
                    }
                    // The flag at offset 0 is the same one ReceiveDestroyObject reads, so the two
                    // offsets must stay in step.
                    MrsGen.set_bool(destroyObjectBuffer_, 0, true);

                    //送信！！
                    SendSynchronize(sync, IW_GimmickActionType.ObjectDestroy, destroyObjectBuffer_, false);
                }
            }

        /// <summary>
        /// Destroyパケットを受け取る
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="data"></param>
        private void ReceiveDestroyObject(IW_GimmickSynchronize obj, byte[] data)
        {
            {
                // The object is destroyed only when the flag is true. A packet with a false flag
                // is ignored.
                if (MrsGen.get_bool(data, (uint)0))
                    {
                        Debug.LogError("けさんの？");

                        // The receiving side goes through ObjectDestroy as well, so the delete
                        // delegate, the pickup cleanup and the IsDestroy rule all apply there too.
                        ObjectDestroy(obj.gameObject);
                    }
                }
            }

        /// <summary>
        /// GameObjectを削除する
        /// </summary>
        /// <param name="obj"></param>
        private void ObjectDestroy(GameObject obj)
        {
            // By default the whole GameObject is destroyed. Only an IW_DynamicCreateObjectBase can
            // change that, through IsDestroy.
            bool isDestroy = true;
            if (obj.gameObject.GetComponent<IW_DynamicCreateObjectBase>())
            {
                //必要なデータはStatic創造で保存しておいて、
                //それを取り上げて削除デリゲートを呼び出す
                IW_DynamicCreateObjectBase crt = obj.gameObject.GetComponent<IW_DynamicCreateObjectBase>();
                // The delegate runs before IsDestroy is read, so the delegate can still decide
                // whether the GameObject survives.
                crt.CallDeleteDelegate();
                isDestroy = crt.IsDestroy;
            }
            // PickUpを探してリストから除外
            foreach (IW_Pickup pickup in obj.gameObject.GetComponentsInChildren<IW_Pickup>())
            {
                // Every IW_Pickup under the object is taken out of pickupList_ so the list does
                // not keep pickups that are about to be removed.
                if (pickup != null && pickupList_.Contains(pickup))
                {
                    pickupList_.Remove(pickup);
                }
            }
            
            // When IsDestroy is false, the GameObject stays but loses its creation component and
            // both sync components, so it is no longer a created or synced object.
            if (isDestroy)
                Destroy(obj.gameObject);
            else
            {
                if (obj.GetComponent<IW_DynamicCreateObjectBase>() != null)
                {
                    Destroy(obj.GetComponent<IW_DynamicCreateObjectBase>());
                }

                if (obj.GetComponent<IW_GimmickSynchronize>() != null)
                {
                    Destroy(obj.GetComponent<IW_GimmickSynchronize>());
                }

                if (obj.GetComponent<IW_HolderSynchronize>() != null)
                {
                    Destroy(obj.GetComponent<IW_HolderSynchronize>());
                }
            }
        }

        #endregion

        #region SetOnTimerAction

        /// <summary>
        /// 稼働時刻を設定
        /// </summary>
        /// <param name="obj">対象オブジェクト</param>
        /// <param name="operationTime">操作された時刻</param>
        private void SetOnTimerAction(GameObject obj, double operationTime, short assign)
        {
            IW_GimmickBase gimmick = null;
            // The IW_GimmickBase must be on the object itself. A null object, or one without the
            // component, is skipped with no log.
            if (obj != null && obj.TryGetComponent(out gimmick))
            {
                //Onタイマーのトリガーを探す
                IW_GimmickTriggerCluster[] triggers = gimmick.GetGimmickTriggers(IW_GimmickTriggerType.OnTimer);

                // assign counts only the OnTimer triggers, in the order GetGimmickTriggers returns
                // them. For example, with two such triggers, assign 1 picks the second one and
                // assign 2 logs a warning.
                if (0 <= assign && assign < triggers.Length)
                {
                    // The cast expects every entry of the OnTimer list to be an
                    // IW_GimmickTrigger_OnTimer.
                    IW_GimmickTrigger_OnTimer timer = (IW_GimmickTrigger_OnTimer)triggers[assign];
                    Debug.Log("実行！SetOnTimerActionやりました");
                    // The sender's operation time is written as it is, so every client that
                    // receives the same packet sets the same ExecTime.
                    timer.ExecTime = operationTime; //NOTE : マルチじゃないギミックでも参照しちゃってるけどいいんだろうか
                }
                else
                {
                    Debug.LogWarning("Action index error IW_GimmickAction_OnTimer : " + obj);
                }
            }
        }

        /// <summary>
        /// 稼働時刻をサーバーへ送信
        /// </summary>
        /// <param name="obj">対象オブジェクト</param>
        /// <param name="operationTime">操作された時刻</param>
        private void SendOnTimerAction(GameObject obj, double operationTime, short assign)
        {
            // A null object sends nothing and logs nothing.
            if(obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);

                // A missing or destroyed sync component tests as false here, and the method only
                // logs a warning.
                if (sync)
                {
                    //オブジェクトの SetOnTimerActiond にキャストされた場合に送られてくるデータで、
                    //以下の内容を持つ Byte 配列体を作成し、
                    byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.OnTimer)];
                    // The layout is a bool at offset 0 (1 byte), an f64 at offsets 1 to 8, and an
                    // i16 at offset 9, so the buffer must hold at least 11 bytes.
                    // RecieveOnTimerAction reads the same offsets, so the two methods must change
                    // together.
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_f64(data, 1, operationTime);
                    MrsGen.set_i16(data, 9, assign);

                    //作成した Byte 配列体を Gimmick ID で送信する（送信！！）
                    SendSynchronize(sync, IW_GimmickActionType.OnTimer, data, true);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_OnTimer : " + obj);
                }
            }
        }


        /// <summary>
        /// サーバーからギミック動作を受けた時のシンクロデータを受け取る
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="data"></param>
        private void RecieveOnTimerAction(IW_GimmickSynchronize obj, byte[] data)
        {
            // A packet whose leading flag is false is ignored.
            if (MrsGen.get_bool(data, 0))
            {
                double operationTime = MrsGen.get_f64(data, 1);
                short assign = MrsGen.get_i16(data, 9);

                // The same method is used as for local use, so the trigger index is checked again
                // on every receiving client.
                SetOnTimerAction(obj.gameObject, operationTime, assign);
            }
        }

        #endregion

        #region 現在の再生モードデータ作成

        /// <summary>
        /// PDFの埋め込み一番最初のビルド情報の作成
        /// 埋め込み前に必ず呼んでの
        /// </summary>
        public void MakeBuildedPDFList(IW_PDFBank bank)
        {
            // The list is rebuilt from scratch so that entry i always matches bank.PDFList_[i].
            pdfEmbededList_.Clear();
            // The embedded folder name is looked up once and is used as a prefix for every cache
            // key in the loop.
            string folderName = GetEmbeddedFolderName();
            for (int i = 0; i < bank.PDFList_.Count; i++)
            {
                BuildedPDF newPDF = new BuildedPDF();
                newPDF.isSaveOK_ = bank.PDFList_[i].saveOK_;

                if (bank.PDFList_[i].path_.Contains("https://") || bank.PDFList_[i].path_.Contains("http://"))
                {
                    //webのURLだったら
                    newPDF.url_ = bank.PDFList_[i].path_;

                    //ビルドBankにPDFを入れていたら、set時の時刻が格納されるのでDownloadするか調べる
                    string fileName; uint unixTime;
                    // For embedded URLs the timestamp is the world build time, not a value taken
                    // from the URL.
                    PDFEmbeddedURLtoFileName(newPDF.url_, out fileName, out unixTime);

                    PDFCacheDictionaryData cache = pdfCacheIdManager_.SearchData(folderName + fileName);
                    // A download is queued when nothing is cached or the cache is older than the
                    // build. For example, a cache time of 100 against a build time of 120
                    // downloads again, while a cache time of 120 reuses the cache.
                    if (cache == null || cache.unixTime_ < unixTime)
                    {
                        // Index i is passed along so the downloaded data is stored in this same
                        // entry.
                        AddNewDownloadReserve(new PDFWebDownloadReserve(newPDF.url_, fileName, unixTime, folderName, i));
                    }
                }

                // Every bank entry gets a list entry, whether it is a web URL or not, which keeps
                // the indices aligned.
                pdfEmbededList_.Add(newPDF);
            }
        }

        /// <summary>
        /// 動的なURLをPDFのビルドbankに追加したり、セーブデータが無いかサーチしたり
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isSave"></param>
        public int AppendPDFList(string url, bool isSave)
        {
            // Without a static world object that holds an IW_PDFBank, the method returns -1 and
            // the list is left unchanged.
            GameObject bankObj = instance.FindStaticInWorld();
            IW_PDFBank bank = null;
            if (bankObj != null && bankObj.TryGetComponent(out bank))
            {
                //まず、ビルド情報から過去に同じURLがないか探す
                BuildedPDF newPDF;
                // A URL that is already in the list returns its existing index, so the same URL is
                // never added twice. The isSave value of the repeat call is ignored.
                for (int i = 0; i < pdfEmbededList_.Count; i++)
                {
                    if (pdfEmbededList_[i].url_ == url)
                    {
                        return i;
                    }
                }

                //リストになければ。。。新規作成
                newPDF = new BuildedPDF();
                newPDF.isSaveOK_ = isSave;
                // Marking the entry as an override makes later loads take the file name and
                // timestamp from the "?v=" part of the URL.
                newPDF.isOverride_ = true;
                newPDF.url_ = url;
                pdfEmbededList_.Add(newPDF);
                // The bank is given the same index, so the bank and the list stay aligned.
                bank.AppendBank(pdfEmbededList_.Count - 1, url, isSave);

                return pdfEmbededList_.Count - 1;
            }

            return -1;
        }

        #endregion

        #region PDF再生のための準備
        /// <summary>
        /// PDFの表示。
        /// 新規作成、読み込み成功、スレッドで読み込み完了後、が来てる
        /// </summary>
        /// <param name="pdfURL"></param>
        /// <param name="bankAssign"></param>
        /// <param name="display"></param>
        private void MedialoadOrPiggybackDownload(string pdfURL, int bankAssign, IW_PDFDisplay display, int page, bool isLocal, ViewerType viewerType)
        {
            //ファイル名、更新日時を調べる
            string fileName = ""; uint unixTime = 0; string folderName = "";
            // isOverride_ decides how the name is parsed. Override URLs give a name and timestamp
            // from "?v=" and use an empty folder name. Embedded URLs use the build time and the
            // embedded folder.
            if (pdfEmbededList_[bankAssign].isOverride_)
            {
                string tmpFilename; uint tmpUinxTime;
                PDFOverrideURLtoFileName(pdfURL, out tmpFilename, out tmpUinxTime);
                fileName = tmpFilename; unixTime = tmpUinxTime;
            }
            else
            {
                string tmpFilename; uint tmpUinxTime;
                PDFEmbeddedURLtoFileName(pdfURL, out tmpFilename, out tmpUinxTime);
                fileName = tmpFilename; unixTime = tmpUinxTime;

                folderName = GetEmbeddedFolderName();
            }

            //同じPDFデータがダウンロード中か確認する
            PDFWebDownloadReserve webMake = SearchDownloadingPDF(fileName);
            // If a download of the same file name is already pending, this request is added to it.
            // Its url, folder, time and bank fields are overwritten by the latest caller, and the
            // display is appended so every waiting display is served.
            if (webMake != null)
            {
                //上書きする
                webMake.preDisplayReserve_.url_ = pdfURL;
                webMake.preDisplayReserve_.folderName_ = folderName;
                webMake.preDisplayReserve_.unixTime_ = unixTime;
                webMake.preDisplayReserve_.fileName_ = fileName;
                webMake.preDisplayReserve_.bankAssign_ = bankAssign;

                LoadEndDisplayPDF add = new LoadEndDisplayPDF(display, page, isLocal, viewerType);
                webMake.preDisplayReserve_.loadEndDisplayList_.Add(add);
            }
            else
            {
                //スレッド読み込み中か確認する
                LoadingCachedPDF newMake = null;

                //同じPDFのスレッド読み込みが無ければ新規登録
                newMake = SearchMediaLoadingPDF(fileName);
                // Otherwise the request joins an existing thread load of the same file name, or a
                // new load is created. Either way the display is queued on loadEndDisplayList_ and
                // the document arrives later.
                if (newMake == null)
                {
                    newMake = new LoadingCachedPDF();
                    newMake.url_ = pdfURL;
                    newMake.folderName_ = folderName;
                    newMake.unixTime_ = unixTime;
                    newMake.fileName_ = fileName;
                    newMake.bankAssign_ = bankAssign;

                    loadReservePDF_.Add(newMake);
                }

                LoadEndDisplayPDF add = new LoadEndDisplayPDF(display, page, isLocal, viewerType);
                newMake.loadEndDisplayList_.Add(add);
            }
        }

        /// <summary>
        /// 配列番号から現在の配列の中身を取得します。
        /// </summary>
        private PDFDocument GetPDFListMember(
            IW_PDFBank bank, int bankAssign, int page, bool isLocal, IW_PDFDisplay display, ViewerType viewertype)
        {
            // An index outside the list, such as -1 or Count, returns null.
            if (bankAssign < 0 || pdfEmbededList_.Count <= bankAssign)
            {
                return null;
            }

            // A decoded document is cached on the entry and reused. OverridePDFURL disposes it and
            // clears it, so the next call loads the new URL.
            if (pdfEmbededList_[bankAssign].document_ != null)
            {//すでに解読済み＝解読済みの物を再利用する
                return pdfEmbededList_[bankAssign].document_;
            }

            // When no bank is passed in, it is looked up in the children of the static world
            // object. A missing bank logs an error and returns null.
            if(bank == null)
            {
                GameObject bankObj = GetStaticInWorld();
                if (bankObj != null && (bank = bankObj.GetComponentInChildren<IW_PDFBank>()) != null)
                {

                }
                else
                {
                    Debug.LogError("Missing IW_PDFBank");
                    return null;
                }
            }


            // The URL path runs asynchronously and this method then returns null. Callers such as
            // SetPDFDisplay show nothing now and rely on the queued load-end entry instead.
            string pdfURL = GetPDFURL(bankAssign);
            if (!string.IsNullOrEmpty(pdfURL))
            {//URLが設定されている＝URLで置き換える
                //まずはスレッド読み込みしてみる
                //スレッド中に番号で操作した時は詰む（こっちで吸い取る）
                MedialoadOrPiggybackDownload(pdfURL, bankAssign, display, page, isLocal, viewertype);
            }
            else
            {//URLは省略されているのでビルドした時の情報を参照する
                // Entries without a URL are decoded from the bank's embedded buffer at the same
                // index.
                if (bank.PDFList_[bankAssign].buff_)
                {
                    try
                    {
                        // If decoding throws, the error is logged and document_ stays null, so
                        // null is returned and the next call tries again.
                        pdfEmbededList_[bankAssign].document_ = new PDFDocument(bank.PDFList_[bankAssign].buff_.bytes);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }

                    return pdfEmbededList_[bankAssign].document_;
                }
                else
                {
                    Debug.LogError("PDFDisplay missing buffer : " + bankAssign);
                }
            }
            return null;
        }

        /// <summary>
        /// PDFの参照URLを取得します。
        /// PDFビューワーで、何番のビューワーを操作しているか
        /// </summary>
        /// <param name="bankAssign">PDFビューワーの配列番号</param>
        /// <returns></returns>
        public string GetPDFURL(int bankAssign)
        {
            // An out-of-range index returns an empty string rather than null.
            if (bankAssign < 0 || pdfEmbededList_.Count <= bankAssign)
            {
                return "";
            }
            return pdfEmbededList_[bankAssign].url_;
        }

        /// <summary>
        /// 申請書の何ページめを開きたいか → ビルド時設定のPDFBankのどこから先が開くか
        /// </summary>
        /// <param name="pdfAssign"></param>
        /// <param name="gimmickName"></param>
        /// <returns></returns>
        public int GetBankAssign(int pdfAssign, string gimmickName)
        {
            // The first display with a matching GimmickName and more than pdfAssign entries in its
            // Index list maps the display-local number to a bank index. For example, with Index
            // {4,7}, pdfAssign 1 gives 7. With pdfAssign 2 the search moves on to other displays
            // and may end at -1.
            foreach (IW_PDFDisplay disp in pdfDisplayList_)
            {//表示しているPDF_Displayの中でゆいつの名前をもち
                if (disp.GimmickName == gimmickName && pdfAssign < disp.Index.Count)
                {//配列より小さい値を検索
                    return disp.Index[pdfAssign];
                }
            }
            return -1;
        }

        /// <summary>
        /// PDFの参照URLを変更する
        /// 実行しているのはギミックで、SetPDFのDataFormatの所。
        /// </summary>
        /// <param name="bankAssign">PDFビューワーの配列番号</param>
        /// <param name="over">上書きするURL</param>
        public void OverridePDFURL(int bankAssign, string over)
        {
            // An out-of-range index is ignored and no error is logged.
            if (bankAssign < 0 || pdfEmbededList_.Count <= bankAssign) { return; }
            // Setting the override flag makes later loads of this entry parse the file name and
            // timestamp from "?v=".
            pdfEmbededList_[bankAssign].isOverride_ = true;
            pdfEmbededList_[bankAssign].url_ = over;

            //キャッシュされてるものを開放する
            pdfEmbededList_[bankAssign].bytes_ = null;
            // The old document is disposed before the reference is cleared, and the cached bytes
            // are dropped with it, so the next display has to load the new URL.
            if (pdfEmbededList_[bankAssign].document_ != null)
            {
                pdfEmbededList_[bankAssign].document_.Dispose();
                pdfEmbededList_[bankAssign].document_ = null;
            }

            try
            {
                string fileName = "";
                uint unixTime = 0;
                PDFOverrideURLtoFileName(over, out fileName, out unixTime);

                // Override entries are cached under the bare file name with no folder, while
                // embedded entries are cached under the folder name plus the file name.
                PDFCacheDictionaryData cache = pdfCacheIdManager_.SearchData(fileName);
                // The freshness rule is the same as in MakeBuildedPDFList, except the timestamp
                // comes from the URL's "?v=" value.
                if (cache == null || cache.unixTime_ < unixTime)
                {
                    // The empty folder name matches what MedialoadOrPiggybackDownload uses for
                    // override entries.
                    AddNewDownloadReserve(new PDFWebDownloadReserve(over, fileName, unixTime, "", bankAssign));
                    Debug.Log("PDFCache : OverridePDF Regist");
                }
                else
                {
                    Debug.Log("PDFCache : OverridePDF found");
                }
            }
            catch(Exception e)
            {
                Debug.LogError("PDFCache : Error in OverridePDFURL : " + e.ToString());
            }
        }
        /// <summary>
        /// PDFURLからファイル名に直します。
        /// </summary>
        /// <param name="url"></param>
        /// <param name="filename"></param>
        /// <param name="unixTime"></param>
        /// <returns></returns>
        private bool PDFEmbeddedURLtoFileName(string url, out string fileName, out uint unixTime)
        {
            bool result = false;
            fileName = "";
            unixTime = 0;
            try
            {
                // When the URL has no "/", LastIndexOf gives -1, and adding 1 makes the whole
                // string the name.
                string urlPDFName = url.Substring(url.LastIndexOf("/") + 1);
                // Anything from "?" onward is removed. For example, ".../doc.pdf?x=1" becomes
                // "doc.pdf", and then "doc".
                int find = urlPDFName.IndexOf("?");
                if (find >= 0)
                {//日本語ファイル名の場合パラメーター？以降を削除して拡張子だけ残す
                    urlPDFName = urlPDFName.Substring(0, find);
                }

                // When the name has no ".pdf", fileName stays empty, yet the method still returns
                // true.
                find = urlPDFName.LastIndexOf(".pdf");
                if (find >= 0)
                {//拡張子を付けているので在留すれば拡張子を落としてIDにする
                    fileName = urlPDFName.Substring(0, find);
                }

                //返却
                unixTime = (uint)worldBuildUnixTime_;
                result = true;
            }
            catch (Exception e)
            {
                Debug.LogError("Error in PDFEmbeddedURLtoFileName : " + e.ToString());
            }

            return result;
        }
        /// <summary>
        /// 上書きPDFのURLをファイル名にする
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileName"></param>
        /// <param name="unixTime"></param>
        /// <returns></returns>
        private bool PDFOverrideURLtoFileName(string url, out string fileName, out uint unixTime)
        {
            bool result = false;
            fileName = "";
            unixTime = 0;
            try
            {
                //URLにファイル名がバリとついてるのでファイル名に戻す。。。愛情の面から上書きしてる
                string urlPDFName = url.Substring(url.LastIndexOf("/") + 1);
                // For example, "a/b/doc.pdf?v=42" gives the name "doc.pdf" and the time 42, so
                // override names keep their extension. A URL with no "?v=" makes the next
                // Substring throw, and a value that is not a number or does not fit in uint makes
                // Parse throw. In both cases the method returns false with empty outputs.
                string timeStamp = urlPDFName.Substring(urlPDFName.LastIndexOf("?v=") + 3);
                string urlFileName = urlPDFName.Substring(0, urlPDFName.LastIndexOf("?v="));

                //返却
                uint unix = uint.Parse(timeStamp);
                fileName = urlFileName;
                unixTime = unix;
                result = true;
            }
            catch (Exception e)
            {
                Debug.LogError("Error in OverridePDFURL : " + e.ToString());
            }

            return result;
        }

        #endregion

        #region PDF回りの操作

        /// <summary>
        /// プレビュー板が通常ビューワーの時現在表示しているPDFを保存します
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="filePath">ファイルパス</param>
        public void SaveCurrentViewerPDF(string fileName, string filePath)
        {
            // The save uses previewViewerAssign_, which is whatever index the old viewer was last
            // given.
            SavePDFDocument(previewViewerAssign_, fileName, filePath);
        }
        /// <summary>
        /// プレビュー板が通常ビューワーの時現在表示しているPDFの保存が可能かを返します
        /// </summary>
        /// <returns>False=保存が許可されていない、True=保存が許可されている</returns>
        public bool IsSaveCurrentViewerPDFOK()
        {
            return IsPDFSaveOK(previewViewerAssign_);
        }


        /// <summary>
        /// PDF保存の配列番号から、セーブOKかどうか返します
        /// </summary>
        public bool IsPDFSaveOK(int bankAssign)
        {
            // An invalid index logs an error and returns false instead of throwing.
            if (bankAssign < 0 || pdfEmbededList_.Count <= bankAssign)
            {
                Debug.LogError("PDF配列番号が不正です " + bankAssign);
                return false;
            }
            return pdfEmbededList_[bankAssign].isSaveOK_;
        }

        /// <summary>
        /// PDFを保存してる場合は表示しているPDFを保存します。
        /// 配列番号は　display.Index[page]　で参照可。
        /// </summary>
        private void SavePDFDocument(int bankAssign, string fileName, string filePath)
        {
            if (bankAssign < 0 || pdfEmbededList_.Count <= bankAssign)
            {
                Debug.LogError("PDF配列番号が不正です " + bankAssign);
                return;
            }

            // Permission is checked again here, so callers do not need to call IsPDFSaveOK first.
            if (!pdfEmbededList_[bankAssign].isSaveOK_)
            {
                Debug.LogError("保存不可です " + bankAssign);
                return;
            }

            // When no bytes are available for the entry, nothing is saved and nothing is logged.
            byte[] contents = GetPDFDataBytesByAssign(bankAssign);
            if (contents != null)
            {
                bool addFileExtension = false;
                // && binds tighter than ||, so ".pdf" is added when the name is shorter than 4
                // characters or does not end in ".pdf" in any case. For example, "report" becomes
                // "report.pdf", "A.PDF" is kept as it is, and "pdf" becomes "pdf.pdf".
                if (fileName.Length >= 4 && fileName.Substring(fileName.Length - 4, 4).ToLower() != ".pdf" || fileName.Length < 4)
                {
                    addFileExtension = true;
                }

                if (addFileExtension)
                {
                    fileName = fileName + ".pdf";
                }


                // The write is handed to the loader of the IW_Bridge singleton, and completion
                // arrives at PDFSaveDoneDelegate.
                var loader = SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader();
                loader.StartSave
                    (fileName
                    , filePath
                    , contents
                    , PDFSaveDoneDelegate
                    , null);
            }
        }


        /// <summary>
        /// The save callback has an empty body, so the file name, data, reason and sequence id it
        /// receives are not used and the caller is not told the outcome.
        /// </summary>
        public static void PDFSaveDoneDelegate
            (string fileName
            , string filePath
            , byte[] result
            , ThreadFileLoader.Reason reason
            , ulong seqId
            , CallbackContext context)
        {
        }


        #endregion



        /// <summary>
        /// 指定番号の表示ビューワーを返します
        /// </summary>
        /// <param name="assign"></param>
        /// <returns></returns>
        public IW_PDFDisplay SearchPDFDisplayByBankAssign(int assign)
        {
            // Displays are searched in list order, and the first one whose Index contains assign
            // is returned. If none does, the result is null.
            foreach (IW_PDFDisplay disp in pdfDisplayList_)
            {
                foreach (int each in disp.Index)
                {
                    if (assign == each)
                    {
                        return disp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// ネットからPDFをダウンロードして表示する
        /// 前interactionを使っているほうが引っかかるが、送ってきたURL（文字列）で実装する
        /// </summary>
        /// <param name="url"></param>
        /// <param name="interaction"></param>
        /// <returns></returns>
        private IEnumerator PDFDownloadCoroutine(IW_PDFBank bank, string url, WebReservedPDF newMake)
        {
            Debug.Log("Start Download document " + url);

            // cancel is captured by the popup's cancel lambda, so pressing cancel sets this local
            // and the loop below sees it.
            bool cancel = false;

            PopupCommonProgress bar = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_Progress", false, true) as PopupCommonProgress;
            bar.Initialize(
                "NowLoading...",
                null,
                (Action)(() => { cancel = true; }),
                true
                );

            // The using block disposes the request whenever the coroutine leaves it, including
            // through yield break.
            using (PDFWebRequest www = new PDFWebRequest(url))
            {
                www.SendWebRequest();

                Debug.Log("Downloading document... " + url);
                // The loop polls once per frame. Cancellation is checked before the progress
                // update, so a cancelled download leaves the loop without a final progress value.
                while (!www.isDone)
                {
                    yield return null;

                    if (cancel)
                    {
                        break;
                    }

                    bar.progress = www.downloadProgress;
                }

                // The reserve is removed whether the download succeeded, failed or was cancelled,
                // so later requests for the same file no longer attach to it.
                downloadingPDF_.Remove(newMake);

                // On error or cancel the coroutine ends here; the popup is closed unless it was
                // cancelled, since a cancelled popup is assumed to have closed itself.
                if (www == null || !string.IsNullOrEmpty(www.error) || !www.isDone || cancel)
                {
                    // エラー処理
                    if (!cancel)
                    {
                        bar.Close(null);
                    }
                    yield break;
                }

                PDFDocument doc = new PDFDocument(www.bytes, "");
                // The bytes and the document are stored on the entry, so GetPDFListMember reuses
                // the document and saving can reuse the bytes.
                pdfEmbededList_[newMake.assign_].bytes_ = www.bytes;
                pdfEmbededList_[newMake.assign_].document_ = doc;

                if (doc != null)
                {
                    // When there is no display target, the document goes to the old viewer, and
                    // the popup paging is wired the same way as in SetPDFDisplay.
                    if (newMake.displayTarget_ == null)
                    {//レーザーポインタで表示する
                        MakeViewer(newMake.assign_, newMake.page_, newMake.isLocal_, bank);
                        if (AppConfig.projectId == AppConfig.ProjectId.Pike &&
                            popup != null)
                        {
                            // page is a captured local shared by the Next, Prev and OnUpdate
                            // lambdas. NextAction and PrevAction change it through ref, so reload
                            // always sees the page reached last.
                            int page = newMake.page_;
                            bool isLocal = newMake.isLocal_;
                            int assign = newMake.assign_;
                            int maxPage = doc.GetPageCount();
                            popup.NextAction = () => NextAction(assign, ref page, isLocal, bank, maxPage);
                            popup.PrevAction = () => PrevAction(assign, ref page, isLocal, bank, maxPage);

                            popup.OnUpdate = (bool d) =>
                            {
                                leftDirection = d;
                                reload(bank, assign, page);
                            };

                        }
                    }
                    else
                    {//ギミックで生成直角ビューワーを操作する
                        // A gimmick display gets the document applied directly at the page stored
                        // in the reserve.
                        ApplyPDF(doc, newMake.displayTarget_, newMake.assign_, newMake.page_);
                    }
                }
            }

            // The popup is closed on success too, but never after a cancel, the same rule as on
            // the error path.
            if (!cancel)
            {
                bar.Close(null);
            }
        }

        #region PDFをテクスチャとしてメッシュレンダラーに書き込む

        //IwSdk/Component/Gimmick/Gadget/IW_PDFDisplayBase.cs参照
        /// <summary>
        /// ページ送りの計算をします。戻り値設定後に SetCurrentDisplay を実行してください。
        /// </summary>
        /// <param name="operation">ボタン操作の種類</param>
        /// <param name="currentIsDisp">現在の表示状態</param>
        /// <param name="currentPage">現在のページ数</param>
        /// <param name="maxPage">PDFの最大ページ数</param>
        /// <param name="pdfBankId">ビルド時にPDF_Displayビューワーに参照を設定しているビルド情報の配列番号</param>
        /// <param name="pageId">PDFビューワーで表示開始するページ</param>
        /// <param name="setDisp">設定後の表示状態</param>
        /// <param name="setPage">設定後の表示ページ番号</param>
        /// <returns>True=反映されました</returns>
        private bool PDFOperation(
            IW_PDFDisplay.Operation operation, bool currentIsDisp, int currentPage, int currentPDF, int maxPage, int pdfBankId, int pageId, ref bool setDisp, ref int setPage, ref int setPDF)
        {
            // Next and Back return false while the viewer is hidden, meaning the page changed but
            // there is nothing to redraw. An unlisted operation returns false and leaves every ref
            // value unchanged.
            bool disped = false;

            switch (operation)
            {
                // Grab only toggles visibility and keeps the current page and PDF.
                case IW_PDFDisplay.Operation.Grab:
                    //だたレーザーでつかんだだけ。表示切り替わらないPDF_Note
                    setDisp = !currentIsDisp;
                    setPage = currentPage;
                    setPDF = currentPDF;
                    disped = true;
                    break;
                case IW_PDFDisplay.Operation.Next:
                    //PDF_Noteの表示を切り替えます
                    setDisp = currentIsDisp;
                    // Paging wraps around. For example, with maxPage 5, page 4 goes to 0.
                    setPage = currentPage + 1;
                    if (setPage >= maxPage)
                    {
                        setPage = 0;
                    }
                    setPDF = currentPDF;
                    disped = currentIsDisp;
                    break;
                case IW_PDFDisplay.Operation.Back:
                    //PDF_Noteの表示を切り替えます
                    setDisp = currentIsDisp;
                    // With maxPage 5, page 0 wraps to 4.
                    setPage = currentPage - 1;
                    if (setPage < 0)
                    {
                        setPage = maxPage - 1;
                    }
                    setPDF = currentPDF;
                    disped = currentIsDisp;
                    break;
                case IW_PDFDisplay.Operation.Display:
                    //PDF_Noteにセットしたビューワーを表示します
                    setDisp = true;
                    //ページ編集があれば書き込みます
                    setPage = (pdfBankId >= 0) ? (pageId) : (currentPage);
                    //ビューワー編集があれば書き込みます
                    setPDF = (pdfBankId >= 0) ? (pdfBankId) : (currentPDF);
                    disped = true;
                    break;
                case IW_PDFDisplay.Operation.Mini:
                    //ビューワーが表示されていれば非表示にします
                    setDisp = false;
                    disped = true;
                    break;
            }

            return disped;
        }

        /// <summary>
        /// ビューワーにPDFの 適切な ページを設定して表示・非表示にします
        /// </summary>
        /// <param name="obj">表示に使用する PDF_Display のあるオブジェクト</param>
        /// <param name="isDisp">表示に切り替えるかどうか、真で表示</param>
        /// <param name="assign">ビルド時に PDF_Display にセットしている ビルド情報 の配列番号</param>
        /// <param name="page">表示するページ数、０ページ目が１</param>
        public void SetPDFDisplay(GameObject obj, bool isDisp, int assign, int page, ViewerType isViewer, bool isLocal)
        {
            IW_PDFBank bank = null;
            // The bank is looked up in the children of the static world object. Without one, an
            // error is logged and nothing else changes.
            GameObject bankObj = GetStaticInWorld();
            if (bankObj != null && (bank = bankObj.GetComponentInChildren<IW_PDFBank>()) != null)
            {

            }
            else
            {
                Debug.LogError("Missing IW_PDFBank");
                return;
            }

            // OldViewer drives the shared viewer and the bank's display state. Every other viewer
            // type drives the IW_PDFDisplay on obj.
            if (isViewer == ViewerType.OldViewer)
            {
                #region 指定名称の通常ビューワーを参照して申請書の開閉状態を反映
                int maxPage = 0;
                if (isDisp)
                {
                    // Buffering viewers are erased before each show, even when the document turns
                    // out to be still loading.
                    EraseAllBufferingPDFViewer();

                    // For an entry that is still loading, doc is null, so maxPage stays 0 and
                    // MakeViewer is left to the code that runs when the load ends.
                    PDFDocument doc = GetPDFListMember(bank, assign, page, isLocal, null, ViewerType.OldViewer);
                    if (doc != null)
                    {
                        // The lambdas capture maxPage as it is here. When it is 0, page < maxPage
                        // - 1 can never be true, so forward paging does nothing.
                        maxPage = doc.GetPageCount();
                        MakeViewer(assign, page, isLocal, bank);
                    }

                    if (AppConfig.projectId == AppConfig.ProjectId.Pike &&
                        popup != null)
                    {
                        // The parameter page is captured and is shared by all three lambdas, so
                        // each paging step carries on from the page the previous one reached.
                        popup.NextAction = () => NextAction(assign, ref page, isLocal, bank, maxPage);
                        popup.PrevAction = () => PrevAction(assign, ref page, isLocal, bank, maxPage);

                        popup.OnUpdate = (bool d) =>
                        {
                            leftDirection = d;
                            reload(bank, assign, page);
                        };

                    }
                }
                else
                {
                    // Closing calls MakeViewer with index -1 and no bank.
                    MakeViewer(-1, 0, isLocal, null);
                }


                // The bank state is updated even when the document is not ready yet, in which case
                // maxPage is 0.
                bank.SetCurrentDisplay(isDisp, assign, page, maxPage);
                #endregion
            }
            else
            {
                IW_PDFDisplay disp;
                if (obj != null && obj.TryGetComponent(out disp))
                {
                    // A thumbnail is a single texture, so the page count passed on is always 1.
                    if (disp.IsThumbnail)
                    {//インタラクションサムネイルモードだったら「１ページだけ」で決め打ちする
                        if (isDisp)
                        {
                            // assign is local to the display. GetBankIndex turns it into the bank
                            // index, which is the texture key used here.
                            int arrayAssign = disp.GetBankIndex(assign);
                            if (!string.IsNullOrEmpty(disp.ThumbnailFileName))
                            {
                                //読み込んだテクスチャマネージャーからID検索
                                Texture2D tex = pdfTextureManager_.IncrementIfFind(arrayAssign, page, global::Delta.VtClient.Gimmick.PDF.PDFTextureManager.TexturePosition.DeleteType.Countdown);
                                if (tex == null)
                                {
                                    //ダウンロード中か調べる
                                    PDFWebDownloadReserve webMake = SearchDownloadingThumbnail(disp.ThumbnailFileName);
                                    // A thumbnail already being downloaded under the same name
                                    // gets this display added to its list, and the method returns,
                                    // so nothing is shown until the download completes.
                                    if (webMake != null)
                                    {
                                        webMake.preDisplayReserve_.fileName_ = disp.ThumbnailFileName;
                                        webMake.preDisplayReserve_.bankAssign_ = arrayAssign;

                                        LoadEndDisplayPDF add = new LoadEndDisplayPDF(disp, page, isLocal, ViewerType.None);
                                        webMake.preDisplayReserve_.loadEndDisplayList_.Add(add);
                                        return;
                                    }

                                    //スレッド読み込み中か確認する
                                    LoadingCachedPDF newMake = null;

                                    //同じPDFのスレッド読み込みが無ければ新規登録
                                    newMake = SearchMediaLoadingThumbnail(disp.ThumbnailFileName);
                                    // Thumbnail loads are queued on loadReserveThumbnail_,
                                    // separate from PDF loads, and SetCurrentDisplay is not called
                                    // until they finish.
                                    if (newMake == null)
                                    {
                                        newMake = new LoadingCachedPDF();
                                        newMake.fileName_ = disp.ThumbnailFileName;
                                        newMake.bankAssign_ = arrayAssign;

                                        loadReserveThumbnail_.Add(newMake);
                                    }

                                    LoadEndDisplayPDF addLoad = new LoadEndDisplayPDF(disp, page, isLocal, ViewerType.None);
                                    newMake.loadEndDisplayList_.Add(addLoad);
                                }
                                else
                                {
                                    // A cached texture is shown at once with a page count of 1.
                                    ApplyTextureMesh(tex, disp);
                                    disp.SetCurrentDisplay(true, assign, page, 1);
                                }
                            }
                            else
                            {
                                Debug.LogError("Thumbnail name not found :  gimmickname=" + disp.GimmickName);
                            }
                        }
                        else
                        {
                            // Hiding does not need the bank index or a texture lookup.
                            HidePDFMesh(disp);
                            disp.SetCurrentDisplay(isDisp, assign, page, 1);
                        }
                    }
                    else
                    {//通常モードだったら
                        int maxPage = 0;
                        int arrayAssign = disp.GetBankIndex(assign);
                        // An assign that maps to no bank index does nothing, not even hiding the
                        // mesh.
                        if (arrayAssign >= 0)
                        {
                            if (isDisp)
                            {
                                PDFDocument doc = GetPDFListMember(bank, arrayAssign, page, isLocal, disp, ViewerType.None);
                                // A load that is still pending returns null, so the display state
                                // is not updated now. The queued load-end entry carries the
                                // display and the page.
                                if (doc != null)
                                {
                                    maxPage = doc.GetPageCount();
                                    ApplyPDF(doc, disp, arrayAssign, page);
                                    disp.SetCurrentDisplay(isDisp, assign, page, maxPage);
                                }
                            }
                            else
                            {
                                HidePDFMesh(disp);
                                // Hiding records a page count of 0.
                                disp.SetCurrentDisplay(isDisp, assign, page, maxPage);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region PDFビューワー操作

        /// <summary>
        /// leftDirection decides which button moves forward. Page 0 stands alone and later pages go
        /// in pairs: 0→1→3→5, and backward 5→3→1→0. With maxPage 6, page 3 moves to 5, then stops
        /// because 5 &lt; 5 fails. With maxPage 5, page 3 stops because 3 + 2 &lt; 5 fails.
        /// </summary>
        private void NextAction(int assign, ref int page, bool isLocal, IW_PDFBank bank, int maxPage)
        {
            int original = page;
            if (leftDirection)
            {
                if (page < maxPage - 1 && (page == 0 || page + 2 < maxPage))
                {
                    page++;
                    if (page != 1)
                        page++;
                    MakeViewer(assign, page, isLocal, bank);
                }
            }
            else
            {
                if (page > 0)
                {
                    page--;
                    if (page != 0)
                        page--;
                    MakeViewer(assign, page, isLocal, bank);
                }
            }
            Debug.Log("PAGE " + original + " to " + page);
        }

        /// <summary>
        /// Mirrors NextAction with the two directions swapped, so the same pair steps and limits
        /// apply.
        /// </summary>
        private void PrevAction(int assign, ref int page, bool isLocal, IW_PDFBank bank, int maxPage)
        {
            int original = page;
            if (leftDirection)
            {
                if (page > 0)
                {
                    page--;
                    if (page != 0)
                        page--;
                    MakeViewer(assign, page, isLocal, bank);
                }
            }
            else
            {
                if (page < maxPage - 1 && (page == 0 || page + 2 < maxPage))
                {
                    page++;
                    if (page != 1)
                        page++;
                    MakeViewer(assign, page, isLocal, bank);
                }
            }
            Debug.Log("PAGE " + original + " to " + page);
        }

        /// <summary>
        /// PDFを書き写す所
        /// </summary>
        public static Texture2D MakePDFTexture(PDFDocument pdfDocument, int page)
        {
            Texture2D tex = null;
            // An invalid document returns a null texture.
            if (pdfDocument.IsValid)
            {
                //そうちゃくおえたらあらためて最大ページ数を取得
                int pageCount = pdfDocument.GetPageCount();
                // The page is wrapped into range, and C# % keeps the sign. For example, with 10
                // pages, 12 becomes 2 and -1 becomes -1 + 10 = 9.
                page %= pageCount;
                if (page < 0) page += pageCount;

                Vector2 size = pdfDocument.GetPageSize(page);
                Debug.Log("page texture size " + pdfDocument.GetPageSize(page));
                // The renderer is disposed after rendering, while the texture it returns is kept.
                using (PDFRenderer pdfRenderer = new PDFRenderer())
                {
                    Vector2 modified = new Vector2();
                    // Pike renders at the page's own size. Other projects pass the size through
                    // TextureResize first.
                    if (AppConfig.projectId == AppConfig.ProjectId.Pike)
                    {
                        modified = size;
                    }
                    else
                    {
                        modified = TextureResize(size);
                    }

                    tex = pdfRenderer.RenderPageToTexture(
                        pdfDocument.GetPage(page), (int)modified.x, (int)modified.y);
                    // Every rendered texture is set to bilinear filtering with anisotropic level
                    // 8.
                    tex.filterMode = FilterMode.Bilinear;
                    tex.anisoLevel = 8;
                }
            }
            return tex;
        }
        #endregion
    }
}
