/*
 * Implements IW_ValueCheckBase for the tests. It exposes an int `current` and an array of execute
 * entries, and SearchExecute passes both to the base CheckValue, which appends the matching target
 * ids to execId. Check builds one entry from tuple conditions.
 */
using System.Collections.Generic;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;

namespace Delta.Tests.P006
{
    // A watcher as a world would write one: an int value checked against its Execute entries.
    public class IntWatcher : IW_ValueCheckBase
    {
        public int current;
        public Execute[] checks = new Execute[0];

        /// <summary>
        /// This setter-only property reaches the protected always_ flag, which tests switch to turn
        /// polling on and off.
        /// </summary>
        public bool Always { set { always_ = value; } }

        public override bool SearchExecute(ref List<int> execId)
        {
            return CheckValue(current, checks, ref execId);
        }

        public class IntExecute : Execute
        {
            public CompareData[] conditions = new CompareData[0];
            public override CompareData[] GetConditions() => conditions;
        }

        public static IntExecute Check(int target, AndOr andOr, params (Compare op, int with)[] conds)
        {
            var exec = new IntExecute { targetId_ = target, andOr_ = andOr };
            // With no tuples this is an empty condition list, which And treats as true and Or as
            // false.
            exec.conditions = new CompareData[conds.Length];
            for (int i = 0; i < conds.Length; ++i)
            {
                exec.conditions[i] = new CompareData { operate_ = conds[i].op, compareInt_ = conds[i].with };
            }
            return exec;
        }
    }
}
