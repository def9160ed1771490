using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common.Loading
{
    /// <summary>
    /// Tips shown on the loading screen; each showing picks one of the tips at random.
    /// </summary>
    public class TipsController : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private Text tipsText;
        [SerializeField] private string[] tips = new string[0];

        /// <summary>
        /// ヒントの表示・非表示
        /// </summary>
        public void SetView(bool view)
        {
            if (view && tipsText != null && tips.Length > 0)
            {
                tipsText.text = tips[Random.Range(0, tips.Length)];
            }
            if (root != null)
            {
                root.SetActive(view);
            }
        }
    }
}
