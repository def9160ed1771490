/*
 * Holds one received binary together with its request context and category, and tracks it through
 * four states: Idle, Crypt, AsyncBundle and End. The loader moves it forward by calling
 * StartCrypt, StartAsyncBundle and End in that order. These methods do not check the current
 * state, so the caller must keep the order. Format, FileSize, FileHash, FemaleMotion and Adjusted
 * are filled in by the caller as the work goes on.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// 読み込み待ちのバイナリ1つ。AsyncBundleLoader が先頭から順に
    /// 待機 → 復号 → 展開 → 終了 と進める
    /// </summary>
    public class AsyncBinaryStore
    {
        /// <summary>中身の形式</summary>
        public enum FormatType
        {
            AssetBundle,
            Vrm,
        }

        private enum State
        {
            Idle,
            Crypt,
            AsyncBundle,
            End,
        }

        /// <summary>
        /// Every store starts Idle, and IsIdle stays true only until StartCrypt or StartAsyncBundle
        /// is called.
        /// </summary>
        private State state_ = State.Idle;

        public AsyncBinaryStore(string name, byte[] binary, CallbackContext context, CategoryId category)
        {
            Name = name;
            Binary = binary;
            Context = context;
            Category = category;
        }

        /// <summary>リクエスト名(バイナリIDかファイルパス)</summary>
        public string Name { get; private set; }

        /// <summary>受け取ったバイナリ</summary>
        public byte[] Binary { get; private set; }

        /// <summary>復号などで手を加えたバイナリ(無ければ null)</summary>
        public byte[] Adjusted { get; set; }

        public CallbackContext Context { get; private set; }

        public CategoryId Category { get; private set; }

        public FormatType Format { get; set; }

        /// <summary>VRMの元のサイズ</summary>
        public uint FileSize { get; set; }

        /// <summary>VRMのハッシュ</summary>
        public string FileHash { get; set; }

        /// <summary>夢魔セットのモーションを使うか</summary>
        public bool FemaleMotion { get; set; }

        public bool IsIdle { get { return state_ == State.Idle; } }

        public bool IsEnd { get { return state_ == State.End; } }

        /// <summary>成功して終わったか</summary>
        public bool IsSuccess { get; private set; }

        /// <summary>復号を始めた</summary>
        public void StartCrypt()
        {
            state_ = State.Crypt;
        }

        /// <summary>展開を始めた</summary>
        public void StartAsyncBundle()
        {
            state_ = State.AsyncBundle;
        }

        public void End(bool isSuccess)
        {
            // IsSuccess stays false until End is called, so read it only once IsEnd is true.
            IsSuccess = isSuccess;
            state_ = State.End;
        }
    }
}
