using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Area
{
    /// <summary>
    /// An area whose voice chat is open to the players of one authority (AuthorityType).
    /// </summary>
    public class IW_AuthorityChatArea : IW_AreaBase
    {
        //--------------------------------------------------------------
        [SerializeField] IW_AuthorityType authorityType_ = IW_AuthorityType.NONE;

        //--------------------------------------------------------------
        public IW_AuthorityType AuthorityType => authorityType_;
    }
}
