/*
 * Shows a shared camera feed on an image and sends clicks on either of its two close colliders to
 * a close action that its owner supplies. Initialize must run before any click so that the
 * callbacks and the monitor name are set; GetShareCameraScreen gives callers the image's game
 * object.
 */
using System;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;


namespace Delta.Ui.GameMenu.ShareContent
{
    public class ShareCameraContentViewer : MonoBehaviour
    {
        [SerializeField]
        private Image                     screen_;
        [SerializeField]
        private UiColliderCallbacker      callbackerCloseBase;
        [SerializeField]
        private UiColliderCallbacker      callbackerCloseScreen;

        private string attachMonitorName_;
        private Action parentCloseAction_;


        public string GetMonitorName
        {
            get { return attachMonitorName_; }
        }


        /// <summary>
        /// Both colliders share the same handler. If closeAction is left null, clicks still reach
        /// OnClickedClose but have no effect.
        /// </summary>
        public void Initialize(string monitorName, Action closeAction = null)
        {
            parentCloseAction_ = closeAction;
            attachMonitorName_ = monitorName;
            callbackerCloseBase.Callback = OnClickedClose;
            callbackerCloseScreen.Callback = OnClickedClose;
        }


        public void OnClickedClose()
        {
            if(parentCloseAction_ != null)
            {
                parentCloseAction_.Invoke();
            }
        }


        public GameObject GetShareCameraScreen()
        {
            return screen_.gameObject;
        }
    }
}
