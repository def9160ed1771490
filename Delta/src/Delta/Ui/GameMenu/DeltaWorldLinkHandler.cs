/*
 * Sends account-link requests and linked-account logins through WebRequestManager as JSON
 * requests, each carrying the device password and location from UserInfoManager. The four
 * mail-link calls share the body built by MakeLinkRequest and differ only in endpoint and the
 * new-account flag; the login calls use the request builders of the login containers. Two popup
 * helpers report the outcome in a shared OK popup and run onClose when it closes, or at once if it
 * cannot open.
 */
using System;
using UnityEngine;

using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アカウントとメールアドレス・ソーシャルアカウントの連携と、連携したアカウントでのログインのリクエスト。
    /// 応答の中身は呼び出し側が WebRequestManager.JsonText から読む
    /// </summary>
    public static class DeltaWorldLinkHandler
    {
        /// <summary>
        /// Endpoint paths passed to WebRequestManager.StartRequest.
        /// </summary>
        private const string URL_ACCOUNT_CREATE_LINK = "account/create_link";
        private const string URL_ACCOUNT_CREATE_LINK_RETRY = "account/create_link_retry";
        private const string URL_ACCOUNT_MAIL_LINK = "account/mail_link";
        private const string URL_ACCOUNT_MAIL_LINK_RETRY = "account/mail_link_retry";
        private const string URL_LOGIN_HHID = "login_hhid";

        /// <summary>
        /// メールアドレスとパスワードでアカウントを連携する(確認メールが送られる)
        /// </summary>
        /// <param name="isNewAccount">新しく登録するアカウントか</param>
        public static void AccountCreateLink(string mailAddress, string password, bool isNewAccount, Action success, Action<int, ErrorContainer> failure)
        {
            // Create and retry send identical fields; only the endpoint differs.
            Send(URL_ACCOUNT_CREATE_LINK, MakeLinkRequest(mailAddress, password, isNewAccount), success, failure);
        }

        /// <summary>
        /// アカウントの連携をやり直す(確認メールを送り直す)
        /// </summary>
        public static void AccountLinkRetry(string mailAddress, string password, bool isNewAccount, Action success, Action<int, ErrorContainer> failure)
        {
            Send(URL_ACCOUNT_CREATE_LINK_RETRY, MakeLinkRequest(mailAddress, password, isNewAccount), success, failure);
        }

        /// <summary>
        /// 今のアカウントにメールアドレスを連携する
        /// </summary>
        public static void AccountMailLink(string mailAddress, string password, Action success, Action<int, ErrorContainer> failure)
        {
            // Mail linking always sends is_new_account as 0.
            Send(URL_ACCOUNT_MAIL_LINK, MakeLinkRequest(mailAddress, password, false), success, failure);
        }

        /// <summary>
        /// メールアドレスの連携をやり直す
        /// </summary>
        public static void AccountMailLinkRetry(string mailAddress, string password, Action success, Action<int, ErrorContainer> failure)
        {
            Send(URL_ACCOUNT_MAIL_LINK_RETRY, MakeLinkRequest(mailAddress, password, false), success, failure);
        }

        /// <summary>
        /// 連携したソーシャルアカウントでログインする(応答は LoginSocialConainer.GetResponse)
        /// </summary>
        public static void LoginSocial(string socialType, string socialId, Action success, Action<int, ErrorContainer> failure)
        {
            // Device credentials come from the current user's stored device info.
            var device = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData();
            Send(LoginSocialConainer.URL, LoginSocialConainer.GetRequestData(device.password, device.location, socialType, socialId), success, failure);
        }

        /// <summary>
        /// 保存した連携アカウントでログインする(応答は LoginPcContainer.GetResponse)
        /// </summary>
        public static void LoginPc(Action success, Action<int, ErrorContainer> failure)
        {
            var userInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo;
            var device = userInfo.DeviceInfo.GetData();
            // Account name and password come from the linkLoginData saved on the user info.
            Send(LoginPcContainer.URL, LoginPcContainer.GetRequestData(device.password, device.location,
                userInfo.linkLoginData.accountName, userInfo.linkLoginData.accountPassword), success, failure);
        }

        /// <summary>
        /// HHID の連携アカウントでログインする(応答は LoginPcContainer.GetResponse と同じ形)
        /// </summary>
        public static void LoginHHID(Action success, Action<int, ErrorContainer> failure)
        {
            var userInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo;
            var device = userInfo.DeviceInfo.GetData();
            // Same request body as LoginPc; only the endpoint differs.
            Send(URL_LOGIN_HHID, LoginPcContainer.GetRequestData(device.password, device.location,
                userInfo.linkLoginData.accountName, userInfo.linkLoginData.accountPassword), success, failure);
        }

        /// <summary>
        /// 確認メールを送ったことを知らせる。閉じたら onClose
        /// </summary>
        /// <param name="validateUrl">確認ページのURL(ログに出す)</param>
        public static void SuccessMailSend(string message, string validateUrl, Action onClose)
        {
            Debug.Log("DeltaWorldLinkHandler: validate url " + validateUrl);
            var popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", false);
            if (popup == null)
            {
                // If the popup cannot be opened, onClose still runs so the caller's flow carries
                // on.
                onClose?.Invoke();
                return;
            }
            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), message, null, onClose);
        }

        /// <summary>
        /// 連携の失敗を知らせる。閉じたら onClose
        /// </summary>
        public static void FaildEntryMailSend(int errorCode, ErrorContainer errorContainer, Action onClose = null)
        {
            // The server's message is preferred; otherwise the code is shown as digits, e.g. code
            // 403 with an empty errMsg shows "403".
            string message = errorContainer != null && !string.IsNullOrEmpty(errorContainer.errMsg) ? errorContainer.errMsg : errorCode.ToString();
            var popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", false);
            if (popup == null)
            {
                onClose?.Invoke();
                return;
            }
            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), message, null, onClose);
        }

        private static BaseRequestData MakeLinkRequest(string mailAddress, string password, bool isNewAccount)
        {
            var device = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData();
            var requestData = new BaseRequestData();
            requestData.AddField("device_password", device.password);
            requestData.AddField("device_location", device.location);
            requestData.AddField("mail_address", mailAddress);
            requestData.AddField("password", password);
            // The flag is sent as the integer 1 or 0.
            requestData.AddField("is_new_account", isNewAccount ? 1 : 0);
            return requestData;
        }

        private static void Send(string url, BaseRequestData requestData, Action success, Action<int, ErrorContainer> failure)
        {
            // success and failure are passed straight through; failure receives the error code and
            // the error container.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(url, WebRequestManager.ReceiveType.Json, requestData, success, failure);
        }
    }
}
