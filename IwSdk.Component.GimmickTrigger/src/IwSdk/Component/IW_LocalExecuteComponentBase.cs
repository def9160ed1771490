using UnityEngine;

namespace IwSdk.Component
{
    /// <summary>
    /// Base of components on a gimmick that run on this client only, after the gimmick's actions
    /// have been carried out (Execute).
    /// </summary>
    public abstract class IW_LocalExecuteComponentBase : MonoBehaviour
    {
        //--------------------------------------------------------------
        // アクション実行後にコール
        public abstract void Execute();
    }
}
