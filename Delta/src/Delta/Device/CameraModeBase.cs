/*
 * Base for camera modes. A mode exposes its CameraMode, a view type, the current camera with its
 * follow and look-at targets, and zoom and selfie flags that other code sets and reads. Subclasses
 * implement initialization, per-update handling, view switching and camera shutdown. The shared
 * helpers reset zoom, aim the current camera and supply movement directions, and disabling the
 * component always calls DisableAllCamera.
 */
using System.Collections;
using UnityEngine;
using Delta.Cinemachine;
using Delta.Core.Utility;

namespace Delta.Device
{
    public abstract class CameraModeBase : MonoBehaviour
    {
        #region Variable
        /// <summary> モード </summary>
        public abstract CameraMode Mode { get; }
        /// <summary> カメラビュー状態 </summary>
        protected CameraViewType viewType;

        // カメラ操作フラグ
        public bool zoomIn { get; set; }
        public bool zoomOut { get; set; }
        public bool isSelfieCam { get; set; }
        public Transform CurrentFollowTransform { get; set; }
        public Transform CurrentLookAtTransform { get; set; }
        public CameraBase CurrentCamera { get; set; }
        public CameraViewType ViewType { get { return viewType; } }
        #endregion

        #region Abstract
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="obj">可変個引数パラメータ</param>
        public abstract void Initialize( object obj = null );
        /// <summary>
        /// カメラモード変更時に呼ぶ
        /// </summary>
        public abstract void OnChangeCameraMode();
        /// <summary>
        /// カメラモード更新
        /// </summary>
        /// <param name="onGui">GUI表示中か否か</param>
        public abstract void CameraModeUpdate( bool onGui );
        /// <summary>
        /// カメラ強制リセット
        /// </summary>
        public abstract void ForceCameraLookAt();
        /// <summary>
        /// 操作方法設定
        /// </summary>
        public abstract void SetControllType();
        /// <summary>
        /// ビュー切り替え
        /// </summary>
        /// <param name="viewType">ビュー状態</param>
        public abstract void ChangeViewType( CameraViewType viewType );
        /// <summary>
        /// 全てのカメラを非アクティブ化
        /// </summary>
        protected abstract void DisableAllCamera();
        #endregion

        #region Virtual
        public virtual void ResetInputValue()
        {
        }

        /// <summary>
        /// Zoom 0 returns the current camera to its default FOV. The controller reset runs only
        /// when MoveController.Instance is a MoveControllerNonVR, since as yields null otherwise.
        /// </summary>
        public virtual void ResetCameraMode()
        {
            CurrentCamera?.Zoom( 0 );
            ( MoveController.Instance as MoveControllerNonVR )?.ResetCameraZoom();
        }

        public virtual void UnsetCurrentCameraLookAt()
        {
            CurrentCamera?.SetLookAt( null );
        }
        public virtual void SetCurrentViewType()
        {
            ChangeViewType( viewType );
        }

        /// <summary>
        /// CurrentCamera must be set whenever a look-at target exists; with no target this returns
        /// without touching the camera.
        /// </summary>
        public void CameraLookAt()
        {
            if( CurrentLookAtTransform == null )
            {
                return;
            }
            CurrentCamera.LookAt( CurrentLookAtTransform );
        }

        public virtual Vector3 GetCameraForward()
        {
            // 覗き込んだ時もカメラの向きに左右されたくないので,スクリーン表示中以外はlookAtの向きを返す
            if( DeviceTypeManager.Instance.device >= DeviceTypeManager.Device.Vive
                && !DeviceTypeManager.Instance.ui3D )
            {
                // Returns the normalized direction from the camera to the look target, falling
                // back to world forward when either is missing. The device check compares enum
                // order, so it covers Vive and every member declared after it.
                if( CurrentLookAtTransform == null || CurrentCamera == null )
                {
                    return Vector3.forward;
                }
                return (CurrentLookAtTransform.position - CurrentCamera.transform.position).normalized;
            }
            else
            {
                if( DeviceTypeManager.Instance.Camera_ == null )
                {
                    return Vector3.forward;
                }
                // Otherwise the device manager's camera decides, falling back to world forward.
                return DeviceTypeManager.Instance.Camera_.transform.forward;
            }
        }

        public virtual Vector3 GetCameraRight()
        {
            // Unity's bool conversion treats a destroyed camera like null, so both cases fall back
            // to world right.
            if( !CurrentCamera )
            {
                return Vector3.right;
            }
            return CurrentCamera.transform.right;
        }
        #endregion

        /// <summary>
        /// Must be run through StartCoroutine; it waits one frame before deactivating obj.
        /// </summary>
        protected IEnumerator DelayDisableObject( GameObject obj )
        {
            yield return null;
            obj.SetActive( false );
        }

        protected void OnDisable()
        {
            // Each subclass decides what deactivating its cameras means; this hook runs whenever
            // the mode component is disabled.
            DisableAllCamera();
        }
    }
}
