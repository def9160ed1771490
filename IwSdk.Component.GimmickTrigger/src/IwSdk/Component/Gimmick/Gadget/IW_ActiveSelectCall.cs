using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A set of objects of which a procedure call picks, by index, the ones to show; the others
    /// are hidden.
    /// </summary>
    public class IW_ActiveSelectCall : MonoBehaviour
    {
        //--------------------------------------------------------------
        [SerializeField] GameObject[] targets_ = new GameObject[0];

        //--------------------------------------------------------------
        // indexesの対象だけを表示する
        public void InteractList(List<int> indexes)
        {
            for (int i = 0; i < targets_.Length; ++i)
            {
                if (targets_[i] != null)
                {
                    targets_[i].SetActive(indexes.Contains(i));
                }
            }
        }
    }
}
