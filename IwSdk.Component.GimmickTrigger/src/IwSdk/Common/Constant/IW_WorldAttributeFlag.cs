namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Attribute bits of a world (IW_World.GetAttributeFlag).
    /// </summary>
    [System.Flags]
    public enum IW_WorldAttributeFlag
    {
        None = 0,
        AdultOnlyEvent = 1 << 0,        //成人向けイベント
        ADULT_AREA_OPERATION = 1 << 1,  //成人向けエリア運営
        NACHour = 1 << 2,               //深夜時間帯
    }
}
