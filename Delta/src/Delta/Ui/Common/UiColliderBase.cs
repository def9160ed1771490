/*
 * Base for colliders that a VR laser pointer presses: the pointer side calls the ButtonAction_
 * methods, and subclasses override them with their own handling. The default play passes this
 * collider to the ButtonAction delegate.
 */
using UnityEngine;

namespace Delta.Ui.Common
{
    /// <summary>
    /// UI の当たり判定のベース。VR のレーザーポインタで押されると ButtonAction_play が呼ばれる
    /// </summary>
    public class UiColliderBase : MonoBehaviour
    {
        /// <summary>押されたときの処理(押された当たり判定を受け取る)</summary>
        public delegate void BtnActionDelegate(UiColliderBase ui);

        /// <summary>押されたときの処理</summary>
        public BtnActionDelegate ButtonAction;

        /// <summary>最後にポインタが当たった位置(ポインタ側が設定する)</summary>
        public RaycastHit Hit { get; set; }

        private bool isInitialized;

        /// <summary>
        /// Empty, but subclasses override it and call base.Awake first.
        /// </summary>
        protected virtual void Awake()
        {
        }

        /// <summary>
        /// 初期化。初回だけ true を返し、2回目以降は何もせず false を返す
        /// </summary>
        public virtual bool Initialize()
        {
            if (isInitialized)
            {
                return false;
            }
            isInitialized = true;
            return true;
        }

        /// <summary>
        /// 押されたとき。ButtonAction を実行する
        /// </summary>
        public virtual void ButtonAction_play(Transform t = null)
        {
            // Assigning ButtonAction with = replaces earlier handlers, += adds; t is not used
            // here.
            ButtonAction?.Invoke(this);
        }

        /// <summary>
        /// ポインタが当たっている間、毎フレーム
        /// </summary>
        public virtual void ButtonAction_stay()
        {
        }

        /// <summary>
        /// ポインタのボタンが押し下げられたとき
        /// </summary>
        public virtual void ButtonAction_pointerdown()
        {
        }

        /// <summary>
        /// 当たり判定(BoxCollider)を今の RectTransform の大きさと位置に合わせる
        /// </summary>
        protected void CheckCollider()
        {
            BoxCollider box = GetComponent<BoxCollider>();
            RectTransform rect = GetComponent<RectTransform>();
            if (box && rect)
            {
                Rect r = rect.rect;
                // Keeps the box depth. Example: a 200 by 50 rect with its pivot at the bottom
                // centre gives size (200, 50, z) and centre (0, 25, z). Without both components
                // nothing changes.
                box.size = new Vector3(r.width, r.height, box.size.z);
                box.center = new Vector3(r.center.x, r.center.y, box.center.z);
            }
        }
    }
}
