/*
 * Defines one score kept on the server and caches this player's values for it. The serialized
 * subKeyList_ says what each sub key allows. CurrentSubKey is filled through SetCurrentSubKey with
 * the point and update count the server reports. CurrentPoint sums those cached values, and
 * ListSavedataElement joins each definition with its cached value to build display rows.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.SaveData
{
    /// <summary>
    /// A score kept on the server for a player: Key names it, each sub key (SubKeyData) says how
    /// many points one update adds and its limits. CurrentSubKey holds what the server last
    /// reported for this player.
    /// </summary>
    public class IW_SaveData : MonoBehaviour
    {
        //--------------------------------------------------------------
        [System.Serializable]
        public class SubKeyData
        {
            public string subKey_ = "";
            public int point_ = 0;          //1回の加算
            public int maxPoint_ = 0;       //上限
            public int minPoint_ = 0;       //下限
            public int maxCount_ = 0;       //更新回数の上限
        }

        // サーバーから受けた現在値
        public class SubKeyPoint
        {
            public int point_ = 0;
            public int count_ = 0;
        }

        // 表示用の1行
        public class SaveDataElement
        {
            public string caption_;
            public int currentPoint_;
            public int maxPoint_;
            public Sprite icon_;

            public SaveDataElement(string caption, int currentPoint, int maxPoint, Sprite icon)
            {
                caption_ = caption;
                currentPoint_ = currentPoint;
                maxPoint_ = maxPoint;
                icon_ = icon;
            }
        }

        //--------------------------------------------------------------
        [SerializeField] string key_ = "";
        [SerializeField] IW_SaveDataElementType elementType_ = IW_SaveDataElementType.None;
        [SerializeField] List<SubKeyData> subKeyList_ = new List<SubKeyData>();

        //--------------------------------------------------------------
        public string Key => key_;
        public IW_SaveDataElementType ElementType => elementType_;
        /// <summary>
        /// The property can't be reassigned, but the dictionary itself is shared and mutable. Its
        /// keys are whatever SetCurrentSubKey was given, including sub keys not defined in
        /// subKeyList_.
        /// </summary>
        public Dictionary<string, SubKeyPoint> CurrentSubKey { get; } = new Dictionary<string, SubKeyPoint>();

        //--------------------------------------------------------------
        // サブキーの定義。無ければnull
        public SubKeyData FindSubKey(string subKey)
        {
            // With duplicate subKey_ entries the first one in the list wins.
            return subKeyList_.Find(s => s.subKey_ == subKey);
        }

        // サブキーの現在値。無ければnull
        public SubKeyPoint FindCurrentSubKey(string subKey)
        {
            return CurrentSubKey.TryGetValue(subKey, out var ret) ? ret : null;
        }

        public void SetCurrentSubKey(string subKey, int point, int count)
        {
            // Replaces the entry with a new object, so a SubKeyPoint fetched earlier keeps the old
            // numbers.
            CurrentSubKey[subKey] = new SubKeyPoint { point_ = point, count_ = count };
        }

        // 全サブキーの合計点
        public int CurrentPoint()
        {
            int ret = 0;
            // Sums every cached entry, defined or not. For example, a = 3 and b = -1 give 2, and
            // an empty cache gives 0.
            foreach (var kvp in CurrentSubKey)
            {
                ret += kvp.Value.point_;
            }
            return ret;
        }

        //--------------------------------------------------------------
        // サブキーごとの表示行
        public List<SaveDataElement> ListSavedataElement()
        {
            var ret = new List<SaveDataElement>();
            foreach (var sub in subKeyList_)
            {
                var current = FindCurrentSubKey(sub.subKey_);
                // Rows follow subKeyList_ order. A sub key with no cached value shows 0, the cap
                // comes from the definition, and no icon is set.
                ret.Add(new SaveDataElement(sub.subKey_, current != null ? current.point_ : 0, sub.maxPoint_, null));
            }
            return ret;
        }
    }
}
