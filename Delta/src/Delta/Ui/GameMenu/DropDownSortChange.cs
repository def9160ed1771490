/*
 * Each time it is enabled, sets the Canvas on the same object to the configured sorting order. The
 * Canvas lookup is cached, and without a Canvas the component removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class DropDownSortChange : MonoBehaviour
    {
        [Header("設定したい描画順番")]
        [SerializeField] private int setSortOrder = 5;

        private Canvas myCanvas;
        private void OnEnable()
        {
            if (myCanvas == null)
            {
                myCanvas = this.GetComponent<Canvas>();
                if (myCanvas == null)
                {
                    Destroy(this);
                    return;
                }
            }

            myCanvas.sortingOrder = setSortOrder;
        }

    }
}
