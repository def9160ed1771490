using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// The world's scene cameras, kept off so they do not take the player's view. A camera
    /// action can make one of them the active view (gimmick camera), and a fixed camera area
    /// selects one by its bank id (1 and up; 0 means none) while the avatar is inside.
    /// </summary>
    public class IW_SceneCameraBank : MonoBehaviour, ISceneCameraBank
    {
        //--------------------------------------------------------------
        List<Camera> cameras_ = new List<Camera>();
        Camera gimmickActiveCamera_ = null;     //カメラアクションで選ばれたカメラ
        int fixedCameraId_ = 0;                 //固定カメラエリアのID（0で無し）

        //--------------------------------------------------------------
        public void AddCamera(Camera camera)
        {
            if (camera != null && !cameras_.Contains(camera))
            {
                cameras_.Add(camera);
            }
        }

        //--------------------------------------------------------------
        public void SetGimmickActiveCamera(Camera camera)
        {
            gimmickActiveCamera_ = camera;
        }

        public void ResetGimmickActiveCamera()
        {
            gimmickActiveCamera_ = null;
        }

        // 固定カメラエリアに入った（0で出た）
        public void EnteringFixedCameraArea(int id)
        {
            fixedCameraId_ = id;
        }

        //--------------------------------------------------------------
        // 表示に使うカメラ。無ければnull
        public Camera GetSelectedCamera(bool allowGimmickCamera)
        {
            if (allowGimmickCamera && gimmickActiveCamera_ != null)
            {
                return gimmickActiveCamera_;
            }
            if (0 < fixedCameraId_ && fixedCameraId_ <= cameras_.Count)
            {
                return cameras_[fixedCameraId_ - 1];
            }
            return null;
        }

        //--------------------------------------------------------------
        // 毎フレームの後処理：消えたカメラを外す
        public void LateExecute()
        {
            cameras_.RemoveAll(c => c == null);
        }
    }
}
