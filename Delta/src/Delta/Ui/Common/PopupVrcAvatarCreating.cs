/*
 * A popup that fills its Text fields with localized strings keyed by the
 * TEXT_UI_VRC_AVATAR_CREATING names. It stores an optional callback in PopupBase's
 * afterCloseAnimationCallback. Its enter and leave actions only defer to the base class.
 */
using System.Collections;
using UnityEngine.UI;
using System;
using Delta.Core.Utility;
using Delta.Core.Language;

namespace Delta.Ui.Common
{
	public class PopupVrcAvatarCreating : PopupBase
	{
		#region UI_OBJECT_FIELDS
		[EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_VRC_AVATAR_CREATING))]
		[UnityEngine.SerializeField]
		private Text[] localizeTexts;
		#endregion

		#region CALLBACKS
		/// <summary>
		/// The localizeTexts slots must line up with the enum's names, because both arrays are
		/// passed together.
		/// </summary>
		public void Initialize(Action afterClose = null)
		{
			Singleton<LocalizeTextManager>.Instance.SetUITexts
			(
				transform,
				localizeTexts,
				Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_VRC_AVATAR_CREATING))
			);

			afterCloseAnimationCallback = afterClose;
		}

		protected override IEnumerator EnterAction()
		{
			yield return base.EnterAction();
		}

		protected override IEnumerator LeaveAction()
		{
			yield return base.LeaveAction();
		}

		#endregion
	}
}
