namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// Where an operation of a IW_Sound gimmick goes: the client sets OperationFunc to send it as
    /// sync data.
    /// </summary>
    public static class IW_SoundOperation
    {
        //--------------------------------------------------------------
        public delegate void OperationDelegate(IW_GimmickSynchronize sync, IW_Sound gmk, IW_Sound.eSET_TYPE type);

        // 音の操作時に呼ばれる（クライアントが設定）
        public static OperationDelegate OperationFunc = null;
    }
}
