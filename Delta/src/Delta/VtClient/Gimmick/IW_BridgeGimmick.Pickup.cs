/*
 * Manages the local player's pickups and the bank-index lookups behind saving the maximized PDF.
 * Grabbing runs AttachPlayer, which falls back from a VR controller, to an avatar hand transform,
 * to a humanoid hand bone, to a point in front of the camera, and ends in SetPickup. SetPickup
 * records the gimmick in pickupObject_, indexed by hand, and then fires the grab or release
 * triggers. Remove clears that slot, optionally throws the object, and releases the network
 * holder. CheckPickup is a separate pass that reconciles every listed pickup with its synchronize
 * components. It attaches, hides or frees each pickup depending on who holds it and whether that
 * avatar is visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using Delta.Device;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Avatar;
using IwSdk.Component.Gimmick.Gadget;
using Frontier.VtClient.Gimmick;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        public void SaveCurrentFullScreenPDF(string fileName, string filePath)
        {
            if (pdfFull_current.display != null)
            {
                // The PDF shown on the maximized display is turned into its bank index, because
                // saving works by index and not by the PDF object.
                int pdfIndex = pdfFull_current.display.GetBankIndex(pdfFull_current.display.CurrentPDF());
                SavePDFDocument(pdfIndex, fileName, filePath);
            }
            else
            {
                // Nothing is saved when no PDF is maximized; the call only logs an error.
                Debug.LogError("PDFが現在最大化されていません");
            }
        }

        public bool IsSaveCurrentFullScreenPDFFOK()
        {
            if (pdfFull_current.display != null)
            {
                // This uses the same display-to-bank-index lookup as SaveCurrentFullScreenPDF, so
                // both methods check the same PDF.
                int pdfIndex = pdfFull_current.display.GetBankIndex(pdfFull_current.display.CurrentPDF());
                return IsPDFSaveOK(pdfIndex);
            }
            else
            {
                Debug.LogError("PDFが現在最大化されていません");
                // Returns false when no PDF is maximized, as well as logging the error.
                return false;
            }
        }

        //=================================================================================================
        /// <summary>
        /// Pickup一覧を外部に伝えるためのprivateに代わるもの
        /// </summary>
        public List<IW_Pickup> PiclipList
        {
            // Returns the live list itself, so callers that change it also change what CheckPickup
            // and RecheckPickupOnLoadModel iterate.
            get { return pickupList_; }
        }

        /// <summary>
        /// Called after an avatar model loads so that a pickup already held by that entity is bound
        /// again. The method stops at the first active pickup whose holder matches entityId; any
        /// later pickups are not examined.
        /// </summary>
        public void RecheckPickupOnLoadModel(ulong entityId, GameObject avatar)
        {
            foreach (var pickup in pickupList_)
            {
                // IW_Pickupを取得 
                if (pickup == null)
                    continue;

                // 有効なPickup
                if (pickup.isActiveAndEnabled)
                {
                    // If a pickup has several non-holder synchronize components, the last one
                    // returned by GetComponents wins, because each match overwrites sync.
                    IW_GimmickSynchronize sync = null;
                    //すべて取得
                    var components = pickup.gameObject.GetComponents<IW_GimmickSynchronize>();
                    foreach (var component in components)
                    {
                        //対象外の場合はSkip
                        if (component.GetType() == typeof(IW_HolderSynchronize))
                        {
                            // IW_HolderSynchronize derives from the synchronize type but carries
                            // the holder-side flag, so it is excluded from the HolderID check. The
                            // exact type comparison means subclasses of it are still counted.
                            continue;
                        }
                        else
                        {   // IW_GimmickSynchronizeを取得
                            //対象の場合は変数に保存
                            sync = component;
                        }
                    }
                    // An entityId of 0 means no holder, so it never matches a pickup lying free
                    // even though a free pickup's HolderID is also 0.
                    if (entityId != 0 && sync != null && sync.HolderID == entityId)
                    {
                        //自分のアバター
                        if (entityId == IWClient.Instance.PlayerEntityID)
                        {
                            // For the local player the left hand is always used here, whatever
                            // hand originally grabbed the pickup.
                            IW_AvatarCustom avatarCustom = avatar.GetComponentInChildren<IW_AvatarCustom>();
                            // Passing the avatar object lets GetPickupTransform fall back to the
                            // Animator's LeftHand bone, but only when the avatar has no
                            // IW_AvatarCustom.
                            Transform pickupTransform = GetPickupTransform(HandControllerBase.HandType.L, SingletonMonoBehaviour<DeviceTypeManager>.Instance, avatarCustom, avatar);

                            pickup.GrabObject = pickupTransform;
                            return;
                        }
                        else
                        {//他Playerのアバター
                            // For another player's avatar the state is only reset to the enum
                            // default. The next CheckPickup pass then sees a state change and
                            // re-runs its attach or hide branch.
                            pickup.currentState = default(IW_Pickup.PickState);
                            return;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs per pass over all pickups and rebuilds dumpPickString from scratch as a debug dump,
        /// one line per synchronize component. Only pickups with both a holder component and a
        /// normal synchronize component are adjusted.
        /// </summary>
        public void CheckPickup()
        {
            dumpPickString = "";
            foreach (var pickup in pickupList_)
            {
                // IW_Pickupを取得 
                if (pickup == null)
                    continue;

                // 有効なPickup
                if (pickup.isActiveAndEnabled)
                {

                    IW_GimmickSynchronize sync = null;
                    IW_HolderSynchronize hold = null;
                    //すべて取得
                    var components = pickup.gameObject.GetComponents<IW_GimmickSynchronize>();
                    foreach (var component in components)
                    {
                        if (component.GetType() == typeof(IW_HolderSynchronize))
                        {
                            // Each dump line records the component kind, its HolderID and the
                            // pickup's current state.
                            dumpPickString = dumpPickString + "hol=" + component.HolderID + " " + pickup.currentState.ToString() + "\n";

                            var s = (IW_HolderSynchronize)component;
                            hold = s;
                        }
                        else
                        {
                            dumpPickString = dumpPickString + "syn=" + component.HolderID + " " + pickup.currentState.ToString() + "\n";
                            // IW_GimmickSynchronizeを取得
                            //対象の場合は変数に保存
                            sync = component;
                        }
                    }
                    // Pickups that lack either component are only dumped and are left untouched.
                    if (sync != null && hold != null)
                    {
                        // This branch covers a pickup held by the local player.
                        if (sync.HolderID == IWClient.Instance.PlayerEntityID)
                        {
                            //カメラ表示方法の最終確認
                            if (AppConfig.Instance.camViewType == 0 /* FPS */)
                            {
                                // In first-person view the pickup is placed directly relative to
                                // the head instead of following a grab transform.
                                var mm = SingletonMonoBehaviour<MoveManager>.Instance;
                                if (mm.HeadObj != null && SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_ != null)
                                {
                                    // Both offsets are rotated by the head so the item turns with
                                    // the view. For example, with offsetPositionFps (0,0,0.5) and
                                    // the head facing +Z at (0,1.6,0), p becomes (0,1.6,0.5).
                                    var q = mm.HeadObj.rotation * pickup.offsetRotationFps;
                                    var p = mm.HeadObj.position + mm.HeadObj.rotation * pickup.offsetPositionFps;
                                    // Nothing is placed if the head object or the camera is
                                    // missing, so the pickup keeps its previous placement.
                                    pickup.SetDirect(true, p, q);
                                }
                            }
                            else
                            {
                                // In any other camera view the direct placement is turned off, so
                                // the pickup follows its GrabObject again.
                                pickup.SetDirect(false, Vector3.zero, Quaternion.identity);
                            }

                            pickup.MeshRendererDisplay(true);
                        }
                        else if (!pickup.IsSyncTransform)
                        {
                            // For pickups whose transform is not network-synced, the direct
                            // placement is cleared before deciding how to show another player's
                            // grab.
                            pickup.SetDirect(false, Vector3.zero, Quaternion.identity);
                            if (sync.HolderID != 0)
                            {
                                GameObject avatarObj = null;
                                //他人がつかんでるなら他人のアバターをさがす
                                var p = SingletonMonoBehaviour<OtherAvatarManager>.Instance.GetAvatarObjectByEntityId(sync.HolderID);
                                if (p != null)
                                {
                                    avatarObj = p.munObjavatarObj;
                                    if (avatarObj != null)
                                    {
                                        // The dump is prefixed with a visible or not-visible
                                        // marker for this holder.
                                        dumpPickString = "みえる\n" + dumpPickString;
                                    }
                                    else
                                    {
                                        dumpPickString = "みえてない\n" + dumpPickString;
                                    }
                                }
                                if (avatarObj != null)
                                {
                                    // The value one past LETGO marks "held by a visible other
                                    // player". The left-hand attach, the mesh display and
                                    // UpdatePickup therefore run only on entering that state, not
                                    // on every pass.
                                    if (pickup.currentState != IW_Pickup.PickState.LETGO +1 )
                                    {
                                        //他Playerの見える状態で持っている
                                        var avatarCustom = avatarObj.GetComponentInChildren<IW_AvatarCustom>();
                                        var leftHandTransform = GetPickupTransform(HandControllerBase.HandType.L, SingletonMonoBehaviour<DeviceTypeManager>.Instance, avatarCustom, avatarObj);
                                        if (leftHandTransform == null)
                                        {
                                            // A missing hand is only logged; GrabObject is still
                                            // set to null.
                                            Debug.LogError("Pickup:Lefthand Not Found");
                                        }

                                        pickup.GrabObject = leftHandTransform;
                                        pickup.MeshRendererDisplay(true);
                                        p.UpdatePickup(true);
                                    }

                                    pickup.currentState = IW_Pickup.PickState.LETGO + 1;
                                }
                                else
                                {
                                    //*A 変化したときだけ呼ばないように
                                    if (pickup.currentState != IW_Pickup.PickState.LETGO)
                                    {
                                        // Hiding and detaching happen only when the state first
                                        // changes to LETGO.
                                        pickup.MeshRendererDisplay(false);
                                        pickup.GrabObject = null;
                                    }
                                    //他Playerの見えない状態で持っている
                                    pickup.currentState = IW_Pickup.PickState.LETGO;
                                }

                                //自分で取りに行く
                                hold.SyncFlag = false;
                            }
                            else
                            {
                                //*A 見えるときも変化したときしか呼ばない
                                if (pickup.currentState != IW_Pickup.PickState.FreeHang)
                                {
                                    // GrabObject is cleared only on entering FreeHang, so a free
                                    // pickup is not detached again on every pass.
                                    pickup.GrabObject = null;
                                }
                                //誰もつかんでない
                                pickup.currentState = IW_Pickup.PickState.FreeHang;
                                // With nobody holding the pickup, the holder sync is turned back
                                // on and the mesh is shown.
                                hold.SyncFlag = true;

                                pickup.MeshRendererDisplay(true);

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IW_GimmickBase型に対するPickup処理
        /// (掴んで移動＆ポインター押下対象)
        /// </summary>
        /// <param name="gimmick"></param>
        /// <param name="pickupAction"></param>
        private void AttachPlayer(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction)
        {
            // Without an avatar position object there is no avatar to attach to, so the camera
            // attach point is used.
            var avatarPos = SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosObject;
            if (avatarPos == null)
            {
                AttachCamera(gimmick, pickupAction);
                return;
            }

            var device = SingletonMonoBehaviour<DeviceTypeManager>.Instance.device;
            var avatarCustom = avatarPos.GetComponentInChildren<IW_AvatarCustom>();
            // Device values ordered before Keyboard take the VR path; every other device attaches
            // to the avatar.
            if (device < DeviceTypeManager.Device.Keyboard)
            {
                AttachVR(avatarCustom, gimmick, pickupAction, avatarPos);
            }
            else
            {
                if (avatarCustom != null)
                {
                    // When the avatar has an IW_AvatarCustom, AttachToHand is tried first;
                    // AttachToHand itself falls back to AttachNonSdk when no hand transform is
                    // found.
                    AttachToHand(avatarCustom, gimmick, pickupAction, avatarPos);
                    return;
                }

                AttachNonSdk(gimmick, pickupAction, avatarPos);
            }
        }
        //アバター持っている場所にPickup要求
        private void AttachToHand(IW_AvatarCustom avatarCustom, IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction, GameObject avatarPos)
        {
            Transform transform = null;

            // HandType is the hand currently performing the pickup. Any value other than L or R
            // skips the hand transforms and goes to the bone/camera fallback.
            switch (HandType)
            {
                case HandControllerBase.HandType.L:
                    // No avatar object is passed, so GetPickupTransform cannot fall back to
                    // Animator bones here. A null avatarCustom (possible when called from
                    // AttachVR) yields null, which leads to AttachNonSdk.
                    transform = GetPickupTransform(HandControllerBase.HandType.L, SingletonMonoBehaviour<DeviceTypeManager>.Instance, avatarCustom);
                    if (transform != null)
                    {
                        SetPickup(gimmick, transform, pickupAction);
                    }
                    else
                    {
                        AttachNonSdk(gimmick, pickupAction, avatarPos);
                    }
                    break;

                case HandControllerBase.HandType.R:
                    transform = GetPickupTransform(HandControllerBase.HandType.R, SingletonMonoBehaviour<DeviceTypeManager>.Instance, avatarCustom);
                    if (transform != null)
                    {
                        SetPickup(gimmick, transform, pickupAction);
                    }
                    else
                    {
                        AttachNonSdk(gimmick, pickupAction, avatarPos);
                    }
                    break;

                default:
                    AttachNonSdk(gimmick, pickupAction, avatarPos);
                    break;
            }
        }

        /// <summary>
        /// This is the fallback for avatars without an IW_AvatarCustom hand transform. It uses the
        /// first humanoid Animator found under the avatar, or the camera point if there is none.
        /// </summary>
        private void AttachNonSdk(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction, GameObject avatarPos)
        {
            if (avatarPos == null)
            {
                AttachCamera(gimmick, pickupAction);
                return;
            }

            Animator[] componentsInChildren = avatarPos.GetComponentsInChildren<Animator>();
            if (componentsInChildren == null)
            {
                AttachCamera(gimmick, pickupAction);
                return;
            }

            foreach (Animator animator in componentsInChildren)
            {
                if (animator.isHuman)
                {
                    // Only the first humanoid Animator is used, and the loop returns even if that
                    // Animator lacks the requested hand bone.
                    AttachHumanoid(gimmick, pickupAction, animator);
                    return;
                }
            }

            AttachCamera(gimmick, pickupAction);
        }

        private void AttachCamera(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction)
        {
            // The attach point is a child of the target camera, so the picked-up item moves with
            // the view.
            GameObject gameObject = SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera.gameObject;
            // The child is found by name, so after the first call it is reused instead of being
            // created again.
            Transform tf = gameObject.transform.Find("Attach Pos");
            GameObject attachPos;
            if (tf != null)
            {
                attachPos = tf.gameObject;
            }
            else
            {
                attachPos = new GameObject();
                attachPos.name = "Attach Pos";
                attachPos.transform.SetParent(gameObject.transform);
                // A new attach point sits 2 units along the camera's local forward axis with no
                // extra rotation.
                attachPos.transform.localPosition = new Vector3(0, 0, 2f);
                attachPos.transform.localRotation = Quaternion.identity;
            }

            SetPickup(gimmick, attachPos.transform, pickupAction);
        }
        //---------------------------------------------------------------------------------
        //ヒューマノイドの手のボーンへpickup
        private void AttachHumanoid(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction, Animator animator)
        {
            // RightHand is only the initial value. Every path through the switch either sets the
            // bone or returns.
            var bone = HumanBodyBones.RightHand;
            switch (HandType)
            {
                case HandControllerBase.HandType.L:
                    bone = HumanBodyBones.LeftHand;
                    break;
                case HandControllerBase.HandType.R:
                    bone = HumanBodyBones.RightHand;
                    break;
                default:
                    // For a hand type other than L or R, nothing is attached and SetPickup is not
                    // called.
                    return;
            }
            Transform transform = animator.GetBoneTransform(bone);
            if (transform == null)
            {
                //RightHand、LeftHandが見つからなければ処理を終わる
                return;
            }
            SetPickup(gimmick, transform, pickupAction);
        }

        //---------------------------------------------------------------------------------
        //Vライクの手持ち用パスを検索して持たせる
        private void AttachVR(IW_AvatarCustom avatarCustom, IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickupAction, GameObject avatarPos)
        {
            // If the DeviceTypeManager instance is missing, the controller step is skipped and the
            // avatar-hand path is used directly.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance != null)
            {
                //vr側で持たせる場合
                HandControllerBase handControllerBase = SingletonMonoBehaviour<DeviceTypeManager>.Instance.GetHand(HandType);
                // GetPickupTransform is called here only to test whether the avatar has a hand
                // transform; its result is not used for attaching in this branch.
                if (handControllerBase != null && GetPickupTransform(HandType, SingletonMonoBehaviour<DeviceTypeManager>.Instance, avatarCustom) == null)
                {
                    // The controller's own transform becomes the grab target.
                    SetPickup(gimmick, handControllerBase.transform, pickupAction);
                    return;
                }
            }
            // The controller is used only when the avatar has no hand transform for HandType, so
            // an avatar hand found by AttachToHand wins over the controller.
            AttachToHand(avatarCustom, gimmick, pickupAction, avatarPos);
        }

        /// <summary>
        /// Returns a hand transform for L or R, or null. When avatarCustom is present its hand
        /// fields decide the result, and Animator bones are never consulted. The Animator bone
        /// lookup is used only when avatarCustom is null and avatarObj is given.
        /// </summary>
        private Transform GetPickupTransform(HandControllerBase.HandType handType, DeviceTypeManager deviceTypeManager, IW_AvatarCustom avatarCustom, GameObject avatarObj = null)
        {
            if (avatarCustom != null)
            {
                switch (handType)
                {
                    case HandControllerBase.HandType.L:
                        if (null != avatarCustom.LHandTransform)
                            return avatarCustom.LHandTransform;
                        break;
                    case HandControllerBase.HandType.R:
                        if (null != avatarCustom.RHandTransform)
                            return avatarCustom.RHandTransform;
                        break;
                    default:
                        break;
                }
                // A missing hand field, or a hand type other than L or R, returns null here
                // instead of falling through to the bone search.
                return null;
            }

            //ボーンから直接さがす場合もある
            if( avatarObj != null )
            {
                // The bone lookup uses the first Animator in the hierarchy. GetBoneTransform can
                // itself return null, for example when the rig is not humanoid.
                Animator anim = avatarObj.GetComponentInChildren<Animator>();
                if(anim != null)
                {
                    switch (handType)
                    {
                        case HandControllerBase.HandType.L:
                            return anim.GetBoneTransform(HumanBodyBones.LeftHand);
                        case HandControllerBase.HandType.R:
                            return anim.GetBoneTransform(HumanBodyBones.RightHand);
                    }
                }
            }

            return null;
        }

        private void SetPickup(IW_GimmickBase gimmick, Transform trans, IW_GimmickAction_Pickup pickupAction)
        {
            // The Unity object check skips both null and destroyed gimmicks, so no slot is written
            // for them.
            if (gimmick)
            {
                // The slot is chosen by the current HandType, which is cast to int to index
                // pickupObject_.
                pickupObject_[(int)HandType] = gimmick;
                SetPickupState(gimmick, trans);
            }
        }

        /// <summary>
        /// Setting a non-null grab target counts as a grab and a null target counts as a release,
        /// so both paths fire their triggers through this one method.
        /// </summary>
        private void SetPickupState(IW_GimmickBase gimmick, Transform grabObject)
        {
            IW_Pickup pickup = gimmick as IW_Pickup;
            if (pickup)
            {
                pickup.GrabObject = grabObject;

                if (grabObject != null)
                {
                    OnPickupGrabExecute(pickup);
                }
                else
                {
                    OnPickupReleaseExecute(pickup);
                }
            }
            else
            {
                // Gimmicks that are not IW_Pickup still occupy the hand slot that SetPickup wrote,
                // but they get no grab state or triggers.
                Debug.LogWarning("Gimmick not Pickup.");
            }
        }

        private void OnPickupGrabExecute(IW_Pickup pickup)
        {
            //掴んだ時のトリガー
            ExecuteTrigger(pickup, IW_GimmickTriggerType.OnGrabbed);

            // 持っている時は、位置を同期しないのでsyncFlagをOFF
            IW_HolderSynchronize holderSync;
            // The holder sync flag is changed only for pickups whose transform is not
            // network-synced, and only when a holder component exists.
            if (pickup.gameObject.TryGetComponent<IW_HolderSynchronize>(out holderSync))
            {
                if (!pickup.IsSyncTransform)
                {
                    holderSync.SyncFlag = false;
                }
            }


            //アバター持っている場所に表示
            if (pickup.gameObject.GetComponent<IW_PickupableChat>() != null)
            {
                // 位置はあとから修正するので、原点に。
                GameObject logMenu = UiRTLog.CreateUILogMenu(Vector3.zero);
                // A null menu object or a menu without UiLogMenu leaves the callbacks unset, but
                // the menu object is still stored on the chat component.
                UiLogMenu logMenuScript = logMenu != null ? logMenu.GetComponent<UiLogMenu>() : null;
                if (logMenuScript)
                {
                    // Pickupオブジェクト操作のイベントを各UI要素と紐づけ。
                    logMenuScript.reduceCallback = () =>
                    {
                        Debug.Log("UiLogMenu.reduceCallback !");
                        // Reduce and expand scale the chat pickup by -0.1 and +0.1, and always
                        // pass the left hand.
                        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.CallPickableChatScale(-0.1f, HandControllerBase.HandType.L);
                    };
                    logMenuScript.expandCallback = () =>
                    {
                        Debug.Log("UiLogMenu.expandCallback !");
                        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.CallPickableChatScale(0.1f, HandControllerBase.HandType.L);
                    };
                    logMenuScript.releaseCallback = () =>
                    {
                        Debug.Log("UiLogMenu.releaseCallback !");
                        // Release drops both hands' pickups through Remove, which reaches
                        // OnPickupReleaseExecute, and then destroys this menu.
                        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RemovePickupObject();
                        Destroy(logMenu);
                    };
                    logMenuScript.deleteCallback = () =>
                    {
                        Debug.Log("UiLogMenu.deleteCallback !");
                        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RemovePickupObject();
                        // Delete does the same as release and also resets the chat timer to 0.
                        pickup.gameObject.GetComponent<IW_PickupableChat>().ResetTimer(0f);
                        Destroy(logMenu);
                    };
                    logMenuScript.Open();
                }
                
                // The menu is stored so that OnPickupReleaseExecute can destroy it on release.
                pickup.gameObject.GetComponent<IW_PickupableChat>().Menu = logMenu;
            }
        }

        private void OnPickupReleaseExecute(IW_Pickup pickup)
        {
            //離した時のトリガー
            ExecuteTrigger(pickup, IW_GimmickTriggerType.OnReleased);


            // 離した時は、位置を同期するのでsyncFlagをON
            IW_HolderSynchronize holderSync;
            if (pickup.gameObject.TryGetComponent<IW_HolderSynchronize>(out holderSync))
            {
                if (!pickup.IsSyncTransform)
                {
                    // This mirrors the grab path: position syncing is switched back on only for
                    // pickups without a network-synced transform.
                    holderSync.SyncFlag = true;
                }
            }

            if (pickup.gameObject.GetComponent<IW_PickupableChat>() != null)
            {
                // The stored menu is destroyed and the reference cleared, so a later grab starts
                // with a new menu.
                Destroy(pickup.gameObject.GetComponent<IW_PickupableChat>().Menu);
                pickup.gameObject.GetComponent<IW_PickupableChat>().Menu = null;
            }
        }

        //========================================================================================= 

        /// <summary>
        /// Pickup操作する対象(手)に既にPickupしているかどうかを調べます
        /// </summary>
        public bool isPickedUp(HandControllerBase.HandType handType)
        {
            // The hand type is cast directly to an array index, so it must fall inside
            // pickupObject_.
            return null != pickupObject_[(int)handType];
        }

        public bool isPickedUp(IW_GimmickBase gimmick)
        {
            bool bPickup = false;
            // Every slot is scanned, so a gimmick held in either hand counts. Passing null returns
            // true whenever any slot is empty.
            foreach (IW_GimmickBase b in pickupObject_)
            {
                if (b == gimmick)
                {
                    bPickup = true;
                }
            }
            return bPickup;
        }

        public GameObject GetPickUpObject(HandControllerBase.HandType handType)
        {
            // None and Max are rejected here because they are not hand slots.
            if (handType == HandControllerBase.HandType.None || handType == HandControllerBase.HandType.Max)
                return null;
            IW_GimmickBase pickup = pickupObject_[(int)handType];
            return pickup != null ? pickup.gameObject : null;
        }
        //========================================================================================= 
        public void Remove(IW_GimmickBase gimmick)
        {
            // A pickup flagged IsCannotRelease is never removed, and neither is a gimmick that is
            // not an IW_Pickup; null or destroyed gimmicks are also skipped.
            if (gimmick && gimmick is IW_Pickup pp && !pp.IsCannotRelease)
            {
                IW_GimmickAction_Pickup pickup = gimmick.GetComponentInChildren<IW_GimmickAction_Pickup>();
                // The SDK's hand enum on the action decides which slot is cleared, not the
                // bridge's current HandType.
                switch (pickup.HandType)
                {
                    case IwSdk.Common.Constant.HandType.L:
                        pickupObject_[(int)HandControllerBase.HandType.L] = null;
                        break;
                    case IwSdk.Common.Constant.HandType.R:
                        pickupObject_[(int)HandControllerBase.HandType.R] = null;
                        break;
                    default:
                        break;
                }

                Rigidbody rigidbody = gimmick.gameObject.GetComponent<Rigidbody>();
                if (rigidbody != null)
                {
                    // The object is thrown only when it has a Rigidbody; otherwise it is simply
                    // released.
                    ThrowPickupObj(gimmick, pickup, rigidbody);
                }

                // The action's hand is reset before the release triggers run.
                pickup.HandType = IwSdk.Common.Constant.HandType.None;
                SetPickupState(gimmick, null);

                // When NeedCast allows it and the object has a positive EntityID, the server is
                // told to release the holder so that other clients see the pickup as free.
                if (NeedCast(gimmick))
                {
                    IW_GimmickSynchronize sync = GetGimmickSynchronize(gimmick.gameObject);
                    if (sync && sync.EntityID > 0UL)
                    {
                        IWClient.Instance.ReleaseHolder(sync.EntityID);
                    }
                }
            }
        }

        public void RemovePickupObject()
        {
            // Remove skips null slots, so an empty hand is harmless here.
            Remove(this.pickupObject_[(int)HandControllerBase.HandType.L]);
            Remove(this.pickupObject_[(int)HandControllerBase.HandType.R]);
        }

        private void ThrowPickupObj(IW_GimmickBase gimmick, IW_GimmickAction_Pickup pickup, Rigidbody rigidbody)
        {
            {
                // Velocities are applied only when an XR input manager exists; otherwise the
                // Rigidbody keeps whatever velocity it already has.
                if (XRInputManager.Instance)
                {
                    InputDeviceRole role = InputDeviceRole.LeftHanded;
                    var trans = SingletonMonoBehaviour<MoveController>.Instance.transform;
                    // The controller role follows the hand recorded on the pickup action; any hand
                    // other than R uses the left controller.
                    if (pickup.HandType == IwSdk.Common.Constant.HandType.R)
                    {
                        role = InputDeviceRole.RightHanded;
                    }

                    // Controller velocities are reported relative to the MoveController transform
                    // and converted to world space here. TransformVector also applies that
                    // transform's scale.
                    rigidbody.velocity = trans.TransformVector(XRInputManager.Instance.GetVelocity(role));
                    rigidbody.angularVelocity = trans.TransformVector(XRInputManager.Instance.GetAngularVelocity(role));
                }
            }
        }

    }

}
