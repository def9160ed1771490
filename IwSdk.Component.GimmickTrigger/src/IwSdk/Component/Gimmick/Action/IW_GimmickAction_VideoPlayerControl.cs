using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;
using UnityEngine.Video;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Controls the receivers' video players; a clip index of 0 or more plays that clip of the player's list, counted from StartTime.
    /// </summary>
    public class IW_GimmickAction_VideoPlayerControl : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public double StartTime = 0;            //再生の基準時刻
        public int PlayClipIdx = -1;            //再生するクリップの番号（負:指定なし）
        public VideoClip PlayVideoClip = null;
        public IW_VideoPlayer ControlVideoPlayer = null;    //操作するビデオプレイヤー
        public IW_VideoPlayer.ControlType ControlType = IW_VideoPlayer.ControlType.Play;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.VIDEO_PLAYER_CONTROLL;
        }
    }
}
