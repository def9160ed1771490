namespace PelnoTia.VoiceChat
{
    /// <summary>
    /// ボイスの対象
    /// </summary>
    public interface IVoiceTarget
    {
        /// <summary>
        /// ローカルかどうか
        /// </summary>
        bool IsLocal { get; set; }

        /// <summary>
        /// 対象プレイヤー
        /// </summary>
        NormerelPlayer TargetPlayer { get; set; }
    }
}
