/*
 * Connects a gimmick's triggers and actions to the client code that runs them. The client installs
 * static delegates, and each gimmick forwards timer firings, player collisions, external
 * execution, dropdown reads and re-enable notices through them; when a delegate is unset, the call
 * does nothing or returns false or 0. The gimmick collects the triggers that belong to it on the
 * first query and caches them. The index lookups turn a (trigger, action) pair into an action, and
 * an action back into its pair, over that cached list. Selectable areas report the player through
 * the register calls, and BuildSynchronize gives every action target under a root its
 * synchronisation component.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Trigger;
using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Root of a gimmick: its triggers (IW_GimmickTriggerCluster) sit on objects under it. The
    /// client that runs the gimmicks hands in, through the static Set*Delegate calls, what to do
    /// when a trigger fires and where the shared server time comes from.
    /// Its triggers are indexed in hierarchy order (GetTriggerList), and each trigger's actions
    /// in the order of its children, so a (trigger, action) index pair names one action on every
    /// client.
    /// </summary>
    public class IW_GimmickBase : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate void OnTimerDelegate(IW_GimmickBase rThis, IW_GimmickTrigger_OnTimer timerTrigger);
        /// <summary>
        /// Returns the server time in seconds; CallonTimerHolderSetTimer treats a result of 0 as no
        /// time being available.
        /// </summary>
        public delegate double ServerTimeDelegate();
        public delegate bool OnCollisionDelegate(IW_GimmickBase rThis, IW_GimmickTriggerType trigger);
        public delegate void ExternalExecuteDelegate(IW_GimmickBase rThis, IW_GimmickTriggerType trigger);
        public delegate void ExternalExecuteActionDelegate(IW_GimmickBase rThis, IW_GimmickActionCluster[] actions);
        public delegate bool UISupport_DropDownDelegate(GameObject obj, ref int val);
        public delegate void OnEnableDelegate(IW_GimmickBase rThis);

        /// <summary>
        /// These delegates are static, so one setting serves every gimmick in the process; each Set
        /// call replaces the previous delegate, and passing null switches the callback off.
        /// </summary>
        static OnTimerDelegate onTimer_ = null;             //タイマー発火時の処理
        static ServerTimeDelegate serverTime_ = null;       //サーバータイムの取得
        static OnCollisionDelegate onCollision_ = null;     //当たり判定チェック
        static ExternalExecuteDelegate externalExecute_ = null;
        static ExternalExecuteActionDelegate externalExecuteAction_ = null;
        static UISupport_DropDownDelegate dropDown_ = null;
        static OnEnableDelegate onEnable_ = null;

        //--------------------------------------------------------------
        [SerializeField]
        IW_CastType castType_ = IW_CastType.Broadcast;      //アクションの送信範囲
        [SerializeField]
        IW_AuthorityType authority_ = IW_AuthorityType.NONE;    //実行できる権限
        [SerializeField]
        PlatformGimmickId platform_ = PlatformGimmickId.NONE;   //実行できるプラットフォーム
        [SerializeField]
        float distance_ = 0f;           //インタラクトできる距離（負:制限なし 0:標準）
        [SerializeField]
        bool interactChild_ = true;     //子のギミックもまとめて選択する
        [SerializeField]
        List<IW_GimmickSelectableArea> selectableAreas_ = new List<IW_GimmickSelectableArea>();    //選択できるエリア（空:どこでも）

        /// <summary>
        /// Cached triggers owned by this gimmick, in hierarchy order. FirstCrawl fills the list,
        /// and it is reused until FirstCrawl runs again, so a trigger added to the hierarchy later
        /// is not seen until then.
        /// </summary>
        readonly List<IW_GimmickTriggerCluster> triggers_ = new List<IW_GimmickTriggerCluster>();
        /// <summary>
        /// Stays false until the first crawl, which also holds back the onEnable_ notice for any
        /// enable that happens before the triggers have been collected.
        /// </summary>
        bool crawled_ = false;
        /// <summary>
        /// Areas the player is currently inside, as reported by the areas themselves; being a set,
        /// a second registration of the same area is ignored and one removal clears it.
        /// </summary>
        readonly HashSet<IW_GimmickSelectableArea> inSelectableAreas_ = new HashSet<IW_GimmickSelectableArea>();  //プレイヤーが居るエリア

        //--------------------------------------------------------------
        public IW_CastType CastType => castType_;
        public float Distance => distance_;
        public bool InteractChild => interactChild_;

        //--------------------------------------------------------------
        public void SetCastType(IW_CastType type)
        {
            castType_ = type;
        }

        //--------------------------------------------------------------
        public static void SetOnTimerDelegate(OnTimerDelegate delg)
        {
            onTimer_ = delg;
        }

        //--------------------------------------------------------------
        public static void SetServerTimeDelegate(ServerTimeDelegate delg)
        {
            serverTime_ = delg;
        }

        //--------------------------------------------------------------
        // サーバータイム（秒）。取得先がなければ0
        public static double GetServerTime()
        {
            return serverTime_ != null ? serverTime_() : 0;
        }

        //--------------------------------------------------------------
        // タイマーが時間に達した
        public void CallOnTimer(IW_GimmickTrigger_OnTimer timer)
        {
            onTimer_?.Invoke(this, timer);
        }

        //--------------------------------------------------------------
        // ホルダになった時、タイマーを共有の開始時刻に合わせる。開始時刻が未受信なら今から数える
        public void CallonTimerHolderSetTimer(IW_GimmickTrigger_OnTimer timer)
        {
            // A server time of 0 means there is no time source, so the timer is left untouched
            // rather than started from zero.
            var now = GetServerTime();
            if (now == 0)
            {
                return;
            }
            // Example: with a received shared start of 100.0 and now at 103.5, the call passes
            // (100.0, 103.5); without a shared start it passes (103.5, 103.5), so the count begins
            // now.
            timer.SetDurationTimeCount(timer.IsEnableSyncTimer ? timer.SyncTimer : now, now);
        }

        //--------------------------------------------------------------
        public static void SetOnCollisionDelegate(OnCollisionDelegate delg)
        {
            onCollision_ = delg;
        }

        //--------------------------------------------------------------
        public static void SetExternalExecuteDelegate(ExternalExecuteDelegate delg)
        {
            externalExecute_ = delg;
        }

        //--------------------------------------------------------------
        public static void SetExternalExecuteActionDelegate(ExternalExecuteActionDelegate delg)
        {
            externalExecuteAction_ = delg;
        }

        //--------------------------------------------------------------
        public static void SetUISupport_DropDownDelegate(UISupport_DropDownDelegate delg)
        {
            dropDown_ = delg;
        }

        //--------------------------------------------------------------
        public static void SetOnEnableDelegate(OnEnableDelegate delg)
        {
            onEnable_ = delg;
        }

        //--------------------------------------------------------------
        public IW_AuthorityType GetAuthority()
        {
            return authority_;
        }

        //--------------------------------------------------------------
        public PlatformGimmickId GetPlatformId()
        {
            return platform_;
        }

        //--------------------------------------------------------------
        // 当たり判定のトリガーが発火した。実行されたらtrue
        public bool CallOnCollision(IW_GimmickTriggerType trigger)
        {
            // With no delegate nothing runs and the result is false; a false from the delegate
            // itself also means the trigger did not run.
            return onCollision_ != null && onCollision_(this, trigger);
        }

        //--------------------------------------------------------------
        // プレイヤーが入った・出た
        private void OnTriggerEnter(Collider other)
        {
            // Unity calls this for trigger colliders; only colliders on the player layer fire, and
            // the true/false result of CallOnCollision is ignored here.
            if (IsPlayer(other))
            {
                CallOnCollision(IW_GimmickTriggerType.COLLISION_ENTER);
            }
        }

        //--------------------------------------------------------------
        private void OnTriggerExit(Collider other)
        {
            if (IsPlayer(other))
            {
                CallOnCollision(IW_GimmickTriggerType.COLLISION_EXIT);
            }
        }

        //--------------------------------------------------------------
        static bool IsPlayer(Collider other)
        {
            // NameToLayer returns -1 when the layer name is not defined in the project, and no
            // object carries that layer, so in that case nothing counts as a player.
            return other != null && other.gameObject.layer == LayerMask.NameToLayer(IW_LayerNameList.PlayerLayerName);
        }

        //--------------------------------------------------------------
        // 指定のトリガーを外から実行する
        public void ExternalExecute(IW_GimmickTriggerType trigger)
        {
            externalExecute_?.Invoke(this, trigger);
        }

        //--------------------------------------------------------------
        public void ExternalExecuteAction(IW_GimmickActionCluster[] actions)
        {
            externalExecuteAction_?.Invoke(this, actions);
        }

        //--------------------------------------------------------------
        // ドロップダウンの値。取れなければfalse
        public static bool GetDropDownValue(GameObject obj, ref int val)
        {
            return dropDown_ != null && dropDown_(obj, ref val);
        }

        //--------------------------------------------------------------
        // 有効になった（最初の巡回の後から）
        public void CallOnEnable(IW_GimmickBase rThis)
        {
            onEnable_?.Invoke(rThis);
        }

        //--------------------------------------------------------------
        private void OnEnable()
        {
            // The first enable of a scene object usually comes before anything has crawled, so
            // only later enables reach the client.
            if (crawled_)
            {
                CallOnEnable(this);
            }
        }

        //--------------------------------------------------------------
        // 配下のトリガーを集める
        public void FirstCrawl()
        {
            // Clearing first lets a repeated crawl rebuild the list instead of appending
            // duplicates.
            triggers_.Clear();
            // Passing true includes inactive children, so disabled triggers keep their index. The
            // search also covers this object itself and runs in depth-first hierarchy order, which
            // is the order every client gets for the same scene.
            foreach (var trigger in GetComponentsInChildren<IW_GimmickTriggerCluster>(true))
            {
                // A trigger belongs to the nearest IW_GimmickBase at or above it, so triggers
                // under a nested gimmick are left to that gimmick and do not shift this one's
                // indices.
                if (trigger.GetBelongGimmick() == this)
                {
                    triggers_.Add(trigger);
                }
            }
            crawled_ = true;
        }

        //--------------------------------------------------------------
        List<IW_GimmickTriggerCluster> Triggers()
        {
            // Collects the triggers lazily, so the query methods below work even if FirstCrawl was
            // never called explicitly.
            if (!crawled_)
            {
                FirstCrawl();
            }
            return triggers_;
        }

        //--------------------------------------------------------------
        public List<GameObject> GetTriggerList()
        {
            // ConvertAll builds a new list, so callers cannot change the cached trigger list
            // through it.
            return Triggers().ConvertAll(t => t.gameObject);
        }

        //--------------------------------------------------------------
        public List<IW_GimmickTriggerCluster> FindTrigger(IW_GimmickTriggerType type)
        {
            // t != null also drops triggers destroyed since the crawl, because Unity compares a
            // destroyed component as equal to null.
            return Triggers().FindAll(t => t != null && t.trigger_ == type);
        }

        //--------------------------------------------------------------
        public IW_GimmickTriggerCluster[] GetGimmickTriggers(IW_GimmickTriggerType type)
        {
            return FindTrigger(type).ToArray();
        }

        //--------------------------------------------------------------
        // 指定のトリガー配下のアクション
        public IW_GimmickActionCluster[] GetUnderTriggerAction(IW_GimmickTriggerType type)
        {
            var ret = new List<IW_GimmickActionCluster>();
            foreach (var trigger in FindTrigger(type))
            {
                // Actions come out grouped by trigger in trigger order, and within each trigger in
                // child order.
                ret.AddRange(trigger.GetActionListComponent());
            }
            return ret.ToArray();
        }

        //--------------------------------------------------------------
        // 指定の種類のアクション（全トリガー）
        public IW_GimmickActionCluster[] GetGimmickAction(IW_GimmickActionType type)
        {
            var ret = new List<IW_GimmickActionCluster>();
            foreach (var trigger in Triggers())
            {
                ret.AddRange(trigger.FindAction(type));
            }
            return ret.ToArray();
        }

        //--------------------------------------------------------------
        // トリガー番号とアクション番号のアクション。なければnull
        public IW_GimmickActionCluster GetGimmickAction(int triggerIdx, int actionIdx)
        {
            var triggers = Triggers();
            // Example: with trigger 0 holding 2 actions and trigger 1 holding 3, (1, 2) gives
            // trigger 1's third action, while (0, 2) and (2, 0) give null.
            if (triggerIdx < 0 || triggers.Count <= triggerIdx)
            {
                return null;
            }
            var actions = triggers[triggerIdx].GetActionListComponent();
            return (0 <= actionIdx && actionIdx < actions.Count) ? actions[actionIdx] : null;
        }

        //--------------------------------------------------------------
        // アクションのトリガー番号とアクション番号。このギミックのものでなければfalse
        public bool GetGimmickActionListIdx(IW_GimmickActionCluster action, ref int triggerIdx, ref int actionIdx)
        {
            var triggers = Triggers();
            for (int i = 0; i < triggers.Count; ++i)
            {
                // Only actions on a trigger's direct children are searched, so the pair found here
                // is exactly the one GetGimmickAction(int, int) resolves back.
                int j = triggers[i].GetActionListComponent().IndexOf(action);
                if (0 <= j)
                {
                    triggerIdx = i;
                    actionIdx = j;
                    // The first match wins; when nothing matches, triggerIdx and actionIdx keep
                    // the values the caller passed in.
                    return true;
                }
            }
            return false;
        }

        //--------------------------------------------------------------
        // インタラクトで動くギミックか
        public bool IsOnInteractGimmick()
        {
            return 0 < FindTrigger(IW_GimmickTriggerType.INTERACT).Count;
        }

        //--------------------------------------------------------------
        public List<IW_GimmickSelectableArea> GetSelectableAreaList()
        {
            // Returns the serialized list itself, so changes made by the caller change this
            // gimmick's configured areas.
            return selectableAreas_;
        }

        public void RegistInSelectableArea(IW_GimmickSelectableArea area)
        {
            inSelectableAreas_.Add(area);
        }

        public void UnregistInSelectableArea(IW_GimmickSelectableArea area)
        {
            inSelectableAreas_.Remove(area);
        }

        // 選択できるか：エリアの指定が無いか、プレイヤーがそのどれかに居る
        public bool IsEnableSelectableArea()
        {
            // With no areas configured, selection is allowed anywhere; otherwise it is enough that
            // at least one area has registered the player, whichever area it is.
            return selectableAreas_.Count == 0 || 0 < inSelectableAreas_.Count;
        }

        //--------------------------------------------------------------
        // 外からの手続き呼び出し（受け取るギミックが上書きする）
        public virtual void ReceiveProcedureCall(IW_GimmickAction_ProcedureCall.CallMethod method, int[] parameterInteger, float[] parameterFloat, string[] parameterString)
        {
        }

        //--------------------------------------------------------------
        // 実行するアクションをローカルのログに残す
        public void ExecuteLocalNotifyOnExecute(IW_GimmickActionCluster[] actions)
        {
            var sb = new StringBuilder();
            // Builds a line such as ClassName/ObjectName/InstanceID/TypeA/TypeB; GetType gives the
            // runtime class, so a derived gimmick logs its own class name.
            sb.Append(GetType().Name).Append('/').Append(gameObject.name).Append('/').Append(GetInstanceID());
            foreach (var action in actions)
            {
                // Null entries are skipped, so they leave no empty segment in the log line.
                if (action != null)
                {
                    sb.Append('/').Append(action.GetActionType());
                }
            }
            IWLog.Log(sb.ToString());
        }

        //--------------------------------------------------------------
        // root配下のギミックのアクションが向く先に同期を用意し、同期データを並べる
        public static void BuildSynchronize(GameObject root)
        {
            // Objects that need a synchronisation component; Contains keeps each object once, even
            // when several actions aim at it.
            var targets = new List<GameObject>();
            foreach (var action in root.GetComponentsInChildren<IW_GimmickActionCluster>(true))
            {
                // Actions that send no synchronised data need no component on their receivers or
                // owner.
                if (!action.GetSynchroTypes().Any())
                {
                    continue;
                }
                var owner = IW_GimmickTriggerCluster.FindGimmickBaseAttached(action.transform);
                foreach (var obj in action.GetReceiver())
                {
                    if (obj != null && !targets.Contains(obj)) targets.Add(obj);
                }
                // The gimmick that owns the action also gets a component, even if it is not one of
                // the receivers.
                if (owner != null && !targets.Contains(owner)) targets.Add(owner);
            }
            foreach (var obj in targets)
            {
                // An existing component is kept, so running this twice adds nothing new.
                if (obj.GetComponent<IW_GimmickSynchronize>() == null)
                {
                    obj.AddComponent<IW_GimmickSynchronize>();
                }
            }
            // Runs the layout for every component under the root, including inactive ones, whose
            // Awake has not run yet; an extra run on an active object rebuilds the same offsets.
            foreach (var sync in root.GetComponentsInChildren<IW_GimmickSynchronize>(true))
            {
                sync.SetupSynchronize();
            }
        }
    }
}
