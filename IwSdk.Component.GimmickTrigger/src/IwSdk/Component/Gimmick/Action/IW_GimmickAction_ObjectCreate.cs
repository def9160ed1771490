using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Creates a copy of createObject_ at createTransform_ (on every client through the server).
    /// </summary>
    public class IW_GimmickAction_ObjectCreate : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public GameObject createObject_ = null;
        public Transform createTransform_ = null;
        public bool isSyncPosition_ = false;        //位置を同期する
        public bool destoyOnLeave_ = true;          //作った人の退出で消す
        public int listId_ = 0;                     //ワールドのアクション一覧での番号

        /// <summary>
        /// Unity does not serialize auto-properties, so this starts false on every load and is only
        /// ever set at run time.
        /// </summary>
        public bool IsBuilt { get; set; } = false;  //同期を用意した

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.CREATE_OBJECT;
        }
    }
}
