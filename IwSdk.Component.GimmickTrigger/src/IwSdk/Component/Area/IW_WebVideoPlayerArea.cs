using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Area
{
    /// <summary>
    /// The area of a web video player: inside it the player's video plays.
    /// </summary>
    public class IW_WebVideoPlayerArea : IW_AreaBase
    {
        //--------------------------------------------------------------
        [SerializeField] IW_WebVideoPlayer webVideoPlayer_ = null;

        //--------------------------------------------------------------
        public IW_WebVideoPlayer WebVideoPlayer => webVideoPlayer_;

        //--------------------------------------------------------------
        public void SetWebVideoPlayer(IW_WebVideoPlayer player)
        {
            webVideoPlayer_ = player;
        }
    }
}
