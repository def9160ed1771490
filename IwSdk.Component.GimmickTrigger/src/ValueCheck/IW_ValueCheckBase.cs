/*
 * Base for value watchers. PollingCheck says whether to check now, and in the base it returns
 * always_. SearchExecute adds matching target ids, and the base adds none. CheckValue walks an
 * array of Execute entries. For each enabled entry that has conditions, it calls CheckCondition,
 * which combines CheckCompare results over the entry's CompareData list with AND or OR. CheckValue
 * then records the entry's targetId_ once. CheckCompare turns the signed result of CompareType
 * into a bool according to each condition's operator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
    [AddComponentMenu("")]
    public class IW_ValueCheckBase : MonoBehaviour
    {
        //--------------------------------------------------------------
        [SerializeField]        //常時ポーリングするアクションならtrue＊親が有効なら常にポーリングの仕組み。
        protected bool always_ = false;

        //--------------------------------------------------------------
        // エディタ上の記述
        [SerializeField]
        private string mark_ = "";

        //--------------------------------------------------------------
        // エディタ上の記述
        public string Mark => mark_;

        //--------------------------------------------------------------
        // ポーリングチェック
        public virtual bool PollingCheck()
        {
            return always_;
        }

        //--------------------------------------------------------------
        // 検索実行
        public virtual bool SearchExecute(ref List<int> execId)
        {
            // The base adds no ids and reports no match.
            return false;
        }

        //--------------------------------------------------------------
        // 比較データ
        [System.Serializable]
        public class CompareData
        {
            //--------------------------------------------------------------
            [SerializeField]
            public int compareInt_;
            [SerializeField]
            public ulong compareUlong_;
            [SerializeField]
            public float compareFloat_;
            [SerializeField]
            public double compareDouble_;
            [SerializeField]
            public string compareString_ = "";
            [SerializeField]
            public CheckTarget checkTarget_;
            [SerializeField]
            public int checkFlagAssign_;
            [SerializeField]
            public Compare operate_;

            //--------------------------------------------------------------
            // 比較先を取得する
            public int CompareType<T>(T val, System.Type type) where T : System.IComparable
            {
                // データ型に、今あるデータ型を探す
                if (type == typeof(int))
                {
                    // The field is chosen by the type argument, which CheckCompare passes as
                    // typeof(T), so the field of the matching type is boxed into CompareTo. For
                    // example, val 7 against compareInt_ 5 gives a positive result.
                    return val.CompareTo(compareInt_);
                }
                if (type == typeof(ulong))
                {
                    return val.CompareTo(compareUlong_);
                }
                if (type == typeof(float))
                {
                    return val.CompareTo(compareFloat_);
                }
                if (type == typeof(double))
                {
                    return val.CompareTo(compareDouble_);
                }
                if (type == typeof(string))
                {
                    return val.CompareTo(compareString_);
                }
                // Any other type returns 0, which reads as equal: Equal, GreaterEqual and
                // LesserEqual succeed, while NotEqual, Greater and Lesser fail.
                return 0;
            }

            //--------------------------------------------------------------
            public int FlagCheck(int val)
            {
                // Non-zero when val and compareInt_ share any bit; for example, 6 & 3 gives 2.
                return val & compareInt_;
            }
        }
        //--------------------------------------------------------------
        // 比較する時に使う
        public bool CheckCompare<T>(T checkValue, CompareData cmp) where T : System.IComparable
        {
            //--------------------------------------------------------------
            // 揃っている条件を検索する
            int typeVal = cmp.CompareType<T>(checkValue, typeof(T));

            // The comparison above runs for every operator, including Always and the flag cases,
            // which ignore it. Compare.None, or any value not listed below, leaves the result
            // false.
            bool ret = false;
            switch (cmp.operate_)
            {
                case Compare.Always:
                    // 常にtrue
                    ret = true;
                    break;
                case Compare.Equal:
                    // 等しいならtrue
                    if (typeVal == 0)
                    {
                        ret = true;
                    }
                    break;
                case Compare.NotEqual:
                    // 等しくなければtrue
                    if (typeVal != 0)
                    {
                        ret = true;
                    }
                    break;
                case Compare.Greater:
                    // 大きいならtrue
                    if (typeVal > 0)
                    {
                        ret = true;
                    }
                    break;
                case Compare.GreaterEqual:
                    // 等しいか大きいならtrue
                    if (typeVal >= 0)
                    {
                        ret = true;
                    }
                    break;
                case Compare.Lesser:
                    // 小さいならtrue
                    if (typeVal < 0)
                    {
                        ret = true;
                    }
                    break;
                case Compare.LesserEqual:
                    // 等しいか小さいならtrue
                    if (typeVal <= 0)
                    {
                        ret = true;
                    }
                    break;
                case Compare.Flag:
                    // フラグが一致すればtrue
                    if (typeof(T) == typeof(int) && ((int)(object)checkValue & cmp.compareInt_) != 0)
                    {
                        ret = true;
                    }
                    break;
                case Compare.NotFlag:
                    // フラグが一致しなければtrue
                    if (typeof(T) == typeof(int) && ((int)(object)checkValue & cmp.compareInt_) == 0)
                    {
                        ret = true;
                    }
                    break;
            }
            return ret;
        }

        //--------------------------------------------------------------
        // 比較する
        public bool CheckCondition<T>(T checkValue, Execute exec) where T : System.IComparable
        {
            // The result starts true for And and false for Or. So an empty list gives true under
            // And and false under Or. Otherwise And stops at the first failure, and Or stops at
            // the first success.
            bool retAnd = exec.andOr_ != AndOr.Or;

            var condList = exec.GetConditions();
            foreach (var c in condList)
            {
                bool ret = CheckCompare(checkValue, c);
                if (!ret)
                {
                    if (exec.andOr_ == AndOr.Or) continue;

                    // この時点で1つ falseが混じったらfalse
                    retAnd = false;
                    break;
                }
                else
                {
                    if (exec.andOr_ == AndOr.Or)
                    {
                        retAnd = true;
                        break;
                    }
                }
            }
            return retAnd;
        }

        //--------------------------------------------------------------
        public bool CheckValue<T>(T checkValue, Execute[] checkList, ref List<int> execId) where T : System.IComparable
        {
            // Returns true only if this call added at least one id. An id already in execId, from
            // an earlier entry or an earlier call, is not added again and does not count.
            bool ret = false;
            for (int i = 0; i < checkList.Length; ++i)
            {
                // 無効に設定されているなら、済み
                if (!checkList[i].isValid_) continue;

                // リストが0なら済み
                var getList = checkList[i].GetConditions();
                // Because empty lists are skipped here, CheckCondition never sees the empty case
                // from this path.
                if (getList.Length == 0) continue;

                // true であれば所定の対象を見る
                if (CheckCondition(checkValue, checkList[i]) && !execId.Contains(checkList[i].targetId_))
                {
                    execId.Add(checkList[i].targetId_);
                    ret = true;
                }
            }
            return ret;
        }

        //--------------------------------------------------------------
        // 比較演算子
        public enum Compare
        {
            /// <summary>
            /// CheckCompare has no case for None, so a condition with this operator always fails.
            /// </summary>
            None,
            Always,     //常に発生
            Equal,      //値が等しい
            NotEqual,   //値が等しくない
            Greater,    //値が大きい
            GreaterEqual,//値が等しいか大きい
            Lesser,     //値が小さい
            LesserEqual,//値が等しいか小さい
            Flag,       //フラグが一致するか
            NotFlag,       //フラグが一致しないか
        }

        //--------------------------------------------------------------
        // and or
        public enum AndOr
        {
            And,
            Or
        }

        //--------------------------------------------------------------
        public enum CheckTarget
        {
            None,
            Int,
            Float,
            String
        }

        //--------------------------------------------------------------
        // 実行内容
        [System.Serializable]
        public class Execute
        {
            [SerializeField]
            public AndOr andOr_;
            [SerializeField]
            public bool isValid_ = true;
            /// <summary>
            /// Added to execId when this entry's conditions pass; ValueElement ids are matched
            /// against it.
            /// </summary>
            [SerializeField]
            public int targetId_ = -1;

            public virtual CompareData[] GetConditions()
            {
                // The base returns no conditions, so CheckValue skips a plain Execute; only an
                // override that returns conditions takes part.
                return new CompareData[0];
            }
        }
    }
}
