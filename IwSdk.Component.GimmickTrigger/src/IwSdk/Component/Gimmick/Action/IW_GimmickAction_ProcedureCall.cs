/*
 * Declares a gimmick action that only carries data: a call method, which defaults to None, and
 * three parameter arrays for ints, floats and strings. GetActionType returns SET_PROCEDURE_CALL,
 * which tells this action apart from other clusters.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Calls a procedure of the gimmick (IW_GimmickBase.ReceiveProcedureCall) with parameters.
    /// </summary>
    public class IW_GimmickAction_ProcedureCall : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum CallMethod
        {
            None,
            Timeline,       //タイムラインの強制再生
        }

        public CallMethod method = CallMethod.None;
        /// <summary>
        /// All three arrays start empty, not null, so a reader can use Length or loop over them
        /// without a null check.
        /// </summary>
        public int[] parameterInteger = new int[0];
        public float[] parameterFloat = new float[0];
        public string[] parameterString = new string[0];

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_PROCEDURE_CALL;
        }
    }
}
