using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Area
{
    /// <summary>
    /// An area where players, except those of AuthorityType, cannot speak.
    /// </summary>
    public class IW_NotSpeakerArea : IW_AreaBase
    {
        //--------------------------------------------------------------
        [SerializeField] IW_AuthorityType authorityType_ = IW_AuthorityType.NONE;   //話せる権限

        //--------------------------------------------------------------
        public IW_AuthorityType AuthorityType => authorityType_;
    }
}
