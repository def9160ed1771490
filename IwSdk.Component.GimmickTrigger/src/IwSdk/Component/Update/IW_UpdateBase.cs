using UnityEngine;

namespace IwSdk.Component.Update
{
    /// <summary>
    /// Base of the components the client polls every frame (Polling). When a poll changed
    /// something, the client's ExecutePolling is called to apply it (e.g. to the renderers).
    /// </summary>
    public class IW_UpdateBase : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate void executePolling(float delta, IW_UpdateBase action);

        public executePolling ExecutePolling = null;    //変化を反映する処理（クライアントが設定）

        //--------------------------------------------------------------
        // 毎フレームの処理
        public void Polling(float delta, IW_UpdateBase action)
        {
            if (OnPolling(delta))
            {
                ExecutePolling?.Invoke(delta, action);
            }
        }

        //--------------------------------------------------------------
        // 進める。反映が要るならtrue
        protected virtual bool OnPolling(float delta)
        {
            return true;
        }
    }
}
