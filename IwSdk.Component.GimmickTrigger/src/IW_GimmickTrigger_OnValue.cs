/*
 * Value-watching trigger. Polling asks each IW_ValueCheckBase in watchingValue_ whether to check
 * now, and collects the distinct execute ids that their SearchExecute calls report. An id selects
 * the entries of targetAction_ that hold an IW_GimmickTrigger_ValueElement with a matching id_.
 * SearchActions returns the action components of those entries' trigger clusters, and
 * GetExecuteNames returns their marks. GetAllActionObject gathers actions from every entry
 * regardless of id.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_OnValue : IW_GimmickTriggerCluster
    {
        /////////////////////////////////////////////////////
        [SerializeField]
        public List<IW_ValueCheckBase> watchingValue_ = new List<IW_ValueCheckBase>();
        [SerializeField]
        public List<GameObject> targetAction_ = new List<GameObject>();

        /////////////////////////////////////////////////////
        protected override void OnReset()
        {
            base.OnReset();
        }

        /////////////////////////////////////////////////////
        public List<int> Polling()
        {
            // Ids come out in first-seen order, with duplicates across watchers dropped. For
            // example, [2,5] from one watcher and [5,1] from another give [2,5,1]. Null watchers
            // and watchers whose PollingCheck is false are skipped. SearchExecute's bool result is
            // ignored; only the list it fills matters.
            var ret = new List<int>();
            foreach (var watch in watchingValue_)
            {
                if ((watch != null) && watch.PollingCheck())
                {
                    var exec = new List<int>();
                    watch.SearchExecute(ref exec);
                    if (0 < exec.Count)
                    {
                        foreach (var e in exec)
                        {
                            if (!ret.Contains(e))
                            {
                                ret.Add(e);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        //--------------------------------------------------------------
        public List<IW_GimmickActionCluster> SearchActions(int exec)
        {
            // Several entries may share an id; their actions are concatenated in targetAction_
            // order. An id with no match gives an empty list.
            var ret = new List<IW_GimmickActionCluster>();
            foreach (var e in targetAction_)
            {
                if (e != null)
                {
                    if (e.TryGetComponent<IW_GimmickTrigger_ValueElement>(out var ownerObj))
                    {
                        if (ownerObj.id_ == exec)
                        {
                            if (ownerObj.gimmickTrigger_.TryGetComponent<IW_GimmickTriggerCluster>(out var owner))
                            {
                                ret.AddRange(owner.GetActionListComponent());
                            }
                        }
                    }
                }
            }
            return ret;
        }

        //--------------------------------------------------------------
        public List<string> GetExecuteNames(int exec)
        {
            // Returns the marks of every entry whose id_ matches, in targetAction_ order; an
            // unmatched id gives an empty list.
            var ret = new List<string>();
            foreach (var e in targetAction_)
            {
                if (e != null)
                {
                    if (e.TryGetComponent<IW_GimmickTrigger_ValueElement>(out var ownerObj))
                    {
                        if (ownerObj.id_ == exec)
                        {
                            ret.Add(ownerObj.mark_);
                        }
                    }
                }
            }
            return ret;
        }

        //--------------------------------------------------------------
        public List<GameObject> GetAllActionObject()
        {
            // Reads every entry's cluster regardless of id_, skipping null entries and those
            // missing either component.
            var ret = new List<GameObject>();
            foreach (var e in targetAction_)
            {
                if (e != null)
                {
                    if (e.TryGetComponent<IW_GimmickTrigger_ValueElement>(out var ownerObj))
                    {
                        if (ownerObj.gimmickTrigger_.TryGetComponent<IW_GimmickTriggerCluster>(out var owner))
                        {
                            ret.AddRange(owner.GetActionList());
                        }
                    }
                }
            }
            return ret;
        }
    }

    //--------------------------------------------------------------
    [Serializable]
    public class IW_GimmickTrigger_ValueElement : MonoBehaviour
    {
        /// <summary>
        /// Matched against the ids returned by Polling to choose which entries' actions run.
        /// </summary>
        [SerializeField]
        public int id_;
        [SerializeField]
        public GameObject gimmickTrigger_;
        [SerializeField]
        public string mark_ = "";
    }
}
