namespace Delta.Device
{
    /// <summary>
    /// カメラモード。値は CameraModeManager のモードの配列の添字で、Max の一つ前はシングルプレイ用の特殊カメラ
    /// </summary>
    public enum CameraMode
    {
        None = -1,
        Normal,
        Photo,
        CaldatraPhoto,
        Authority,
        NoMove,
        ViewProduct,
        StaticCamera,
        Max,
    }
}
