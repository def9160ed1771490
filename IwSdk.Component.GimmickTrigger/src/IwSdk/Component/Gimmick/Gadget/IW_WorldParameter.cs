using System.Collections.Generic;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// Settings of a world for the client. createActionList holds the objects carrying the
    /// object-create actions; a dynamically created object is named by its index in this list,
    /// so every client must build the same list.
    /// </summary>
    public class IW_WorldParameter : MonoBehaviour
    {
        //--------------------------------------------------------------
        // プラットフォームごとのビルド日時（"日時 - 付記"）
        [System.Serializable]
        public class MakeDateData
        {
            public PlatformId platform_ = PlatformId.Generic;
            public string makeDate_ = "";
        }

        //--------------------------------------------------------------
        public List<GameObject> createActionList = new List<GameObject>();
        [SerializeField]
        List<MakeDateData> makeDateList_ = new List<MakeDateData>();

        //--------------------------------------------------------------
        // platform向けのビルド日時（無ければ空）
        public string GetMakeDate(PlatformId platform)
        {
            var data = makeDateList_.Find(d => d != null && d.platform_ == platform);
            return data == null ? "" : data.makeDate_;
        }

        //--------------------------------------------------------------
        // objを作るアクションを一覧の最後に加えて、その番号を返す
        public int AddCloneActionLast(GameObject obj)
        {
            var actionObj = new GameObject("CreateAction_" + obj.name);
            actionObj.transform.SetParent(transform, false);
            var action = actionObj.AddComponent<IW_GimmickAction_ObjectCreate>();
            action.createObject_ = obj;
            action.listId_ = createActionList.Count;
            createActionList.Add(actionObj);
            return action.listId_;
        }
    }
}
