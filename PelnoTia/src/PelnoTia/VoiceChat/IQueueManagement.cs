namespace PelnoTia.VoiceChat
{
    /// <summary>
    /// キュー管理
    /// </summary>
    public interface IQueueManagement
    {
        /// <summary>
        /// 初期化
        /// </summary>
        void Initialize();
    }
}
