/*
 * Holds which of five web video operations the action runs, defaulting to Play, and reports its
 * type as SET_WEBVIDEO_PLAYER.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Operates the receivers' web video players.
    /// </summary>
    public class IW_GimmickAction_WebVideoPlayer : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum VideoOperation
        {
            /// <summary>
            /// Unity saves enum fields by their integer value, so reordering these members would
            /// change which operation saved actions run.
            /// </summary>
            Play,
            Pause,
            Stop,
            Reload,
            ChangeSeekTime,
        }

        public VideoOperation Operation = VideoOperation.Play;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_WEBVIDEO_PLAYER;
        }
    }
}
