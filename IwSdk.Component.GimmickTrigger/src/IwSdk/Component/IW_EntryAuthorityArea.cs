using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component
{
    /// <summary>
    /// An entrance only some authorities may pass: its blocking colliders stay on for a player
    /// whose authority is not among EnableAuthorityType (flags of IW_AuthorityType). Whether this
    /// player may pass is asked of the client through GlobalAuthoritySelfCheck.
    /// </summary>
    public class IW_EntryAuthorityArea : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate bool AuthoritySelfCheckDelegate(IW_EntryAuthorityArea area);

        // 自身が入れるか（クライアントが設定）
        public static AuthoritySelfCheckDelegate GlobalAuthoritySelfCheck = null;

        //--------------------------------------------------------------
        [SerializeField] IW_AuthorityType enableAuthorityType_ = IW_AuthorityType.NONE;   //入れる権限
        [SerializeField] Collider[] blockColliders_ = new Collider[0];                     //入れない時の壁

        //--------------------------------------------------------------
        public int EnableAuthorityType_s32 => (int)enableAuthorityType_;

        //--------------------------------------------------------------
        // 権限を確かめて、入れるなら壁を消す
        public void StartAuthorityCheck()
        {
            var enable = GlobalAuthoritySelfCheck != null && GlobalAuthoritySelfCheck(this);
            foreach (var col in blockColliders_)
            {
                if (col != null)
                {
                    col.enabled = !enable;
                }
            }
        }
    }
}
