/*
 * Drives the avatar preview used while customizing or choosing an avatar: it builds, reloads and
 * positions the preview object under previewParent and, on request, saves the choice and hands an
 * avatar over as the player's live model. Default avatars are edited through the work slots, and
 * every part and color setter writes into them via saveData. The keep slots hold the copy that
 * Save and SaveAndApply send to the server, and they can be copied back to undo edits. When
 * originalAvatarInfo is set, the preview shows an external avatar (bundle, VRoid or VRC) loaded by
 * ApplyOriginalAvatar instead of slot data. Initialize must run first, since it seeds the slots,
 * the default data per gender and the slot choice that saveData depends on.
 */
using Cinemachine;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.Vrc.VrcSdk;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Avatar.Default
{
    public class DefaultPreviewAvatarControl : MonoBehaviour
    {
        /// <summary>
        /// DeactivePartsByViewMaster writes this into both the wrapper and saveData in place of a
        /// master data id, to mark a hair, face, tops, bottoms or shoes part as hidden.
        /// </summary>
        public const int DEACTIVE_PARTS_ID = -1;
        /// <summary>
        /// Sizes workSlots and keepSlots and bounds SetReferenceSlot. With 1, the only valid slot
        /// number is 1. Slots are numbered from 1, so slot number n sits at array position n - 1.
        /// </summary>
        public const int SAVE_DATA_SLOT_COUNT = 1;

        /// <summary>
        /// Layer name applied recursively to every preview avatar after it is loaded or dressed up.
        /// </summary>
        private const string PLAYER_LOCAL_LAYER = "Delta_PlayerLocal";

        /// <summary>
        /// The preview object currently shown. It is destroyed through DestroyAvatar or
        /// DestroyPreviewAvatar. SaveAndApply sets it to null when it hands the object over as the
        /// live model.
        /// </summary>
        private GameObject avatar_;

        public GameObject avatar
        {
            get { return avatar_; }
            set { avatar_ = value; }
        }

        /// <summary>
        /// Component on the default avatar object that loads parts and colors.
        /// CreateEmptyDefaultAvatar sets it and DestroyAvatar clears it, but DestroyPreviewAvatar
        /// does not.
        /// </summary>
        public DefaultAvatarWrapper wrapper { get; private set; }

        /// <summary>
        /// Filled by the list request callback in Initialize; it stays null until that callback
        /// runs.
        /// </summary>
        public DefaultAvatarContainer.List.PartsList propertyParts { get; private set; }

        /// <summary>
        /// One-based slot number that saveData uses to pick a work slot. It starts at 0, which
        /// matches no slot, so saveData is null until SetReferenceSlot accepts a number.
        /// </summary>
        public int slotIndex { get; private set; }

        /// <summary>
        /// Index into defaultSettings. It also supplies the gender for master data lookups and for
        /// the motion choice after loading.
        /// </summary>
        private int genderIndex;

        /// <summary>
        /// Slots edited by the customization setters through saveData. CopyKeepSlotToWorkSlot and
        /// CopyAllKeepSlotToWorkSlot restore them from keepSlots.
        /// </summary>
        private DefaultAvatarContainer.SlotInfo[] workSlots = new DefaultAvatarContainer.SlotInfo[SAVE_DATA_SLOT_COUNT];

        /// <summary>
        /// Slots sent to the server on save. Edits reach them only through CopyWorkSlotToKeepSlot,
        /// which stores a clone.
        /// </summary>
        private DefaultAvatarContainer.SlotInfo[] keepSlots = new DefaultAvatarContainer.SlotInfo[SAVE_DATA_SLOT_COUNT];

        /// <summary>
        /// Default data per gender, two entries filled by Initialize. It is read through
        /// defaultSetting when a part has to fall back to its default.
        /// </summary>
        private DefaultAvatarContainer.Data[] defaultSettings = new DefaultAvatarContainer.Data[2];

        /// <summary>
        /// When non-null, the preview and any save refer to this external avatar rather than to
        /// slot data. ApplySaveData clears it when returning to a default avatar.
        /// </summary>
        private AvatarInfo originalAvatarInfo;
        public AvatarInfo OriginalAvatarInfo
        {
            get { return originalAvatarInfo; }
        }

        /// <summary>
        /// Parent transform the preview avatar is attached to after loading.
        /// InstantiateOriginalAvatar returns null and does nothing when it is unset.
        /// </summary>
        public Transform previewParent;

        /// <summary>
        /// Returns the data of the work slot whose slotNo equals slotIndex; for example, slotIndex
        /// 1 returns workSlots[0].defaultAvatar. Returns null when no slot matches. The setter
        /// replaces that slot's data and silently does nothing when none matches.
        /// </summary>
        public DefaultAvatarContainer.Data saveData
        {
            get
            {
                foreach (var slot in workSlots)
                {
                    if (slot != null && slot.slotNo == slotIndex)
                    {
                        return slot.defaultAvatar;
                    }
                }
                return null;
            }
            private set
            {
                foreach (var slot in workSlots)
                {
                    if (slot != null && slot.slotNo == slotIndex)
                    {
                        slot.defaultAvatar = value;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Default data for the current genderIndex. ResolutionSamePartsChange and
        /// ResolutionCombinationParts read it when they reset parts.
        /// </summary>
        public DefaultAvatarContainer.Data defaultSetting
        {
            get
            {
                return defaultSettings[genderIndex];
            }
            private set
            {
                defaultSettings[genderIndex] = value;
            }
        }

        /// <summary>
        /// Returns false only when default avatar support is on and either gender's default data is
        /// missing from the cache. Otherwise it picks the profile avatar, drops any old preview,
        /// starts the slot list and slot data requests, and returns true. The requests report
        /// through callbacks, so propertyParts and the loaded slot data need not be in place when
        /// it returns.
        /// </summary>
        public bool Initialize()
        {
            if (AppConfig.DefaultAvatarEnabled)
            {
                var maleData = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetDefaultData(DefaultAvatar.Gender.Male);
                var femaleData = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetDefaultData(DefaultAvatar.Gender.Female);

                if (maleData == null || femaleData == null)
                {
                    return false;
                }

                defaultSettings[DefaultAvatar.GetGenderInnerIndex(DefaultAvatar.Gender.Male)] = maleData;
                defaultSettings[DefaultAvatar.GetGenderInnerIndex(DefaultAvatar.Gender.Female)] = femaleData;

                // Each slot starts with the male default data and slot number i + 1, so with one
                // slot both arrays hold slot number 1 before the server data arrives.
                for (var i = 0; i < workSlots.Length; i++)
                {
                    workSlots[i] = new DefaultAvatarContainer.SlotInfo
                    {
                        slotNo = i + 1,
                        defaultAvatar = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetDefaultData(DefaultAvatar.Gender.Male)
                    };
                }

                for (var i = 0; i < keepSlots.Length; i++)
                {
                    keepSlots[i] = new DefaultAvatarContainer.SlotInfo
                    {
                        slotNo = i + 1,
                        defaultAvatar = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetDefaultData(DefaultAvatar.Gender.Male)
                    };
                }
            }

            // Must follow the slot seeding above, because it may call SetReferenceSlot, which
            // reads saveData to set genderIndex.
            SetProfileAvatarInfo();

            if (avatar != null)
            {
                DestroyPreviewAvatar();
            }

            if (AppConfig.DefaultAvatarEnabled)
            {
                DefaultAvatarContainer.List.Request(responseData =>
                {
                    propertyParts = responseData;

                    // When the server returns no slot details, one entry is built per favorite in
                    // the preset menu, named after that favorite and numbered from 1.
                    if (propertyParts.slotList.Length == 0)
                    {
                        propertyParts.slotList = new DefaultAvatarContainer.SlotDetails[Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.presetMenu.favorites.Length];
                        for (var i = 0; i < propertyParts.slotList.Length; i++)
                        {
                            var slotDetails = new DefaultAvatarContainer.SlotDetails();

                            slotDetails.slotName = Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.presetMenu.favorites[i].slotName;
                            slotDetails.slotNo = i + 1;
                            propertyParts.slotList[i] = slotDetails;
                        }
                    }
                });

                // Each loaded slot overwrites the matching work slot and keep slot, each with its
                // own Clone() result, so later edits to the work data leave the keep data
                // untouched. A slot number with no match is only logged.
                DefaultAvatarContainer.Load.Request(loadSlots =>
                {
                    if (loadSlots != null)
                    {
                        foreach (var slot in loadSlots)
                        {
                            // Array.Find reads slotNo on every entry, which relies on the seeding
                            // above having filled each slot.
                            var workSlot = Array.Find(workSlots, s => s.slotNo == slot.slotNo);
                            if (workSlot != null)
                            {
                                workSlot.slotNo = slot.slotNo;
                                workSlot.defaultAvatar = slot.defaultAvatar.Clone();
                            }
                            else
                            {
                                Debug.LogErrorFormat("not data :{0}", slot.slotNo);
                            }
                        }

                        foreach (var slot in loadSlots)
                        {
                            var keepSlot = Array.Find(keepSlots, s => s.slotNo == slot.slotNo);
                            if (keepSlot != null)
                            {
                                keepSlot.slotNo = slot.slotNo;
                                keepSlot.defaultAvatar = slot.defaultAvatar.Clone();
                            }
                            else
                            {
                                Debug.LogErrorFormat("not data :{0}", slot.slotNo);
                            }
                        }

                        // The gender stored in the loaded data replaces the one chosen earlier, so
                        // defaultSetting and the motion choice follow the saved avatar.
                        if (saveData != null)
                        {
                            genderIndex = DefaultAvatar.GetGenderInnerIndex((DefaultAvatar.Gender)saveData.gender);
                        }
                    }
                });
            }

            // Devices ordered below VR in the enum, and any device using the 3D UI, get a preview
            // parent scaled by 1000.
            if ((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < (int)DeviceTypeManager.Device.VR
                || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                previewParent.localScale = new Vector3(1000.0f, 1000.0f, 1000.0f);
            }

            return true;
        }

        /// <summary>
        /// Detaches the preview parent and places it at (1000, 1000, 1000) with identity rotation
        /// and unit scale, then repeats the device scale rule from Initialize.
        /// SetPreviewTransformToLocal reattaches it under this object.
        /// </summary>
        public void SetPreviewTransformToWorld()
        {
            previewParent.SetParent(null);
            previewParent.position = Vector3.one * 1000;
            previewParent.rotation = Quaternion.identity;
            previewParent.localScale = Vector3.one;

            if ((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < (int)DeviceTypeManager.Device.VR
                || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                previewParent.localScale = new Vector3(1000.0f, 1000.0f, 1000.0f);
            }
        }

        public void SetPreviewTransformToLocal()
        {
            // SetParent without a second argument keeps the world pose, so the preview parent
            // stays where it is while changing parent.
            previewParent.SetParent(this.transform);
        }

        /// <summary>
        /// With an external avatar set, it loads that avatar into the preview and polls once per
        /// frame until the load callback fires, then calls onCreateComplete. Otherwise it makes an
        /// empty default avatar when none exists and waits for ApplySaveData, which calls
        /// onCreateComplete itself. When loadData is given, it replaces the current slot's data.
        /// </summary>
        public IEnumerator CreateAvatar(Action onCreateComplete = null,
            DefaultAvatarContainer.Data loadData = null)
        {
            // 2022.08.02 CHG:MTD:アバター情報を上書きする場合、VroidLoaderを通して生成する

            if (originalAvatarInfo != null)
            {
                // Set from the load callback; the loop below yields until then.
                bool isComplete = false;
                ApplyOriginalAvatar(ApplyAvatarTarget.Preview, originalAvatarInfo, () => { isComplete = true; });
                while (!isComplete)
                {
                    yield return null;
                }
                onCreateComplete?.Invoke();
            }
            else
            {
                if (avatar == null)
                {
                    CreateEmptyDefaultAvatar();
                }

                yield return ApplySaveData(onCreateComplete, loadData);
            }
        }

        /// <summary>
        /// Destroys the preview object but keeps the wrapper reference. Unity's Destroy takes
        /// effect at the end of the frame, so avatar is set to null right away.
        /// </summary>
        public void DestroyPreviewAvatar()
        {
            if (avatar)
            {
                Destroy(avatar);
                avatar = null;
            }
        }

        /// <summary>
        /// Replaces any current preview with a new empty object carrying a DefaultAvatarWrapper.
        /// The wrapper later loads the model into this object through LoadAvatar.
        /// </summary>
        private void CreateEmptyDefaultAvatar()
        {
            DestroyAvatar();
            avatar = new GameObject("DefaultAvatar");
            wrapper = avatar.GetComponent<DefaultAvatarWrapper>();
            if (wrapper == null) wrapper = avatar.AddComponent<DefaultAvatarWrapper>();
        }

        /// <summary>
        /// Points each customization camera target at a bone or accessory anchor in the avatar's
        /// hierarchy, found by a recursive name search.
        /// </summary>
        private void SetCameraFocuses(GameObject avatar)
        {
            var tApp = avatar.transform;
            var instance = Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.cameraSetting;
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.FACE, tApp.FindRecursive("eyewear_acs_position"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.BODY, tApp.FindRecursive("Hips"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.UPPER_BODY, tApp.FindRecursive("UpperChest"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.LOWER_BODY, tApp.FindRecursive("LeftLowerLeg"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.FOOT, tApp.FindRecursive("LeftFoot"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.RIGHT_EAR, tApp.FindRecursive("Rear_acs_position"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.LEFT_EAR, tApp.FindRecursive("Lear_acs_position"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.NECK, tApp.FindRecursive("Neck"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.BACK, tApp.FindRecursive("backside_acs_position"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.RIGHT_HAND, tApp.FindRecursive("Rhand_acs_position"));
            instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.LEFT_HAND, tApp.FindRecursive("Lhand_acs_position"));
        }

        /// <summary>
        /// Unlike DestroyPreviewAvatar, it also drops the wrapper reference, so the next default
        /// avatar needs CreateEmptyDefaultAvatar.
        /// </summary>
        private void DestroyAvatar()
        {
            if (avatar != null)
            {
                Destroy(avatar);
                avatar = null;
                wrapper = null;
            }
        }

        /// <summary>
        /// Picks what the preview shows, in this priority order: a positive saved slot number, then
        /// the VRoid avatar, then the VRC avatar (each only when enabled and present), then the
        /// original avatar from the default info, else slot 1. For example, saveDataSlotNum -1 (as
        /// SaveAndApply stores for external avatars), with VRoid enabled and VRoid info present,
        /// selects that VRoid avatar.
        /// </summary>
        public void SetProfileAvatarInfo()
        {
            ResetOriginalAvatar();

            int saveDataSlot = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum;

            if (0 < saveDataSlot)
            {
                SetReferenceSlot(saveDataSlot);
            }
            else if (AppConfig.VRoidEnabled && SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo != null)
            {
                SetOriginalAvatar(SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VroidAvatarInfo);
            }
            else if (AppConfig.VRCEnabled && SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo != null)
            {
                SetOriginalAvatar(SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo);
            }
            else if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo != null)
            {
                SetOriginalAvatar(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo);
            }
            else
            {
                SetReferenceSlot(1);
            }
        }

        /// <summary>
        /// Like SetProfileAvatarInfo, but it always ends on a default slot: the saved slot when
        /// positive, else slot 1. The external avatar is cleared.
        /// </summary>
        public void SetEditAvatarInfo()
        {
            ResetOriginalAvatar();

            int saveDataSlot = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum;

            if (0 < saveDataSlot)
            {
                SetReferenceSlot(saveDataSlot);
            }
            else
            {
                SetReferenceSlot(1);
            }
        }

        /// <summary>
        /// Out-of-range numbers are ignored and keep the current slot. Valid ones also reset
        /// genderIndex from that slot's data when the slot has data.
        /// </summary>
        public void SetReferenceSlot(int newSlotNum)
        {
            if (newSlotNum > SAVE_DATA_SLOT_COUNT
                || newSlotNum <= 0)
            {
                return;
            }

            // Slot number 1 passes the check above because SAVE_DATA_SLOT_COUNT is 1; 0 or 2
            // return before this line.
            slotIndex = newSlotNum;

            if (saveData != null)
            {
                genderIndex = DefaultAvatar.GetGenderInnerIndex((DefaultAvatar.Gender)saveData.gender);
            }
        }

        /// <summary>
        /// Copies the current work slot into its keep slot, then sends every keep slot together
        /// with the avatar menu's property parts. The property parts are null when that menu has no
        /// avatarSetting.
        /// </summary>
        public void Save(Action onCompleteSave = null)
        {
            CopyWorkSlotToKeepSlot(slotIndex);
            DefaultAvatarContainer.Save.Request(keepSlots, Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting?.propertyParts, () =>
            {
            });
        }

        /// <summary>
        /// Makes an avatar the player's live model and records the choice. External avatars
        /// (originalAvatarInfo set) are stored as the user's original avatar, and the saved slot is
        /// set to -1. Default avatars are saved to the server from keepSlots, and the slot number
        /// is stored instead.
        /// </summary>
        public void SaveAndApply(PopupAvatarListView.AvatarType avatarType, GameObject targetAvatar = null, Action onCompleteSave = null)
        {
            // Hands an object to the player: targetAvatar when given, else the preview avatar. The
            // preview avatar is detached from this control by nulling avatar, so later preview
            // cleanup does not destroy the live model. When the local networked player object
            // can't be found, it only logs a warning.
            Action apply = () =>
            {
                var myMunObj = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.GetMyMunObjSync();
                if (myMunObj != null)
                {
                    GameObject tempAvatar;
                    if (targetAvatar)
                    {
                        tempAvatar = targetAvatar;
                    }
                    else
                    {
                        tempAvatar = avatar;
                        avatar = null;
                    }

                    if (tempAvatar != null)
                    {
                        tempAvatar.SetActive(true);

                        // Resets position to the origin, rotation to identity and scale to 1.
                        // Objects whose name contains "vrcapp" get scale 0.01 instead, the same
                        // rule used when previewing.
                        tempAvatar.transform.position = Vector3.zero;
                        tempAvatar.transform.rotation = Quaternion.identity;
                        tempAvatar.transform.localScale = Vector3.one;
                        if (tempAvatar.gameObject.name.Contains("vrcapp"))
                        {
                            tempAvatar.transform.localScale = Vector3.one * 0.01f;
                        }
                        SingletonMonoBehaviour<MoveManager>.Instance.SetLocalModel(tempAvatar);
                        SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(tempAvatar);
                        IW_BridgeGimmick.instance.RecheckPickupOnLoadModel(IWClient.Instance.PlayerEntityID, SingletonMonoBehaviour<MoveManager>.Instance.Avatar);

                        // Intermediate textures are released only after the model has been handed
                        // over.
                        if (wrapper != null)
                        {
                            wrapper.ClearIntermediateTexture();
                            Debug.Log("メモリサイズ " + wrapper.GetModelMemorySize());
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Not found self-synchronization object. ");
                }
            };

            if (originalAvatarInfo != null)
            {
                // Runs after apply in both external cases. It reports completion and stores -1 as
                // the slot, so SetProfileAvatarInfo skips the slot branch next time. It then keeps
                // the external avatar info, clears the trial avatar info and tells the network
                // layer.
                Action postApply = () =>
                {
                    onCompleteSave?.Invoke();

                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum = -1;
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(originalAvatarInfo);
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.ClearTryalAvatarInfo();

                    SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetMyAvatarInfo(originalAvatarInfo);
                };

                // VRoid and VRC avatars are applied at once. Other external types first report the
                // last used avatar to the server by its binary code, with slot -1.
                if (avatarType == PopupAvatarListView.AvatarType.VRoid
                    || avatarType == PopupAvatarListView.AvatarType.VRoidFavorite
                    || avatarType == PopupAvatarListView.AvatarType.VRoidPreset
                    || avatarType == PopupAvatarListView.AvatarType.Vrc)
                {
                    apply();

                    postApply();
                }
                else
                {
                    // On failure only the default failure handling runs, so neither apply nor
                    // onCompleteSave is called.
                    DefaultAvatarContainer.LastAvatarUpdate.Request(originalAvatarInfo.binaryCode, -1, "", () =>
                    {
                        if (SingletonMonoBehaviour<VRoidSDK.VRoidLoader>.HasInstance)
                        {
                            SingletonMonoBehaviour<VRoidSDK.VRoidLoader>.Instance.Reset();
                        }

                        apply();

                        postApply();
                    }, WebRequestManager.DefaultFailureHandling);
                }
            }
            else
            {
                // Default avatar path: the work slot is copied to its keep slot before sending, so
                // the server receives the edited data.
                CopyWorkSlotToKeepSlot(slotIndex);
                DefaultAvatarContainer.Save.Request(keepSlots, Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting?.propertyParts, () =>
                {
                    // On success the user state switches to the default slot: no original avatar,
                    // no trial avatar, saveDataSlotNum set to slotIndex, and the edited data
                    // cached under the character's id.
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(null);
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.ClearTryalAvatarInfo();
                    SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum = slotIndex;
                    SingletonMonoBehaviour<DefaultAvatarCache>.Instance.SetDefaultAvatarDataCache(
                        SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid,
                        saveData);

                    // After the server records slotIndex as the last used slot, the avatar is
                    // applied and other players are notified, and only then does onCompleteSave
                    // run.
                    DefaultAvatarContainer.LastAvatarUpdate.Request("", slotIndex, "", () =>
                    {
                        apply();

                        // Master.realtime.player.changed_avatar
                        SingletonMonoBehaviour<NetworkPlayerManager>.Instance.NotifyMyDefaultAvatarChanged(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);

                        onCompleteSave?.Invoke();
                    });
                }, (response, container) =>
                {
                    // When saving fails, the callback still runs, but the avatar is not applied
                    // and the user state is unchanged.
                    onCompleteSave?.Invoke();
                });
            }
        }

        // 色などの要素だけ設定し直す
        public IEnumerator ReloadAvatar(Action onCompleteLoad = null)
        {
            // Rebuilds the preview from saveData in place: the avatar is moved to the world
            // origin, reloaded, then put back under previewParent. It expects avatar and wrapper
            // to exist. The loading state stays on until the load callback runs.
            Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(true);

            avatar.transform.SetParent(null, false);
            avatar.transform.position = Vector3.zero;
            avatar.transform.rotation = Quaternion.identity;

            // After loading, the base animation is chosen from genderIndex: male uses the default
            // motion, and any other gender uses the female motion.
            yield return wrapper.LoadAvatar(saveData, avatar, () =>
            {
                IW_Bridge.ReplaceBaseAnimation(avatar.GetComponentInChildren<Animator>(),
                DefaultAvatar.GetGenderByIndex(genderIndex) == DefaultAvatar.Gender.Male ? IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.DEFAULT : IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.FEMALE);

                avatar.transform.SetParent(previewParent, false);
                avatar.transform.position = previewParent.position;
                avatar.transform.localScale = Vector3.one;
                if (avatar.gameObject.name.Contains("vrcapp"))
                {
                    avatar.transform.localScale = Vector3.one * 0.01f;
                }
                avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);

                SetCameraFocuses(avatar);
                // Renderers are turned back on here, which ends the hiding that SetCoordinate does
                // during a reload.
                wrapper.SetRendererEnabled(true);

                onCompleteLoad?.Invoke();

                Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);
            });
        }

        /// <summary>
        /// Loads slot data into the preview. An external avatar in the preview is first replaced by
        /// a fresh empty default avatar, and originalAvatarInfo is cleared. With no loadData, the
        /// current saveData is used; otherwise loadData is also written into the current work slot.
        /// Unless an external avatar was set, avatar and wrapper must already exist.
        /// </summary>
        public IEnumerator ApplySaveData(Action onCompleteLoadAvatar = null,
            DefaultAvatarContainer.Data loadData = null)
        {
            if (originalAvatarInfo != null)
            {
                // From here on the preview counts as a default avatar, so later calls take the
                // slot data path.
                CreateEmptyDefaultAvatar();
                ResetOriginalAvatar();
            }

            if (loadData == null)
            {
                if (saveData == null)
                {
                    Debug.LogError("ApplySaveData():saveData == null");
                }

                loadData = saveData;
            }

            // When loadData was null, this writes saveData back to itself. When slotIndex matches
            // no work slot, the setter ignores it.
            saveData = loadData;

            Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(true);
            avatar.transform.SetParent(null, false);
            avatar.transform.position = Vector3.zero;
            avatar.transform.rotation = Quaternion.identity;
            // Same post-load steps as ReloadAvatar, except that renderers are not re-enabled here.
            yield return wrapper.LoadAvatar(loadData, avatar, () =>
            {
                IW_Bridge.ReplaceBaseAnimation(avatar.GetComponentInChildren<Animator>(), 
                    DefaultAvatar.GetGenderByIndex(genderIndex) == DefaultAvatar.Gender.Male ? IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.DEFAULT : IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter.MotionGenderType.FEMALE);

                avatar.transform.SetParent(previewParent, false);
                avatar.transform.position = previewParent.position;
                avatar.transform.localScale = Vector3.one;
                if (avatar.gameObject.name.Contains("vrcapp"))
                {
                    avatar.transform.localScale = Vector3.one * 0.01f;
                }
                avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);

                SetCameraFocuses(avatar);
                onCompleteLoadAvatar?.Invoke();

                Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);
            });
            // One more frame passes after the load before the coroutine ends.
            yield return null;
        }

        /// <summary>
        /// Reloads the saved slots from the server into the work slots only, assigning the loaded
        /// data without cloning. Keep slots and genderIndex are left as they are.
        /// </summary>
        public IEnumerator RefleshSaveData()
        {
            yield return DefaultAvatarContainer.Load.RequestEnumerator(loadSlots =>
            {
                if (loadSlots != null)
                {
                    foreach (var slot in loadSlots)
                    {
                        var workSlot = Array.Find(workSlots, s => s.slotNo == slot.slotNo);
                        if (workSlot != null)
                        {
                            workSlot.slotNo = slot.slotNo;
                            workSlot.defaultAvatar = slot.defaultAvatar;
                        }
                        else
                        {
                            Debug.LogErrorFormat("not data :{0}", slot.slotNo);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Where ApplyOriginalAvatar puts a loaded external avatar: Preview only shows it, while
        /// Operation and PreviewAndOperation also make a copy the live model through SaveAndApply.
        /// </summary>
        public enum ApplyAvatarTarget
        {
            Preview,
            Operation,
            PreviewAndOperation,
        }

        /// <summary>
        /// Loads an external avatar according to its type and places it according to target. It
        /// records info as the original avatar and turns the loading state on before starting; each
        /// loader callback turns it off again. Because it is async void, callers can't await it and
        /// learn of completion only through onComplete.
        /// </summary>
        public async void ApplyOriginalAvatar(ApplyAvatarTarget target, AvatarInfo info, Action onComplete = null)
        {
            // info.avatarType is stored as an integer and converted to the list view's enum.
            var avatarType = (PopupAvatarListView.AvatarType)Enum.ToObject(typeof(PopupAvatarListView.AvatarType), info.avatarType);
            // Callback for bundle and VRC loads. The previous preview is destroyed.
            // InstantiateOriginalAvatar then clones the loaded object and moves the loaded object
            // itself under previewParent, and the loaded object becomes the preview.
            AsyncBundleLoader.AsyncDelegate clbk = delegate (bool isSuccess, string requestName, string assetName, bool isInstantiated, bool femaleMotion, UnityEngine.Object obj, AsyncBundleCallbackContext context)
            {
                Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);

                DestroyAvatar();

                GameObject gameObject = (GameObject)obj;
                var original = InstantiateOriginalAvatar(femaleMotion, gameObject);

                if (target == ApplyAvatarTarget.Preview)
                {
                    avatar = gameObject;
                    onComplete?.Invoke();
                }
                else if (target == ApplyAvatarTarget.Operation || target == ApplyAvatarTarget.PreviewAndOperation)
                {
                    // For the live model, the clone is passed through InstantiateOriginalAvatar
                    // again, making a second clone that is discarded below. The first clone is
                    // hidden and given to SaveAndApply as the target, which shows it again as the
                    // player's model.
                    var tempObj = original;

                    original = InstantiateOriginalAvatar(femaleMotion, tempObj);
                    tempObj.SetActive(false);
                    avatar = gameObject;

                    SaveAndApply(avatarType, tempObj, () =>
                    {
                        onComplete?.Invoke();
                    });
                }

                // The spare clone is destroyed; it is null when previewParent is unset.
                if (original != null)
                {
                    Destroy(original);
                }

                // The loaded object itself is destroyed when the loader reports it was
                // instantiated and the binary code contains "vrcapp".
                if (isInstantiated && info.binaryCode.Contains("vrcapp"))
                {
                    Destroy(obj);
                }

                return true;
            };

            // Set before loading, so CreateAvatar and SaveAndApply see an external avatar while
            // the load runs.
            SetOriginalAvatar(info);

            Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(true);

            switch (avatarType)
            {
                case PopupAvatarListView.AvatarType.Preset:
                case PopupAvatarListView.AvatarType.VRM:
                case PopupAvatarListView.AvatarType.Area:
                case PopupAvatarListView.AvatarType.InvisibleAvatar:
                    {
                        // All bundle-based types load as avatar assets by binary code and version,
                        // and report through clbk.
                        await SingletonMonoBehaviour<IW_Bridge>.Instance.GetComponent<AsyncBundleLoader>().StartBundleLoadAsync(info.binaryCode, IwSdk.Common.Constant.CategoryId.AVATAR, false, info.binaryVersion, clbk);
                        break;
                    }

                case PopupAvatarListView.AvatarType.VRoid:
                case PopupAvatarListView.AvatarType.VRoidFavorite:
                case PopupAvatarListView.AvatarType.VRoidPreset:
                    {
                        if (AppConfig.VRoidEnabled)
                        {
                            // For Preview, the loaded object becomes the preview. For Operation
                            // targets, the loaded object is hidden and kept for the live model, a
                            // clone of it becomes the preview, and a further clone is discarded.
                            // The final Destroy removes whichever clone vroid refers to at that
                            // point.
                            VRoidSDK.VRoidLoader.Instance.StartLoad(info.characterId, vroid =>
                            {
                                Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);

                                DestroyAvatar();

                                // 2022.08.01 ADD:プレビュー適応（元に戻す必要有り）
                                if (target == ApplyAvatarTarget.Preview)
                                {
                                    avatar = vroid;
                                    vroid = InstantiateOriginalAvatar(false, avatar);
                                    onComplete?.Invoke();
                                }
                                // 2022.08.01 ADD:実際適応
                                else if (target == ApplyAvatarTarget.Operation || target == ApplyAvatarTarget.PreviewAndOperation)
                                {
                                    var tempObj = vroid;

                                    vroid = InstantiateOriginalAvatar(false, tempObj);
                                    tempObj.SetActive(false);

                                    avatar = vroid;

                                    vroid = InstantiateOriginalAvatar(false, avatar);

                                    SaveAndApply(avatarType, tempObj, () =>
                                    {
                                        onComplete?.Invoke();
                                    });
                                }

                                Destroy(vroid);
                            });
                        }
                        break;
                    }

                case PopupAvatarListView.AvatarType.VRoidDownloadLicense:
                    {
                        if (AppConfig.VRoidEnabled)
                        {
                            // The binary code holds JSON carrying the download license id and
                            // personality name.
                            VRoidSDK.VRoidInfo vroidInfo = JsonUtility.FromJson<VRoidSDK.VRoidInfo>(info.binaryCode);

                            // Whatever the target, the loaded object becomes the preview. Only the
                            // Preview target calls onComplete, and no live model is applied here.
                            VRoidSDK.VRoidLoader.Instance.GetOtherVroidObj2(vroidInfo.downloadLicenseID, vroidInfo.personalityName, vroid =>
                            {
                                Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);

                                DestroyAvatar();
                                avatar = vroid;
                                vroid = InstantiateOriginalAvatar(false, avatar);

                                if (target == ApplyAvatarTarget.Preview)
                                {
                                    onComplete?.Invoke();
                                }

                                Destroy(vroid);
                            });
                        }
                        break;
                    }

                case PopupAvatarListView.AvatarType.Vrc:
                    {
                        if (AppConfig.VRCEnabled)
                        {
                            // VRC loads reuse the bundle callback.
                            VrcAvatarLoadManager.Instance.StartLoad(info.binaryCode, clbk);
                        }
                        break;
                    }

                // Switches back to the default avatar in slot 1: the external avatar is dropped
                // and the saved slot set to 1. CreateAvatar then builds and loads the default
                // avatar before the target is handled.
                case PopupAvatarListView.AvatarType.DefaultAvatarCustom:
                    {
                        DestroyAvatar();
                        ResetOriginalAvatar();
                        SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.saveDataSlotNum = 1;
                        SetReferenceSlot(1);
                        await CreateAvatar();

                        if (target == ApplyAvatarTarget.Preview)
                        {
                            onComplete?.Invoke();
                        }
                        else if (target == ApplyAvatarTarget.Operation || target == ApplyAvatarTarget.PreviewAndOperation)
                        {
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetOriginalAvatarInfo(null);
                            // For Operation targets, the server is told that slot
                            // SAVE_DATA_SLOT_COUNT is in use. Then the player's avatar is
                            // requested with an empty code and -1, and the loading state is turned
                            // off before onComplete.
                            DefaultAvatarContainer.LastAvatarUpdate.Request("", SAVE_DATA_SLOT_COUNT, "", async () =>
                            {
                                await SingletonMonoBehaviour<IW_Bridge>.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, "", -1,
                                    IW_Bridge.CONFIG.PLAYER);
                                Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.SetLoadingState(false);

                                onComplete?.Invoke();
                            });
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Clones gobj before moving it, so the returned clone is made at gobj's earlier pose. gobj
        /// itself is placed under previewParent, set up with the chosen motion, given a body camera
        /// focus at its hips bone and put on the local layer. Callers decide whether the clone is
        /// kept or destroyed.
        /// </summary>
        private GameObject InstantiateOriginalAvatar(bool femaleMotion, GameObject gobj)
        {

            // 2022.08.08 追加:以下の処理はEventSystemManager.Awakeで呼び出しているのだが先に呼び出されて
            //                 感情表現などのUIも登録され配置されていないとバグるので対応
            if (previewParent == null)
            {
                return null;
            }

            GameObject original = UnityEngine.Object.Instantiate(gobj);
            gobj.transform.SetParent(previewParent, false);
            gobj.transform.position = previewParent.position;

            // ==================== ここからオーバーライドアバター用追加処理
            gobj.transform.localScale = Vector3.one;
            if (gobj.gameObject.name.Contains("vrcapp"))
            {
                gobj.transform.localScale = Vector3.one * 0.01f;
            }
            IW_Bridge.OriginalAvatarSetUp(femaleMotion, gobj);

            var animator = gobj.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                // Only avatars with a humanoid hips bone reset the camera targets and focus on the
                // body.
                var hipsTrans = animator.GetBoneTransform(HumanBodyBones.Hips);
                if (hipsTrans != null)
                {
                    var instance = Delta.Ui.Common.MenuSingleton<DefaultAvatarMenu>.Instance.cameraSetting;
                    instance.ResetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.MAX);
                    instance.SetCameraFocus(DefaultAvatarCustomizeUICameraControl.Type.BODY, hipsTrans);
                    instance.SetCamera(DefaultAvatarCustomizeUICameraControl.Type.BODY);
                }
            }
            // ==================== ここまでオーバーライドアバター用追加処理

            gobj.SetLayerRecursively(PLAYER_LOCAL_LAYER);

            return original;
        }

        /// <summary>
        /// Switching gender loads that gender's cached default data into the current work slot, so
        /// earlier edits in that slot are replaced. The load runs as a coroutine started here.
        /// </summary>
        public void SetGender(DefaultAvatar.Gender gender)
        {
            genderIndex = DefaultAvatar.GetGenderInnerIndex(gender);
            StartCoroutine(ApplySaveData(null, SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetDefaultData(gender)));
        }

        /// <summary>
        /// The preset is applied to the wrapper at once, without a reload.
        /// </summary>
        public void SetBodyPreset(int mstDataId)
        {
            wrapper.ApplyBodyPreset(mstDataId);

            saveData.mstAvatarPresetBodyId = mstDataId;
        }

        /// <summary>
        /// The new id is written to saveData before ReloadAvatar because the reload rebuilds the
        /// avatar from saveData. SetFace, SetTops, SetBottoms and SetShoes follow the same order.
        /// </summary>
        public IEnumerator SetHair(int mstDataId)
        {
            SetUpParts(mstDataId, saveData.mstAvatarPartsHairId);

            wrapper.SetHairPartsFileNameByMasterDataId(mstDataId);

            saveData.mstAvatarPartsHairId = mstDataId;

            yield return ReloadAvatar(null);
        }

        public IEnumerator SetFace(int mstDataId)
        {
            SetUpParts(mstDataId, saveData.mstAvatarPartsFaceId);

            wrapper.SetFacePartsFileNameByMasterDataId(mstDataId);

            saveData.mstAvatarPartsFaceId = mstDataId;

            yield return ReloadAvatar(null);
        }

        /// <summary>
        /// Eyebrows need only the accessory dress-up pass rather than a full reload, and the layer
        /// is reapplied to the whole hierarchy afterwards. SetPupil works the same way.
        /// </summary>
        public IEnumerator SetEyebrow(int mstDataId)
        {
            wrapper.SetEyebrowFileNameByMasterDataId(mstDataId);

            saveData.mstAvatarPartsEyebrowId = mstDataId;

            yield return wrapper.DressUpByAccessories(true);
            avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);
        }

        public IEnumerator SetPupil(int mstDataId)
        {
            wrapper.SetPupilFileNameByMasterDataId(mstDataId);

            saveData.mstAvatarPartsPupilId = mstDataId;

            yield return wrapper.DressUpByAccessories(true);
            avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);
        }

        public IEnumerator SetTops(int mstDataId)
        {
            SetUpParts(mstDataId, saveData.mstAvatarPartsTopsId);

            wrapper.SetTopsPartsFileNameByMasterDataId(mstDataId);

            saveData.mstAvatarPartsTopsId = mstDataId;

            yield return ReloadAvatar(null);
        }

        public IEnumerator SetBottoms(int mstDataId)
        {
            SetUpParts(mstDataId, saveData.mstAvatarPartsBottomsId);

            wrapper.SetBottomsPartsFileNameByMasterDataId(mstDataId);

            saveData.mstAvatarPartsBottomsId = mstDataId;

            yield return ReloadAvatar(null);
        }

        public IEnumerator SetShoes(int mstDataId)
        {
            SetUpParts(mstDataId, saveData.mstAvatarPartsShoesId);

            wrapper.SetShoesPartsFileNameByMasterDataId(mstDataId);

            saveData.mstAvatarPartsShoesId = mstDataId;

            yield return ReloadAvatar(null);
        }

        /// <summary>
        /// After the dress-up pass, the face accessory color already stored in saveData is applied
        /// again to the new accessory.
        /// </summary>
        public IEnumerator SetFaceAccessory(int mstDataId)
        {
            wrapper.SetEyewearAccessoryFileNameByMasterDataId(mstDataId);

            saveData.mstAvatarPartsAccessoryFaceId = mstDataId;

            yield return wrapper.DressUpByAccessories(true);
            this.avatar.SetLayerRecursively(PLAYER_LOCAL_LAYER);

            SetAccessoryFaceColor(saveData.mstAvatarPartsAccessoryFaceColorPaletteId);
        }

        /// <summary>
        /// The color coroutine is started but not waited for, so saveData holds the new id before
        /// the texture update finishes. The other color setters behave the same way.
        /// </summary>
        public void SetHairColor(int mstDataId)
        {
            wrapper.SetColorByMasterDataId(TextureCreator.Type.Hair, mstDataId);
            StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Hair));
            saveData.mstAvatarPartsHairColorPaletteId = mstDataId;
        }

        public void SetEyebrowColor(int mstDataId)
        {
            wrapper.SetColorByMasterDataId(TextureCreator.Type.Eyebrow, mstDataId);
            StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Eyebrow));
            saveData.mstAvatarPartsEyebrowColorPaletteId = mstDataId;
        }

        public void SetPupilColor(int mstDataId)
        {
            wrapper.SetColorByMasterDataId(TextureCreator.Type.Pupil, mstDataId);
            StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Pupil));
            saveData.mstAvatarPartsPupilColorPaletteId = mstDataId;
        }

        public void SetTopsColor(int mstDataId)
        {
            wrapper.SetColorByMasterDataId(TextureCreator.Type.Tops, mstDataId);
            StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Tops));
            saveData.mstAvatarPartsTopsColorPaletteId = mstDataId;
        }

        public void SetBottomsColor(int mstDataId)
        {
            wrapper.SetColorByMasterDataId(TextureCreator.Type.Bottoms, mstDataId);
            StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Bottoms));
            saveData.mstAvatarPartsBottomsColorPaletteId = mstDataId;
        }

        public void SetShoesColor(int mstDataId)
        {
            wrapper.SetColorByMasterDataId(TextureCreator.Type.Shoes, mstDataId);
            StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.Shoes));
            saveData.mstAvatarPartsShoesColorPaletteId = mstDataId;
        }

        public void SetAccessoryFaceColor(int mstDataId)
        {
            wrapper.SetColorByMasterDataId(TextureCreator.Type.AccessoryFace, mstDataId);
            StartCoroutine(wrapper.ApplyColor(TextureCreator.Type.AccessoryFace));
            saveData.mstAvatarPartsAccessoryFaceColorPaletteId = mstDataId;
        }

        private void SetUpParts(int setUpPartsId, int wearingPatrsId)
        {
        }

        /// <summary>
        /// Looks up the worn part's view record. For each of hair, face, tops, bottoms and shoes
        /// that the record marks as not viewable, it puts back the current gender's default part in
        /// both the wrapper and saveData. For example, tops whose view record has
        /// view_parts_bottoms false reset the bottoms to defaultSetting's bottoms id. A part
        /// without a positive view parts id changes nothing.
        /// </summary>
        public void ResolutionSamePartsChange(int wearingClothesMstDataId)
        {
            var checkParts = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(wearingClothesMstDataId, DefaultAvatar.GetGenderByIndex(genderIndex));

            if (checkParts != null
                && checkParts.mst_avatar_view_parts_id > 0)
            {
                var viewPartRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(checkParts.mst_avatar_view_parts_id);

                if (!viewPartRecord.view_parts_hair)
                {
                    wrapper.SetHairPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsHairId);
                    saveData.mstAvatarPartsHairId = defaultSetting.mstAvatarPartsHairId;
                }

                if (!viewPartRecord.view_parts_face)
                {
                    wrapper.SetFacePartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsFaceId);
                    saveData.mstAvatarPartsFaceId = defaultSetting.mstAvatarPartsFaceId;
                }

                if (!viewPartRecord.view_parts_tops)
                {
                    wrapper.SetTopsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsTopsId);
                    saveData.mstAvatarPartsTopsId = defaultSetting.mstAvatarPartsTopsId;
                }

                if (!viewPartRecord.view_parts_bottoms)
                {
                    wrapper.SetBottomsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsBottomsId);
                    saveData.mstAvatarPartsBottomsId = defaultSetting.mstAvatarPartsBottomsId;
                }

                if (!viewPartRecord.view_parts_shoes)
                {
                    wrapper.SetShoesPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsShoesId);
                    saveData.mstAvatarPartsShoesId = defaultSetting.mstAvatarPartsShoesId;
                }
            }
        }

        /// <summary>
        /// Answers whether a worn part's view record allows the category of the part being put on.
        /// </summary>
        private delegate bool CheckCombination(AvatarViewPartsRecord viewPartsRecord);

        /// <summary>
        /// The reverse of ResolutionSamePartsChange: each worn part among hair, face, tops, bottoms
        /// and shoes is reverted to the gender default when its own view record doesn't allow the
        /// new part's category. Parts are checked in that order, and each check reads saveData
        /// after any earlier resets.
        /// </summary>
        public void ResolutionCombinationParts(int mstDataId)
        {
            var checkParts = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(mstDataId, DefaultAvatar.GetGenderByIndex(genderIndex));

            var checkCombinationCallback = new CheckCombination(viewPartsRecord =>
            {
                // Each category id selects the matching view flag; a category not listed counts as
                // allowed.
                if (checkParts.mst_category_id == 1001002)
                {
                    return viewPartsRecord.view_parts_hair;
                }
                else if (checkParts.mst_category_id == 1001003)
                {
                    return viewPartsRecord.view_parts_face;
                }
                else if (checkParts.mst_category_id == 1001004)
                {
                    return viewPartsRecord.view_parts_tops;
                }
                else if (checkParts.mst_category_id == 1001005)
                {
                    return viewPartsRecord.view_parts_bottoms;
                }
                else if (checkParts.mst_category_id == 1001006)
                {
                    return viewPartsRecord.view_parts_socks;
                }
                else if (checkParts.mst_category_id == 1001007)
                {
                    return viewPartsRecord.view_parts_shoes;
                }

                return true;
            });

            //-------
            var partsRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsHairId, DefaultAvatar.GetGenderByIndex(genderIndex));

            if (partsRecord != null
                && partsRecord.mst_avatar_view_parts_id > 0)
            {
                var viewPartRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(partsRecord.mst_avatar_view_parts_id);

                // For example, a new part in category 1001004 checks view_parts_tops; if the worn
                // hair's record has that flag false, the hair returns to defaultSetting's hair id.
                if (!checkCombinationCallback(viewPartRecord))
                {
                    wrapper.SetHairPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsHairId);
                    saveData.mstAvatarPartsHairId = defaultSetting.mstAvatarPartsHairId;
                }
            }

            //-------
            partsRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsFaceId, DefaultAvatar.GetGenderByIndex(genderIndex));

            if (partsRecord != null
                && partsRecord.mst_avatar_view_parts_id > 0)
            {
                var viewPartRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(partsRecord.mst_avatar_view_parts_id);

                if (!checkCombinationCallback(viewPartRecord))
                {
                    wrapper.SetFacePartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsFaceId);
                    saveData.mstAvatarPartsFaceId = defaultSetting.mstAvatarPartsFaceId;
                }
            }

            //-------
            partsRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsTopsId, DefaultAvatar.GetGenderByIndex(genderIndex));

            if (partsRecord != null
                && partsRecord.mst_avatar_view_parts_id > 0)
            {
                var viewPartRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(partsRecord.mst_avatar_view_parts_id);

                if (!checkCombinationCallback(viewPartRecord))
                {
                    wrapper.SetTopsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsTopsId);
                    saveData.mstAvatarPartsTopsId = defaultSetting.mstAvatarPartsTopsId;
                }
            }

            //-------
            partsRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsBottomsId, DefaultAvatar.GetGenderByIndex(genderIndex));

            if (partsRecord != null
                && partsRecord.mst_avatar_view_parts_id > 0)
            {
                var viewPartRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(partsRecord.mst_avatar_view_parts_id);

                if (!checkCombinationCallback(viewPartRecord))
                {
                    wrapper.SetBottomsPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsBottomsId);
                    saveData.mstAvatarPartsBottomsId = defaultSetting.mstAvatarPartsBottomsId;
                }
            }

            //-------
            partsRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(saveData.mstAvatarPartsShoesId, DefaultAvatar.GetGenderByIndex(genderIndex));

            if (partsRecord != null
                && partsRecord.mst_avatar_view_parts_id > 0)
            {
                var viewPartRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(partsRecord.mst_avatar_view_parts_id);

                if (!checkCombinationCallback(viewPartRecord))
                {
                    wrapper.SetShoesPartsFileNameByMasterDataId(defaultSetting.mstAvatarPartsShoesId);
                    saveData.mstAvatarPartsShoesId = defaultSetting.mstAvatarPartsShoesId;
                }
            }
        }

        /// <summary>
        /// Applies a coordinate's tops, bottoms and shoes together while renderers are hidden,
        /// reloads, then records the coordinate id. An id with no record for the current gender
        /// changes nothing.
        /// </summary>
        public IEnumerator SetCoordinate(int mstDataId)
        {
            var check_record = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetCoordinateRecordById(mstDataId, DefaultAvatar.GetGenderByIndex(genderIndex));

            if (check_record != null)
            {
                // Renderers stay hidden while the three parts change; ReloadAvatar's load callback
                // also turns them back on.
                wrapper.SetRendererEnabled(false);

                wrapper.SetTopsPartsFileNameByMasterDataId(check_record.mst_avatar_parts_tops_id);
                saveData.mstAvatarPartsTopsId = check_record.mst_avatar_parts_tops_id;

                wrapper.SetBottomsPartsFileNameByMasterDataId(check_record.mst_avatar_parts_bottoms_id);
                saveData.mstAvatarPartsBottomsId = check_record.mst_avatar_parts_bottoms_id;

                wrapper.SetShoesPartsFileNameByMasterDataId(check_record.mst_avatar_parts_shoes_id);
                saveData.mstAvatarPartsShoesId = check_record.mst_avatar_parts_shoes_id;

                yield return ReloadAvatar(null);

                // The coordinate id is recorded only after the reload finishes.
                saveData.mstAvatarCoordinateId = mstDataId;

                wrapper.SetRendererEnabled(true);
            }
        }

        /// <summary>
        /// Same view record check as ResolutionSamePartsChange, but hidden categories get
        /// DEACTIVE_PARTS_ID (-1) instead of the default part. For example, a part whose record has
        /// view_parts_hair false sets the hair id to -1.
        /// </summary>
        public void DeactivePartsByViewMaster(int mstDataId)
        {
            var check_parts = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(mstDataId, DefaultAvatar.GetGenderByIndex(genderIndex));

            if (check_parts != null
                && check_parts.mst_avatar_view_parts_id > 0)
            {
                var viewparts_record = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetViewPartsRecordById(check_parts.mst_avatar_view_parts_id);

                if (!viewparts_record.view_parts_hair)
                {
                    wrapper.SetHairPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
                    saveData.mstAvatarPartsHairId = DEACTIVE_PARTS_ID;
                }

                if (!viewparts_record.view_parts_face)
                {
                    wrapper.SetFacePartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
                    saveData.mstAvatarPartsFaceId = DEACTIVE_PARTS_ID;
                }

                if (!viewparts_record.view_parts_tops)
                {
                    wrapper.SetTopsPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
                    saveData.mstAvatarPartsTopsId = DEACTIVE_PARTS_ID;
                }

                if (!viewparts_record.view_parts_bottoms)
                {
                    wrapper.SetBottomsPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
                    saveData.mstAvatarPartsBottomsId = DEACTIVE_PARTS_ID;
                }

                if (!viewparts_record.view_parts_shoes)
                {
                    wrapper.SetShoesPartsFileNameByMasterDataId(DEACTIVE_PARTS_ID);
                    saveData.mstAvatarPartsShoesId = DEACTIVE_PARTS_ID;
                }
            }
        }

        /// <summary>
        /// Only the field changes; the preview is not reloaded until CreateAvatar or
        /// ApplyOriginalAvatar runs.
        /// </summary>
        public void SetOriginalAvatar(AvatarInfo info)
        {
            originalAvatarInfo = info;
        }

        public void ResetOriginalAvatar()
        {
            originalAvatarInfo = null;
        }

        /// <summary>
        /// Finds the work slot whose slotNo equals slotIndex and stores a clone of its data in the
        /// keep slot at the same array position. This relies on Initialize building both arrays in
        /// the same order; for example, slotIndex 1 copies position 0. It stops at the first match.
        /// </summary>
        public void CopyWorkSlotToKeepSlot(int index)
        {
            for (var i = 0; i < workSlots.Length; i++)
            {
                if (workSlots[i].slotNo == slotIndex)
                {
                    keepSlots[i].defaultAvatar = workSlots[i].defaultAvatar.Clone();
                    break;
                }
            }
        }

        /// <summary>
        /// The undo direction: the keep slot whose slotNo equals slotIndex is cloned back over the
        /// work slot at the same position, dropping unsaved edits.
        /// </summary>
        public void CopyKeepSlotToWorkSlot(int index)
        {
            for (var i = 0; i < workSlots.Length; i++)
            {
                if (keepSlots[i].slotNo == slotIndex)
                {
                    workSlots[i].defaultAvatar = keepSlots[i].defaultAvatar.Clone();
                    break;
                }
            }
        }

        /// <summary>
        /// Restores every work slot from the keep slot at the same position, each as a separate
        /// clone.
        /// </summary>
        public void CopyAllKeepSlotToWorkSlot()
        {
            for (var i = 0; i < workSlots.Length; i++)
            {
                workSlots[i].defaultAvatar = keepSlots[i].defaultAvatar.Clone();
            }
        }
    }
}
