namespace Delta.Core.Asset_Bundle
{
    /// <summary>
    /// アセットバンドルを作った環境。名前がサーバー・StreamingAssets 上のフォルダ名とマニフェスト名になる
    /// </summary>
    public enum AssetBundlePlatformType
    {
        Windows,
    }
}
