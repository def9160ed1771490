using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace Delta.Ui.World
{
    /// <summary>
    /// One video monitor of the world: its in-world screen, the player made for it while it plays (at most
    /// VideoSelector.MAX_PLAYS exist at once), what it plays and its play state.
    /// </summary>
    public class UMP_EX
    {
        public MediaPlayer ump;             // 再生中だけ作られるプレーヤー
        public ApplyToMesh screen;          // ワールド内のスクリーン
        public string Path = "";            // 動画のURL
        public bool OnDemand;               // オンデマンド（false はライブ）
        public bool Local;                  // ローカル再生
        public bool RemotePause;            // リモートからのポーズ中
        public bool Enter;                  // モニターのエリアに入っている
        public bool FullScreen;             // 全画面表示中
        public double LocalPosition;        // ローカルポーズした再生位置
        public long Length;                 // 動画の長さ
        public bool PlaybacHold;            // プレーヤーが作れず再生を保留中
        public double position;             // 保留した再生位置
        public long diff;                   // 保留した遅れ
        public float HoleTime;              // 保留した時刻

        /// <summary>
        /// Makes the player on an object of its own beside the screen, at the current volume.
        /// </summary>
        public void createPlayer()
        {
            if (ump != null)
            {
                return;
            }
            GameObject obj = new GameObject("MediaPlayer");
            if (screen != null)
            {
                obj.transform.SetParent(screen.transform, false);
            }
            ump = obj.AddComponent<MediaPlayer>();
            VideoSelector.AdjustVolume();
        }

        /// <summary>
        /// Stops and destroys the player, unbinding it from the screen.
        /// </summary>
        public void removePlayer()
        {
            if (ump == null)
            {
                return;
            }
            ump.Control.Stop();
            if (screen != null && screen.Player == ump)
            {
                screen.Player = null;
            }
            Object.Destroy(ump.gameObject);
            ump = null;
        }
    }
}
