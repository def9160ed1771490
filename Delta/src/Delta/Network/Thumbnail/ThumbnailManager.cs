/*
 * Keeps one cache entry per thumbnail code, downloads missing images through coroutines with at
 * most requestMax_ running at once, and shows them on UI Images. StartRequest records which code
 * each Image shows, adds the Image to that entry's reference set, queues the code of any new entry
 * and fills free download slots. When a texture arrives, Download sets the sprite on every Image
 * still showing that code. Entries leave the cache through Unload, which destroys the sprite and
 * texture, through AbortAllRequest for unfinished ones, or after a failed download so that the
 * next request retries. Instance stays null until Initialize has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Delta.Network.WebRequest;

namespace Delta.Network.Thumbnail
{
    /// <summary>
    /// サムネイル画像のダウンロードとキャッシュ。
    /// 画像は公開リソースサーバーの thumbnail/{種類}/{コード} から取り、表示している Image を参照として数える。
    /// 参照の無くなった画像は UnloadUnusedCache か、キャッシュが上限に達したときに捨てる
    /// </summary>
    public class ThumbnailManager : MonoBehaviour
    {
        /// <summary>サムネイルの種類</summary>
        public enum DownloadType
        {
            World,
            Event,
            User,
            Avatar,
        }

        /// <summary>キャッシュ1件</summary>
        private class Entry
        {
            public string url;
            public Texture2D texture;
            public Sprite sprite;
            public bool isLoaded;
            public UnityWebRequest request;
            public readonly HashSet<Image> references = new HashSet<Image>();
        }

        public static ThumbnailManager Instance { get; private set; }

        /// <summary>既定のローディング画像のキー</summary>
        private const string DefaultLoadingKey = "";

        /// <summary>
        /// Keyed by thumbnail code, and an entry exists from the first request, before its texture
        /// arrives.
        /// </summary>
        private readonly Dictionary<string, Entry> cache_ = new Dictionary<string, Entry>();
        /// <summary>
        /// Holds the code each Image was last asked to show, so that a late texture never replaces
        /// a newer request.
        /// </summary>
        private readonly Dictionary<Image, string> imageCodes_ = new Dictionary<Image, string>();
        private readonly Dictionary<string, Sprite> loadingImages_ = new Dictionary<string, Sprite>();
        private readonly Queue<string> waiting_ = new Queue<string>();
        /// <summary>
        /// Counts downloads in flight; it is raised at the start of Download and lowered as soon as
        /// its request completes.
        /// </summary>
        private int running_ = 0;
        private int cacheMax_ = 100;
        private int requestMax_ = 4;

        /// <summary>
        /// 作る(二度目以降は何もしない)
        /// </summary>
        /// <param name="cacheMax">キャッシュする枚数の上限</param>
        /// <param name="loadingImagePath">既定のローディング画像(Resources)</param>
        public static void Initialize(int cacheMax, string loadingImagePath)
        {
            // A second call returns here, so its cacheMax and loading image path are ignored.
            if (Instance != null)
            {
                return;
            }
            var obj = new GameObject("ThumbnailManager");
            DontDestroyOnLoad(obj);
            Instance = obj.AddComponent<ThumbnailManager>();
            Instance.cacheMax_ = cacheMax;
            Instance.AddLoadingImage(DefaultLoadingKey, loadingImagePath);
        }

        private void OnDestroy()
        {
            // Instance is cleared only when it is this object, so destroying another copy leaves
            // the live manager registered.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// ダウンロード中に出す画像を登録する
        /// </summary>
        public void AddLoadingImage(string key, string resourcePath)
        {
            loadingImages_[key] = Resources.Load<Sprite>(resourcePath);
        }

        /// <summary>
        /// ダウンロード中に出す画像(無ければ既定のもの)
        /// </summary>
        public Sprite GetLoadingImage(string key)
        {
            Sprite sprite;
            // A null key, an unregistered key and a key whose sprite failed to load all fall back
            // to the default image, which may itself be null.
            if (key != null && loadingImages_.TryGetValue(key, out sprite) && sprite != null)
            {
                return sprite;
            }
            loadingImages_.TryGetValue(DefaultLoadingKey, out sprite);
            return sprite;
        }

        /// <summary>
        /// 同時にダウンロードする数
        /// </summary>
        public void SetRequestMax(int max)
        {
            // The value is clamped to at least one, so 0 or a negative value still lets one
            // download run. Raising the limit starts queued downloads immediately.
            requestMax_ = Mathf.Max(1, max);
            StartWaitingRequests();
        }

        /// <summary>
        /// ダウンロード済みか
        /// </summary>
        public bool IsExistThumbnailList(string code)
        {
            Entry entry;
            return code != null && cache_.TryGetValue(code, out entry) && entry.isLoaded;
        }

        /// <summary>
        /// サムネイルを image に出す。キャッシュに無ければダウンロードする
        /// </summary>
        /// <param name="setLoadingImage">届くまで loadingKey のローディング画像を出すか</param>
        /// <returns>コードが空なら false</returns>
        public bool StartRequest(DownloadType type, string code, Image image, string loadingKey, bool setLoadingImage = true)
        {
            if (string.IsNullOrEmpty(code) || image == null)
            {
                return false;
            }

            string oldCode;
            // When an Image is reused for a new code, its reference to the old code is dropped, so
            // the old entry can be unloaded once nothing shows it.
            if (imageCodes_.TryGetValue(image, out oldCode) && oldCode != code)
            {
                RemoveReference(oldCode, image);
            }
            imageCodes_[image] = code;

            Entry entry;
            if (!cache_.TryGetValue(code, out entry))
            {
                // UnloadUnusedCache frees only loaded entries that no Image shows. With cacheMax
                // 100 and all 100 entries shown or still downloading, nothing is freed and the new
                // entry makes 101.
                if (cache_.Count >= cacheMax_)
                {
                    UnloadUnusedCache();
                }
                // For type User and code abc the address is the resource URL followed by
                // thumbnail/user/abc; the enum name is lower-cased and the code is URL-escaped.
                entry = new Entry { url = WebRequestManager.GetResourceURL() + "thumbnail/" + type.ToString().ToLowerInvariant() + "/" + UnityWebRequest.EscapeURL(code) };
                cache_[code] = entry;
                waiting_.Enqueue(code);
            }
            entry.references.Add(image);

            if (entry.isLoaded)
            {
                image.sprite = entry.sprite;
            }
            else if (setLoadingImage)
            {
                // With setLoadingImage false and no texture yet, the Image keeps its current
                // sprite until the download finishes.
                image.sprite = GetLoadingImage(loadingKey);
            }

            // This runs on every call, not only for new entries, so any call also picks up queued
            // work that was left waiting.
            StartWaitingRequests();
            return true;
        }

        /// <summary>
        /// image がもう code を出していない
        /// </summary>
        public void RemoveReference(string code, Image image)
        {
            Entry entry;
            if (code != null && cache_.TryGetValue(code, out entry))
            {
                entry.references.Remove(image);
            }
            string current;
            // The mapping is removed only if the Image still shows this code, so a late call for
            // an old code cannot clear the Image's newer request.
            if (image != null && imageCodes_.TryGetValue(image, out current) && current == code)
            {
                imageCodes_.Remove(image);
            }
        }

        /// <summary>
        /// 参照の無いダウンロード済みの画像を捨てる
        /// </summary>
        public void UnloadUnusedCache()
        {
            var unused = new List<string>();
            foreach (var pair in cache_)
            {
                // Destroyed Images compare equal to null in Unity, so this drops references left
                // by UI that was destroyed without calling RemoveReference.
                pair.Value.references.RemoveWhere(image => image == null);
                if (pair.Value.isLoaded && pair.Value.references.Count == 0)
                {
                    unused.Add(pair.Key);
                }
            }
            // Keys are collected first because removing from cache_ while enumerating it would
            // throw.
            foreach (var code in unused)
            {
                Unload(code);
            }
        }

        /// <summary>
        /// 待っているダウンロードと実行中のダウンロードをやめる(やめたものはキャッシュから消す)
        /// </summary>
        public void AbortAllRequest()
        {
            waiting_.Clear();
            var unfinished = new List<string>();
            foreach (var pair in cache_)
            {
                if (!pair.Value.isLoaded)
                {
                    unfinished.Add(pair.Key);
                }
            }
            foreach (var code in unfinished)
            {
                var request = cache_[code].request;
                // The entry leaves the cache before Abort, so when the Download coroutine resumes
                // it finds the entry gone and stops without using the result.
                cache_.Remove(code);
                request?.Abort();
            }
        }

        /// <summary>
        /// 全て捨てる
        /// </summary>
        public void ThumbnailManageClean()
        {
            AbortAllRequest();
            // After AbortAllRequest only loaded entries remain. The key list is copied because
            // Unload removes entries from cache_.
            foreach (var code in new List<string>(cache_.Keys))
            {
                Unload(code);
            }
            imageCodes_.Clear();
        }

        private void Unload(string code)
        {
            // This throws for an unknown code, and every caller passes a key it has just read from
            // cache_.
            Entry entry = cache_[code];
            cache_.Remove(code);
            if (entry.sprite != null)
            {
                // The sprite and texture were created at runtime, so they are destroyed when their
                // entry leaves the cache.
                Destroy(entry.sprite);
            }
            if (entry.texture != null)
            {
                Destroy(entry.texture);
            }
        }

        private void StartWaitingRequests()
        {
            while (running_ < requestMax_ && waiting_.Count > 0)
            {
                var code = waiting_.Dequeue();
                Entry entry;
                // Codes whose entry was removed, is already loaded or is already downloading are
                // skipped, and a skipped code does not use up a slot.
                if (cache_.TryGetValue(code, out entry) && !entry.isLoaded && entry.request == null)
                {
                    // StartCoroutine runs Download up to its first yield immediately, so running_
                    // is already raised when the loop condition is checked again.
                    StartCoroutine(Download(code, entry));
                }
            }
        }

        private IEnumerator Download(string code, Entry entry)
        {
            running_++;
            using (var request = UnityWebRequest.Get(entry.url))
            {
                // Stored so that AbortAllRequest can abort this request while it is in flight.
                entry.request = request;
                yield return request.SendWebRequest();
                entry.request = null;
                running_--;

                Entry current;
                // The slot is released before this check, so dropped downloads still free it. A
                // different entry under the same code means the old one was dropped and the code
                // requested again, and that new entry runs its own download.
                if (!cache_.TryGetValue(code, out current) || current != entry)
                {
                    // ThumbnailManageClean か AbortAllRequest で捨てられた
                    StartWaitingRequests();
                    yield break;
                }

                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image.
                var texture = new Texture2D(2, 2);
                // This covers network and HTTP errors as well as bytes that LoadImage cannot
                // decode.
                if (request.result != UnityWebRequest.Result.Success || !texture.LoadImage(request.downloadHandler.data))
                {
                    Debug.LogWarning("thumbnail " + code + " failed: " + request.error);
                    Destroy(texture);
                    // 次の StartRequest でやり直せるように消す
                    cache_.Remove(code);
                    StartWaitingRequests();
                    yield break;
                }

                entry.texture = texture;
                entry.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                entry.isLoaded = true;
                foreach (var image in entry.references)
                {
                    string shown;
                    // An Image that has since been given another code, or has been released, is
                    // left alone.
                    if (image != null && imageCodes_.TryGetValue(image, out shown) && shown == code)
                    {
                        image.sprite = entry.sprite;
                    }
                }
            }
            StartWaitingRequests();
        }
    }
}
