using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Moves the player to another world (or the lobby), or opens the world list (isSelectUI_).
    /// </summary>
    public class IW_GimmickAction_WorldChange : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public bool isSelectUI_ = false;
        public bool isChangeLobby_ = false;
        public string changeWorldKey_ = "";
        public string changeWorldName_ = "";
        public string spawnPointName_ = "";

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_WORLD;
        }
    }
}
