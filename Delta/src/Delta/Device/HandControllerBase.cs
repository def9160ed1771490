/*
 * Base for one hand's controller: a subclass reports its side and runs HandAction each frame,
 * using the helpers here. UiSelect casts a ray from rayTarget into the UI layer, stores what it
 * hit and draws the laser and point marker. SetPrevDown, IsScroll and ScrollInertia track a
 * trigger press, turn a drag over a scroll view into scrolling and let the scroll coast after
 * release. Other helpers ask the gimmick bridge what the hands hold and switch the teleport layer
 * on the camera.
 */
using System;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using UnityEngine;
using UnityEngine.UI;
using VRUIParts;

namespace Delta.Device
{
    /// <summary>
    /// 手のコントローラーのベース。手の先から UI レイヤーへレイを飛ばし、当たった UI
    /// (nowHitUi / nowHitVRKey)とレーザーの線・当たった位置の目印を扱う
    /// </summary>
    public abstract class HandControllerBase : MonoBehaviour
    {
        /// <summary>
        /// 手の種類。L / R は手ごとの配列の添字に使う
        /// </summary>
        public enum HandType
        {
            /// <summary>
            /// None is 0, so L and R are 1 and 2 and index arrays of length Max (3) with slot 0
            /// unused.
            /// </summary>
            None,
            L,
            R,
            Max,
        }

        /// <summary>
        /// 入力の状態
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Kept in the state field; ScrollInertia records drag movement only while it is Scroll
            /// and coasts otherwise.
            /// </summary>
            Non,
            Down,
            Up,
            WaitRelease,
            Teleport,
            Scroll,
            PickupPanel,
            CameraZoomIn,
            CameraZoomOut,
        }

        /// <summary>レイの届く距離</summary>
        private const float rayDistance = 30.0f;

        /// <summary>押してから動かしたらスクロールとみなす距離(ローカル座標の 1/1000)</summary>
        private const float scrollStartDistance = 5.0f;

        /// <summary>手を離した後のスクロールの減衰(1フレームごとに掛ける)</summary>
        private const float scrollInertiaDamping = 0.9f;

        /// <summary>左右の手(HandType の添字)</summary>
        protected static HandControllerBase[] setControllHand = new HandControllerBase[(int)HandType.Max];

        /// <summary>入力の状態</summary>
        protected State state = State.Non;

        /// <summary>反対の手</summary>
        protected HandType handReversType_ = HandType.None;

        /// <summary>ギミックを選択できるか</summary>
        public bool isEnableSelectGimmik = true;

        /// <summary>レイを飛ばす位置と向き(設定がなければ自分)</summary>
        [SerializeField]
        protected Transform rayTarget = null;

        /// <summary>レーザーの線</summary>
        [SerializeField]
        private LineRenderer line = null;

        /// <summary>レイが当たった位置に置く目印</summary>
        [SerializeField]
        private GameObject uiPointObject = null;

        /// <summary>テレポート中にカメラに表示するレイヤー</summary>
        [SerializeField]
        private LayerMask teleportDispLayer = 0;

        /// <summary>レイが当たっている UI</summary>
        protected UiColliderBase nowHitUi = null;

        /// <summary>レイが当たっている VR キーボードのキー</summary>
        protected Key nowHitVRKey = null;

        /// <summary>トリガーを押したときのレイの位置</summary>
        protected Vector3 PrevDownPos = Vector3.zero;

        /// <summary>スクロールで前のフレームに使ったレイの位置</summary>
        protected Vector3 PrevAccelerator = Vector3.zero;

        /// <summary>スクロールで動かすオブジェクト</summary>
        protected Transform scrollObj = null;

        /// <summary>スクロールで動かすスライダー</summary>
        protected UiColliderSlider scrollSlider = null;

        /// <summary>スクロールする向き(動かす軸が 1)</summary>
        protected Vector2 ScrollVerticalHorizontal = Vector2.zero;

        /// <summary>操作が無効の間にスティックを倒したときの処理</summary>
        public Action UpCallback;
        /// <summary>
        /// Each holds the action for one stick direction; they are public so other code can set
        /// them and stay null until it does.
        /// </summary>
        public Action DownCallback;
        public Action LeftCallback;
        public Action RightCallback;

        /// <summary>手を離した後も続くスクロールの量(1フレームあたり)</summary>
        private Vector3 scrollInertia = Vector3.zero;
        /// <summary>
        /// The scroll content's local position at the end of the last ScrollInertia, so the next
        /// call sees one frame's movement.
        /// </summary>
        private Vector3 lastScrollPos = Vector3.zero;

        /// <summary>
        /// 左右の手の判定
        /// </summary>
        protected abstract HandType GetHandType();

        /// <summary>
        /// 毎フレームの手の処理
        /// </summary>
        public abstract void HandAction();

        /// <summary>
        /// スクロール中の処理
        /// </summary>
        protected virtual void Scroll()
        {
        }

        /// <summary>
        /// type の反対の手。type が None なら自分の手の反対
        /// </summary>
        protected HandType GetReverseHandType(HandType type)
        {
            // None means "my own hand", resolved through the subclass.
            if (type == HandType.None)
            {
                type = GetHandType();
            }
            // Anything other than L yields L, so R gives L, L gives R, and a subclass that reports
            // None also gets L.
            return type == HandType.L ? HandType.R : HandType.L;
        }

        private Transform RayTarget
        {
            get
            {
                // The fallback is stored, so later reads use this object's transform without
                // checking again.
                if (null == rayTarget)
                {
                    rayTarget = transform;
                }
                return rayTarget;
            }
        }

        /// <summary>
        /// レイを飛ばして当たっている UI を更新し、線と目印を置く。当たっている UI には
        /// ButtonAction_stay を呼ぶ
        /// </summary>
        protected void UiSelect()
        {
            // Must run every frame the laser is shown, since nowHitUi and nowHitVRKey hold only
            // the most recent hit.
            Transform target = RayTarget;
            Ray ray = new Ray(target.position, target.forward);
            RaycastHit hit;
            // Only colliders on the layer named UI are hit; the ray reaches at most rayDistance
            // (30) units.
            int layerMask = LayerMask.GetMask(new string[] { "UI" });

            SetLineActive(true);
            // Index 0 is the hand and index 1 the end of the laser, so the line needs at least two
            // positions.
            SetLinePos(0, target.position);

            if (Physics.Raycast(ray, out hit, rayDistance, layerMask))
            {
                nowHitUi = hit.collider.GetComponent<UiColliderBase>();
                // Both come from the same collider and either can be null, so a key with no UI
                // collider sets nowHitUi to null.
                nowHitVRKey = hit.collider.GetComponent<Key>();
                SetLinePos(1, hit.point);
                SetUiPointObjectPos(hit);
                SetUiPointObjectActive(true);

                if (nowHitUi)
                {
                    // The hit is handed to the UI before ButtonAction_stay so that call can use
                    // where the ray landed.
                    nowHitUi.Hit = hit;
                    nowHitUi.ButtonAction_stay();
                }
            }
            else
            {
                // Clearing both on a miss keeps later presses from acting on the UI the ray last
                // touched.
                nowHitUi = null;
                nowHitVRKey = null;
                // With no hit the laser is drawn its full 30 units along the hand's forward
                // direction.
                SetLinePos(1, target.position + (target.forward * rayDistance));
                SetUiPointObjectActive(false);
            }
        }

        /// <summary>
        /// トリガーを押したときのレイの位置を覚える
        /// </summary>
        protected void SetPrevDown()
        {
            PrevDownPos = RayTarget.localPosition;
            // Both start at the press position, so movement is measured from the press.
            PrevAccelerator = PrevDownPos;
            // A new press stops any coasting left over from the previous scroll.
            scrollInertia = Vector3.zero;
        }

        /// <summary>
        /// 押してから少し動かしていて、当たっている UI がスクロールビューの中にあれば
        /// その中身をスクロールの対象にして true を返す
        /// </summary>
        protected bool IsScroll()
        {
            // Local movement is scaled by 1000 and compared with 5, so the hand must move more
            // than 0.005 local units since the press; a move of 0.004 gives 4 and stays a press.
            if ((RayTarget.localPosition - PrevDownPos).magnitude * 1000.0f <= scrollStartDistance || !nowHitUi)
            {
                return false;
            }

            // The scroll view is looked for on the hit UI and its parents, so a button inside a
            // list starts scrolling the list.
            UiColliderScrollView scrollView = nowHitUi.GetComponentInParent<UiColliderScrollView>();
            if (!scrollView)
            {
                return false;
            }

            ScrollRect scrollRect = scrollView.GetComponent<ScrollRect>();
            // The ScrollRect's content moves when it has one, otherwise the scroll view's own
            // transform.
            scrollObj = scrollRect && scrollRect.content ? scrollRect.content : scrollView.transform;
            // Only the y axis is marked, so scrolling started here is vertical.
            ScrollVerticalHorizontal = new Vector2(0f, 1f);
            // Starts the frame delta from the current position so the first ScrollInertia does not
            // see a jump.
            lastScrollPos = scrollObj.localPosition;
            SetLineActive(true);
            SetUiPointObjectActive(true);
            return true;
        }

        /// <summary>
        /// スクロールを手を離した後も減衰させながら続ける。スクロール中はその量を覚える
        /// </summary>
        protected void ScrollInertia()
        {
            // Without a scroll target there is nothing to coast, so the leftover speed is dropped.
            if (!scrollObj)
            {
                scrollInertia = Vector3.zero;
                return;
            }

            if (state == State.Scroll)
            {
                // While dragging, the speed is just this frame's movement, so on release the
                // content keeps the speed of the last dragged frame.
                scrollInertia = scrollObj.localPosition - lastScrollPos;
            }
            else if (scrollInertia.sqrMagnitude > 0.0001f)
            {
                // After release the speed is added and cut to 90% each frame; a speed of 0.1 falls
                // below the 0.01 stop (squared 0.0001) after 22 frames.
                scrollObj.localPosition += scrollInertia;
                scrollInertia *= scrollInertiaDamping;
            }
            else
            {
                scrollInertia = Vector3.zero;
            }
            // Stored after any move made here, so the next drag frame measures only the hand's
            // movement.
            lastScrollPos = scrollObj.localPosition;
        }

        /// <summary>
        /// 何もしていない状態に戻す
        /// </summary>
        protected void StateNon()
        {
            state = State.Non;
        }

        /// <summary>
        /// ハウジングモードに入るとき、手の入力の状態を戻す
        /// </summary>
        public void SetHousingMode()
        {
            // Dropping the input state ends any press, drag or scroll in progress.
            StateNon();
        }

        /// <summary>
        /// この手が持っているギミックを離す
        /// </summary>
        public void GrabRelease()
        {
            // The bridge is read only when one exists, so this call never creates it.
            IW_BridgeGimmick bridge = IW_Bridge.HasInstance ? IW_Bridge.Instance.BridgeGimmick : null;
            if (bridge != null && bridge.isPickedUp(GetHandType()))
            {
                // Held objects are looked up by the hand's number, L at 1 and R at 2.
                bridge.Remove(bridge.pickupObject_[(int)GetHandType()]);
            }
        }

        /// <summary>
        /// obj が反対の手の持っているもの(またはその子)なら true
        /// </summary>
        protected bool ReversHandSelectObject(GameObject obj)
        {
            // Asks what the hand in handReversType_ holds; with nothing held the result is false.
            GameObject held = IW_BridgeGimmick.instance != null ? IW_BridgeGimmick.instance.GetPickUpObject(handReversType_) : null;
            // IsChildOf is also true for the held object itself, so the object and anything under
            // it both count.
            return obj != null && held != null && obj.transform.IsChildOf(held.transform);
        }

        /// <summary>
        /// 発言選択パネルを操作中か(反対の手がパネルを持っている間)
        /// </summary>
        protected bool IsHandChatPanelSelect()
        {
            // True as long as the hand in handReversType_ holds anything.
            return IW_BridgeGimmick.instance != null && IW_BridgeGimmick.instance.GetPickUpObject(handReversType_) != null;
        }

        /// <summary>
        /// テレポート中はカメラにテレポート用のレイヤーを表示する
        /// </summary>
        protected void ChangeCameraDispLayer(bool isTeleport)
        {
            // Instance creates the device manager if none exists, so this always has a manager to
            // ask, though its camera may be null.
            Camera cam = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_;
            if (!cam)
            {
                return;
            }
            if (isTeleport)
            {
                // OR adds the teleport layers and AND with the inverse removes only them, so other
                // layers of the mask are kept.
                cam.cullingMask |= teleportDispLayer.value;
            }
            else
            {
                cam.cullingMask &= ~teleportDispLayer.value;
            }
        }

        protected void SetLineActive(bool active)
        {
            // Each drawing helper checks its object first, so a hand without a laser or marker
            // still works.
            if (line)
            {
                line.enabled = active;
            }
        }

        protected void SetLinePos(int index, Vector3 pos)
        {
            if (line)
            {
                line.SetPosition(index, pos);
            }
        }

        protected void SetUiPointObjectActive(bool active)
        {
            if (uiPointObject)
            {
                uiPointObject.SetActive(active);
            }
        }

        /// <summary>
        /// 目印を当たった位置に、面に沿う向きで置く
        /// </summary>
        protected void SetUiPointObjectPos(RaycastHit hit)
        {
            if (uiPointObject)
            {
                uiPointObject.transform.position = hit.point;
                // LookRotation of the reversed normal turns the marker's forward into the surface
                // it sits on.
                uiPointObject.transform.rotation = Quaternion.LookRotation(-hit.normal);
            }
        }
    }
}
