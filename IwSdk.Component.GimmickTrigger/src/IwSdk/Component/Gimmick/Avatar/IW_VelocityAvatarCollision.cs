using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Avatar
{
    /// <summary>
    /// The avatar part of a velocity action: a trigger collider under a receiver that gives an
    /// avatar (an object on the Delta_Player layer) the action's velocity when it comes in, or,
    /// for the exit checker (OnExitcheck), when it leaves. The client also hands in the
    /// receiver's synchronisation.
    /// </summary>
    public class IW_VelocityAvatarCollision : MonoBehaviour
    {
        //--------------------------------------------------------------
        public bool OnExitcheck { get; set; } = false;                                  //退出時に与える
        public IW_GimmickAction_SetVelocity.VelocityData ExitCheck { get; set; } = null; //与える速度
        public IW_GimmickSynchronize SyncActionObject { get; set; } = null;             //受信者の同期
        public IW_HolderSynchronize HolderSync { get; set; } = null;                    //受信者のホルダ同期

        //--------------------------------------------------------------
        void OnTriggerEnter(Collider other)
        {
            if (!OnExitcheck)
            {
                GiveVelocity(other);
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (OnExitcheck)
            {
                GiveVelocity(other);
            }
        }

        //--------------------------------------------------------------
        void GiveVelocity(Collider other)
        {
            if (ExitCheck == null || other.gameObject.layer != LayerMask.NameToLayer("Delta_Player"))
            {
                return;
            }
            var body = other.attachedRigidbody;
            if (body == null)
            {
                return;
            }
            body.velocity = ExitCheck.setType == IW_GimmickAction_SetVelocity.eSetType.eAdd ? body.velocity + ExitCheck.velocity : ExitCheck.velocity;
        }
    }
}
