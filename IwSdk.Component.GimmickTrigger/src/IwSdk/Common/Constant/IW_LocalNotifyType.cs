namespace IwSdk.Common.Constant
{
    /// <summary>
    /// What a local-notify action tells this client's own UI to do (no network).
    /// </summary>
    public enum IW_LocalNotifyType
    {
        None,
        LocalNotifyTypePD_Pike,
        View3D,
        RideOn,
        RideOff,
        ActiveSelect,
        InquiryPost,
        Interphone,
        Advocacy_WildCard,
        Advocacy_WildCard_Setting,
        Advocacy_WildCard_Mute,
        Advocacy_WildCard_WebURL,
        Advocacy_WildCard_ModelURL,
        Advocacy_WildCard_ThreeD,
        ShareCamera,
        ShareCameraTest,
    }
}
