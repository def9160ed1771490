/*
 * Stores a notify kind and a list of named parameters, each holding int, float and string lists.
 * FindParameter and the Get* helpers read values by name and position, with 0 or an empty string
 * as the fallback, while SetParameter keeps one entry per name. Each Change* call sets NotifyType
 * and then replaces its own named parameter, and ChangeWildCardDefault undoes all of them at once.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Tells this client's own UI to do something (NotifyType); nothing is sent. Its values are
    /// named parameters (FindParameter). A wild-card notify (a share-content frame) is changed at
    /// run time into a web view, browser, PDF, image, share camera, 3D or PDF viewer notify by the
    /// Change* calls, which set its kind and values.
    /// </summary>
    public class IW_GimmickAction_LocalNotify : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        [System.Serializable]
        public class Parameter
        {
            /// <summary>
            /// Each Change* call fixes what the list positions mean; for example PDF keeps the url
            /// in StringParams[0] and pdfIndex, isSync and isAvailableToAllUsers in IntParams[0] to
            /// [2].
            /// </summary>
            public string Name = "";
            public List<int> IntParams = new List<int>();
            public List<float> FloatParams = new List<float>();
            public List<string> StringParams = new List<string>();
        }

        //--------------------------------------------------------------
        const string WEB_VIEW_URL = "WebViewURL";
        /// <summary>
        /// The first seven names are written by Change* calls, while InquiryPostName and
        /// InterphoneName are only read here.
        /// </summary>
        const string BROWSER_URL = "BrowserURL";
        const string IMAGE_URL = "ImageURL";
        const string PDF = "PDF";
        const string PIKE_VIEWER = "PikeViewer";
        const string SHARE_CAMERA = "ShareCamera";
        const string ADV_PRO = "ADVPro";
        const string INQUIRY_POST_NAME = "InquiryPostName";
        const string INTERPHONE_NAME = "InterphoneName";

        /// <summary>
        /// Every NotifyType a Change* call sets is in this list, so a changed notify still counts
        /// as a wild card and can be changed again.
        /// </summary>
        static readonly IW_LocalNotifyType[] wildCardTypes_ =
        {
            IW_LocalNotifyType.Advocacy_WildCard,
            IW_LocalNotifyType.Advocacy_WildCard_Setting,
            IW_LocalNotifyType.Advocacy_WildCard_Mute,
            IW_LocalNotifyType.Advocacy_WildCard_WebURL,
            IW_LocalNotifyType.Advocacy_WildCard_ModelURL,
            IW_LocalNotifyType.Advocacy_WildCard_ThreeD,
            IW_LocalNotifyType.LocalNotifyTypePD_Pike,
            IW_LocalNotifyType.ShareCamera,
            IW_LocalNotifyType.ShareCameraTest,
        };

        //--------------------------------------------------------------
        public IW_LocalNotifyType NotifyType = IW_LocalNotifyType.None;
        /// <summary>
        /// Serialized, so parameters set in the inspector are kept; entries may be null, and every
        /// lookup skips them.
        /// </summary>
        [SerializeField]
        List<Parameter> parameters_ = new List<Parameter>();
        [SerializeField]
        GameObject[] view3DObjects_ = new GameObject[0];    //3D表示の土台

        //--------------------------------------------------------------
        public bool FindParameter(string name, out Parameter parameter)
        {
            // Returns the first entry with the name; with duplicates the earlier one wins.
            parameter = parameters_.Find(p => p != null && p.Name == name);
            return parameter != null;
        }

        //--------------------------------------------------------------
        string GetString(string name, int index = 0)
        {
            // A missing name or an index past the end gives an empty string rather than an error.
            return FindParameter(name, out var p) && index < p.StringParams.Count ? p.StringParams[index] : "";
        }

        //--------------------------------------------------------------
        Parameter SetParameter(string name, int[] ints, float[] floats, params string[] strings)
        {
            // Removes every entry of the name before adding, so afterwards there is exactly one,
            // placed at the end of the list.
            parameters_.RemoveAll(p => p != null && p.Name == name);
            var parameter = new Parameter { Name = name };
            parameter.IntParams.AddRange(ints);
            parameter.FloatParams.AddRange(floats);
            parameter.StringParams.AddRange(strings);
            parameters_.Add(parameter);
            return parameter;
        }

        //--------------------------------------------------------------
        public bool IsWildCardNotify()
        {
            // A plain membership test; the None default is not in the list, so it gives false.
            return System.Array.IndexOf(wildCardTypes_, NotifyType) >= 0;
        }

        //--------------------------------------------------------------
        // 差し替えを解いて素のワイルドカードに戻す
        public void ChangeWildCardDefault()
        {
            // Leaves InquiryPostName, InterphoneName and any other names untouched.
            NotifyType = IW_LocalNotifyType.Advocacy_WildCard;
            parameters_.RemoveAll(p => p != null && (p.Name == WEB_VIEW_URL || p.Name == BROWSER_URL || p.Name == IMAGE_URL
                || p.Name == PDF || p.Name == PIKE_VIEWER || p.Name == SHARE_CAMERA || p.Name == ADV_PRO));
        }

        //--------------------------------------------------------------
        public void ChangeWebView(string url)
        {
            // Only this kind's parameter is replaced; for example ChangeWebView then ChangeBrowser
            // leaves both URL entries until ChangeWildCardDefault clears them.
            NotifyType = IW_LocalNotifyType.Advocacy_WildCard_Mute;
            SetParameter(WEB_VIEW_URL, new int[0], new float[0], url);
        }

        //--------------------------------------------------------------
        public void ChangeBrowser(string url)
        {
            NotifyType = IW_LocalNotifyType.Advocacy_WildCard_WebURL;
            SetParameter(BROWSER_URL, new int[0], new float[0], url);
        }

        //--------------------------------------------------------------
        public void ChangePDF(string url, int pdfIndex, int isSync, int isAvailableToAllUsers)
        {
            NotifyType = IW_LocalNotifyType.Advocacy_WildCard_ModelURL;
            SetParameter(PDF, new[] { pdfIndex, isSync, isAvailableToAllUsers }, new float[0], url);
        }

        //--------------------------------------------------------------
        public void ChangeImage(string url)
        {
            // An image sets the ShareCamera kind, while the share camera itself sets
            // ShareCameraTest.
            NotifyType = IW_LocalNotifyType.ShareCamera;
            SetParameter(IMAGE_URL, new int[0], new float[0], url);
        }

        //--------------------------------------------------------------
        public void ChangeShareCamera(float distance, int isAvailableToAllUsers, int bitrate)
        {
            // No strings are passed, so IntParams becomes [isAvailableToAllUsers, bitrate] and
            // FloatParams becomes [distance]; the three getters below read those positions.
            NotifyType = IW_LocalNotifyType.ShareCameraTest;
            SetParameter(SHARE_CAMERA, new[] { isAvailableToAllUsers, bitrate }, new[] { distance });
        }

        //--------------------------------------------------------------
        public void ChangeADVPro(string monitorName)
        {
            NotifyType = IW_LocalNotifyType.Advocacy_WildCard_ThreeD;
            SetParameter(ADV_PRO, new int[0], new float[0], monitorName);
        }

        //--------------------------------------------------------------
        public void ChangePikeViewer(string pdfURL, string openURL, int pdfIndex)
        {
            // IntParams holds [pdfIndex] and StringParams holds [pdfURL, openURL], which the two
            // PikeViewer getters read at index 0 and 1.
            NotifyType = IW_LocalNotifyType.LocalNotifyTypePD_Pike;
            SetParameter(PIKE_VIEWER, new[] { pdfIndex }, new float[0], pdfURL, openURL);
        }

        //--------------------------------------------------------------
        public string GetWebViewURL() => GetString(WEB_VIEW_URL);
        public string GetBrowserURL() => GetString(BROWSER_URL);
        public string GetImageURL() => GetString(IMAGE_URL);
        public string GetPikeViewerPDFURL() => GetString(PIKE_VIEWER, 0);
        public string GetPikeViewerOpenURL() => GetString(PIKE_VIEWER, 1);
        public string GetInquiryPostName() => GetString(INQUIRY_POST_NAME);
        public string GetInterphoneName() => GetString(INTERPHONE_NAME);

        //--------------------------------------------------------------
        // 共有カメラを表示する距離（0は距離によらない）
        public float GetShareCameraDistance()
        {
            // With no share camera parameter, or an empty list, each of these getters returns 0.
            return FindParameter(SHARE_CAMERA, out var p) && 0 < p.FloatParams.Count ? p.FloatParams[0] : 0f;
        }

        // 共有カメラを全員が使えるか（1:使える）
        public int GetShareCameraAvailableToAllUser()
        {
            return FindParameter(SHARE_CAMERA, out var p) && 0 < p.IntParams.Count ? p.IntParams[0] : 0;
        }

        // 共有カメラのビットレート（0はイベントの設定）
        public int GetShareCameraBitrate()
        {
            // The bitrate is the second int, so a list with only one entry still gives 0.
            return FindParameter(SHARE_CAMERA, out var p) && 1 < p.IntParams.Count ? p.IntParams[1] : 0;
        }

        //--------------------------------------------------------------
        public GameObject[] GetView3DObjectList()
        {
            // Returns the field's own array, not a copy, so changes to its elements are seen by
            // this component.
            return view3DObjects_;
        }

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_LOCALNOTIFY_CHECK;
        }
    }
}
