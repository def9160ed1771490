using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Synchronisation of a gimmick that one client holds. While this client is the holder it
    /// raises OnHolderUpdate every frame; OnHolderChanged follows received holder info.
    /// </summary>
    public class IW_HolderSynchronize : IW_GimmickSynchronize
    {
        //--------------------------------------------------------------
        public delegate void HolderUpdateDelegate(IW_HolderSynchronize sync);
        public delegate void HolderChangedDelegate(IW_GimmickSynchronize sync);

        public event HolderUpdateDelegate OnHolderUpdate;       //ホルダ中の毎フレーム
        public event HolderChangedDelegate OnHolderChanged;     //ホルダが替わった

        //--------------------------------------------------------------
        // ホルダを取る必要がない（Localなギミック）。購読側が自分で更新する
        public bool NoNeedTryHold { get; set; } = false;

        //--------------------------------------------------------------
        private void Update()
        {
            if (!NoNeedTryHold && IsHolder != null && IsHolder(this))
            {
                OnHolderUpdate?.Invoke(this);
            }
        }

        //--------------------------------------------------------------
        // ホルダ情報を受信した
        public void RecieveHolderInfo()
        {
            OnHolderChanged?.Invoke(this);
        }
    }
}
