/*
 * Shows a popup with a title, body and a countdown that updates every frame and destroys the popup
 * when the time runs out. Initialize must run first to find the child texts and set the starting
 * time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	public class PopupTimeCount : PopupBaseIntercom
	{
		private Text titleText_;
		private Text bodyText_;
		private Text timeCountText_;

		private GameObject bodyTopObj;

		/// <summary>
		/// Set when the countdown ends so PopupClear is called only once, since Destroy does not
		/// take effect until the end of the frame.
		/// </summary>
		private bool timeUpFlag_;

		private const int ONE_MINUTE = 60;

		private float limitTime_;

		public bool timeUpFlag {
			set => timeUpFlag_ = value;
			get => timeUpFlag_;
		}

		public override void Initialize(string title, string body, int countTime)
		{
			// 必要な参照を取得
			var content = transform.Find(PopupIntercomPath.FrameObj).gameObject;
			titleText_ = content.transform.Find(PopupIntercomPath.TitleText).GetComponent<Text>();
			bodyText_ = content.transform.Find(PopupIntercomPath.BodyObj).GetComponent<Text>();
			var timeCount = content.transform.Find(PopupIntercomPath.TimeCountText).gameObject;
			timeCountText_ = timeCount.GetComponent<Text>();

			bodyTopObj = content.transform.Find(PopupIntercomPath.BodyTop).gameObject;

			// テキストデータをそれぞれプレハブに流し込む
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
					bodyTopObj.SetActive(true);
				}
			}
			else {
				bodyText_.gameObject.SetActive(false);
				bodyTopObj.SetActive(false);
			}

			//下にもう1つタイムカウントが出るので、下側の余白を変更
			VerticalLayoutGroup verticalLayout =
				content.GetComponent<VerticalLayoutGroup>();
			// Bottom padding is copied from the top padding so the time count added below the body
			// gets the same margin.
			verticalLayout.padding.bottom = verticalLayout.padding.top;

			if (!timeCount.activeSelf) {
				timeCount.SetActive(true);
			}
			limitTime_ = countTime;
			// The raw number is shown until the first Update replaces it with the formatted text.
			timeCountText_.text = countTime.ToString();
			timeUpFlag_ = false;
		}

		private void Update()
		{
			// Example: 75.4 s left gives minute 1, second 15 and shows "1分15秒"; 42 s gives "42秒".
			int minute = (int)(limitTime_ / ONE_MINUTE);
			int second = (int)(limitTime_ % ONE_MINUTE);
			string showStr = "";
			// Between 0 and -1 the truncated remainder is still 0, so "0秒" stays on screen for
			// about one more second before the popup closes.
			if (second >= 0) {
				if (minute == 0) {
					showStr = string.Format("{0}秒", second.ToString());
				} else {
					showStr = string.Format("{0}分{1}秒", minute.ToString(), second.ToString());
				}
				timeCountText_.text = showStr;
				limitTime_ -= Time.deltaTime;
			}
			else {
				if (!timeUpFlag_) {
					PopupClear();
					timeUpFlag_ = true;
				}
			}
		}
	}
}
