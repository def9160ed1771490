/*
 * Queues downloaded or locally read binaries and turns them, strictly one at a time, into
 * additively loaded scenes, GameObjects or VRM models, reporting each result through the request's
 * callback context. StartBundleLoadAsync decides between a cached file, found through the
 * ModelIDManager index, and a server download; both routes end in AddAsyncAvatorList, which
 * appends an AsyncBinaryStore to waitAsyncList_. Update works only on the head of that list: it
 * sniffs the byte format, sends encrypted data through the crypt manager to DecryptDelegate, then
 * runs CreateBundleAndAsset or the VRM delegate, and once the head has ended it caches a fresh
 * download or deletes a failed cache entry before removing it. Update also re-encrypts and writes
 * the ID index whenever the manager's date moves on. Initialize, called directly or from Start,
 * must run first, because it creates the child managers and the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Delta.Network.Container;
using IwSdk.Common;
using Constant = IwSdk.Common.Constant;
using Delta.Device;
using UniRx;
using Delta.Core.Utility;
using Delta.Ui.Common.Loading;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// バイナリ読み込みのマネージャ
    /// </summary>
    public class AsyncBundleLoader : MonoBehaviour
    {
        /// <summary>
        /// Version sentinel: with this value StartBundleLoadAsync skips the version comparison, so
        /// any cached file for the ID is used.
        /// </summary>
        public const int EXTRA_VERSION_NOCOMPARE = -1;
        public const int EXTRA_VERSION_NOCACHE = -2;

        public string AccountToken
        {
            set { accountToken_ = value; }
        }

        public string CharacterUUID
        {
            set { characterUUID_ = value; }
        }

        public string WebURL
        {
            get { return URL_; }
            set { URL_ = value; }
        }

        private string accountToken_ = "";
        private string characterUUID_ = "";
        /// <summary>
        /// Notifiers are kept here while NotifyProgress returns false, and Update polls each one
        /// every frame until it returns true.
        /// </summary>
        private List<WebRequestProgressNotifier> progressItems_ = new List<WebRequestProgressNotifier>();
        /// <summary>
        /// Grows by one line for each failed item in Update and is not cleared in this class;
        /// DumpString reads it.
        /// </summary>
        private List<string> substanceFailLog_ = new List<string>();
        /// <summary>
        /// Holds only the most recent failure text; GetFailString hands it out once.
        /// </summary>
        private string failDisplayString_ = "";
        private string URL_ = "";

        /// <summary>
        /// 非同期のデリゲート
        /// </summary>
        /// <param name="isSuccess">読み込み成功か</param>
        /// <param name="requestName">リクエストしたファイル名</param>
        /// <param name="assetName">アセット名</param>
        /// <param name="isInstantiated">インスタンス化されているか</param>
        /// <param name="femaleMotion">夢魔セットのモーションを使用するか</param>
        /// <param name="obj">アセットバンドルから取得したオブジェクト</param>
        /// <param name="context">コンテキスト</param>
        public delegate bool AsyncDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, UnityEngine.Object obj, AsyncBundleCallbackContext context);

        /// <summary>
        /// 独自形式のVRMかどうかを判定するデリゲート
        /// </summary>
        public delegate bool IsRawVRMDelegate(byte[] origin);

        /// <summary>
        /// バイナリから独自形式のVRMを生成するデリゲート
        /// </summary>
        public delegate void MakeVRMDelegate(byte[] origin);

        /// <summary>
        /// Needs Initialize to have run, because cryptManager_ is only assigned there.
        /// </summary>
        public IW_CryptManager GetCryptManager()
        {
            return cryptManager_.GetComponent<IW_CryptManager>();
        }

        public ModelIDManager GetModelIDManager()
        {
            return modelIdManager_;
        }

        /// <summary>
        /// The ASCII bytes of this string, together with ID_IVVEC, are the key and IV used to
        /// decrypt the ID index in Initialize and to encrypt it again in Update.
        /// </summary>
        private static string ID_KEY = "PLACEHOLDER_ID_KEY_0000000000000";
        private static byte[] ID_IVVEC =
        {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0, 1, 2, 3, 4, 5
        };

        /// <summary>
        /// A FIFO queue in which only index 0 is processed; DecryptDelegate, FinishVRMLoad and
        /// CreateBundleAndAsset all act on waitAsyncList_[0], so they depend on the item they serve
        /// still being the head.
        /// </summary>
        private List<AsyncBinaryStore> waitAsyncList_;
        /// <summary>
        /// Holds the CreateBundleAndAsset run for the current head so that Update can stop it and
        /// clear it when the head is removed.
        /// </summary>
        private System.Collections.IEnumerator asyncCoroutine_;
        private GameObject loadManager_;
        private GameObject cryptManager_;

        private ModelIDManager modelIdManager_;

        /// <summary>
        /// Time of the last ID index save; Update saves again only once GetDate returns a later
        /// time.
        /// </summary>
        private DateTime idRegistDate_;

        /// <summary>
        /// Lets Start skip Initialize when it has already been called directly.
        /// </summary>
        private bool initialized_ = false;

        private IsRawVRMDelegate isVRM_ = null;

        /// <summary>
        /// The raw VRM branch in Update needs both delegates, and makeVRM_ is also called for
        /// decrypted VRMs in DecryptDelegate; once makeVRM_ has been called, the head item ends
        /// only when FinishVRMLoad is called.
        /// </summary>
        public void SetVRMFunction(IsRawVRMDelegate check, MakeVRMDelegate make)
        {
            isVRM_ = check;
            makeVRM_ = make;
        }

        bool toggleDevelopDisplay_ = false;

        /// <summary>
        /// 開発用表示の切り替え
        /// </summary>
        /// <param name="act">切り替えるアクション</param>
        public void DevelopDisplay(bool act)
        {
            // Before Initialize, loadManager_ is null, so only this local flag changes and the
            // loader manager does not receive it.
            toggleDevelopDisplay_ = act;
            
            if (loadManager_ != null)
            {
                if(loadManager_.GetComponent<ThreadFileLoaderManager>() != null)
                {
                    loadManager_.GetComponent<ThreadFileLoaderManager>().developSwitch_ = act;
                }
            }
        }

        /// <summary>
        /// 読み込み失敗の文字列を取得
        /// </summary>
        /// <returns>失敗文字列</returns>
        public string GetFailString()
        {
            // Read-and-clear: a second call returns an empty string until Update records another
            // failure.
            string asc = failDisplayString_;

            failDisplayString_ = "";

            return asc;
        }

        MakeVRMDelegate makeVRM_ = null;

        // デバッグ表示のゲッター
        public string DumpString
        {
            // Joins every logged failure, one per line, then adds the loader manager's own dump
            // after a blank line when that manager exists.
            get {
                string allString = "";
                foreach(string str in substanceFailLog_)
                {
                    allString += str + "\n";
                }

                if (loadManager_ != null)
                {
                    if (loadManager_.GetComponent<ThreadFileLoaderManager>() != null)
                    {
                        allString += "\n";
                        allString += loadManager_.GetComponent<ThreadFileLoaderManager>().DumpString;
                    }
                }
                return allString;
            }
        }

        private void OnGUI()
        {

        }

        /// <summary>
        /// Trims trailing zero bytes in place, for example {5,0,7,0,0} gives a count of 2 and is
        /// resized to {5,0,7}; an all-zero array becomes empty.
        /// </summary>
        void CutLastZero(ref byte[] treat)
        {
            int zeroNum = 0;
            for(int n = treat.Length - 1; n >= 0 ; n--)
            {
                if(treat[n] == 0)
                {
                    zeroNum++;
                }
                else
                {
                    break;
                }
            }
            int total = treat.Length - zeroNum;
           
            Array.Resize(ref treat, total);
        }

        /// <summary>
        /// Completion callback for file loads started by StartBundleLoadAsync and
        /// StartLocalBundleLoad. An OK result with bytes is queued, and an OK result that is empty
        /// is reported as a failure. An NG result with a binary ID falls back to a server download,
        /// so a missing or unreadable cache file is fetched again. Other reason values do nothing.
        /// </summary>
        public void BundleFileLoadDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
            switch (reason)
            {
                case ThreadFileLoader.Reason.OK:
                    {
                        Constant.CategoryId category = Constant.CategoryId.Avator;
                        AsyncBundleCallbackContext castContest = null;
                        if (context != null)
                        {
                            // This explicit cast requires the context to be an
                            // AsyncBundleCallbackContext.
                            castContest = (AsyncBundleCallbackContext)context;
                            if (castContest != null)
                            {
                                category = castContest.Category;
                            }
                        }
                        if (result != null && result.Length > 0)
                        {
                            //非同期ロード（バンドル読み上げの都合上同期がいるので積む。ただし、ここ以外からのバンドルは非同期処理のみで進ませる）
                            AddAsyncAvatorList(filePath, result, category, context);
                        }
                        else
                        {
                            ExecuteDelegate(false, filePath, "", false, false, castContest, null);
                        }
                    }
                    break;
                case ThreadFileLoader.Reason.NG:
                    if (context != null)
                    {
                        AsyncBundleCallbackContext contextAry = (AsyncBundleCallbackContext)context;
                        if (contextAry != null)
                        {
                            // StartLocalBundleLoad sets modelBinaryID to "", so only ID-based
                            // requests retry through a download, and local bundle failures are
                            // reported straight away.
                            if(contextAry.modelBinaryID.Length > 0)
                            {
                                callDownload(contextAry.modelBinaryID, contextAry.Category, contextAry.VersionId, context);
                            }
                            else
                            {
                                ExecuteDelegate(false, filePath, "", false, false, contextAry, null);
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Local-only variant: an NG or empty result is dropped without calling the request's
        /// delegate, and there is no download fallback.
        /// </summary>
        public void BundleFileLoadDelegate_NoWebRequest(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, CallbackContext context)
        {
            if (reason == ThreadFileLoader.Reason.OK)
            {
                if (result != null && result.Length > 0)
                {
                    Constant.CategoryId category = Constant.CategoryId.Avator;
                    if (context != null)
                    {
                        AsyncBundleCallbackContext castContest = (AsyncBundleCallbackContext)context;
                        if (castContest != null)
                        {
                            category = castContest.Category;
                        }
                    }
                    //ローカルファイルロードでは暗号化されていないアバターはないのでかならず DownloadBytearray
                    AddAsyncAvatorList(filePath, result, category, context);
                }
            }
        }

        //webrequestの読み込み終わり
        /// <summary>
        /// webrequestの結果取得デリゲート
        /// </summary>
        /// <param name="binaryId">Binary id.</param>
        /// <param name="versionId">Version id.</param>
        /// <param name="fullURL">Full URL.</param>
        /// <param name="result">Result.</param>
        /// <param name="context">Context.</param>
        public  void WebRequestDelegate(string binaryId, int versionId, string fullURL, byte[] result, CallbackContext context)
        {
            Constant.CategoryId category = Constant.CategoryId.Avator;
            // The cast is done once here so that the failure branch at the end can pass the typed
            // context even when result is null.
            AsyncBundleCallbackContext castedContext = (context != null)? (AsyncBundleCallbackContext)context : null;
            if (context != null)
            {
                if (result != null)
                {
                    //フルurlだけここでセット
                    if(castedContext != null)
                    {
                        castedContext.URL = fullURL;

                        //ここでファイルの形式も判別してもたせておく。UnityAssetBundle, IWBundle, CryptedVRM, AdaptedIWBundle
                        if (Constant.IW_BinaryConstant.IsUnityAssetBundle(result))
                        {
                            castedContext.FileType = Constant.FileType.UnityAssetBundle;
                        }
                        else if (Constant.IW_BinaryConstant.IsIWBundle(result))
                        {
                            castedContext.FileType = Constant.FileType.IWBundle;
                        }
                        else if (Constant.IW_BinaryConstant.IsCryptedVRM(result))
                        {
                            castedContext.FileType = Constant.FileType.CryptedVRM;
                        }
                        else
                        {
                            castedContext.FileType = Constant.FileType.AdaptedIWBundle;
                        }

                        category = castedContext.Category;
                    }
                    Debug.Log("Binary Webrequest Result length = " + result.Length + " category = " + category.ToString() + " version = " + versionId);
                }
            }

            // A null result, which can come from a failed download or a missing crypt key, is
            // reported as a failure and is not queued.
            if (result != null && result.Length > 0)
            {
                //非同期ロード（バンドル読み上げの都合上同期がいるので積む。ただし、ここ以外からのバンドルは非同期処理のみで進ませる）
                AddAsyncAvatorList(binaryId, result, category, context);
            }
            else
            {
                ExecuteDelegate(false, binaryId, "", false, false, castedContext, null);
            }
        }

        /// <summary>
        /// 複合化のデリゲート
        /// </summary>
        /// <param name="result">結果</param>
        /// <param name="context">コンテキスト</param>
        public void DecryptDelegate(byte[] result, CallbackContext context)
        {
            // Crypt manager callback for the current head item. For an asset bundle, the decrypted
            // bytes go into Adjusted, which CreateBundleAndAsset reads in preference to Binary.
            // For a VRM, the buffer is resized to the FileSize that Update read from the header
            // before it is handed to makeVRM_; for example, a 1,048,592-byte result with FileSize
            // 1,048,576 loses its last 16 bytes.
            Debug.Log("DecryptDelegate");
            if (result != null && result.Length > 0)
            {
                if(waitAsyncList_[0].Format == AsyncBinaryStore.FormatType.AssetBundle)
                {
                    Debug.Log("DecryptDelegate assetbundle ok");
                    //メタデータを除いたバイナリをセットし直して非同期開始（暗号化をここでしているのは、絶対的に一回ここをとおるから。場合によって、とおらないもとい、先のタイミングで復号化できるので）
                    waitAsyncList_[0].Adjusted = result;
                    waitAsyncList_[0].StartAsyncBundle();

                    asyncCoroutine_ = CreateBundleAndAsset();
                    StartCoroutine(asyncCoroutine_);
                }
                else
                {
                    //VRM生成に関しては解体・分解コードについてはこちらで直すためにコードを剥ぐ
                    //サイズもとに戻しておく
                    Array.Resize(ref result, (int)waitAsyncList_[0].FileSize);
                    waitAsyncList_[0].Adjusted = result;
                    makeVRM_(result);
                }
            }
            else
            {
                // Ending the item as failed lets the next Update remove it and delete any cached
                // file for its ID.
                waitAsyncList_[0].End(false);
                ExecuteDelegate(false, waitAsyncList_[0].Name, "", false, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null);
            }


        }

        /// <summary>デフォルトのコールバック</summary>
        /// <param name="assetName">アセット名</param>
        /// <param name="isInstantiated">インスタンス化されているか</param>
        /// <param name="obj">アセットバンドルから取得したオブジェクト</param>
        public void DefaultResultDelegate(string requestName, string assetName, bool isInstantiated, UnityEngine.Object obj)
        {
            // Used when the context has no delegate: any loaded object that is not yet
            // instantiated gets cloned into the scene, and calls with a null obj do nothing.
            if (obj != null && !isInstantiated)
            {
                Instantiate(obj);
            }
        }

        /// <summary>
        /// Runs when the ID index file write finishes, whatever the reason, and clears SaveFlag so
        /// Update may save again once the date advances.
        /// </summary>
        public void IDSaveDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
            if(modelIdManager_ != null)
            {
                modelIdManager_.SaveFlag = false;
            }
        }

        /// <summary>要求開始。この中であらゆる場合わけをし、非同期処理のスタートをする</summary>
        /// <param name="binaryId">バイナリID</param>
        /// <param name="category">カテゴリ</param>
        /// <param name="withProgress">プログレス表示するか</param>
        /// <param name="versionId">バージョン</param>
        /// <param name="delg">非同期完了デリゲート</param>
        /// <param name="context">コンテキスト</param>
        /// <param name="onCompleteLoadAvatar">アバター読み込み完了時の処理</param>
        public async Task StartBundleLoadAsync(string binaryId, Constant.CategoryId category, bool withProgress, int versionId = EXTRA_VERSION_NOCOMPARE, AsyncBundleLoader.AsyncDelegate delg = null, AsyncBundleCallbackContext context = null, Action<GameObject> onCompleteLoadAvatar = null)
        {
            // Does nothing before Initialize. It fills the context (creating one if needed), then
            // downloads when no cached file is known or when a specific requested version is newer
            // than the cached one. Otherwise it fetches the crypt key and loads the cached file
            // from the binary folder; if that load fails, BundleFileLoadDelegate falls back to a
            // download.
            if (loadManager_ != null)
            {
                if (modelIdManager_ != null)
                {
                    // An unknown ID yields an empty fileName_, and the check below treats that as
                    // not cached.
                    FileValue file = modelIdManager_.GetFileName(binaryId);

                    if(context == null)
                    {
                        context = new AsyncBundleCallbackContext();
                    }

                    //デリゲートのセットをしている。
                    if(delg != null)
                    {
                        context.onCompleteLoaadAssetBundleDelegate = delg;
                    }

                    context.modelBinaryID = binaryId;
                    context.Category = category ;
                    context.VersionId = versionId;

                    if (onCompleteLoadAvatar != null)
                    {
                        context.onCompleteLoadAvatar = onCompleteLoadAvatar;
                    }
                    
                    // Example: with cached version 3, a request for version 5 downloads, while a
                    // request for 3, or for EXTRA_VERSION_NOCOMPARE, uses the cached file.
                    if(file.fileName_.Length == 0 || (versionId != EXTRA_VERSION_NOCOMPARE && versionId > file.versionId_))
                    {
                        await downloadRequestAsync(binaryId, category, versionId, context, withProgress);
                    }
                    else
                    {
                      context.FileName = file.fileName_;
                      context.FileType = (Constant.FileType)file.fileType_;
                      // The key is awaited before the file load starts, so CryptKey is already on
                      // the context when Update decrypts the loaded bytes; a failed key request
                      // leaves it null.
                      await cryptKeyRequest(binaryId, category, context);
                      loadManager_.GetComponent<ThreadFileLoaderManager>().StartLoad(file.fileName_, ThreadFileLoaderManager.GetBinaryFilePath(), BundleFileLoadDelegate, context);
                    }
                }               
            }
        }

        /// <summary>
        /// Loads a file from an arbitrary path. Because modelBinaryID is "" and no URL is set, a
        /// failure gets no download retry and a success is not added to the ID cache; FileName only
        /// appears in the failure log text.
        /// </summary>
        public void StartLocalBundleLoad(string bundleName, string bundlePath, Constant.CategoryId category, int versionId = EXTRA_VERSION_NOCOMPARE, AsyncBundleLoader.AsyncDelegate delg = null, AsyncBundleCallbackContext context = null)
        {
            if (loadManager_ != null)
            {
                if (modelIdManager_ != null)
                {
                    if (context == null)
                    {
                        context = new AsyncBundleCallbackContext();
                    }

                    if (delg != null)
                    {
                        context.onCompleteLoaadAssetBundleDelegate = delg;
                    }

                    context.modelBinaryID = "";
                    context.Category = category;
                    context.VersionId = versionId;
                    context.FileName = bundlePath;

                    loadManager_.GetComponent<ThreadFileLoaderManager>().StartLoad(bundleName, bundlePath, BundleFileLoadDelegate, context);
                }
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper so that the synchronous BundleFileLoadDelegate can start a
        /// download; progress display is off for these retries.
        /// </summary>
        async void callDownload(string binaryId, Constant.CategoryId category, int versionId, CallbackContext context)
        {
            await downloadRequestAsync(binaryId, category, versionId, context, false);
        }

        /// <summary>
        /// Downloads with a 1800-second timeout. The progress variant switches the loading icon to
        /// the circle once it returns. An IWBundle payload also needs its crypt key (120-second
        /// timeout); without the key the result is passed on as null and the request fails. Every
        /// result is reported with the same fixed endpoint URL.
        /// </summary>
        private async Task downloadRequestAsync(string binaryId, Constant.CategoryId category, int versionId, CallbackContext context, bool withProgress)
        {
            byte[] retVal;
            if (withProgress)
            {
                retVal = await BinaryDownloadManager.StartGetRequestWithProgress((int)category, (int)DeviceTypeManager.Instance.RequestDevice, binaryId, versionId, this, 1800);//三十分はタイムアウトがいる。

                if(LoadManager.getInstance != null)
                {
                    LoadManager.getInstance.ChangeLoadingIcon(NowLoading.IconType.Circle);
                }
            }
            else
            {
                retVal = await BinaryDownloadManager.StartGetRequest((int)category, (int)DeviceTypeManager.Instance.RequestDevice, binaryId, versionId, 1800);
            }

            if (retVal != null)
            {
                //暗号化がかかっていたら暗号キーと復号化ベクトルを取得する
                if (Constant.IW_BinaryConstant.IsIWBundle(retVal))
                {
                    byte[] keyBinary = await CryptKeyDownloadManager.StartRequest(CryptKeyContainer.GetRequestData(binaryId, (int)category), 120);
                    if (keyBinary != null)
                    {
                        ((AsyncBundleCallbackContext)context).CryptKey = keyBinary;
                        WebRequestDelegate(binaryId, versionId, WebRequestManager.URL + "binary/download", retVal, context);
                    }
                    else
                    {
                        WebRequestDelegate(binaryId, versionId, WebRequestManager.URL + "binary/download", null, context);
                    }
                }
                else
                {
                    WebRequestDelegate(binaryId, versionId, WebRequestManager.URL + "binary/download", retVal, context);
                }


            }
            else
            {
                WebRequestDelegate(binaryId, versionId, WebRequestManager.URL + "binary/download", null, context);
            }
        }

        /// <summary>
        /// Fetches the key for a cached file and overwrites CryptKey either with it or with null,
        /// so a stale key from a reused context does not remain.
        /// </summary>
        private async Task cryptKeyRequest(string binaryId, Constant.CategoryId category, CallbackContext context) 
        {
            AsyncBundleCallbackContext asyncContest = (AsyncBundleCallbackContext)context;
            byte[] responseBin = await CryptKeyDownloadManager.StartRequest(CryptKeyContainer.GetRequestData(binaryId, (int)category), 120);
            if (responseBin != null)
            {
                asyncContest.CryptKey = responseBin;
            }
            else
            {
                asyncContest.CryptKey = null;
            }
        }

        /// <summary>
        /// ファイルの同期読み込み
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <returns>読み込んだバイト列</returns>
        public byte[] BlockLoad(string fileName, string folderName)
        {
            byte[] retVal = null;
            
            if (loadManager_ != null)
            {
                retVal = loadManager_.GetComponent<ThreadFileLoaderManager>().BlockLoad(fileName, folderName);
            }

            return retVal;
        }

        /// <summary>
        /// Does nothing before Initialize.
        /// </summary>
        public void BlockSave(string fileName, string folderName, byte[] save)
        {
            if (loadManager_ != null)
            {
                loadManager_.GetComponent<ThreadFileLoaderManager>().BlockSave(fileName, folderName, save);
            }
        }

        /// <summary>
        /// ファイル保存開始
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <param name="saveArray">保存するバイナリ</param>
        /// <param name="callback">コールバック</param>
        /// <param name="context">コンテキスト</param>
        /// <returns>保存する非同期パスID</returns>
        public ulong StartSave(string fileName, string folderName, byte[] saveArray, ThreadFileLoader.DoneDelegate callback = null, CallbackContext context = null)
        {
            // Returns 0 before Initialize; otherwise it returns the loader manager's ID for the
            // save.
            ulong retVal = 0;
            if (loadManager_ != null)
            {
                ThreadFileLoaderManager loadManager = loadManager_.GetComponent<ThreadFileLoaderManager>();
                retVal = loadManager.StartSave(fileName, folderName, saveArray, callback, context);
            }

            return retVal;
        }

        /// <summary>
        /// ファイルのロード（非同期）
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="folderName">フォルダ名</param>
        /// <param name="callback">コールバック</param>
        /// <param name="context">コンテキスト</param>
        /// <returns>読み込み非同期パスID</returns>
        public ulong StartLoad(string fileName, string folderName, ThreadFileLoader.DoneDelegate callback, CallbackContext context = null)
        {
            // Returns 0 before Initialize; otherwise it returns the loader manager's ID for the
            // load.
            ulong retVal = 0;
            if (loadManager_ != null)
            {
                ThreadFileLoaderManager loadManager = loadManager_.GetComponent<ThreadFileLoaderManager>();
                retVal = loadManager.StartLoad(fileName, folderName, callback, context);
            }

            return retVal;
        }

        /// <summary>
        /// Creates the file-loader and crypt child objects under this one, checks directories, then
        /// reads the ID index synchronously from the settings folder, decrypts it and loads it into
        /// ModelIDManager. If the index is missing or will not decrypt, the manager stays empty, so
        /// every request downloads. Setting idRegistDate_ here means Update's first save waits
        /// until GetDate moves past this moment.
        /// </summary>
        public void Initialize()
        {
            initialized_ = true;
            
            // Renames the host GameObject.
            this.name = "AsyncBundleLoader";
            waitAsyncList_ = new List<AsyncBinaryStore>();

            loadManager_ = ThreadFileLoaderManager.CreateThreadFileLoaderManager();
            loadManager_.transform.parent = gameObject.transform;

            cryptManager_ = IW_CryptManager.CreateThreadCryptManager();
            cryptManager_.transform.parent = gameObject.transform;

            ThreadFileLoaderManager.InitializeDirectoryCheck();


            //idとバージョン管理のインスタンス
            modelIdManager_ = new ModelIDManager();
            byte[] index = loadManager_.GetComponent<ThreadFileLoaderManager>().BlockLoad(CHACHE_BIN, ThreadFileLoaderManager.GetSettingFilePath());
            if (index != null && index.Length != 0)
            {
                byte[] uploadBin = IW_CryptManager.Decrypt(index, ID_IVVEC, Encoding.ASCII.GetBytes(ID_KEY));
                if (uploadBin != null)
                {
                    string jsonStr = Encoding.UTF8.GetString(uploadBin);

                    modelIdManager_.JsonToDiscionary(jsonStr);                  
                }
            }

            //実時刻が数秒～数十秒かかるので、メインスレッドで時刻取りをする。
            idRegistDate_ = modelIdManager_.GetDate();
        }

        public byte[] DefaultModifyDelegate(byte[] byteArray)
        {
            return byteArray;
        }

        // Use this for initialization
        void Start()
        {
            // Initialize may already have been called by the owner before Start runs, and the flag
            // prevents a second setup.
            if (!initialized_)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Polls the notifier once straight away and keeps it only if it has not finished yet.
        /// </summary>
        public void AddNotifier(WebRequestProgressNotifier item)
        {
            if (item.NotifyProgress() == false)
            {
                progressItems_.Add(item);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // The loop runs backwards so that removing an entry does not skip the one after it.
            for (int n = (progressItems_.Count - 1); n > -1; n--)
            {
                if (progressItems_[n].NotifyProgress())
                {
                    progressItems_.Remove(progressItems_[n]);
                }
            }

            // Before Initialize the list is null, and returning here also keeps the ID save below
            // from touching the null modelIdManager_.
            if (waitAsyncList_ == null) { return; }

            //非同期待ちのリストの更新
            //４．完了
            if (waitAsyncList_.Count > 0)
            {
                if (waitAsyncList_[0].IsEnd == true)
                {
                    AsyncBundleCallbackContext context = (AsyncBundleCallbackContext)waitAsyncList_[0].Context;
                    if(context != null)
                    {
                        //成功した場合、ここでIDファイルを保存する。
                        if(modelIdManager_ != null)
                        {
                            if (waitAsyncList_[0].IsSuccess)
                            {
                                if(context.URL != "")  //ここで空っぽじゃない場合だけ。
                                {
                                    string fileNameValue = modelIdManager_.SetFileName(context.modelBinaryID, context.VersionId, (int)context.FileType);
                                    loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(fileNameValue, ThreadFileLoaderManager.GetBinaryFilePath(), waitAsyncList_[0].Binary, null, null);
                                }
                            }
                            else
                            {
                                //同期で失敗したのに、ファイル名をmodelIDにいれていると、問題が起こる。
                                //失敗した事実が分からないと、目に見えないエラーが起こる。
                                string failText = "File async error : " + context.modelBinaryID + " as " + context.FileName;
                                substanceFailLog_.Add(failText);

                                failDisplayString_ = failText;

                                FileValue file = modelIdManager_.GetFileName(context.modelBinaryID);
                                if (file.fileName_ != "")
                                {
                                    //ロード失敗の時点でファイルはすでにセーブ済み。なのでここで消す
                                    loadManager_.GetComponent<ThreadFileLoaderManager>().Delete(file.fileName_, ThreadFileLoaderManager.GetBinaryFilePath());
                                    //ロード失敗の時点でIDもセーブ済みなので、ここで消す
                                    modelIdManager_.Remove(context.modelBinaryID);
                                }
                            }
                        }                  
                    }

                    // Clears the coroutine reference before the head changes, since the coroutine
                    // reads waitAsyncList_[0].
                    if(asyncCoroutine_ != null)
                    {
                        StopCoroutine(asyncCoroutine_);
                        asyncCoroutine_ = null;
                    }
                    // The next item becomes head and is checked for IsIdle in the block below
                    // during this same Update, so it can start in the same frame.
                    waitAsyncList_.RemoveAt(0);
                }
            }

            //３‐５。アセットバンドル同期展開の開始
            
            if (waitAsyncList_.Count > 0)
            {
                // Only an item that has not started is handled; while the head is decrypting or
                // loading, nothing else in the queue moves, which keeps processing serial.
                if (waitAsyncList_[0].IsIdle == true)
                {
                    if (Constant.IW_BinaryConstant.IsIWBundle(waitAsyncList_[0].Binary))
                    {
                        waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.AssetBundle;

                        waitAsyncList_[0].StartCrypt();
                        if (cryptManager_ != null)
                        {
                            int srcBytesCount;
                            byte[] retKeyID = null;
                            //複合化用にリトルエンディアンに変換したデータ。もとのバイナリの先頭4バイトを取り出して、数値化して、リトルエンディアンに変換するという流れ。
                            byte[] retVal = Constant.IW_BinaryConstant.TreatVtBundleDownloadByte(waitAsyncList_[0].Binary, out srcBytesCount, out retKeyID);
                            AsyncBundleCallbackContext context = (AsyncBundleCallbackContext)waitAsyncList_[0].Context;
                            // context must be non-null here, and its CryptKey comes from
                            // downloadRequestAsync or cryptKeyRequest.
                            cryptManager_.GetComponent<IW_CryptManager>().StartDecrypt(retVal, context.CryptKey, retKeyID, DecryptDelegate, null, waitAsyncList_[0].Context);
                        }

                    }
                    else if (Constant.IW_BinaryConstant.IsUnityAssetBundle(waitAsyncList_[0].Binary))
                    {
                        waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.AssetBundle;
                        // Plain Unity bundles skip decryption; with Adjusted unset,
                        // CreateBundleAndAsset loads Binary directly.
                        waitAsyncList_[0].StartAsyncBundle();

                        asyncCoroutine_ = CreateBundleAndAsset();
                        StartCoroutine(asyncCoroutine_);
                    }
                    else if (Constant.IW_BinaryConstant.IsCryptedVRM(waitAsyncList_[0].Binary))
                    {
                        waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.Vrm;
                        waitAsyncList_[0].StartCrypt();
                        if (cryptManager_ != null)
                        {
                            uint fileSize = 0;
                            string fileHash = "";
                            byte motty = 0;
                            //ヘッダ人代数のデータをデータサイズ、VRMのハッシュ値、モーションフラグに分ける
                            //つぎにデータサイズをもとに復号化処理をしたデータを複合化
                            Constant.IW_BinaryConstant.TreatVtVRMDownloadByte(waitAsyncList_[0].Binary, ref fileSize, ref fileHash, ref motty);
                            AsyncBundleCallbackContext context = (AsyncBundleCallbackContext)waitAsyncList_[0].Context;

                            waitAsyncList_[0].FileSize = fileSize;
                            waitAsyncList_[0].FileHash = fileHash;
                            // Any non-zero motion byte sets FemaleMotion, which is later passed to
                            // the result callbacks.
                            waitAsyncList_[0].FemaleMotion = (motty == 0) ? false : true;

                            // Unlike the bundle branch, the whole Binary is handed to the crypt
                            // manager, with the IV taken from the context.
                            cryptManager_.GetComponent<IW_CryptManager>().StartDecrypt(waitAsyncList_[0].Binary, context.CryptKey, context.CryptIVVEC, DecryptDelegate, null, waitAsyncList_[0].Context);
                        }
                    }
                    //バンドルなどではないが、さきに色々しちゃいけないため、ここで
                    else if (isVRM_ != null && makeVRM_ != null && isVRM_(waitAsyncList_[0].Binary) == true)
                    {
                        waitAsyncList_[0].Format = AsyncBinaryStore.FormatType.Vrm;
                        waitAsyncList_[0].StartAsyncBundle();

                        makeVRM_(waitAsyncList_[0].Binary);
                    }
                    else
                    {
                        Debug.Log("まさかのここ");
                        // An unrecognized format is reported with "unknown file type" and ended as
                        // a failure, so the next Update removes it and deletes any cached file for
                        // its ID.
                        ExecuteDelegate(false, waitAsyncList_[0].Name, "unknown file type", false, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null);
                        waitAsyncList_[0].End(false);
                    }
                }
            }

            //ModelIDの管理
            DateTime now = modelIdManager_.GetDate();
            if (!modelIdManager_.SaveFlag && now > idRegistDate_)
            {
                string jsonStr = modelIdManager_.DictionaryToJson();
                byte[] keyValue = System.Text.Encoding.ASCII.GetBytes(ID_KEY);
                cryptManager_.GetComponent<IW_CryptManager>().StartEncrypt(Encoding.UTF8.GetBytes(jsonStr), keyValue, ID_IVVEC,
                    IDEncrypted, null, null);
                idRegistDate_ = now;
                modelIdManager_.SaveFlag = true;
            }

        }


        /// <summary>
        /// A successful encryption is written as the index file in the settings folder; a failure
        /// clears SaveFlag so that a later frame can try again.
        /// </summary>
        public void IDEncrypted(byte[] result, CallbackContext context)
        {
            if (result != null && result.Length > 0)
            {
                loadManager_.GetComponent<ThreadFileLoaderManager>().StartSave(CHACHE_BIN, ThreadFileLoaderManager.GetSettingFilePath(), result, IDSaveDelegate, null);
            }
            else
            {
                modelIdManager_.SaveFlag = false;
                Debug.LogError("ID符号化に失敗");
            }
        }
		
        /// <summary>
        /// Ends the current VRM head item. The callback receives success and instantiated as true
        /// whatever obj is, and only the End flag records a null obj as a failure.
        /// </summary>
        public void FinishVRMLoad(GameObject obj)
        {
            ExecuteDelegate(true, waitAsyncList_[0].Name, "VRMmodel", true, waitAsyncList_[0].FemaleMotion, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, obj);

            waitAsyncList_[0].End(obj != null);
        }

        /// <summary>
        /// Loads the head's bundle from memory, using the decrypted Adjusted bytes when set and
        /// Binary otherwise. It additively loads every scene and reports each path, then loads
        /// every asset as a GameObject and reports each one. The first null asset marks failure and
        /// stops the remaining assets, and a callback that returns false is only logged. The item
        /// is ended at the finish, after which Update removes it.
        /// </summary>
        System.Collections.IEnumerator CreateBundleAndAsset()
        {
            bool isSuccess = true;

            //バンドルを読み込む
            AssetBundleCreateRequest requestAsync = AssetBundle.LoadFromMemoryAsync(((waitAsyncList_[0].Adjusted == null) ? waitAsyncList_[0].Binary : waitAsyncList_[0].Adjusted));

            // WaitWhile checks the condition once per frame until the request is done.
            yield return new WaitWhile(() => (requestAsync.isDone == false));
            
            AssetBundle bundle = requestAsync.assetBundle;
            if(bundle == null)
            {
                isSuccess = false;
            }
            else
            {
                //まずはシーン探索
                string[] scenePaths = bundle.GetAllScenePaths();
                for (int index = 0; index < scenePaths.Length; index++)
                {
                    string scenePath = scenePaths[index];
                    AsyncOperation asyncLoad = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scenePath, LoadSceneMode.Additive);
                    yield return new WaitWhile(() => (asyncLoad.isDone == false));

                    if (!ExecuteDelegate(true, waitAsyncList_[0].Name, scenePath, false, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null))
                    {
                        Debug.LogError("ワールド展開に失敗しました");
                    }
                }

                string[] assetNames = bundle.GetAllAssetNames();
                foreach (string assetName in assetNames)
                {
                    // Each asset is requested as a GameObject, so an asset name of another type
                    // gives a null asset and ends the loop as a failure.
                    AssetBundleRequest resultObject = bundle.LoadAssetAsync<GameObject>(assetName);
                    yield return new WaitWhile(() => (resultObject.isDone == false));

                    if (resultObject.asset == null)
                    {
                        isSuccess = false;
                        ExecuteDelegate(false, waitAsyncList_[0].Name, assetName, false, false, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, null);
                        break;
                    }
                    else
                    {
                        if (!ExecuteDelegate(true, waitAsyncList_[0].Name, assetName, false, waitAsyncList_[0].FemaleMotion, (AsyncBundleCallbackContext)waitAsyncList_[0].Context, resultObject.asset))
                        {
                            Debug.LogError("アバター展開に失敗しました");
                        }
                    }
                }
                // Unloading with false frees the bundle data but keeps the loaded objects, so the
                // objects handed to callbacks remain usable.
                bundle.Unload(false);
            }
                        
            waitAsyncList_[0].End(isSuccess);


            yield break;
        }

        //デリゲート展開
        private bool ExecuteDelegate(bool bSuccess, string reqName, string assetName, bool isInstantiated, bool femaleMotion, AsyncBundleCallbackContext asyncContext, UnityEngine.Object obj)
        {
            bool completeWorld = true;

            if (asyncContext != null && asyncContext.onCompleteLoaadAssetBundleDelegate != null)
            {
                completeWorld = asyncContext.onCompleteLoaadAssetBundleDelegate(bSuccess, reqName, assetName, isInstantiated, femaleMotion, obj, asyncContext);
            }
            else
            {
                DefaultResultDelegate(reqName, assetName, isInstantiated, obj);
            }
            return completeWorld;
        }
        
        /// <summary>
        /// The item waits until it reaches the head and Update finds it idle; the name is a file
        /// path or a binary ID, depending on the caller.
        /// </summary>
        private void AddAsyncAvatorList(string filePath, byte[] byteArray, Constant.CategoryId category, CallbackContext context)
        {
            waitAsyncList_.Add(new AsyncBinaryStore(filePath, byteArray, context, category));
        }

        /// <summary>
        /// File name of the encrypted ID index in the settings folder.
        /// </summary>
        private const string CHACHE_BIN = "DLCHACHE.bin";
    }
}
