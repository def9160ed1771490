/*
 * Holds the large-category header's serialized UI references, exposes its search button, sort
 * button and dropdown as properties, and writes the sort label and search text.
 */
using UnityEngine;
using Delta.Ui.Common;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class CategoryLargeController : MonoBehaviour
    {
        [SerializeField] private UiColliderCallbacker search = null;

        [SerializeField] private UiColliderCallbacker sort = null;

        [SerializeField] private Dropdown largeCategoryDropdown = null;

        [SerializeField] private Text sortText = null;

        [SerializeField] private Text searchText = null;

        public UiColliderCallbacker searchButton { get => search; set => search = value; }
        public UiColliderCallbacker sortButton { get => sort; set => sort = value; }

        public Dropdown LargeCategoryropdown {
            get => largeCategoryDropdown;
            set => largeCategoryDropdown = value;
        }

        /// <summary>
        /// Write-only: true shows the ascending label "昇順" and false the descending label "降順".
        /// </summary>
        public bool SetSortElevating {
            set => sortText.text = value ? "昇順" : "降順";
        }

        public void SetSearchText(string text) => searchText.text = text;

    }
}
