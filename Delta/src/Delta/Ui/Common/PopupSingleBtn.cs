/*
 * Fills a one-button popup from strings: each element is found by path under BG/Frame, sections
 * with empty text are hidden, and the button gets the caller's callback plus closing the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Delta.Ui.Common
{
	public class PopupSingleBtn : PopupBaseIntercom
	{
		private Text titleText_;
		private Text bodyText_;
		private Text buttonText_;
		private UiColliderCallbacker btnAction_;

		GameObject bodyTopObj;
		GameObject buttonTopObj;

		/// <summary>
		/// Every path must exist under the prefab, since each Find result is dereferenced without a
		/// check.
		/// </summary>
		public override void Initialize(string title, string body, string btnText, UnityAction callback = null, Sprite sprite = null)
		{
			// 必要な参照を取得
			GameObject content = transform.Find(PopupIntercomPath.FrameObj).gameObject;
			titleText_ = content.transform.Find(PopupIntercomPath.TitleText).GetComponent<Text>();
			bodyText_ = content.transform.Find(PopupIntercomPath.BodyObj).GetComponent<Text>();
			buttonText_ = content.transform.Find(PopupIntercomPath.ButtonText).GetComponent<Text>();
			btnAction_ = content.transform.Find(PopupIntercomPath.ButtonObj).GetComponent<UiColliderCallbacker>();

			bodyTopObj = content.transform.Find(PopupIntercomPath.BodyTop).gameObject;
			buttonTopObj = content.transform.Find(PopupIntercomPath.ButtonTop).gameObject;

			// テキストデータをそれぞれプレハブに流し込む
			titleText_.transform.parent.gameObject.GetComponent<Image>().sprite = sprite;

			// Only the empty string hides a section; a null title, body or button text goes into
			// the text branch instead.
			if (title != "") {
				titleText_.text = title;
				GameObject obj = titleText_.transform.parent.gameObject;
				if (!obj.activeSelf) {
					obj.SetActive(true);
				}
			}
			else {
				titleText_.transform.parent.gameObject.SetActive(false);
			}

			if( body != "" ) {
				bodyText_.text = body;
				if (!bodyText_.gameObject.activeSelf) {
					bodyText_.gameObject.SetActive(true);
				}
				bodyTopObj.SetActive(true);
			}
			else {
				bodyText_.gameObject.SetActive(false);
				bodyTopObj.SetActive(false);
			}

			if( btnText != "") {
				buttonText_.text = btnText;
				GameObject obj = buttonText_.transform.parent.gameObject;
				if (!obj.activeSelf) {
					// buttonTopObj is only turned on here when the button was inactive, so an
					// already-active button leaves it as it is.
					obj.SetActive(true);
					buttonTopObj.SetActive(true);
				}
			} 
			else {
				buttonText_.transform.parent.gameObject.SetActive(false);
				buttonTopObj.SetActive(false);
			}

			// With a null callback the button keeps whatever actions it already had; otherwise old
			// actions are cleared first, then the callback and PopupClear are assigned in that
			// order.
			if (callback != null) {
				btnAction_.AllClearAction();
				btnAction_.Callback = callback;
				btnAction_.Callback = PopupClear;
			}
		}
	}
}
