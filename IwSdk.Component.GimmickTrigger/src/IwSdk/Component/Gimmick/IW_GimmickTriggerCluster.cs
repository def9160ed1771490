/*
 * Base of gimmick triggers: it finds the gimmick a trigger belongs to, lists the actions the
 * trigger sets off and creates new action objects under it. The actions are read fresh from the
 * hierarchy in sibling order on every call, so a child's place among its siblings is the action
 * index the gimmick uses. Derived trigger kinds hook the editor reset through OnReset and change
 * the defaults of IsLateJudge and NeedExtraReceiver.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// One trigger of a gimmick: an object under the gimmick (IW_GimmickBase) whose child objects
    /// carry the actions (IW_GimmickActionCluster) it sets off. trigger_ names the event that
    /// fires it; the IW_GimmickTrigger_* kinds derive from this class.
    /// </summary>
    public class IW_GimmickTriggerCluster : MonoBehaviour
    {
        //--------------------------------------------------------------
        public IW_GimmickTriggerType trigger_ = IW_GimmickTriggerType.None;

        //--------------------------------------------------------------
        // 送信枠を使うトリガーならtrue
        public bool NeedExtraReceiver { get; protected set; } = false;

        //--------------------------------------------------------------
        // エンジンのリセット時にコール
        private void Reset()
        {
            // Unity calls Reset in the editor when the component is added or reset from the
            // inspector, so OnReset is where a derived trigger sets its editor defaults.
            OnReset();
        }

        //--------------------------------------------------------------
        // リセット時にコール
        protected virtual void OnReset()
        {
        }

        //--------------------------------------------------------------
        // 処理順序を遅くして判定をとるならtrue
        public virtual bool IsLateJudge()
        {
            return false;
        }

        //--------------------------------------------------------------
        // 自身か親をたどって、IW_GimmickBaseが付いているオブジェクトを探す
        public static GameObject FindGimmickBaseAttached(Transform target)
        {
            // Starts at the target itself, so a trigger on the same object as its gimmick is
            // found, and the nearest ancestor with an IW_GimmickBase wins; null means no gimmick
            // above.
            for (var t = target; t != null; t = t.parent)
            {
                if (t.GetComponent<IW_GimmickBase>() != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        //--------------------------------------------------------------
        // 所属するギミック
        public IW_GimmickBase GetBelongGimmick()
        {
            var obj = FindGimmickBaseAttached(transform);
            return obj != null ? obj.GetComponent<IW_GimmickBase>() : null;
        }

        //--------------------------------------------------------------
        // アクションのオブジェクト一覧（直下の子でIW_GimmickActionClusterを持つもの）
        public List<GameObject> GetActionList()
        {
            var ret = new List<GameObject>();
            // Only direct children are checked, in sibling order and including inactive ones;
            // actions on grandchildren do not belong to this trigger.
            for (int i = 0; i < transform.childCount; ++i)
            {
                var child = transform.GetChild(i);
                if (child.GetComponent<IW_GimmickActionCluster>() != null)
                {
                    ret.Add(child.gameObject);
                }
            }
            return ret;
        }

        //--------------------------------------------------------------
        public List<IW_GimmickActionCluster> GetActionListComponent()
        {
            // Builds a new list on every call, with indices that match GetActionList one for one.
            var ret = new List<IW_GimmickActionCluster>();
            foreach (var obj in GetActionList())
            {
                ret.Add(obj.GetComponent<IW_GimmickActionCluster>());
            }
            return ret;
        }

        //--------------------------------------------------------------
        public List<IW_GimmickActionCluster> FindAction(IW_GimmickActionType type)
        {
            var ret = new List<IW_GimmickActionCluster>();
            foreach (var action in GetActionListComponent())
            {
                // Keeps the child order, so the first match is the topmost matching child.
                if (action.GetActionType() == type)
                {
                    ret.Add(action);
                }
            }
            return ret;
        }

        //--------------------------------------------------------------
        public IW_GimmickActionCluster FindActionFirst(IW_GimmickActionType type)
        {
            var list = FindAction(type);
            return 0 < list.Count ? list[0] : null;
        }

        //--------------------------------------------------------------
        // アクションを子オブジェクトとして作る。onlyOneなら同じ種類が既にあればそれを返す
        protected IW_GimmickActionCluster MakeActionCluster(IW_GimmickActionType type, bool onlyOne)
        {
            if (onlyOne)
            {
                // With onlyOne set, an existing action of the type is returned and nothing is
                // created.
                var found = FindActionFirst(type);
                if (found != null)
                {
                    return found;
                }
            }
            // The new object is named after the action type, for example in the hierarchy view.
            var obj = new GameObject(type.ToString());
            var action = obj.AddComponent<IW_GimmickActionCluster>();
            action.actionType_ = type;
            // SetParent adds the new object as the last child, so it takes the next action index;
            // passing false keeps its zero local position, placing it at the trigger.
            obj.transform.SetParent(transform, false);
            return action;
        }
    }
}
