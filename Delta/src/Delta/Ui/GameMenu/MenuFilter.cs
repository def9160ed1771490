/*
 * Filter menu window. Initialize fills the scroll view from a JSON resource, and clicking an entry
 * assigns that entry's post-processing profile to a camera's volume. On devices below QuestVR2D,
 * or in 3D UI mode, the layer and volume come from the project's photo camera. Otherwise they come
 * from the device camera. Close waits for the popup animation, and NoneFilterSet resets both the
 * device camera's profile and the selection to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Delta.Ui.Common;
using Delta.Core.Utility;
using UnityEngine.Rendering.PostProcessing;


namespace Delta.Ui.GameMenu
{
    public class MenuFilter : MenuBase
    {
        [SerializeField] private FilterScrollView mView = null;
        [SerializeField]
        private Animator popupAnimator = null;

        /// <summary>
        /// Passed to the view on each Open to mark the active entry. 1 is the default and is also
        /// the value NoneFilterSet restores.
        /// </summary>
        public int selectFilter { get; set; } = 1;

        public override void Initialize(string option = null)
        {
            FilterList();
        }

        public override void Open()
        {
            base.Open();
            mView.FilterActiveSelect(selectFilter);

            ScrollReset(mView.transform);
        }

        private void OnIconClick(FilterScrollData data)
        {
            // Starts with the device camera's layer. The branch below replaces it with the photo
            // camera's layer for the listed projects, and any other project id keeps the device
            // camera's.
            var layer = Device.DeviceTypeManager.Instance.Camera_?.gameObject.GetComponent<PostProcessLayer>();
            if (Device.DeviceTypeManager.Instance.device < Device.DeviceTypeManager.Device.QuestVR2D || Device.DeviceTypeManager.Instance.ui3D)
            {
                switch (AppConfig.projectId)
                {
                    case AppConfig.ProjectId.Delta:
                    case AppConfig.ProjectId.Life:
                    case AppConfig.ProjectId.Chemistry:
                        layer = SingletonMonoBehaviour<CameraUIManager>.Instance.PhotoCamera?.gameObject.GetComponent<PostProcessLayer>();
                        break;
                    case AppConfig.ProjectId.Pike:
                        layer = SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.PhotoCamera?.gameObject.GetComponentInChildren<PostProcessLayer>(true);
                        layer.enabled = true;
                        break;
                    default:
                        break;
                }
            }

            // Without a layer the click does nothing, and the volume is never touched.
            if (!layer)
            {
                return;
            }

            if(Device.DeviceTypeManager.Instance.device < Device.DeviceTypeManager.Device.QuestVR2D || Device.DeviceTypeManager.Instance.ui3D)
                    {
                        layer.enabled = true;
                        // The two single-layer masks are added, which equals their union as long
                        // as the layers differ. The mask is written only when it differs.
                        if (layer.volumeLayer != LayerMask.GetMask("UI") + LayerMask.GetMask("Delta_PostProcessing"))
                        {
                             layer.volumeLayer = LayerMask.GetMask("UI") + LayerMask.GetMask("Delta_PostProcessing");
                         }
                    }


            var volume = Device.DeviceTypeManager.Instance.Camera_?.gameObject.GetComponentInChildren<PostProcessVolume>();
            if (Device.DeviceTypeManager.Instance.device < Device.DeviceTypeManager.Device.QuestVR2D || Device.DeviceTypeManager.Instance.ui3D)
            {
                switch (AppConfig.projectId)
                {
                    case AppConfig.ProjectId.Delta:
                    case AppConfig.ProjectId.Life:
                    case AppConfig.ProjectId.Chemistry:
                        volume = SingletonMonoBehaviour<CameraUIManager>.Instance.PhotoCamera?.gameObject.GetComponent<PostProcessVolume>();
                        break;
                    case AppConfig.ProjectId.Pike:
                        //pikeの場合
                        volume = SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.PhotoCamera?.gameObject.GetComponentInChildren<PostProcessVolume>(true);
                        volume.enabled = true;
                        break;
                    default:
                        break;
                }
            }

            // Without a volume the click also does nothing, even if the layer was already enabled
            // above.
            if (!volume)
            {
                return;
            }

            // Entry ID 1 clears the profile. On the photo-camera path it also empties the layer's
            // volume mask and disables the layer. The profile at the entry's Path is still loaded
            // below and, if present, assigned.
            if (data.mMaster.ID == 1)
            {
                volume.profile = null;

                if (Device.DeviceTypeManager.Instance.device < Device.DeviceTypeManager.Device.QuestVR2D || Device.DeviceTypeManager.Instance.ui3D)
                {
                    layer.volumeLayer = LayerMask.GetMask("Nothing");//PDT-2663
                    layer.enabled = false;
                }
            }

            var profile = Resources.Load(data.mMaster.Path) as PostProcessProfile;
            // A path that loads no PostProcessProfile leaves the current profile unchanged.
            if (!profile)
            {
                return;
            }

            volume.profile = profile;
        }

        public override void Close()
        {
            StartCoroutine(CloseAsync());
        }

        private IEnumerator CloseAsync()
        {
            // Same close sequence as the emote menu: wait one frame, then wait until layer 0's
            // normalized time reaches 1 before calling base.Close.
            if (popupAnimator != null)
            {
                popupAnimator.Play("MenuWindow_PopUp_Close");
                AnimatorStateInfo animatorState;
                do
                {
                    yield return null;
                    animatorState = popupAnimator.GetCurrentAnimatorStateInfo(0);
                } while (animatorState.normalizedTime < 1);
            }

            base.Close();


            //pikeの場合
            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                //PDT-2663
                if (SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance != null)
                {
                    SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.MoveButtonUIs();
                }

                yield return null;
            }
        }

        private void FilterList()
        {
            var list = new List<FilterScrollData>();
            // Reads the filter list from the Resources text asset "PikeData/FilterData" with
            // JsonUtility. Each entry in datas becomes one scroll item, in file order.
            TextAsset textAsset = Resources.Load<TextAsset>("PikeData/FilterData");
            FilterData filterData = JsonUtility.FromJson<FilterData>(textAsset.text);
            if (filterData != null)
            {
                foreach (FilterData.Data temp in filterData.datas)
                    {
                        list.Add(new FilterScrollData(temp));
                    }
            }
            mView.Initialize(list, -1, NORMEREL.ReuseScroll.GridScrollView<FilterScrollCell, FilterScrollData>.SpecifiedPositionType.FIT);
            mView.OnIconClickFunc = OnIconClick;
        }

        /// <summary>
        /// プレビュー更新開始時からフィルターなし設定するためのメソッド
        /// </summary>
        public void NoneFilterSet()
        {
            // Uses only the device camera's volume, not the photo camera's, and skips it when it
            // is absent.
            var volume = Device.DeviceTypeManager.Instance.Camera_?.gameObject.GetComponentInChildren<PostProcessVolume>();
            if (volume)
            {
                volume.profile = null;
            }

            // フィルターの選択状況を初期化
            selectFilter = 1;
            mView.FilterActiveSelect(selectFilter);

        }
    }
}
