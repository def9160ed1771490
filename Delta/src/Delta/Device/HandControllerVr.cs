/*
 * Runs one VR hand controller as a per-frame state machine driven by the shared state field.
 * Update calls HandAction, which reads this hand's trigger, stick, primary and menu input through
 * XRInputManager and moves between idle, UI press, scroll, teleport, chat-panel pickup and camera
 * zoom states. In the idle state a trigger press goes first to pickable UI handles, then to 3D UI,
 * then to bridge gimmicks, while stick input drives quick moves, snap turns, teleport or the
 * pad-stick callbacks. Each frame that passes the input and move-controller checks is bracketed by
 * PreGimmickHit and PostGimmickHit on the bridge gimmick. Start records this hand in
 * setControllHand, and SetPickupPlateSize reads both hands from there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Device;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Frontier.VtClient.Gimmick;
using Delta.Core.Utility;
using Delta.Webview;

namespace Delta.Device
{
    public class HandControllerVr : HandControllerBase
    {
        /// <summary>
        /// UIにピックアップされているかの状態
        /// </summary>
        public enum eUIPickupCheck
        {
            /// <summary>
            /// 何もピックアップされていない
            /// </summary>
            None,

            /// <summary>
            /// UIをピックアップしている
            /// </summary>
            HaveUI,

            /// <summary>
            /// カメラUIをピックアップしている
            /// </summary>
            HaveCameraUI,
        }

        /// <summary>
        /// ギミックにピックアップされているか
        /// </summary>
        public enum eGimmickPickupCheck
        {
            /// <summary>
            /// Nothing was held and no gimmick was hit, so nothing was done.
            /// </summary>
            None,
            /// <summary>
            /// 選択中
            /// </summary>
            Select,
            /// <summary>
            /// リリース
            /// </summary>
            Remove,
        }

        /// <summary>
        /// Cooldown in seconds that QuickMoveDelay keeps quick moves and snap turns blocked after
        /// one fires.
        /// </summary>
        private float quickMoveDelay = 0.5f;
        /// <summary>
        /// True while a quick move or snap turn may fire; QuickMoveDelay clears it and then sets it
        /// again.
        /// </summary>
        protected bool quickMoveFlag = true;

        /// <summary>
        /// Filled lazily from XRInputManager.Instance in HandAction; until it exists, no input is
        /// handled.
        /// </summary>
        protected XRInputManager xrInput = null;
        [SerializeField]
        protected MoveControllerVr moveCtl = null;

        /// <summary>
        /// Object that got the pointer-down, kept so the release only counts as a click when the
        /// ray is still on that object.
        /// </summary>
        private GameObject selectUI = null;
        /// <summary>
        /// Converts small controller movements into large scroll offsets; for example, a 0.002
        /// local-unit move becomes 5 scroll units.
        /// </summary>
        private const float scrollMagnification = 2500;

        /// <summary>
        /// Web view chosen by IsScrollWebView and fed by Scroll until the trigger is released.
        /// </summary>
        protected UiColliderWebviewVR scrollWebView = null;

        [SerializeField]
        protected HandType handType = HandType.L;

        /// <summary>
        /// 左右の手の判定
        /// </summary>
        /// <returns></returns>
        protected override HandType GetHandType()
        {
            // Any value other than R is treated as the left hand. Each call also registers this
            // controller with DeviceTypeManager, and since HandAction calls this several times per
            // frame, the registration is repeated.
            if (handType == HandType.R)
            {
                SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.Instance.SetHandControoller(HandType.R, this);
                return HandType.R;
            }
            else
            {
                SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.Instance.SetHandControoller(HandType.L, this);
                return HandType.L;
            }
        }

        /// <summary>
        /// Maps the hand to the XR device role used for every input query; anything other than R
        /// maps to LeftHanded.
        /// </summary>
        protected InputDeviceRole GetDeviceRoleByHandType(HandType type)
        {
            if (type == HandType.R)
            {
                return InputDeviceRole.RightHanded;
            }
            else
            {
                return InputDeviceRole.LeftHanded;
            }
        }


        void Start()
        {
            // Stores the opposite hand, which SetPickupPlateSize uses to find the held board.
            handReversType_ = GetReverseHandType(HandType.None);

            // 自分が左か右か
            // 自分の手を設定
            HandType meType = GetHandType();
            if (meType != HandType.Max)
            {
                // Registers this hand so SetPickupPlateSize can read both hands' positions.
                setControllHand[(int)meType] = this;
            }
        }

        void Update()
        {
            HandAction();
        }

        public override void HandAction()
        {
            // Lazy lookup, so the controller keeps working even if the input manager appears after
            // this component.
            if (null == xrInput)
            {
                xrInput = XRInputManager.Instance;
                if (null == xrInput)
                {
                    return;
                }
            }

            if (null == moveCtl)
            {
                return;
            }

            // ギミック振動フレームリセット
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick != null)
            {
                // Resets the gimmick's per-frame hit state for this hand before any state
                // handling; PostGimmickHit at the end closes the frame.
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.PreGimmickHit(GetHandType());
            }

            // Inertia runs every frame regardless of state, so released scrolls can keep moving.
            ScrollInertia();

            switch (state)
            {
                case State.Non:
                    // PickupUICheck reports both camera UI and ordinary UI pickups as HaveUI.
                    switch (PickupUICheck())
                    {
                        case eUIPickupCheck.None:
                            // Updates nowHitUi and nowHitVRKey, which the trigger branch below
                            // relies on.
                            UiSelect();

                            // Triggerを押した時
                            if (xrInput.GetTriggerDown(GetDeviceRoleByHandType(handType)))
                            {
                                // Records the press position, which IsScrollSlider and
                                // IsScrollWebView later compare against to detect a drag.
                                SetPrevDown();
                                // Priority order on a press: a pickable UI handle first, then a
                                // clickable 3D UI or key, then a bridge gimmick.
                                if (PickUpUIManagerVR.CheckHitUIHandle(nowHitUi, nowHitVRKey))
                                {
                                    PickUpUIManagerVR.Instance.PickedUpUI(nowHitUi, nowHitVRKey, handType);
                                    // WaitRelease swallows the rest of this press, so the same
                                    // trigger hold cannot also click or drag.
                                    state = State.WaitRelease;
                                }
                                else if (UI3DColChecker.CheckHitUI(nowHitUi, nowHitVRKey))
                                {
                                    if (nowHitUi)
                                    {
                                        nowHitUi.ButtonAction_pointerdown();
                                    }

                                    if (nowHitUi)
                                    {
                                        // A hit UI element takes precedence over a VR key when
                                        // both are set.
                                        selectUI = nowHitUi.gameObject;
                                    }
                                    else if (nowHitVRKey)
                                    {
                                        selectUI = nowHitVRKey.gameObject;
                                    }
                                    state = State.Down;
                                }
                                else if (null != SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick && moveCtl.EnableBridgeGimmick)
                                {
                                    switch (PickupObjectCheck())
                                    {
                                        case eGimmickPickupCheck.None:
                                            {
                                                if (IW_BridgeGimmick.HitObject != null && IW_BridgeGimmick.HitObject.GetComponent<IW_PickupableChat>() != null)
                                                {
                                                    // 自分側のみ位置調整ギミックに反応するようにする
                                                    if (ReversHandSelectObject(IW_BridgeGimmick.HitObject))
                                                    {
                                                        SetPickupPlateSize();
                                                        state = State.PickupPanel;
                                                    }
                                                }
                                            }
                                            break;
                                        case eGimmickPickupCheck.Select:
                                            break;
                                        case eGimmickPickupCheck.Remove:
                                            break;
                                    }
                                }
                            }

                            // When movement control is disabled, the stick instead drives the
                            // directional callbacks used for UI navigation.
                            if (moveCtl.EnableControl)
                            {
                                if (handType == HandType.L)
                                {
                                    HandActionLeft();
                                }
                                else
                                {
                                    HandActionRight();
                                }
                            }
                            else
                            {
                                EnableControlPadStick();
                            }

                            // Menuボタンが押された時
                            if (xrInput.GetDeviceMenuDown(GetDeviceRoleByHandType(handType)))
                            {
                                MenuAction();
                            }
                            break;
                        case eUIPickupCheck.HaveUI:
                            // While UI is held, the pointer line and hit marker are hidden, and a
                            // new trigger press releases the held UI.
                            SetLineActive(false);
                            SetUiPointObjectActive(false);

                            // ピックアップ中の時
                            if (xrInput.GetTriggerDown(GetDeviceRoleByHandType(handType)))
                            {
                                PickUpUIManagerVR.Instance.RemoveUI(nowHitUi, nowHitVRKey, handType);
                                state = State.WaitRelease;
                            }

                            if (moveCtl.EnableControl)
                            {
                                if (handType == HandType.L)
                                {
                                    HandActionLeft();
                                }
                                else
                                {
                                    HandActionRight();
                                }
                            }
                            else
                            {
                                EnableControlPadStick();
                            }

                            // Menuボタンが押された時
                            if (xrInput.GetDeviceMenuDown(GetDeviceRoleByHandType(handType)))
                            {
                                MenuAction();
                            }
                            break;
                        case eUIPickupCheck.HaveCameraUI:
                            SetLineActive(false);
                            SetUiPointObjectActive(false);

                            // ピックアップ中の時
                            if (xrInput.GetTriggerDown(GetDeviceRoleByHandType(handType)))
                            {
                                PickUpUIManagerVR.Instance.RemoveUI(nowHitUi, nowHitVRKey, handType);
                                state = State.WaitRelease;
                            }

                            if (moveCtl.EnableControl)
                            {
                                if (handType == HandType.L)
                                {
                                    HandActionLeft();
                                }
                                else
                                {
                                    HandActionRight();
                                }
                            }
                            else
                            {
                                EnableControlPadStick();
                            }

                            // Menuボタンが押された時
                            if (xrInput.GetDeviceMenuDown(GetDeviceRoleByHandType(handType)))
                            {
                                MenuAction();
                            }
                            break;
                    }
                    break;
                case State.Down:
                    UiSelect();

                    // Triggerを離した時
                    if (xrInput.GetTriggerUp(GetDeviceRoleByHandType(handType)))
                    {
                        // State Up is overwritten by Scroll below if the controller also moved
                        // past the drag threshold in the same frame.
                        state = State.Up;
                    }

                    // スクロールしていたらScrollに遷移
                    if (IsScroll() || IsScrollSlider() || IsScrollWebView())
                    {
                        state = State.Scroll;
                    }
                    break;
                case State.Up:
                    // 同オブジェクトが対象ならアップ処理実行
                    if (nowHitUi)
                    {
                        // The click only completes when the release happens on the same object
                        // that received the press; otherwise the press is dropped.
                        if (selectUI == nowHitUi.gameObject)
                        {
                            UI3DColChecker.ActionUp(ref nowHitUi, ref nowHitVRKey);
                        }
                    }
                    else if (nowHitVRKey)
                    {
                        if (selectUI == nowHitVRKey.gameObject)
                        {
                            UI3DColChecker.ActionUp(ref nowHitUi, ref nowHitVRKey);
                        }
                    }
                    // Cleared on every exit from Up, so a stale object can never match the next
                    // press.
                    selectUI = null;
                    state = State.Non;
                    break;
                case State.WaitRelease:
                    SetLineActive(false);
                    SetUiPointObjectActive(false);

                    // Waits for the trigger to be released before returning to Non, so a held
                    // trigger cannot retrigger pickup or click on the next frame.
                    if (xrInput.GetTriggerUp(GetDeviceRoleByHandType(handType)))
                    {
                        state = State.Non;
                    }
                    break;
                case State.Teleport:
                    // Marks movement input as active for the whole teleport aim.
                    moveCtl.OnMoveInput = true;
                    SetLineActive(false);
                    SetUiPointObjectActive(false);

                    if (MoveManager.Instance.IsStanding)
                    {
                        MoveManager.Instance.IsTeleport = true;
                        // Updates the navigation target each frame while aiming, but only in
                        // standing mode.
                        moveCtl.MoveNav();
                    }


                    // TeleportRelease is virtual; here it ends on trigger release. The steps below
                    // finish the move and restore the camera layer changed when the teleport
                    // started.
                    if (TeleportRelease())
                    {
                        MoveManager.Instance.IsTeleport = false;
                        MoveManager.Instance.SetParentObjectVRMoveController();
                        ChangeCameraDispLayer(false);
                        moveCtl.MoveTarget(false);
                        state = State.Non;
                        moveCtl.OnMoveInput = false;
                    }
                    break;
                case State.Scroll:
                    // Triggerを離した時
                    if (xrInput.GetTriggerUp(GetDeviceRoleByHandType(handType)))
                    {
                        // The slider and web view are cleared here. scrollObj is left as it is.
                        scrollSlider = null;
                        scrollWebView = null;
                        StateNon();
                    }
                    else
                    {
                        // While the trigger is held, each frame applies only the movement since
                        // the last frame, because Scroll updates PrevAccelerator.
                        Scroll();
                    }

                    break;

                case State.PickupPanel:
                    UiSelect();
                    // ブリッジギミックがなければ何もしない
                    if (null != SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick)
                    {
                        // 持っていなければ掴む機能に遷移
                        PickupObjectCheck();
                    }
                    // Called whichever hand this is, so jump, teleport start and snap turns stay
                    // available while the panel is held.
                    this.HandActionRight();
                    // 発言選択パネル操作
                    if (!IsHandChatPanelSelect())
                    {
                        state = State.Non;
                    }
                    else
                    {
                        // Keeps the panel stretched between both hands every frame the selection
                        // continues.
                        SetPickupPlateSize();
                    }

                    break;
                case State.CameraZoomIn:
                    {
                        SetLineActive(false);
                        SetUiPointObjectActive(false);

                        // Padの移動を離した時
                        if (xrInput.GetPadStickUp(GetDeviceRoleByHandType(handType)))
                        {
                            // Releasing the stick returns to Non, but the zoom below still runs
                            // once more in this frame.
                            state = State.Non;
                        }
                        switch (Core.Utility.AppConfig.projectId)
                        {
                            case Core.Utility.AppConfig.ProjectId.Delta:
                                break;
                            case Core.Utility.AppConfig.ProjectId.Life:
                                break;
                            case Core.Utility.AppConfig.ProjectId.Chemistry:
                                break;
                            case Core.Utility.AppConfig.ProjectId.Pike:
                                // Only the Pike project zooms; for the other projects this state
                                // only hides the pointer until the stick is released.
                                SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.ZoomIn();
                                break;
                        }

                    }
                    break;
                case State.CameraZoomOut:
                    {
                        SetLineActive(false);
                        SetUiPointObjectActive(false);

                        // Padの移動を離した時
                        if (xrInput.GetPadStickUp(GetDeviceRoleByHandType(handType)))
                        {
                            state = State.Non;
                        }
                        switch (Core.Utility.AppConfig.projectId)
                        {
                            case Core.Utility.AppConfig.ProjectId.Delta:
                                break;
                            case Core.Utility.AppConfig.ProjectId.Pike:
                                SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.ZoomOut();
                                break;
                            case Core.Utility.AppConfig.ProjectId.Life:
                                break;
                            case Core.Utility.AppConfig.ProjectId.Chemistry:
                                break;
                        }
                    }
                    break;
            }

            // ギミックア振動リセット
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick != null)
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.PostGimmickHit(GetHandType(), false, Vector3.zero, false, false);
            }
        }

        /// <summary>
        /// Left hand: the stick drives quick moves, and the primary button jumps, both only while
        /// the cooldown is not running.
        /// </summary>
        protected virtual void HandActionLeft()
        {
            // 移動が可能な時のみ
            if (quickMoveFlag)
            {
                var vec = xrInput.GetPadStickValue(GetDeviceRoleByHandType(handType));
                QuickMoveByPos(vec);

                // Primaryボタンが押された時
                if (xrInput.GetPrimaryDown(GetDeviceRoleByHandType(handType)))
                {
                    moveCtl.Jump();
                }
            }
        }

        protected virtual void HandActionRight()
        {
            // Stick value is read once and used both for camera zoom on the y axis and for snap
            // turn on the x axis.
            var vec = xrInput.GetPadStickValue(GetDeviceRoleByHandType(handType));
            // Primaryボタンが押された時
            if (xrInput.GetPrimaryDown(GetDeviceRoleByHandType(handType)))
            {
                moveCtl.Jump();
            }

            // ピックアップ中がカメラUIならズーム
            if (PickUpUIManagerVR.Instance.isCameraUIPickedUp(HandType.L) ||
                PickUpUIManagerVR.Instance.isCameraUIPickedUp(HandType.R))
            {
                if (vec.y > 0.7f)
                {
                    switch (Core.Utility.AppConfig.projectId)
                    {

                        case Core.Utility.AppConfig.ProjectId.Delta:
                            break;
                        case Core.Utility.AppConfig.ProjectId.Pike:
                            state = State.CameraZoomIn;
                            break;
                        case Core.Utility.AppConfig.ProjectId.Life:
                            break;
                        case Core.Utility.AppConfig.ProjectId.Chemistry:
                            break;
                    }

                }
                if (vec.y < -0.7f)
                {
                    switch (Core.Utility.AppConfig.projectId)
                    {

                        case Core.Utility.AppConfig.ProjectId.Delta:
                            break;
                        case Core.Utility.AppConfig.ProjectId.Pike:
                            state = State.CameraZoomOut;
                            break;
                        case Core.Utility.AppConfig.ProjectId.Life:
                            break;
                        case Core.Utility.AppConfig.ProjectId.Chemistry:
                            break;
                    }
                }

            }
            else
            {
                // Triggerを引いた時
                if (xrInput.GetTriggerDown(GetDeviceRoleByHandType(handType)))
                {
                    // The teleport aim starts from this hand's transform.
                    moveCtl.SetMoveNavTransform(this.transform);
                    ChangeCameraDispLayer(true);
                    state = State.Teleport;
                }
            }


            // 移動が可能な時のみ
            if (quickMoveFlag)
            {
                // Snap turns 30 degrees; for example, x = 0.8 turns right, x = -0.8 turns left,
                // and x = 0.5 does nothing.
                if (vec.x > 0.7f)
                {
                    moveCtl.TurnHeadCenter(30);
                    StartCoroutine(QuickMoveDelay());
                }
                if (vec.x < -0.7f)
                {
                    moveCtl.TurnHeadCenter(-30);
                    StartCoroutine(QuickMoveDelay());
                }
            }
        }

        /// <summary>
        /// Overridable condition for ending teleport; the default is releasing this hand's trigger.
        /// </summary>
        protected virtual bool TeleportRelease()
        {
            return xrInput.GetTriggerUp(GetDeviceRoleByHandType(handType));
        }

        /// <summary>
        /// Splits the stick plane into four wedges along the diagonals. For example, (0.1, 0.9)
        /// moves forward and (0.5, 0.1) moves right. The conditions use strict comparisons, so (0,
        /// 0) and points on the diagonals such as (0.5, 0.5) do nothing. No dead zone is applied,
        /// so any other non-zero value fires a move.
        /// </summary>
        protected void QuickMoveByPos(Vector2 keypos)
        {
            // 上下
            if (keypos.y > keypos.x && keypos.y > -keypos.x)
            {
                moveCtl.QuickMove(MoveControllerVr.QuickMoveType.Forward);
                StartCoroutine(QuickMoveDelay());
            }
            if (keypos.y < keypos.x && keypos.y < -keypos.x)
            {
                moveCtl.QuickMove(MoveControllerVr.QuickMoveType.Backward);
                StartCoroutine(QuickMoveDelay());
            }

            // 左右
            if (keypos.y > keypos.x && keypos.y < -keypos.x)
            {
                moveCtl.QuickMove(MoveControllerVr.QuickMoveType.Left);
                StartCoroutine(QuickMoveDelay());
            }
            if (keypos.y < keypos.x && keypos.y > -keypos.x)
            {
                moveCtl.QuickMove(MoveControllerVr.QuickMoveType.Right);
                StartCoroutine(QuickMoveDelay());
            }
        }

        void MenuAction()
        {
            // All three actions run only in the Normerel_Main scene, and each one is skipped when
            // its instance is absent.
            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
            {
                //メニューの表示非表示再生対策
                if (MenuSingleton<Delta.Ui.Common.CommonMenu>.Instance)
                    MenuSingleton<Delta.Ui.Common.CommonMenu>.Instance.MenuButton();
            }

            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
            {
                //ポップアップの表示非表示再生対策
                if (PopupManager.Instance)
                    PopupManager.Instance.MenuButton();
            }

            if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main)
            {
                //Webviewの表示非表示再生対策
                if (SingletonMonoBehaviour<WebviewControl>.Instance.IndicateAreaObj)
                    SingletonMonoBehaviour<WebviewControl>.Instance.SetWebviewFront();
            }
        }

        /// <summary>
        /// Both callers start this only while quickMoveFlag is true, so the first flip blocks
        /// further moves and the second flip re-enables them after quickMoveDelay seconds.
        /// </summary>
        protected IEnumerator QuickMoveDelay()
        {
            quickMoveFlag = !quickMoveFlag;
            yield return new WaitForSeconds(quickMoveDelay);
            quickMoveFlag = !quickMoveFlag;
        }

        /// <summary>
        /// Requires BridgeGimmick to be non-null, which both callers check. Releasing takes
        /// priority: while something is held, the gimmick under the ray is not executed.
        /// </summary>
        private eGimmickPickupCheck PickupObjectCheck()
        {
            // 持っているなら離す
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.isPickedUp(GetHandType()))
            {
                // Releases the object stored for this hand, indexed by the hand enum value.
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.Remove(SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pickupObject_[(int)GetHandType()]);
                return eGimmickPickupCheck.Remove;
            }

            // 持っていないなら掴む機能に遷移
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.IsHittingGimmick(GetHandType()))
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.UpdateGimmickExecute(GetHandType());
                return eGimmickPickupCheck.Select;
            }

            return eGimmickPickupCheck.None;
        }

        /// <summary>
        /// Stretches the board between the two hands: the position is the midpoint and the scale is
        /// the raw difference. For example, L at (0,1,0) and R at (0.4,1.2,0) give pos (0.2,1.1,0)
        /// and scale (0.4,0.2,0). The method returns false without changes when the state is Non,
        /// the board is missing, or either hand is unregistered.
        /// </summary>
        private bool SetPickupPlateSize()
        {
            if (state == State.Non)
            {
                return false;
            }

            var board = IW_BridgeGimmick.instance.GetPickUpObject(handReversType_);
            if (board == null)
            {
                return false;
            }

            var l = setControllHand[(int)HandType.L];
            var r = setControllHand[(int)HandType.R];
            if (l == null || r == null)
            {
                return false;
            }

            Vector3 size = r.transform.position - l.transform.position;
            Vector3 pos = l.transform.position + (size * 0.5f);

            board.transform.position = pos;
            board.transform.localScale = size;

            return true;

        }

        /// <summary>
        /// UIにピックアップされているかのチェック
        /// </summary>
        /// <returns></returns>
        private eUIPickupCheck PickupUICheck()
        {
            if (PickUpUIManagerVR.Instance.isCameraUIPickedUp(GetHandType()))
            {
                return eUIPickupCheck.HaveUI;
            }

            if (PickUpUIManagerVR.Instance.isUIPickedUp(GetHandType()))
            {
                return eUIPickupCheck.HaveUI;
            }
            return eUIPickupCheck.None;
        }

        //--------------------------------------------------------------
        //	@brief		パッドのスティック入力方向に応じたコールバックを呼ぶ
        //	@return		void
        //--------------------------------------------------------------
        public void EnableControlPadStick()
        {
            var vec = xrInput.GetPadStickValue(GetDeviceRoleByHandType(handType));
            {
                // Each direction needs the main axis beyond 0.7 and the other axis within ±0.3.
                // For example, (0.1, 0.9) fires Up, while (0.8, 0.8) fires nothing. The method
                // runs every frame, so a held stick invokes the callback on every frame.
                if (vec.y > 0.7f && vec.x < 0.3f && vec.x > -0.3f)
                {
                    UpCallback?.Invoke();
                }
            }

            {
                if (vec.y < -0.7f && vec.x < 0.3f && vec.x > -0.3f)
                {
                    DownCallback?.Invoke();
                }
            }

            {
                if (vec.x < -0.7f && vec.y < 0.3f && vec.y > -0.3f)
                {
                    LeftCallback?.Invoke();
                }

            }

            {
                if (vec.x > 0.7f && vec.y < 0.3f && vec.y > -0.3f)
                {
                    RightCallback?.Invoke();
                }
            }
        }

        protected bool IsScrollSlider()
        {
            if (null == rayTarget)
            {
                rayTarget = transform;
            }
            // すこし移動してたらスクロール
            const float moveDistance = 5.0f;
            // A drag starts once the local displacement since the press exceeds 0.005 units, since
            // the value is scaled by 1000 and compared with 5. It applies only when the hit UI has
            // a UiColliderSlider.
            if ((rayTarget.localPosition - PrevDownPos).magnitude * 1000.0f > moveDistance && nowHitUi)
            {
                var slider = nowHitUi.transform.GetComponent<UiColliderSlider>();
                if (!slider)
                {
                    return false;
                }

                scrollSlider = slider;
                SetLineActive(true);
                SetUiPointObjectActive(true);

                return true;
            }

            return false;
        }

        protected bool IsScrollWebView()
        {
            if (null == rayTarget)
            {
                rayTarget = transform;
            }
            // すこし移動してたらスクロール
            const float moveDistance = 20.0f;
            // Uses a larger threshold than sliders: the displacement must exceed 0.02 units before
            // a web view drag starts.
            if ((rayTarget.localPosition - PrevDownPos).magnitude * 1000.0f > moveDistance && nowHitUi)
            {
                var webview = nowHitUi.transform.GetComponent<UiColliderWebviewVR>();
                if (!webview)
                {
                    return false;
                }

                scrollWebView = webview;
                SetLineActive(true);
                SetUiPointObjectActive(true);

                return true;
            }

            return false;
        }

        protected override void Scroll()
        {
            if (null == rayTarget)
            {
                rayTarget = transform;
            }
            Ray ray = new Ray(rayTarget.position, rayTarget.forward);
            RaycastHit hit;
            int layerMask = LayerMask.GetMask(new string[] { "UI" });

            SetLinePos(0, transform.position);

            // Per-frame local movement with depth removed, so pushing or pulling the controller
            // never scrolls.
            Vector3 setPos = rayTarget.localPosition - PrevAccelerator;

            setPos.z = 0;

            // A slider takes over the drag from scrollObj. ScrollVerticalHorizontal scales each
            // axis, so a zero component locks that direction.
            if (scrollObj && !scrollSlider)
            {
                setPos.x *= ScrollVerticalHorizontal.x;
                setPos.y *= ScrollVerticalHorizontal.y;
                scrollObj.localPosition += setPos * scrollMagnification;
            }

            if (scrollSlider)
            {
                scrollSlider.Scroll(setPos * scrollMagnification);
            }

            if (scrollWebView)
            {
                scrollWebView.Scroll(setPos * scrollMagnification);
            }
            // Stores this frame's position so the next frame applies only the new movement.
            PrevAccelerator = rayTarget.localPosition;

            // The pointer line ends at the UI hit within 30 units, or at the 30-unit point
            // straight ahead with the marker hidden when nothing is hit.
            if (Physics.Raycast(ray, out hit, 30.0f, layerMask))
            {
                SetLinePos(1, hit.point);

                // rayが当たっている位置にオブジェクト
                SetUiPointObjectPos(hit);
                SetUiPointObjectActive(true);
            }
            else
            {
                var point = rayTarget.position + (rayTarget.forward * 30.0f);

                SetLinePos(1, point);
                SetUiPointObjectActive(false);
                return;
            }
        }

    }
}
