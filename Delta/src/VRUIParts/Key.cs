using UnityEngine;
using UnityEngine.Events;

namespace VRUIParts
{
    /// <summary>
    /// VR のキーボードのキー。手のポインタで押されると onPress を呼ぶ
    /// </summary>
    public class Key : MonoBehaviour
    {
        /// <summary>キーを押したときの処理</summary>
        [SerializeField]
        private UnityEvent onPress = new UnityEvent();

        /// <summary>
        /// ポインタで押されたとき
        /// </summary>
        public void HandleTriggerEnter()
        {
            onPress.Invoke();
        }
    }
}
