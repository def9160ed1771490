/*
 * Lists the sound categories; Unknown comes first, so it is the default value.
 */
namespace Delta.Sound
{
    /// <summary>
    /// 音の種類。ミキサーのグループと音量設定の単位
    /// </summary>
    public enum AudioType
    {
        Unknown,
        MASTER,
        APP,
        WORLD,
        SE,
        MOVIE,
        VOICE,
    }
}
