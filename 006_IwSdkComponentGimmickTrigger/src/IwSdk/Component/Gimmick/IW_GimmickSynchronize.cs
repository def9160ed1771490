using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Network state of a gimmick object. Which client holds it is asked of the client through
    /// the static IsHolder delegate.
    /// </summary>
    public class IW_GimmickSynchronize : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate bool HolderCheckDelegate(IW_GimmickSynchronize sync);

        //--------------------------------------------------------------
        // 自身がホルダか（クライアントが設定）
        public static HolderCheckDelegate IsHolder = null;
    }
}
