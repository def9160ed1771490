/*
 * Forwards pointer hits on a Vuplex webview surface to the page as clicks, and passes scroll
 * requests straight to the webview.
 */
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using UnityEngine;
using Vuplex.WebView;

namespace Delta.Ui.GameMenu
{
    //wuplex用
    public class UiColliderWebviewVR : UiColliderBase
    {
        [SerializeField] private WebViewPrefab _webViewPrefab;

        public Vector2 HitPos;


        private void Start()
        {
            var deviceTypeManager = SingletonMonoBehaviour<DeviceTypeManager>.Instance;
            // Disables itself on VR devices (any device at or above VR in the enum order) unless
            // 3D UI is on.
            if (deviceTypeManager.device >= DeviceTypeManager.Device.VR && !deviceTypeManager.ui3D)
            {
                this.enabled = false;
            }
        }

        public override void ButtonAction_stay()
        {
            // Records the texture coordinate under the pointer each stay frame; a press clicks at
            // the last recorded point.
            HitPos = Hit.textureCoord;
        }

        public override void ButtonAction_play(Transform t = null)
        {
            // The y axis is flipped between the hit's texture coordinate and the webview point,
            // e.g. a hit at (0.2, 0.9) clicks at (0.2, 0.1).
            _webViewPrefab.WebView.Click(new Vector2(HitPos.x, 1f - HitPos.y));
        }

        public void Scroll(Vector2 scrollDelta)
        {
            _webViewPrefab.WebView.Scroll(scrollDelta);
        }
    }
}
