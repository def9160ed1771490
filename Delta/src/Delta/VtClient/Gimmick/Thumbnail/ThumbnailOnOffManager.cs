/*
 * Each LateUpdate, while in a room and after the bridge has received PDF info, shows or hides each
 * registered thumbnail by its horizontal distance from the avatar. A dictionary records each
 * panel's last shown state, so the bridge gimmick's DisplayThumbnail is called only when that
 * state changes. Initialize registers all panels as off, so the first pass turns on those already
 * in range. Panels with no file name are shown only in gimmick edit mode, and unmanaged panels are
 * skipped. Other methods force a new texture onto shown panels or force a panel off.
 */
using Cysharp.Text;
using IwSdk.Component.Gimmick.Gadget;
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Ui.GameMenu.ShareContent;
using UnityEngine;

namespace Delta.VtClient.Gimmick.Thumbnail
{
    public class ThumbnailOnOffManager : MonoBehaviour
    {
        #region メンバー変数
        private Dictionary<IW_Thumbnail, bool> thumbnailDisplays_ = new Dictionary<IW_Thumbnail, bool>();
        #endregion
        #region メソッド
        private void LateUpdate()
        {
            if (!IWClient.Instance.inRoom)
                return;

            if (!SingletonMonoBehaviour<IW_Bridge>.HasInstance || !SingletonMonoBehaviour<IW_Bridge>.Instance.EndReceivePDFInfo)
                return;

            Vector3 pos = SingletonMonoBehaviour<Delta.Device.MoveManager>.Instance.AvatarPosTransform.position;

            // Looping over a copy of the keys lets the body assign dictionary values without
            // disturbing the enumeration.
            foreach (IW_Thumbnail key in new List<IW_Thumbnail>(thumbnailDisplays_.Keys))
            {
                // Panels with no file name are toggled directly by edit mode, and their dictionary
                // state is never updated.
                if (string.IsNullOrEmpty(key.ThumbnailFileName))
                {
                    if (SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode == true)
                    {
                        if (key.gameObject.activeSelf == false)
                        {
                            key.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if (key.gameObject.activeSelf == true)
                        {
                            key.gameObject.SetActive(false);
                        }
                    }

                    continue;
                }
                else if (key.IsUnmanage == false)
                {
                    float operatingDistance = 0f;
                    // Uses the larger of the panel's own range and the default; for example, own 5
                    // and default 10 gives 10.
                    float defaultOperatingDistance = IW_BridgeGimmick.instance.GetDefaultOperatingDistance;
                    if (key.OperatingDistance > defaultOperatingDistance)
                    {
                        operatingDistance = key.OperatingDistance;
                    }
                    else
                    {
                        operatingDistance = defaultOperatingDistance;
                    }

                    // Zeroing y ignores height difference. The squared comparison avoids a square
                    // root: a panel 12 away with range 10 gives 144 > 100, so it is hidden.
                    Vector3 gimmickPos = key.gameObject.transform.position - pos;
                    gimmickPos.y = 0;
                    if (gimmickPos.sqrMagnitude > operatingDistance * operatingDistance)
                    {
                        // DisplayThumbnail is called only on a change of state, not on every frame
                        // the panel stays out of range.
                        if (thumbnailDisplays_[key])
                        {
                            thumbnailDisplays_[key] = false;
                            DisplayThumbnail(false, IW_BridgeGimmick.instance, key);
                        }
                    }
                    else
                    {
                        if (!thumbnailDisplays_[key])
                        {
                            thumbnailDisplays_[key] = true;
                            DisplayThumbnail(true, IW_BridgeGimmick.instance, key);
                        }
                    }
                }
            }

            // 初期化時は処理させない
            SingletonMonoBehaviour<IW_Bridge>.Instance.isEndFirstTimeThumbnailOnOffCheck = true;
        }

        /// <summary>
        /// アンマネージ状態へのの設定
        /// </summary>
        public void ThumbnailUnManageOnOff(GameObject obj, bool unmanage)
        {
            if (obj != null)
            {
                if (obj.TryGetComponent(out IW_Thumbnail iwThumbnail))
                {
                    if (unmanage)
                    {
                        // Sets the panel off without calling DisplayThumbnail. Indexer assignment
                        // also adds the panel if it was not registered. Because LateUpdate skips
                        // unmanaged panels, a panel within range turns on again on the next pass
                        // after unmanage is lifted.
                        thumbnailDisplays_[iwThumbnail] = false;
                        // サムネイル表示している状態でなくしたら表示もなくなってる
                        iwThumbnail.IsUnmanage = true;
                    }
                    else
                    {
                        // Only the flag is cleared; the display state changes on the next
                        // LateUpdate distance check.
                        iwThumbnail.IsUnmanage = false;
                    }
                }
            }
        }

        public void Clear()
        {
            thumbnailDisplays_.Clear();
        }

        public void Initialize(List<IW_Thumbnail> thumbnails)
        {
            // Clearing first means panels registered before are dropped, and every listed panel
            // starts as not shown.
            thumbnailDisplays_.Clear();
            foreach (IW_Thumbnail thumbnail in thumbnails)
            {
                // Add throws if the list holds the same panel twice or a null entry.
                thumbnailDisplays_.Add(thumbnail, false);
            }
        }

        private void DisplayThumbnail(bool isOn, IW_BridgeGimmick bridgeInstance, IW_Thumbnail display)
        {
            bridgeInstance.DisplayThumbnail(display, isOn);
        }
        /// <summary>
        /// 画像の強制更新
        /// </summary>
        public void ForceReloadAllThumbnail(string thumbName, Texture2D newTexture, bool isNative)
        {
            foreach (var key in new List<IW_Thumbnail>(thumbnailDisplays_.Keys))
            {
                // Only panels with the matching name that are currently shown receive the new
                // texture.
                if (key.ThumbnailFileName == thumbName && thumbnailDisplays_[key] == true)
                {
                    IW_BridgeGimmick.instance.ApplyTexture(newTexture, key, isNative);
                }
            }
        }
        /// <summary>
        /// サムネイルの強制終了処理
        /// </summary>
        public void ForceOff(string thumbName)
        {
            // Skips matching panels that are already off and stops at the first matching panel
            // that was on. Later panels sharing that name are left as they are.
            foreach (var key in new List<IW_Thumbnail>(thumbnailDisplays_.Keys))
            {
                if (key.ThumbnailFileName == thumbName)
                {
                    if (thumbnailDisplays_[key] == false)
                    {
                        continue;
                    }

                    Debug.LogError("強制消し　" + thumbName);
                    thumbnailDisplays_[key] = false;
                    // Turns the panel off through the bridge gimmick after recording it as off, so
                    // a later LateUpdate in range can turn it on again.
                    DisplayThumbnail(false, IW_BridgeGimmick.instance, key);
                    break;
                }
            }
        }
        #endregion
    }
}
