/*
 * Popup that waits while the linked ProfilePopup changes the self avatar. Update calls Decision
 * once isChangingSelfAvatar turns false. The collider callback, wired in EnterAction, calls
 * Decision when touched. Decision runs onOkFunc if set and then closes the popup.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Delta.Core.Language.LocalizeTextLabel;

namespace Delta.Ui.GameMenu
{
	public class WaitingForAvatarLoadingPopup : Common.PopupBase
	{
		[SerializeField] private Text titleText;
		[SerializeField] private Text bodyText;
		[SerializeField] private Common.UiColliderCallbacker callbacker;
		private Action onOkFunc;

		private ProfilePopup profilePopup_;

		[SerializeField]
		[EnumNamedArray(typeof(TEXT_UI_WAITINGFORAVATARLOADINGPOPUP))]
		private Text[] localizeTexts;

		/// <summary>
		/// Texts are localized from the enum names, and afterClose is stored as the base popup's
		/// after-close callback.
		/// </summary>
		public void Initialize(ProfilePopup profilePopup, Action afterClose = null)
		{
			Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts,
				Enum.GetNames(typeof(TEXT_UI_WAITINGFORAVATARLOADINGPOPUP)));

			profilePopup_ = profilePopup;
			afterCloseAnimationCallback = afterClose;
		}

		private void Update()
		{
			// Without a profile popup, the popup never closes by itself and waits for the collider
			// callback.
			if (profilePopup_ != null && !profilePopup_.isChangingSelfAvatar)
			{
				Decision();
			}
		}

		public void Decision()
		{
			onOkFunc?.Invoke();

			Close(null);
		}

		/// <summary> 開閉アニメーション完了時、開くアクション </summary>
		protected override IEnumerator EnterAction()
		{
			// Wired before the base enter animation runs, so a touch during it also triggers
			// Decision.
			callbacker.Callback = Decision;

			yield return base.EnterAction();
		}

		/// <summary> 開閉アニメーション開始時、閉じるアクション </summary>
		protected override IEnumerator LeaveAction()
		{
			yield return base.LeaveAction();
		}
	}
}
