namespace IwSdk.Common.Constant
{
    /// <summary>
    /// How a save-data update changes its value; Fail marks an update that could not be made.
    /// </summary>
    public enum IW_SaveDataElementType
    {
        None,
        Fail,
    }
}
