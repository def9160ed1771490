/*
 * Keeps one bool per target object in stateList_. The list is built lazily from each target's
 * activeSelf, then overwritten one index at a time or from a byte array. Nothing here calls
 * SetActive; the list only records states.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A bundle of objects switched on and off together by the bundle actions; StateList keeps
    /// the on/off state of each target (ActiveTarget), which is what the client shares.
    /// </summary>
    public class IW_ActivateObjectBundleList : MonoBehaviour
    {
        //--------------------------------------------------------------
        [SerializeField] GameObject[] activeTarget_ = new GameObject[0];

        /// <summary>
        /// Stays null until InitializeActiveState runs. Both setters create it on first use, but
        /// StateList can still return null before either one is called.
        /// </summary>
        bool[] stateList_ = null;

        //--------------------------------------------------------------
        public GameObject[] ActiveTarget => activeTarget_;
        public bool[] StateList => stateList_;

        //--------------------------------------------------------------
        public int GetActiveTargetNum()
        {
            return activeTarget_.Length;
        }

        //--------------------------------------------------------------
        // 今の表示状態を初期状態として覚える
        public void InitializeActiveState()
        {
            stateList_ = new bool[activeTarget_.Length];
            for (int i = 0; i < activeTarget_.Length; ++i)
            {
                // A null target counts as off.
                stateList_[i] = activeTarget_[i] != null && activeTarget_[i].activeSelf;
            }
        }

        //--------------------------------------------------------------
        public void SetState(int index, bool isActive)
        {
            if (stateList_ == null)
            {
                InitializeActiveState();
            }
            // Indexes outside the list are ignored.
            if (0 <= index && index < stateList_.Length)
            {
                stateList_[index] = isActive;
            }
        }

        // 受信した状態（1バイト1対象、0以外で有効）
        public void SetStateList(byte[] states)
        {
            if (stateList_ == null)
            {
                InitializeActiveState();
            }
            // Copies only the overlap. With 3 targets and bytes {0,5}, entries 0 and 1 become
            // false and true, and entry 2 keeps its state.
            for (int i = 0; i < stateList_.Length && i < states.Length; ++i)
            {
                stateList_[i] = states[i] != 0;
            }
        }
    }
}
