/*
 * Rebuilds a toggle group's children as one category node per record when a large category is
 * chosen, and tears them down when disabled. CallBackMethod must be set before
 * CreateSubCategoryNodes, because each node copies it when it is created.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Network.Master;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class CategorySubController : MonoBehaviour
    {
        [SerializeField] private ToggleGroup toggleParent = null;

        [SerializeField] private GameObject nodeCategory = null;

        // CallbackできるよにするMethod
        public UiColliderBase.BtnActionDelegate CallBackMethod { get; set; }

        // 「大カテゴリを選択した時に」「小カテゴリの中身を作成する」
        public void CreateSubCategoryNodes(List<CategoryRecord> dataList, int selectIdx = 0)
        {
            // Destroy is deferred to the end of the frame, so the old nodes still sit under the
            // parent while the new ones are added.
            DeleteContent(toggleParent.transform);

            int idx = 0;
            foreach (var n in dataList)
            {
                var node =
                    Instantiate(nodeCategory, toggleParent.transform).GetComponent<NodeCategory>();
                if (node)
                {
                    node.Callbacker.GetToggle.group = toggleParent;
                    node.SetInfo(n);
                    node.Callbacker.ButtonAction = CallBackMethod;

                    // Only the node at position selectIdx is switched on, and an index outside the
                    // list leaves every toggle off. The index counts records, so an instance
                    // without NodeCategory still uses up its position.
                    if (idx == selectIdx)
                    {
                        node.Callbacker.SetOn();
                    }
                }

                idx++;
            }
        }

        private void DeleteContent(Transform parent)
        {
            foreach (Transform n in parent)
            {
                Destroy(n.gameObject);
            }
        }

        private void OnDisable()
        {
            CallBackMethod = null;
            DeleteContent(toggleParent.transform);
        }
    }
}
