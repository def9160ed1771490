/*
 * Groups static helpers that do not depend on the game: opening a URL through the cloud-gaming
 * data channel or the local platform, and formatting byte counts in binary units.
 */
using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// deltaで使われるUtility
    /// ゲームに依存しない汎用性の高いものをここに集約する
    /// </summary>
    public class DeltaUtility
    {
        /// <summary>
        /// URLを開く処理
        /// </summary>
        public static void OpenUrl(string url)
        {
            // Under cloud gaming, the URL is sent as an "OpenUrl" message over the controller's
            // custom data channel instead of being opened on this machine.
            if (AppConfig.IsCloudGaming)
            {
                SingletonMonoBehaviour<Delta.CloudGaming.TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage(
                    "OpenUrl", url);
            }
            else
            {
                Application.OpenURL(url);
            }
        }

        /// <summary>
        /// バイトを人が読むことができる表記に返る
        /// ※.netCoreApp2.x以上でないとだめかも
        /// ※byte型(2^64 - 1 バイト)まで常に小数点第二位表示
        /// </summary>
        /// <param name="size">変換したい対象のバイト数</param>
        /// <param name="scale">単位(default:0)</param>
        /// <param name="standard">単位あたりのサイズ(default:1024)</param>
        /// <returns>適切なファイルサイズ表記</returns>
        public static string ToReadableSize(double size, int scale = 0, int standard = 1024)
        {
            // Divides by standard until the value is at most standard or the last unit is reached,
            // then formats with up to two decimals. Example: 5,000,000 becomes 4882.81 KB and then
            // "4.77 MB". Exactly 1024 stays "1024 B", and anything past GB stays in GB.
            if (scale == Unit.Length - 1 || size <= standard)
            {
                return string.Format("{0:0.##} {1}", size, Unit[scale]);
            }

            return ToReadableSize(size / (float)standard, ++scale, standard);
        }

        private static readonly string[] Unit = { "B", "KB", "MB", "GB" };

    }
}
