/*
 * Runs a one-time OS check when constructed. If the Windows version string does not report Windows
 * 10 or 11 with a 64bit token, it opens a three-button warning popup. The popup's OK button
 * invokes the callback, and its link button opens a specification page. In every other case the
 * callback runs at once: under cloud gaming, when the check passes, and on any construction after
 * the first, because versionChecked is static and shared.
 */
using Delta.Core.Language;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Core.Utility
{
    public class OSVersionChecker
    {
        public static bool versionChecked = false;

        public OSVersionChecker(UnityAction callback)
        {
            // 1回チェックしてサポート外のデバイスだったら2回目以降は何もしない
            if (versionChecked || AppConfig.IsCloudGaming)
            {
                callback?.Invoke();
                return;
            }

            // Set before checking, so the warning can appear at most once per process, whether or
            // not the user answers it.
            versionChecked = true;

            if (!CheckOSVersionForWindows())
            {
                string openURL = "";
                string linkText = "";

                // The Zalvivex branch has no effect, because the following if/else overwrites both
                // values for every project except Pike.
                if (AppConfig.projectId == AppConfig.ProjectId.Pike)
                {
                    linkText = "推奨スペックはこちら";
                    openURL = "https://ticket.example/help/28";
                }
                if (AppConfig.projectId == AppConfig.ProjectId.Pike)
                {
                    linkText = "必要なスペックはこちら";
                    openURL = "https://help.example/hc/ja/articles/900003282486";
                }
                else
                {
                    linkText = "推奨スペックはこちら";
                    openURL = "https://ticket.example/help/28";
                }

                var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_3Button", false);
                // If the popup cannot be opened, nothing invokes the callback.
                if (popup != null)
                {
                    var localize = ApplicationLanguage.Instance.Localiz;
                    string title = localize.GetSystemText("text_system_common_warning");
                    // The OS string is inserted verbatim, so the user sees exactly what
                    // SystemInfo.operatingSystem reports.
                    string text = $"この端末のOSは {UnityEngine.SystemInfo.operatingSystem} です。\n\n必要動作環境を満たしていないスペックの可能性があります。\n動作の保証やサポートの適用外となる場合がありますのでご了承ください。";
                    Common3ButtonPopup comp = (Common3ButtonPopup)popup;
                    // The callback runs only from the OK button. The middle button slot is passed
                    // as null, and the link button only opens the URL.
                    comp.Initialize(title, text,
                        new Common3ButtonPopup.Param(localize.GetSystemText("text_system_common_button_ok"), () => { callback?.Invoke(); }, true, "se_common_ok", -1f),
                        null,
                        new Common3ButtonPopup.Param(linkText, () =>
                        {
                            // Keeps an empty URL from being passed to Application.OpenURL.
                            if (!string.IsNullOrEmpty(openURL))
                            {
                                Application.OpenURL(openURL);
                            }
                        }, false, "se_common_ok", 460));
                }
            }
            else
            {
                callback?.Invoke();
            }

        }

        /// <summary>
        /// Lower-cases the OS string and splits it on single spaces. It passes only when the first
        /// token is "windows", the second is "10" or "11", and some token equals "64bit". A string
        /// such as "Windows 11 (10.0.22000) 64bit" passes, while a Windows 7 string or any
        /// non-Windows string returns false.
        /// </summary>
        private bool CheckOSVersionForWindows()
        {
            // https://docs.unity3d.com/ja/current/ScriptReference/SystemInfo-operatingSystem.html
            string[] osVersion = SystemInfo.operatingSystem.ToLower().Split(' ');
            bool okFlag = false;

            // Windows 10,11以外
            if (osVersion.Length >= 2 && osVersion[0] == "windows")
            {
                if (osVersion[1] == "10" || osVersion[1] == "11")
                {
                    //以降、特定のサポートバージョンに限定することが可能(例：20H2～22H2)
                    foreach (string buildStr in osVersion)
                    {
                        if (buildStr == "64bit")
                        {
                            okFlag = true;
                            break;
                        }
                    }
                }
            }
            return okFlag;
        }
        /// <summary>
        /// Passes when the tokens start with "mac", "os", "x" and the fourth parses as a
        /// System.Version of at least 10.13; for example, 10.15.7 passes and 10.12.6 fails. Because
        /// of the &amp;&amp; order, the version is parsed only after the three prefix tokens match.
        /// </summary>
        private bool CheckOSVersionForMac()
        {
            // https://docs.unity3d.com/ja/current/ScriptReference/SystemInfo-operatingSystem.html
            System.Version supportedVersion = new System.Version("10.13");
            string[] osVersion = SystemInfo.operatingSystem.ToLower().Split(' ');
            bool okFlag = false;

            // Mac OS X 10.13以外
            if (osVersion.Length >= 4 && osVersion[0] == "mac" && osVersion[1] == "os" && osVersion[2] == "x" &&
                new System.Version(osVersion[3]).CompareTo(supportedVersion) >= 0)
            {
                okFlag = true;
            }

            return okFlag;
        }
    }
}
