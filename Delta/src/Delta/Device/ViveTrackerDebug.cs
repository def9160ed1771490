/*
 * Debug controls for VIVE trackers. One call shows or hides every tracker model. Another activates
 * or deactivates every tracker object, picks out the left and right foot trackers by comparing
 * GameObject names with lFootObjName and rFootObjName, and hands their transforms to
 * MoveController. A third call switches a single foot tracker in MoveController without changing
 * which objects are active.
 */
using Delta.Core.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Device
{
    public class ViveTrackerDebug : MonoBehaviour
    {
        [SerializeField]
        [Header("トラッカーのオブジェクト")]
        private List<GameObject> trackers = null;

        [SerializeField]
        [Header("トラッカーのモデル")]
        private List<GameObject> trackerModels = null;
        bool isTrackerActive = false;
        bool isModelView = true;

        public string lFootObjName;
        public string rFootObjName;

        //モデルの表示/非表示
        public void ChangeTrackerViewModels(bool flag)
        {
            isModelView = flag;
            for (int trackerNum = 0; trackerNum < trackerModels.Count; trackerNum++)
            {
                trackerModels[trackerNum].SetActive(isModelView);
            }
        }


        //トラッカーを使用して移動するかどうか
        public void ChangeTrackerActive(bool flag)
        {
            // Foot transforms stay null when no tracker name matches; with duplicate names the
            // last match wins.
            Transform lFoot = null, rFoot = null;

            isTrackerActive = flag;
            for (int trackerNum = 0; trackerNum < trackers.Count; trackerNum++)
            {
                trackers[trackerNum].SetActive(isTrackerActive);

                if(trackers[trackerNum].name == lFootObjName)
                {
                    lFoot = trackers[trackerNum].transform;
                }
                if (trackers[trackerNum].name == rFootObjName)
                {
                    rFoot = trackers[trackerNum].transform;
                }
            }

            // The feet are passed whether flag is true or false.
            SingletonMonoBehaviour<MoveController>.Instance.ChangeTrackerSetting(flag, lFoot, rFoot);
        }

        //個別でトラッカーの使用を切り替える
        public void ChangeTrackerActiveIndividually(int trackerNum,bool flag)
        {
            // An out-of-range index is ignored without a message.
            if (trackerNum >= 0 && trackerNum <= trackers.Count - 1)
            {
                string trackerName = trackers[trackerNum].name;

                // Example: with trackers named L, R and Waist and foot names L and R, index 2 logs
                // and returns.
                if (!(trackerName == lFootObjName || trackerName == rFootObjName))
                {
                    Debug.Log("今は左足・右足のみ");
                    return;
                }

                //トラッカーの種類
                MoveController.TrackingType trackingType =
                    trackerName == lFootObjName ? MoveController.TrackingType.LFOOT : MoveController.TrackingType.RFOOT;

                //トラッカーのGameObjectを渡す
                Transform tras = flag ? trackers[trackerNum].transform : null; 

                // When disabling, a null transform is passed instead of the tracker's.
                SingletonMonoBehaviour<MoveController>.Instance.ChangeTrackerSettingIndividually(trackingType, flag, tras);

            }
        }
    }
}
