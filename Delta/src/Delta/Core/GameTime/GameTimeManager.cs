using System;
using Delta.Core.Utility;

namespace Delta.Core.GameTime
{
    /// <summary>
    /// ゲーム内時間の管理クラス
    /// Game time is Unix time in whole seconds; nothing sets an offset, so it follows this
    /// machine's clock.
    /// </summary>
    public class GameTimeManager : SingletonMonoBehaviour<GameTimeManager>
    {
        /// <summary>
        /// Japan keeps UTC+9 all year, so the zone is fixed rather than looked up by name.
        /// </summary>
        private readonly TimeZoneInfo timeZoneInfo_JP = TimeZoneInfo.CreateCustomTimeZone("Tokyo Standard Time", TimeSpan.FromHours(9), "JST", "JST");

        /// <summary>日本時間のタイムゾーン</summary>
        public TimeZoneInfo TimeZoneInfo_JP { get { return timeZoneInfo_JP; } }

        /// <summary>
        /// 現在のゲーム内時間(Unix時間、秒)
        /// </summary>
        public long GetGameUnixTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// DateTimeからUnix時間(秒)に変換する。Kind が Utc 以外の値は端末の現地時刻として扱う
        /// </summary>
        public static long GetUnixTimeByDataTime(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Unix時間(秒)から端末の現地時刻のDateTimeに変換する
        /// </summary>
        public static DateTime GetDateTimeByUnixTime(long unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
        }
    }
}
