/*
 * Holds one flag, play_, which is true by default, and reports SET_PARTICLE_PLAY through
 * GetActionType. The class keeps data only.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Plays or stops the receivers' particle systems.
    /// </summary>
    public class IW_GimmickAction_SetParticlePlay : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public bool play_ = true;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_PARTICLE_PLAY;
        }
    }
}
