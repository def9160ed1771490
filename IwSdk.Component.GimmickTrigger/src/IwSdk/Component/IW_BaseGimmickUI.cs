using UnityEngine;

namespace IwSdk.Component
{
    // ギミックUIの種類
    public enum GimmickUI
    {
        Unknown,
        OBS,        //配信の操作
    }

    /// <summary>
    /// Marks an object that gets an operation UI from the client; uiGimmickType_ names which.
    /// </summary>
    public class IW_BaseGimmickUI : MonoBehaviour
    {
        //--------------------------------------------------------------
        public GimmickUI uiGimmickType_ = GimmickUI.Unknown;
    }
}
