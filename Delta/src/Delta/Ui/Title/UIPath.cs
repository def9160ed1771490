/*
 * Holds the resource path of the title screen's UI prefab.
 */
namespace Delta.Ui.Title
{
    /// <summary>
    /// タイトル画面のプレハブのパス(拡張子なし)
    /// </summary>
    public static class UIPath
    {
        public const string TitleUiPath = "Prefab/Menu/_Main/TitleUi";
    }
}
