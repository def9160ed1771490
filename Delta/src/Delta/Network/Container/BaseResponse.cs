using System;

namespace Delta.Network.Container
{
    /// <summary>
    /// APIレスポンスの共通部
    /// Every API answer carries __bas (result and maintenance state) and __err (the error when
    /// result is not "OK"); the containers add their own __dat.
    /// </summary>
    [Serializable]
    public class BaseResponse
    {
        public BaseData __bas;
        public ErrorContainer __err;
    }

    /// <summary>
    /// レスポンスの基本情報
    /// </summary>
    [Serializable]
    public class BaseData
    {
        public string result;                   //!< "OK" で成功
        public int isMaintenance;               //!< 1 でメンテナンス中
        public string maintenanceStartDate;     //!< メンテナンス開始日時
        public string maintenanceEndDate;       //!< メンテナンス終了日時
    }
}
