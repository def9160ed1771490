/*
 * Time-table trigger built on a loop of maxTime_ seconds. The loop is split into sections by an
 * ordered list of schedule element objects; each element holds a start timing, a mark and a child
 * object carrying a trigger cluster with its actions. GetCurrentFreq folds an absolute time,
 * shifted by the epoch and a basis time, into a position inside the loop. CheckTimeInSection maps
 * a loop position to a section index and an offset within that section. SetRegistTime stores that
 * result and fires any registered callbacks whose timing was crossed since the previous call.
 * OnReset clears the elements; MakeNewElement builds a new element, and AddNewScheduleElement
 * appends it.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_OnSchedule : IW_GimmickTriggerCluster
    {
        public delegate void ExecDelegate();

        /// <summary>
        /// Pairs a callback with the offset, in seconds within a section, at which SetRegistTime
        /// fires it.
        /// </summary>
        public class CallBackDelegate
        {
            public ExecDelegate exec_;                       //execへの参照
            public float timing_ = -1.0f;                   //execを呼ぶタイミング

            public CallBackDelegate()
            {
            }

            public CallBackDelegate(float tim, ExecDelegate delg)
            {
                timing_ = tim;
                exec_ = delg;
            }
        }

        //////////////////////////////////////////////////////////////
        private List<CallBackDelegate> callBackList_ = new List<CallBackDelegate>();

        //--------------------------------------------------------------
        [SerializeField]
        string title_ = "";                                       //タイトル

        /// <summary>
        /// Must be sorted by timing_ in ascending order (see SortElement) for CheckTimeInSection to
        /// find the right section. Section 0 always starts at 0, whatever the first element's own
        /// timing_ is.
        /// </summary>
        [SerializeField]
        public List<GameObject> elements_ = new List<GameObject>();         //スケジュール本体

        /// <summary>
        /// A value of 0 or less makes GetCurrentFreq return -1. It also makes CheckTimeInSection
        /// return -1, because no time can fall below it.
        /// </summary>
        [SerializeField]
        long maxTime_ = 0;          //スケジュール全体の秒数
        [SerializeField]
        bool execFirstFrame_ = false;        //開始時実行か否か
        /// <summary>
        /// When non-zero, GetCurrentFreq subtracts it from the current time and returns -1 for
        /// earlier times; 0 turns the offset off.
        /// </summary>
        [SerializeField]
        long epochTime_ = 0;        //カウント開始時間
        [SerializeField]
        bool useBuiltinClock_ = false;          //エポックタイムを有効にするかどうか

        float registTime_ = 0.0f;                    //登録時間
        float basisTime_ = 0.0f;                     //基準のスケジュール内時間
        float lastSkipTime_ = 0.0f;                 //前回のスキップした時間
        /// <summary>
        /// Stays -1 until SetRegistTime finds a section. A negative previous value makes
        /// SetRegistTime fire no callbacks, so the first placement never triggers any.
        /// </summary>
        float currentSectionTime_ = -1.0f;          //今のセクション時間
        int currentSection_ = -1;                   //今のセクション

        float skipTime_ = float.NaN;     //スキップする時間
        bool useSkip_ = false;                      //スキップが有効化

        int execSection_ = -1;                  //実行予定のセクション
        bool isReady_ = false;                  //準備ができているか

        //--------------------------------------------------------------
        public long EpochTime => epochTime_;

        //--------------------------------------------------------------
        // スケジュール内の秒数計算
        // 0.0f～までの値を返し、スケジュールに登録がなければ-1を返す
        public float RegistTime => registTime_;
        public float CurrentSectionTime => currentSectionTime_;
        public int CurrentSection => currentSection_;

        public void SetRegistTime(float now)
        {
            // Saved before it is overwritten, so the crossing test below can compare the old
            // offset with the new one.
            var lastSectionTime = currentSectionTime_;
            currentSectionTime_ = CheckTimeInSection(now, out var section);
            currentSection_ = section;
            registTime_ = now;

            //登録日時より前で実行して、登録日時より後の時間で実行する
            foreach (var call in callBackList_)
            {
                // Forward step inside the section: a callback fires when its timing lies in
                // [previous, current). For example, going from 2.5 to 4.0 fires a callback at 3
                // but not one at 4. The else-if ensures each callback fires at most once per call.
                if ((0.0f <= lastSectionTime) && (lastSectionTime <= call.timing_) &&
                    (call.timing_ < currentSectionTime_))
                {
                    call.exec_?.Invoke();
                }
                else if ((0.0f <= lastSectionTime) && (lastSectionTime > currentSectionTime_) &&
                    (((0.0f <= currentSectionTime_) && (lastSectionTime <= call.timing_)) || (call.timing_ < currentSectionTime_)))
                {
                    // Reached when the offset went backwards, as on entering a new section or
                    // wrapping the loop. It fires callbacks at or after the old offset (only if
                    // the new offset is valid) and callbacks before the new offset. Example: going
                    // from 8 to 1 fires callbacks at 9 and 0.5 but not one at 5. If the new offset
                    // is -1, only timings below -1 pass.
                    call.exec_?.Invoke();
                }
            }
        }

        public float BasisTime
        {
            get { return basisTime_; }
            set { basisTime_ = value; }
        }

        public float SkipTime
        {
            get { return skipTime_; }
            set { skipTime_ = value; }
        }

        public float LastSkipTime
        {
            get { return lastSkipTime_; }
            set { lastSkipTime_ = value; }
        }

        public int ExecSection
        {
            get { return execSection_; }
            set { execSection_ = value; }
        }

        public bool UseSkip
        {
            get { return useSkip_; }
            set { useSkip_ = value; }
        }

        public bool IsReady
        {
            get { return isReady_; }
            set { isReady_ = value; }
        }

        //--------------------------------------------------------------
        public long GetMaxTime()
        {
            return maxTime_;
        }

        //--------------------------------------------------------------
        public void SetMaxTime(long tm)
        {
            maxTime_ = tm;
        }

        //--------------------------------------------------------------
        public void AddCallBack(float timing, ExecDelegate delg)
        {
            callBackList_.Add(new CallBackDelegate(timing, delg));
        }

        //--------------------------------------------------------------
        public string GetTitle()
        {
            return title_;
        }

        //--------------------------------------------------------------
        public bool UseBuiltinClock => useBuiltinClock_;

        //--------------------------------------------------------------
        // 開始時即実行を有効無効
        public bool IsUseFirstFrame()
        {
            return execFirstFrame_;
        }

        //--------------------------------------------------------------
        // 開始即実行を有効無効
        public void SetUseFirstFrame(bool isFirst)
        {
            execFirstFrame_ = isFirst;
        }

        //--------------------------------------------------------------
        protected override void OnReset()
        {
            base.OnReset();

            //自身に通常追加されているオブジェクトを一時的に追加しないようにしないといけない
            for (int i = transform.childCount - 1; 0 <= i; --i)
            {
                // Iterates from the last child down because DestroyImmediate removes each child at
                // once; a forward loop would shift the indices still to be visited. Children
                // without a schedule element are kept.
                var obj = transform.GetChild(i);
                if (obj.gameObject.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var _))
                {
                    DestroyImmediate(obj.gameObject);
                }
            }

            // Entries that were not children of this object are dropped from the list but not
            // destroyed.
            elements_.Clear();
        }

        /// <summary>
        /// Builds a two-object hierarchy: a ScheduleElement root, plus a child trigger cluster of
        /// type None that the root's gimmickTrigger_ points to. The root is not parented or added
        /// to elements_ here. Its timing of -1 sorts it before every element with timing 0 or above
        /// until it is set.
        /// </summary>
        public GameObject MakeNewElement()
        {
            // スケジュール要素を生産
            var actionTopObj = new GameObject("IW_GimmickTriggerCluster");
            var action = actionTopObj.AddComponent<IW_GimmickTriggerCluster>();
            action.trigger_ = IW_GimmickTriggerType.None;

            var elementTopObj = new GameObject("IW_GimmickTrigger_ScheduleElement");
            var element = elementTopObj.AddComponent<IW_GimmickTrigger_ScheduleElement>();
            element.gimmickTrigger_ = actionTopObj;
            element.timing_ = -1;

            actionTopObj.transform.parent = elementTopObj.transform;
            return elementTopObj;
        }

        //--------------------------------------------------------------
        public void AddNewScheduleElement(GameObject newElem)
        {
            elements_.Add(newElem);
        }

        //--------------------------------------------------------------
        public long CheckStartElementTime(int number)
        {
            // Returns -1 for an index out of range, a null entry, or an object without a
            // ScheduleElement. This is the same value a new element holds before its timing is
            // set.
            if (number < 0 || elements_.Count <= number)
            {
                return -1;
            }
            else
            {
                if (elements_[number] != null)
                {
                    //要素からの時間を渡す
                    var elementInfo = elements_[number];
                    if (elementInfo.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var info))
                    {
                        return info.timing_;
                    }
                }
                return -1;
            }
        }

        //--------------------------------------------------------------
        public void SortElement()
        {
            elements_.Sort((a, b) =>
            {
                return DiffElement(a, b);
            });
        }

        //--------------------------------------------------------------
        private int DiffElement(GameObject a, GameObject b)
        {
            if (a.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var infoA) &&
                b.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var infoB))
            {
                // Sorts in ascending timing order by the sign of the difference; for example,
                // timings 10 and 25 give -15, so 10 comes first. Objects missing the component
                // compare as equal to anything.
                var diff = infoA.timing_ - infoB.timing_;
                //時間比較
                return (int)diff;
            }
            return 0;
        }

        //--------------------------------------------------------------
        public float CheckTimeInSection(float regist, out int section)
        {
            // Section i runs from the previous boundary up to the next element's timing; the last
            // section runs up to maxTime_. Example with timings 0, 10 and 25 and maxTime_ 60:
            // regist 12 gives section 1, offset 2; regist 30 gives section 2, offset 5; regist 60
            // or -1 gives section -1 and returns -1. An empty list also returns -1.
            if (0 <= regist && regist < GetMaxTime())
            {
                long sectionTime = 0;
                for (int i = 0; i < elements_.Count; ++i)
                {
                    int next = i + 1;
                    long nextTime = 0;
                    if (next == elements_.Count)
                    {
                        nextTime = GetMaxTime();
                    }
                    else
                    {
                        //要素からの時間を渡す
                        var elementInfo = elements_[next];
                        nextTime = elementInfo.GetComponent<IW_GimmickTrigger_ScheduleElement>().timing_;
                    }
                    // When two elements share a timing, the section between them is empty and can
                    // never match.
                    if (sectionTime <= regist && regist < nextTime)
                    {
                        section = i;
                        return regist - sectionTime;
                    }
                    sectionTime = nextTime;
                }
            }
            section = -1;
            return -1;
        }

        //--------------------------------------------------------------
        public string[] GetElementTitles()
        {
            // Skips null entries and objects without the component, so after a skip the title
            // indices no longer line up with elements_ indices.
            List<string> titles = new List<string>();
            foreach (var elem in elements_)
            {
                if (elem != null)
                {
                    if (elem.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var sche))
                    {
                        titles.Add(sche.mark_);
                    }
                }
            }
            return titles.ToArray();
        }

        //--------------------------------------------------------------
        public double GetCurrentFreq(double currentTime, double basisTime, double maxTime)
        {
            //最大時間が存在しない場合は-1を返す
            if (maxTime <= 0)
            {
                // Example with maxTime 60, basis 10, epoch 0 and current 125: the sum is 135,
                // loopCnt is 2, and 15 is returned.
                return -1;
            }

            //エポックタイムモードで、エポックタイムを下回った時間は-1を返す
            if (epochTime_ != 0)
            {
                if (currentTime < epochTime_)
                {
                    return -1;
                }

                //エポックタイム分を差し引く
                currentTime -= epochTime_;
            }
            //基準時間に現在時間を加えそのさじをとる
            var sumTime = basisTime + currentTime;

            //何ループ分か出す
            int loopCnt = (int)(sumTime / maxTime);
            // The division truncates toward zero, so a negative sum (for example, basis -50 and
            // current 10) returns -40 instead of a value in [0, maxTime). The result passes
            // through float, so the fractional part loses precision.
            return (float)(sumTime - loopCnt * maxTime);
        }

        //--------------------------------------------------------------
        public List<GameObject> GetAllActionObject()
        {
            // Concatenates each element's cluster action list in elements_ order, skipping null
            // entries and those missing either component.
            var ret = new List<GameObject>();
            foreach (var obj in elements_)
            {
                if (obj != null && obj.TryGetComponent<IW_GimmickTrigger_ScheduleElement>(out var sched))
                {
                    if (sched.gimmickTrigger_.TryGetComponent<IW_GimmickTriggerCluster>(out var action))
                    {
                        ret.AddRange(action.GetActionList());
                    }
                }
            }
            return ret;
        }
    }

    //--------------------------------------------------------------
    // 予約タイマーの予約される分
    [System.Serializable]
    public class IW_GimmickTrigger_ScheduleElement : MonoBehaviour
    {
        [SerializeField]
        public GameObject gimmickTrigger_;          //こっちにスケジュール内容が登録されている
        /// <summary>
        /// Second within the loop at which this element's section begins. It is compared as a long,
        /// so fractional starts are not possible.
        /// </summary>
        [SerializeField]
        public long timing_ = -1;   //タイミング
        [SerializeField]
        public string mark_ = "";  //識別名
    }
}
