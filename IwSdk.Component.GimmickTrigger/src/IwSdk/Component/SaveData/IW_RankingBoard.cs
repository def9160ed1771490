using UnityEngine;

namespace IwSdk.Component.SaveData
{
    /// <summary>
    /// A board in the world that shows a ranking (TargetRanking); the client puts the ranking
    /// window where TransformReference is.
    /// </summary>
    public class IW_RankingBoard : MonoBehaviour
    {
        //--------------------------------------------------------------
        [SerializeField] IW_SaveRanking targetRanking_ = null;
        [SerializeField] Transform transformReference_ = null;

        //--------------------------------------------------------------
        public IW_SaveRanking TargetRanking => targetRanking_;
        public Transform TransformReference => transformReference_;
    }
}
