namespace Delta.Core.Utility
{
    /// <summary>
    /// 実行時の権限(マイク・カメラなど)の確認
    /// </summary>
    public static class RuntimePermissionHelper
    {
        /// <summary>
        /// 権限の確認を出したか。アプリに戻ったとき(AppStarter)に false に戻し、再び確認を出せるようにする
        /// </summary>
        public static bool permissionRequested = false;
    }
}
