namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// Where an operation of a IW_Slide gimmick goes: the client sets OperationFunc to send it as
    /// sync data.
    /// </summary>
    public static class IW_SlideOperation
    {
        //--------------------------------------------------------------
        public delegate void OperationDelegate(IW_GimmickSynchronize sync, IW_Slide gmk, IW_Slide.eSLIDE_TYPE type);

        // スライドの操作時に呼ばれる（クライアントが設定）
        public static OperationDelegate OperationFunc = null;
    }
}
