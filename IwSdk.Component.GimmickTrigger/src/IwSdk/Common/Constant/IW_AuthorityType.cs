namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Room authority of a user, and (as flags) the users a gimmick or area admits. The values
    /// rise with the authority, so "at least" compares with >=. Callers name one role under
    /// several spellings: host/admin/owner, caster/moderator/manager, the ordinary user.
    /// </summary>
    [System.Flags]
    public enum IW_AuthorityType
    {
        NONE = 0,           //指定なし
        TEMP = 1 << 0,      //一時ユーザー
        COMMON = 1 << 1,    //一般ユーザー
        EXHIBITOR = 1 << 2, //出展者
        MANAGER = 1 << 3,   //キャスター・モデレーター
        HOST = 1 << 4,      //ホスト

        INVALID = NONE,
        ALL_USER = COMMON,
        GUEST = COMMON,
        VISITOR = COMMON,
        IW_ROOM_USER = COMMON,
        eComUse = COMMON,
        CASTER = MANAGER,
        MODERATOR = MANAGER,
        eManager = MANAGER,
        IW_AuthorityType_Manager = MANAGER,
        ADMIN = HOST,
        OWNER = HOST,
    }
}
