namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// Where an operation of a IW_VideoPlayer gimmick goes: the client sets OperationFunc to send it as
    /// sync data.
    /// </summary>
    public static class IW_VideoOperation
    {
        //--------------------------------------------------------------
        public delegate void OperationDelegate(IW_GimmickSynchronize sync, IW_VideoPlayer gmk, IW_VideoPlayer.ControlType type);

        // ビデオの操作時に呼ばれる（クライアントが設定）
        public static OperationDelegate OperationFunc = null;
    }
}
