/*
 * A singleton that survives scene loads and owns one instance of every concrete BaseMasterData
 * subclass, found by reflection and keyed by MasterName. DownloadCheck compares the saved local
 * version list with the server list and splits it into needUpdateVersions and existVersions.
 * LoadFromLocal then reads the cached .db files for existVersions, and DownloadMasters fetches,
 * saves and loads the rest. Every load goes through PreProcessToLoadDB, which decrypts, then
 * unzips, then calls LoadDB. Init must run before LoadMastersFromStreamingAssets, and
 * DownloadCheck before the other two loads, or those loads find null lists and do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;
using SQLite4Unity3d;
using Delta.Core.GameTime;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.SaveData;

namespace Delta.Network.Master
{
    /// <summary>
    /// マスターデータの管理クラス
    /// </summary>
    public class MasterDataManager : SingletonMonoBehaviour<MasterDataManager>
    {
        /// <summary>復号用インスタンス</summary>
        private Delta.Network.WebRequest.CryptManager cryptManager;

        /// <summary>マスターデータのディレクトリ</summary>
        private string masterDataDir;

        /// <summary>一時的なマスターデータのディレクトリ</summary>
        private static string tmpMasterDataDir;
        
        /// <summary>処理失敗フラグ</summary>
        private bool isFailed;

        /// <summary>処理失敗フラグ</summary>
        public bool IsFailed { get { return isFailed; } }

        /// <summary>バージョンファイル名(拡張子除く)</summary>
        private readonly static string VersionsFileName = "versions";

        /// <summary>初期化が済んでいるか</summary>
        private bool isInitialized = false;

        /// <summary>マスターデータのダウンロード先のURL</summary>
        private readonly static string MasterDataDownloadURL = "master_data/download/";

        /// <summary>DB拡張子</summary>
        private readonly static string DBExt = ".db";

        /// <summary>マスターデータ一覧</summary>
        private Dictionary<string, BaseMasterData> masters = new Dictionary<string, BaseMasterData>();

        /// <summary>マスターデータのクラスタイプと接続名</summary>
        private Dictionary<Type, string> masterNames = new Dictionary<Type, string>();

        /// <summary>マスターデータのディレクトリ</summary>
        public string MasterDataDir { get { return masterDataDir; } }

        /// <summary>
        /// マスターデータ関連のディレクトリを作成する
        /// </summary>
        private void SetupDirectory()
        {
            // ディレクトリが無かったら作成する
            if (!Directory.Exists(masterDataDir)) Directory.CreateDirectory(masterDataDir);

            // 作業用フォルダを作成
            if (!Directory.Exists(tmpMasterDataDir)) Directory.CreateDirectory(tmpMasterDataDir);
        }

        /// <summary>
        /// Runs the base singleton setup, keeps the object across scene loads and fixes both
        /// directory paths before any coroutine can read them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Because the object persists across scene loads, loaded masters stay available after
            // a scene change.
            DontDestroyOnLoad(this.gameObject);

            // ディレクトリの初期化
            masterDataDir = Application.persistentDataPath + "/master/";
            // tmpMasterDataDir is static, so it is shared by every instance; it is passed to
            // LoadDB and deleted in OnDestroy.
            tmpMasterDataDir = Application.temporaryCachePath + "/tmp_master/";

            // SetupDirectory has to come after the two path assignments, because it creates the
            // folders from them.
            SetupDirectory();
        }

        /// <summary>
        /// MasterDataManagerの初期化を行う
        /// 初期化が済んでいる場合には、なにもしない
        /// </summary>
        public void Init(string language)
        {

            // 初期化済み、なにもしない
            if (isInitialized)
            {
                // A later call with a different language returns here unchanged; only calling
                // ResetMasters directly rebuilds the masters for a new language.
                return;
            }

            // 復号用インスタンスの取得が済んでいない場合には、取得を行う
            if (this.cryptManager == null)
            {
                // The crypt manager is created only once and parented under this object, so it
                // lives as long as the manager; PreProcessToLoadDB hands it to each DecryptTask.
                this.cryptManager = CryptManager.CreateThreadCryptManager().GetComponent<CryptManager>();
                this.cryptManager.transform.SetParent(this.transform);
            }

            // マスターデータの初期化
            this.ResetMasters(language);

            // 初期化済みに
            isInitialized = true;
        }

        /// <summary>
        /// マスターデータの初期化
        /// DBファイルの差し替えがあっても影響ないように、
        /// ロードされているDBファイルの抜きに初期化する
        /// </summary>
        public void ResetMasters(string language)
        {

            // マスターデータ一覧を全て削除
            masters.Clear();
            // Both dictionaries are cleared together, because GetMasterData first finds the name
            // in masterNames and then the instance in masters.
            masterNames.Clear();

            // マスターデータの基礎クラスを取得
            var baseType = typeof(BaseMasterData);

            // Only types that derive from TextMaster get the language set, right after they are
            // created.
            Type textType = typeof(TextMaster);

            // 派生クラスを取得してリストに登録
            foreach (
                var type in
                Assembly.GetAssembly(baseType).GetTypes()
                    .Where(t => t.IsSubclassOf(baseType) && !t.IsAbstract && t != typeof(MasterVersion)))
            {
                // Activator.CreateInstance needs a public parameterless constructor on every
                // concrete subclass found in BaseMasterData's assembly; indirect subclasses match
                // too, and MasterVersion is filtered out.
                var newMaster = (BaseMasterData)Activator.CreateInstance(type);
                if (type.IsSubclassOf(textType))
                {
                    (newMaster as TextMaster).SetLanguage(language);
                }

                // Dictionary.Add throws ArgumentException when two subclasses report the same
                // MasterName, so each MasterName has to be unique.
                masters.Add(newMaster.MasterName, newMaster);
                masterNames.Add(type, newMaster.MasterName);
            }
        }

        /// <summary>
        /// 一時的なマスターデータの削除
        /// </summary>
        private void DeleteTmpMasterDataDirectory()
        {
            // The existence check avoids the exception Directory.Delete throws for a missing
            // folder; the true argument removes its contents recursively.
            if (Directory.Exists(tmpMasterDataDir))
            {
                Directory.Delete(tmpMasterDataDir, true);
            }
        }

        /// <summary>
        /// 削除時の処理
        /// </summary>
        private void OnDestroy()
        {
            // Removes the temporary folder when this object is destroyed, so nothing written under
            // it is kept between runs.
            DeleteTmpMasterDataDirectory();
        }

        /// <summary>
        /// 各クラスのマスターデータを取得する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetMasterData<T>() where T : BaseMasterData
        {

            // The lookup is by the exact type argument, so asking for a base class of a registered
            // master does not find it.
            Type type = typeof(T);

            // 登録されていないマスターデータの場合
            if (!masterNames.ContainsKey(type))
            {
                // null is returned for a type that is not registered, which includes every type
                // before ResetMasters has run.
                return null;
            }

            return masters[masterNames[type]] as T;
        }

        /// <summary>
        /// マスターデータのキャッシュを全て削除
        /// </summary>
        public void DeleteAllCache()
        {
            // Deletes every file and subfolder of masterDataDir but keeps the folder itself, so
            // SetupDirectory need not run again; masters already loaded in memory are not cleared.
            DirectoryInfo di = new DirectoryInfo(masterDataDir);

            //ファイル削除
            foreach (FileInfo fileInfo in di.GetFiles())
            {
                fileInfo.Delete();
            }

            //サブディレクトリ削除
            foreach (DirectoryInfo subDirectoryInfo in di.GetDirectories())
            {
                subDirectoryInfo.Delete(true);
            }
        }

        /// <summary>
        /// ダウンロードが必要のバージョン数を取得
        /// </summary>
        /// <returns></returns>
        public int GetNeedUpdateVersionsCount()
        {
            // needUpdateVersions is set only by DownloadCheck and stays null when the server list
            // is null, so this needs a successful DownloadCheck first.
            return needUpdateVersions.Count;
        }

        /// <summary>
        /// ダウンロードが必要のバージョンファイルの容量を取得
        /// </summary>
        /// <returns></returns>
        public int GetNeedUpdateVersionsSize()
        {
            // The sum adds the size of each pending record; for example, sizes 1200 and 800 give
            // 2000.
            int ret = 0;
            foreach (var version in needUpdateVersions)
            {
                ret += version.size;
            }

            return ret;
        }

        /// <summary>バージョン情報の取得等を行う</summary>
        public IEnumerator DownloadCheck(MasterVersionRecord[] serverVersionRecords)
        {
            Delta.Core.Utility.SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();

            // The local list is rebuilt each call from the saved response string, so it reflects
            // the last saved server answer, not the files on disk.
            var versionRecords = GetLocalVersionRecords();

            // ローカルとサーバーのバージョン情報を比較する
            SeparationMasterInfos(versionRecords.ToArray(), serverVersionRecords, out needUpdateVersions, out existVersions);

            // ダウンロードが必要なバージョン情報が得られるまで待機
            while (needUpdateVersions == null && serverVersionRecords != null)
            {
                // SeparationMasterInfos is synchronous, and a null server list leaves the list
                // null and ends the wait.
                yield return null;
            }
        }

        /// <summary>
        /// Server records whose local copy is older, missing or unknown; these need downloading. It
        /// is null until DownloadCheck runs, and stays null if the server list was null.
        /// </summary>
        private List<MasterVersionRecord> needUpdateVersions;

        /// <summary>
        /// Server records whose .db file exists and whose local version is not lower; these load
        /// from cache. It is null until DownloadCheck runs, and after a null server list.
        /// </summary>
        private List<MasterVersionRecord> existVersions;

        /// <summary>
        /// Reads the string saved under the "Version" key for the current character's uuid and
        /// parses it with CheckDownloadContainer.GetResponse to rebuild one record per listed
        /// master.
        /// </summary>
        public List<MasterVersionRecord> GetLocalVersionRecords()
        {
            List<MasterVersionRecord> versionRecords = new List<MasterVersionRecord>();
            string version = SaveDataManager.GetString_UserData(Delta.Core.Utility.SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "Version", string.Empty);
            // An empty saved string yields an empty list; SeparationMasterInfos then finds no
            // local names, so every server master goes to needUpdateVersions.
            if (version != "")
            {
                var masterVersions = CheckDownloadContainer.GetResponse(version).__dat.masterVersionList;
                foreach (var masterVersion in masterVersions)
                {
                    MasterVersionRecord record = new MasterVersionRecord();
                    record.name = masterVersion.name;
                    record.size = masterVersion.size;
                    // The version number is taken from the saved response's modified field.
                    record.version = masterVersion.modified; 
                    versionRecords.Add(record);
                }
            }

            return versionRecords;
        }


        /// <summary>マスターデータを全読み込みするコルーチン</summary>
        public IEnumerator LoadFromLocal()
        {
            // isFailed is reset here and set again only by PreProcessToLoadDB when decrypting or
            // unzipping fails.
            isFailed = false;

            // サーバーの時刻情報
            var serverTime = (ulong)SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();

            // existVersions is null when the server list was null and empty when nothing is
            // cached, and in both cases no file is read.
            if (existVersions != null && existVersions.Count > 0)
            {
                // ダウンロードファイル取得が完了している場合、ファイルを読み込む
                yield return StartCoroutine(LoadMastersFromLocal(existVersions, serverTime));
            }
            LogMasters();
        }

        /// <summary>マスターデータを全ダウンロードするコルーチン</summary>
        public IEnumerator DownloadMasters()
        {
            // isFailed is reset here, then set again by a failed download or a failed decrypt or
            // unzip.
            isFailed = false;

            // バージョン情報のダウンロードに失敗しているため処理を行わない
            if (needUpdateVersions == null)
            {
                // A null list means DownloadCheck had no server versions, so nothing can be
                // compared or fetched.
                yield break;
            }

            // サーバーの時刻情報
            var serverTime = (ulong)SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();

            // ダウンロードが必要なファイルがある場合
            if (needUpdateVersions != null && needUpdateVersions.Count > 0)
            {
                // サーバーからマスターデータのダウンロードを行う
                yield return StartCoroutine(DownloadMasters(needUpdateVersions, serverTime));
            }
        }

        /// <summary>
        /// システム起動時のマスターデータの読み込み内容のログを表示する
        /// </summary>
        private void LogMasters()
        {
        }

        /// <summary>
        /// バイナリデータをロードする前の事前処理
        /// </summary>
        /// <param name="master">ロードするDBが格納されたインスタンス</param>
        /// <param name="serverTime">サーバーから取得した時刻情報</param>
        /// <param name="data">ダウンロードしてきたバイナリデータ</param>
        /// <param name="onFinishPreProcess">プリプロセス終了後に呼ばれたい関数</param>
        private IEnumerator PreProcessToLoadDB(BaseMasterData master, int version, ulong serverTime, byte[] data, Action onFinishPreProcess = null)
        {

            // 復号
            var decryptTask = new DecryptTask(this.cryptManager, data);
            // Polls once per frame until the decrypt task finishes.
            while (decryptTask.IsWaiting)
            {
                yield return null;
            }

            // On failure the completion callback is still invoked, so the counters in
            // LoadMastersFromLocal and DownloadMasters advance and their wait loops end.
            if (!decryptTask.IsSucceeded)
            {
                Debug.LogErrorFormat("データ解読失敗:{0}", master.MasterName);
                onFinishPreProcess?.Invoke();
                isFailed = true;
                yield break;
            }

            // 解凍
            var unzipTask = new UnzipTask(decryptTask.result);
            // Unzipping waits on its own task the same way, using the decrypted bytes as input.
            while (unzipTask.IsWaiting)
            {
                yield return null;
            }

            // A failed unzip is handled like a failed decrypt: log, invoke the callback, set
            // isFailed, and LoadDB is never reached.
            if (!unzipTask.IsSucceeded)
            {
                Debug.LogErrorFormat("データ解凍失敗:{0}", master.MasterName);
                onFinishPreProcess?.Invoke();
                isFailed = true;
                yield break;
            }

            // ロード
            master.LoadDB(unzipTask.unzipped, version, serverTime, tmpMasterDataDir);

            // The callback runs after LoadDB returns, so a caller that counts it sees the master
            // already loaded.
            onFinishPreProcess?.Invoke();
        }

        /// <summary>
        /// ローカルファイルと配信されたバージョン情報でバージョン情報の確認
        /// </summary>
        /// <param name="localVersions">ローカルファイルのMasterVersionRecord</param>
        /// <param name="serverVersions">サーバーから取得したマスターのバージョン</param>
        /// <param name="oldOrEmptyVersionMasters">ローカルファイルより配信されたバージョン情報が新しい場合もしくはローカルファイルが存在しない場合</param>
        /// <param name="newVersionMasters">ローカルファイルが存在し、最新のバージョンである場合</param>
        private void SeparationMasterInfos(
            MasterVersionRecord[] localVersions,
            MasterVersionRecord[] serverVersions,
            out List<MasterVersionRecord> oldOrEmptyVersionMasters,
            out List<MasterVersionRecord> newVersionMasters)
        {
            // newVersionMasters stays null both when the server list is null and when the local
            // list is null.
            newVersionMasters = null;

            // サーバーからmstVersionが得られなかったため、nullで返却
            if (serverVersions == null)
            {
                // A null result here is what DownloadMasters reads as a failed version check.
                oldOrEmptyVersionMasters = null;
                return;
            }

            oldOrEmptyVersionMasters = new List<MasterVersionRecord>();

            // ローカルファイルからmstVersionが得られなかったため、全要素OrEmpty扱いで返却
            if (localVersions == null)
            {
                // With no local list, every server record is treated as needing download.
                foreach (var serverVersion in serverVersions)
                {
                    oldOrEmptyVersionMasters.Add(serverVersion);
                }
                return;
            }

            // ローカルファイルのバージョン情報を名前で引けるようにする
            Dictionary<string, int> localVersionDictionary = new Dictionary<string, int>();
            foreach (MasterVersionRecord local in localVersions)
            {
                // Dictionary.Add throws if the local list holds the same name twice.
                localVersionDictionary.Add(local.name, local.version);
            }

            newVersionMasters = new List<MasterVersionRecord>();

            foreach (var serverVersion in serverVersions)
            {
                var key = serverVersion.name;
                // A record named X is looked for at masterDataDir + "X.db".
                var path = masterDataDir + key + DBExt;
                var masterExist = File.Exists(path);

                // Examples: local 3 and server 5 deletes the file and downloads it; 5 and 5 with
                // the file present loads from cache; 5 and 5 with no file downloads; local 6 and
                // server 5 with the file also loads from cache, since only a lower local version
                // triggers a download.
                if (localVersionDictionary.ContainsKey(key))
                {
                    // ローカルファイルのバージョンが配信されたバージョンよりも古い場合
                    // OrEmpty配列に入れる
                    if (localVersionDictionary[key] < serverVersion.version)
                    {
                        if (masterExist)
                        {
                            // The outdated file is removed so it cannot be read as cache later.
                            File.Delete(path);
                        }

                        oldOrEmptyVersionMasters.Add(serverVersion);
                        continue;
                    }

                    // ローカルファイルが見つからない場合
                    if (!masterExist)
                    {
                        oldOrEmptyVersionMasters.Add(serverVersion);
                        continue;
                    }

                    // ローカルファイルが見つかった場合
                    if (masterExist)
                    {
                        // Only a master that has a local version and a file on disk reaches this
                        // list.
                        newVersionMasters.Add(serverVersion);
                    }
                }
                else
                { // 配信されたバージョン情報がローカルファイルのバージョンよりも多くマスターがある場合
                    // Names that the server lists but the local record does not are downloaded.
                    oldOrEmptyVersionMasters.Add(serverVersion);
                }
            }
        }
        
        /// <summary>
        /// マスターデータをローカルから読み込み
        /// </summary>
        /// <param name="loadMasterInfoList">ロードを行うマスター情報リスト</param>
        /// <param name="serverTime">ゲーム内の時刻情報</param>
        private IEnumerator LoadMastersFromLocal(
            List<MasterVersionRecord> loadMasterInfoList,
            ulong serverTime)
        {
            // 読み込みが終了したマスターデータの数
            var finishLoadCount = 0;
            // 各マスターデータを読み込む
            foreach (var info in loadMasterInfoList)
            {
                // 存在しないマスターデータである場合はなにもしない
                if (!masters.ContainsKey(info.name))
                {
                    // Names with no registered master are still counted so the wait loop below can
                    // end.
                    ++finishLoadCount;
                    continue;
                }

                var master = masters[info.name];

                // スタリングアセットから読み込んだマスターデータは除外する
                if (master.IsStreamingAssets)
                {
                    // Masters flagged IsStreamingAssets are loaded by
                    // LoadMastersFromStreamingAssets instead, and are only counted here.
                    ++finishLoadCount;
                    continue;
                }

                // 既に読み込んでいる場合には、一旦読み込みを破棄する
                if (master.IsLoaded) master.ClearRecords();

                // 抜先から取得してきたデータのロード処理
                System.Action<bool, byte[]> callback = (bool isSucceeded, byte[] result) =>
                {
                    // 取得できなかった場合、読み込みを破棄
                    if (!isSucceeded)
                    {
                        // A failed cache read is counted but does not set isFailed, and the master
                        // stays cleared.
                        Debug.Log("キャッシュ読み込み失敗");
                        ++finishLoadCount;
                        return;
                    }

                    // 複合して読み込む
                    StartCoroutine(PreProcessToLoadDB(master, info.version, serverTime, result, () => { ++finishLoadCount; }));
                };

                // ローカルからファイルを取得して、ロードする
                new LoadTask(master.MasterName + DBExt, masterDataDir, callback);

            }
            // Each entry is counted once, whether skipped, failed to read, or finished by
            // PreProcessToLoadDB, so the loop ends once all reads started above have completed.
            while (finishLoadCount < loadMasterInfoList.Count)
            {
                yield return null;
            }
        }

        /// <summary>
        /// StreamingAssetsから読み込んでバイナリデータをロードする
        /// </summary>
        public IEnumerator LoadMastersFromStreamingAssets(Action callback = null)
        {
            // The masters dictionary is filled only by Init (through ResetMasters), so loading
            // before Init would find nothing to load.
            if (!this.isInitialized)
            {
                Debug.LogError("MasterDataManager is Not Initialized. plz do init.");
                // The callback is still invoked so a caller waiting on it continues.
                callback?.Invoke();
                yield break;
            }

            // 各マスターデータを読み込む
            foreach (var master in this.masters)
            {
                // スタリングアセットから読み込む
                if (!master.Value.IsStreamingAssets)
                {
                    continue;
                }
                Debug.LogFormat("StreamingAssets:{0}", master.Value.MasterName);
                BaseMasterData m = master.Value;

                // 既に読み込んでいる場合には、一旦読み込みを破棄する
                if (m.IsLoaded) m.ClearRecords();


                // ローカルのsatreing assetsから読み込む
                var loadTask = new StreamingAssetsLoadTask("db/" + m.MasterName + DBExt);
                // Masters here load one at a time, each waiting for its own read, while the local
                // and download paths start every task at once and wait on a shared counter.
                while (loadTask.IsWaiting)
                {
                    yield return null;
                }

                // 複合して読み込む
                yield return PreProcessToLoadDB(master.Value, 0, 0, loadTask.Result);
            }

            // Runs after every streaming-asset master has gone through PreProcessToLoadDB with
            // version 0 and server time 0.
            callback?.Invoke();
        }

        /// <summary>
        /// 抜先からマスターデータをダウンロードを行ってロードする
        /// </summary>
        /// <returns></returns>
        private IEnumerator DownloadMasters(
            List<MasterVersionRecord> downloadMasters,
            ulong serverTime)
        {
            // ダウンロードが終了したマスターデータの数
            var finishDownloadCount = 0;

            // マスターデータのダウンロードを行う
            foreach (var info in downloadMasters)
            {

                // Each pass gets its own counter action, and every path below calls it exactly
                // once.
                System.Action incCounter = () => { ++finishDownloadCount; };
                string dbFileName;
                System.Action<byte[]> postSaveFunc;

                // A name with no registered master is still downloaded and saved under that name,
                // then counted without being loaded.
                if (!masters.ContainsKey(info.name))
                {
                    // 存在しないマスターデータである場合はスルーで進める
                    dbFileName = info.name + DBExt;
                    postSaveFunc = null;
                }
                else
                {
                    var master = masters[info.name];


                    // ローカルファイルが取得できていない場合は、ダウンロードを実行する
                    // ダウンロード済みの場合は、ロードを行うだけにする
                    if (master.IsLoaded)
                    {
                        // ダウンロード済みの場合はスルー
                        if (master.Version == info.version)
                        {
                            // A master already loaded at the same version is only counted and not
                            // downloaded again.
                            incCounter();
                            continue;
                        }

                        // A loaded master with a different version is cleared before its new file
                        // arrives.
                        master.ClearRecords();
                    }

                    // MasterName is the dictionary key that info.name just matched, so the file
                    // name matches the server name.
                    dbFileName = master.MasterName + DBExt;
                    postSaveFunc =
                    (result) =>
                    {
                        // Loading starts only after the save callback fires, and it runs whether
                        // or not the save succeeded.
                        StartCoroutine(
                            this.PreProcessToLoadDB(master, info.version, serverTime, result, incCounter)
                        );
                    };
                }

                Debug.Log("マスターデータダウンロード開始");
                System.Action<bool, byte[]> callback = (bool isSucceeded, byte[] result) =>
                {
                    // A failed download sets isFailed and is counted, so the wait loop below still
                    // ends.
                    if (!isSucceeded)
                    {
                        Debug.Log("マスターデータダウンロード失敗 : " + dbFileName);
                        isFailed = true;
                        incCounter();
                        return;
                    }

                    Debug.Log("マスターデータダウンロード成功 : " + dbFileName);

                    Debug.Log("マスターデータ保存");
                    // ローカルに保存する
                    new SaveTask(
                        dbFileName,
                        masterDataDir,
                        WebRequestManager.Instance.Bytes,
                        (succeeded, folderPath) =>
                        {
                            // A failed save is only logged; the loading step after it still runs.
                            if (succeeded)
                            {
                                Debug.Log("マスターデータ保存成功 : " + folderPath);
                            }
                            else
                            {
                                Debug.Log("マスターデータ保存失敗 : " + folderPath);
                            }
                            // For a registered master, counting happens when PreProcessToLoadDB
                            // completes; otherwise it happens right here.
                            if (postSaveFunc != null)
                            {
                                postSaveFunc(result);
                            }
                            else
                            {
                                incCounter();
                            }
                        });
                };

                // The request path is MasterDataDownloadURL followed by the file name, sent with
                // MasterDataContainer's request data and received as bytes.
                new WebDLTask(
                    MasterDataDownloadURL + dbFileName,
                    MasterDataContainer.GetRequestData(),
                    WebRequestManager.ReceiveType.Byte,
                    callback);
            }

            // Waits until every entry has been counted, whether skipped, failed, or saved and
            // loaded.
            while (finishDownloadCount < downloadMasters.Count)
            {
                yield return null;
            }
        }
    }
}
