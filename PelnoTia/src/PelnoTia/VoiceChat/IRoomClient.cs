using System;

namespace PelnoTia.VoiceChat
{
    /// <summary>
    /// ルームクライアント
    /// </summary>
    public interface IRoomClient
    {
        /// <summary>
        /// ボイス受信イベントの設定
        /// </summary>
        /// <param name="player">対象プレイヤー</param>
        /// <param name="func">受信時に呼ばれる関数</param>
        void SetReceiveVoiceEvent(NormerelPlayer player, Action<object[], byte[], int> func);

        /// <summary>
        /// ボイス送信
        /// </summary>
        void SendVoice(IVoiceTarget voiceTarget, NormerelTargets target, int[] targetIds, bool reliable, bool encrypt, object[] parameters, byte[] voice, int voice_size);
    }
}
