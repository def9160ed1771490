using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A post-process volume gimmick: its post-process actions change the volume on its object.
    /// The client hands in, through SetOperateFunction, the function that carries out a change of
    /// one parameter in its place.
    /// </summary>
    public class IW_PostProcess : IW_GimmickBase
    {
        //--------------------------------------------------------------
        public delegate void OperateFunction(IW_GimmickBase gimmick, GameObject postObj, IW_GimmickAction_PostProcess action,
            IW_GimmickAction_PostProcess.PostProcessTargetFlag target, uint selectParam, bool bParam,
            int iParam, uint uiParam, float fParam, Vector2 v2Param, Vector3 v3Param, Vector4 v4Param, Color colorParam);

        OperateFunction operate_ = null;    //パラメータ変更を行う処理（クライアントが設定）

        //--------------------------------------------------------------
        public void SetOperateFunction(OperateFunction func)
        {
            operate_ = func;
        }
    }
}
