namespace Delta.Device
{
    /// <summary>
    /// カメラの視点
    /// </summary>
    public enum CameraViewType
    {
        /// <summary>一人称</summary>
        Fps,
        /// <summary>三人称(アバターの後ろ)</summary>
        Tps,
        /// <summary>自由に動かすカメラ</summary>
        Free,
        /// <summary>写真のインカメラ(自撮り)</summary>
        InCamera,
        /// <summary>写真のアウトカメラ</summary>
        OutCamera,
    }
}
