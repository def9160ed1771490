namespace Delta.Sound
{
    /// <summary>
    /// 再生するクリップの参照先。AudioSource に付いたクリップか、IWAudioManager が名前で持つクリップか
    /// </summary>
    public enum RefClipType
    {
        FromAudioSource,
        FromAudioManager,
    }
}
