/*
 * Carries everything one binary load needs from download to avatar creation: which binary and
 * version, where it came from, the key and IV for decryption, and the callbacks to run.
 * RequestContext adds the bridge request and the entity the load belongs to.
 */
using System;
using UnityEngine;
using IwSdk.Common;
using IwSdk.Common.Constant;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// バイナリ読み込み1件の情報(AsyncBundleLoader がダウンロード・復号・展開の間持ち回る)
    /// </summary>
    public class AsyncBundleCallbackContext : CallbackContext
    {
        /// <summary>バイナリID(ローカルファイルなら "")</summary>
        public string modelBinaryID = "";

        public CategoryId Category;

        /// <summary>判別したファイルの形式</summary>
        public FileType FileType;

        /// <summary>要求したバージョン</summary>
        public int VersionId;

        /// <summary>キャッシュのファイル名かファイルパス</summary>
        public string FileName = "";

        /// <summary>ダウンロードしたURL(キャッシュから読んだなら "")</summary>
        public string URL = "";

        /// <summary>復号の鍵</summary>
        public byte[] CryptKey;

        /// <summary>復号のIV</summary>
        public byte[] CryptIVVEC;

        /// <summary>アセット展開ごとに呼ぶ</summary>
        public AsyncBundleLoader.AsyncDelegate onCompleteLoaadAssetBundleDelegate;

        /// <summary>アバター読み込み完了時に呼ぶ</summary>
        public Action<GameObject> onCompleteLoadAvatar;
    }

    /// <summary>
    /// IW_Bridge のアバター要求1件(どのエンティティ・どの要求の読み込みか)
    /// </summary>
    public class RequestContext : AsyncBundleCallbackContext
    {
        /// <summary>
        /// Stays -1 until the caller sets a request id, and entityId_ defaults to 0.
        /// </summary>
        public int requestId_ = -1;
        public ulong entityId_;
    }
}
