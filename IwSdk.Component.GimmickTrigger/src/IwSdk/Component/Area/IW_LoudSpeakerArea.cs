using UnityEngine;

namespace IwSdk.Component.Area
{
    /// <summary>
    /// An area whose speaker is heard through the whole room; Id tells the areas apart (below 0: none).
    /// </summary>
    public class IW_LoudSpeakerArea : IW_AreaBase
    {
        //--------------------------------------------------------------
        [SerializeField] int id_ = -1;

        //--------------------------------------------------------------
        public int Id => id_;
    }
}
