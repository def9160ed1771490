namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Kind of binary asked of the server (its number is sent as the category).
    /// </summary>
    public enum CategoryId
    {
        World = 1,
        Avator = 2,
        Avatar = Avator,
        AVATAR = Avator,
    }
}
