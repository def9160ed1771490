namespace Delta.Device
{
    /// <summary>
    /// カメラモード。値は CameraModeManager のモードの配列の添字で、Max の一つ前はシングルプレイ用の特殊カメラ
    /// </summary>
    public enum CameraMode
    {
        Normal,
        Photo,
        CaldatraPhoto,
        Authority,
        NoMove,
        ViewProduct,
        StaticCamera,
        Max,
        // 未設定。CameraModeManager.ChangeCameraMode はこの値 (8) から来た切替を前のカメラなしで行う
        None = 8,
    }
}
