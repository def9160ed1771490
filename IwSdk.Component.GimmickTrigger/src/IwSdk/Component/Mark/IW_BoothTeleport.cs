/*
 * Describes teleport booths and answers product queries over them. ProductList merges the products
 * of every non-null booth into one list without duplicates. SearchBoothListByProduct picks the
 * booths whose list holds a given product. Both skip null entries in targetList_.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Mark
{
    /// <summary>
    /// The booths of an exhibition world a player can jump to: each with its name, where to land
    /// (within positionRange_ of transform_), and the products it shows.
    /// </summary>
    public class IW_BoothTeleport : MonoBehaviour
    {
        //--------------------------------------------------------------
        [System.Serializable]
        public class TargetData
        {
            public string boothName_ = "";
            public Transform transform_ = null;         //移動先
            public float positionRange_ = 0f;           //移動先のばらつき
            public List<string> productList_ = new List<string>();
        }

        //--------------------------------------------------------------
        public List<TargetData> targetList_ = new List<TargetData>();

        //--------------------------------------------------------------
        // 全ブースの商品（重複なし、出てきた順）
        public List<string> ProductList
        {
            // Each read builds a new list, so changing it leaves the booths untouched. Example:
            // booths [x, y], null and [y, z] give [x, y, z].
            get
            {
                var ret = new List<string>();
                foreach (var target in targetList_)
                {
                    if (target == null)
                    {
                        continue;
                    }
                    foreach (var product in target.productList_)
                    {
                        if (!ret.Contains(product))
                        {
                            ret.Add(product);
                        }
                    }
                }
                return ret;
            }
        }

        //--------------------------------------------------------------
        // productを扱うブース
        public List<TargetData> SearchBoothListByProduct(string product)
        {
            // Returns a new list in targetList_ order, and an empty list when no booth holds
            // product. Names match by ordinal string equality.
            return targetList_.FindAll(t => t != null && t.productList_.Contains(product));
        }
    }
}
