/*
 * An information popup with localized texts and a single confirm control. Initialize stores an
 * optional OK action and after-close callback, and it can hide the control. EnterAction wires the
 * control to Decision, which runs the OK action and then closes.
 */
using System.Collections;
using UnityEngine.UI;
using System;
using Delta.Core.Utility;
using Delta.Core.Language;

namespace Delta.Ui.Common
{
	public class PopupVrcInformation : PopupBase
	{
		#region UI_OBJECT_FIELDS

		[UnityEngine.SerializeField]
		private UiColliderCallbacker callbacker;

		private Action onOkFunc;

		[EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_VRC_INFORMATION))]
		[UnityEngine.SerializeField]
		private Text[] localizeTexts;
		#endregion

		#region CALLBACKS
		public void Initialize(Action onOk = null, Action afterClose = null, bool buttonActive = true)
		{
			Singleton<LocalizeTextManager>.Instance.SetUITexts
			(
				transform,
				localizeTexts,
				Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_VRC_INFORMATION))
			);

			onOkFunc = onOk;
			afterCloseAnimationCallback = afterClose;
			// With the control hidden, the Decision callback bound in EnterAction can't be
			// triggered through it.
			if(buttonActive == false) {
				callbacker.gameObject.SetActive(false);
            }
		}

		public void Decision()
		{
			// A null OK action just closes the popup.
			if (onOkFunc != null)
			{
				onOkFunc();
			}

			Close();
		}

		protected override IEnumerator EnterAction()
		{
			callbacker.Callback = Decision;

			yield return base.EnterAction();
		}

		protected override IEnumerator LeaveAction()
		{
			yield return base.LeaveAction();
		}

		#endregion
	}
}
