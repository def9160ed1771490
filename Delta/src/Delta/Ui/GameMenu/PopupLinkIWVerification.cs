/*
 * Shows the details entered for a life account and creates the account when confirmed. Decision
 * runs once per instance. In the Life project it sends the device credentials and details to
 * "account/create_melsarix"; otherwise it goes through DeltaWorldLinkHandler.AccountCreateLink.
 * Success closes all popups and opens the mail check popup with the same six values. Failure goes
 * through FaildEntryMailSend and then reopens the entry popup with the details but no password.
 * CancelBack also reopens that entry popup and closes this one.
 */
using System;
using Delta.Network.Container;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Avatar;
using static Delta.Avatar.UserInfomation;
using Delta.Network.WebRequest;

namespace Delta.Ui.GameMenu
{
    /// @~japanese
    /// <summary>
    /// lifeでのアカウント登録確認ポップアップクラス
    /// </summary>
    public class PopupLinkIWVerification : PopupBase
    {
        [Header("lifeでの氏名"), SerializeField] private string lifeName = "";

        [Header("メールアドレス"), SerializeField] private string mailAddress = "";

        [Header("パスワード"), SerializeField] private string passWord = "";

        [Header("lifeでの会社名・団体名・学校名"), SerializeField] private string lifeOffice = "";

        [Header("lifeでの部署名"), SerializeField] private string lifeDepartment = "";

        [Header("lifeでの役職名"), SerializeField] private string lifePosition = "";

        [Header("lifeでの氏名格納用"), SerializeField] private UnityEngine.UI.Text lifeNameText;

        [Header("メールアドレス格納用"), SerializeField] private UnityEngine.UI.Text mailAddressText;

        [Header("lifeでの会社名・団体名・学校名格納用"), SerializeField] private UnityEngine.UI.Text lifeOfficeText;

        [Header("lifeでの部署名格納用"), SerializeField] private UnityEngine.UI.Text lifeDepartmentText;

        [Header("lifeでの役職名格納用"), SerializeField] private UnityEngine.UI.Text lifePositionText;

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYVERIFICATIONPOPUP))]
        UnityEngine.UI.Text[] localizeTexts;

        /// <summary>
        /// Set by the first Decision and never reset here, so later Decision calls on the same
        /// instance return at once, even after a failed request.
        /// </summary>
        private bool decisionFlag = false;

        public void Initialize(string lifename, string mailaddress, string password, string lifeoffice, string lifedepartment, string lifeposition)
        {
            Singleton<Delta.Core.Language.LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYVERIFICATIONPOPUP)));

            lifeName = lifename;
            mailAddress = mailaddress;
            passWord = password;
            lifeOffice = lifeoffice;
            lifeDepartment = lifedepartment;
            lifePosition = lifeposition;

            // Each label is optional; a missing one is skipped, but the field still keeps its
            // value.
            if (lifeNameText != null)
            {
                lifeNameText.text = lifeName;
            }
            if (mailAddressText != null)
            {
                mailAddressText.text = mailAddress;
            }
            if (lifeOfficeText != null)
            {
                lifeOfficeText.text = lifeOffice;
            }
            if (lifeDepartmentText != null)
            {
                lifeDepartmentText.text = lifeDepartment;
            }
            if (lifePositionText != null)
            {
                lifePositionText.text = lifePosition;
            }
        }

        private void SendAccountInfo(Action succesentry = null)
        {
            DeviceData deviceData = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData();
            // newUuid marks a UUID made for a pending creation. If it is already true, the
            // existing UUID is reused instead of being made again.
            if (!deviceData.newUuid)
            {
                deviceData.SetUuid();
                deviceData.newUuid = true;
            }

            // Runs only when the request succeeds. It clears newUuid, saves the device data, then
            // calls succesentry if one was given. On failure newUuid stays true, so a retry reuses
            // the same UUID.
            Action processing = () => {
                deviceData.newUuid = false;
                deviceData.SavePrefs();

                if (succesentry != null)
                {
                    succesentry();
                }
            };

			// The trailing comments give the server field name for each argument in order.
			var request = Delta.Network.Container.AccountCreateMelsaRixContainer.GetRequestData
			(
				 deviceData.password,   // device_password
				 deviceData.location,   // device_id
				 mailAddress,           // mail_address
				 passWord,              // password
				 lifeName,              // full_name
				 lifeOffice,            // life_office
				 lifeDepartment,        // life_department
				 lifePosition           // life_position
			);
			// Failures go to FailedEntry, which does not touch newUuid.
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("account/create_melsarix",
													WebRequestManager.ReceiveType.Json, (WWWForm)request, processing, FailedEntry);
        }

        private void SuccesEntry()
        {
            // Every popup, this one included, is closed first. The mail check popup opens in the
            // close callback and also receives the password.
            PopupManager.Instance.CloseAllPopup(() =>
            {
                (PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryMailCheckPopup") as PopupEntryIWMailCheck).Initialize(lifeName, mailAddress, passWord, lifeOffice, lifeDepartment, lifePosition);
            });
        }

        public void FailedEntry(int errorCode, ErrorContainer container)
        {
            DeltaWorldLinkHandler.FaildEntryMailSend(errorCode, container, () =>
            {
                // Error -15013 clears the stored address, so the reopened entry form shows the
                // other details but no mail address.
                if (-15013 == errorCode)
                {
                    mailAddress = string.Empty;
                }
                (PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup") as PopupEntryIW).SetAllElement(lifeName, mailAddress, lifeOffice, lifeDepartment, lifePosition);

            });
        }

        /// @~japanese
        /// <summary>
        /// 決定処理
        /// </summary>
        public void Decision()
        {
            if (!decisionFlag)
            {
                decisionFlag = true;
            }
            else
            {
                return;
            }

            // The project id alone decides which creation path is used.
            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                SendAccountInfo(SuccesEntry);
            }
            else
            {
                // This path uses the same success and failure handlers as the Life path.
                DeltaWorldLinkHandler.AccountCreateLink(mailAddress, passWord, true, SuccesEntry, FailedEntry);
            }
        }

        public void CancelBack()
        {
            (PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup") as PopupEntryIW).SetAllElement(lifeName, mailAddress, lifeOffice, lifeDepartment, lifePosition);

            // The entry popup is opened with the details but not the password, and only then is
            // this one closed.
            Close();
        }
    }
}
