/*
 * Base for reusable grid scroll cells: a cell is rebound to a new item through UpdateData instead
 * of being recreated, and it exposes its index, data and local position so it can be placed.
 */
using UnityEngine;

namespace NORMEREL.ReuseScroll
{
    public abstract class GridScrollCell<Data> : MonoBehaviour
        where Data : GridScrollData
    {
        [SerializeField] private RectTransform mRectTransform = null;
        protected int mIndex;
        protected Data mData;

        public RectTransform rectTransform => mRectTransform;
        public Vector3 position { get { return gameObject.transform.localPosition; } set { gameObject.transform.localPosition = value; } }
        public int index => mIndex;
        public Data data => mData;

        /// <summary>
        /// Runs in the editor when values change, filling the RectTransform reference from this
        /// object if it is unset.
        /// </summary>
        private void OnValidate() {
            if (mRectTransform == null) {
                mRectTransform = GetComponent<RectTransform>();
            }
        }

        /// <summary>
        /// Only stores index and data; subclasses override this to refresh their visuals and read
        /// the values back through index and data.
        /// </summary>
        public virtual void UpdateData(int _index, Data _data) {
            mIndex = _index;
            mData = _data;
        }
    }

    public abstract class GridScrollData {
    }
}
