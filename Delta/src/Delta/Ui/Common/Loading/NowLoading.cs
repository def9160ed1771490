/*
 * Drives the loading display: a spinner or a gauge with block segments, a percentage, and a line
 * with downloaded size and remaining time. LoadManager picks the mode through ChangeImage and
 * feeds values through SetProgress, while Update animates dots after the loading label. Texts are
 * localized in Start from a different root on 3D/VR devices than on flat screens.
 */
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.Ui.Common.Loading
{
	using Delta.Core.Language;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// ローディング表示物の制御クラス
	/// </summary>
	public class NowLoading : MonoBehaviour
	{
		/// <summary>
		/// ローディングプレハブ名
		/// </summary>
		private const string NOW_LOADING_NAME = "NowLoading";

		/// <summary>
		/// ロード進捗のブロック数
		/// </summary>
		[SerializeField]
		private const int PROGRESS_NUM = 10;

		/// <summary>
		/// ロード進捗の表示部分(チャージのやつ)
		/// </summary>
		[SerializeField]
		private GameObject progresses;

		/// <summary>
		/// ロード進捗のゲージ
		/// </summary>
		[SerializeField]
		private UnityEngine.UI.Scrollbar gage;

		/// <summary>
		/// ロード進捗の円(回転する円)
		/// </summary>
		[SerializeField]
		private GameObject circle;

		/// <summary>
		/// 文言(「NowLoading...」等を表示するテキスト)
		/// </summary>
		[SerializeField]
		private Text nowloadingText;

		[SerializeField]
		private Text denominator;

		[SerializeField]
		private Text progress;

		[SerializeField]
		private Text progressRate;

		/// <summary>
		/// ダウンロードの進捗値(ファイルサイズ)
		/// </summary>
		[SerializeField]
		private Text progressSize;
		[SerializeField]
		private Text nowLoading;
		[SerializeField]
		private GameObject nowLoadingObj;

		[SerializeField]
		[Delta.Core.Utility.EnumNamedArray(typeof(Delta.Core.Language.LocalizeTextLabel.TEXT_UI_LOADSCREEN))]
		private Text[] localizeTexts;

		[SerializeField]
		[Delta.Core.Utility.EnumNamedArray(typeof(Delta.Core.Language.LocalizeTextLabel.TEXT_UI_NOWLOADING3D))]
		private Text[] localizeTexts3D;


		/// <summary>
		/// ブロックの参照配列
		/// </summary>
		private Image[] blockList = new Image[PROGRESS_NUM];

		/// <summary>
		/// Cycles through "", ".", "..", "..." and back, one step every timeOut (0.25 s).
		/// </summary>
		private string dotLeader = "";

		private float timeOut = 0.25f;

		private float elapsedTime;

		void Start()
		{
			if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.VR || DeviceTypeManager.Instance.ui3D)
			{
				Delta.Core.Utility.Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts3D, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NOWLOADING3D)));
			}
			else
			{
				// Flat screens look up their localized texts from the grandparent transform rather
				// than from this object.
				Delta.Core.Utility.Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform.parent.parent, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_LOADSCREEN)));
			}

			if(progressRate != null)
			{
				progressRate.text = "";
			}
			if(progressSize != null)
			{
				progressSize.text = "";
			}
		
			// Collects and hides the segment images; blockList has PROGRESS_NUM (10) slots, so
			// progresses is expected to have at most ten children.
			for (int i = 0; i < progresses.transform.childCount; i++)
			{
				Image bar = progresses.transform.GetChild(i).GetComponent<Image>();
				bar.enabled = false;
				blockList[i] = bar;
			}

			if(nowloadingText != null)
			{
				nowloadingText.text = NOW_LOADING_NAME;
			}
		}

		void Update()
		{
			elapsedTime += Time.deltaTime;

			if(elapsedTime >= timeOut)
			{
				elapsedTime = 0;
				dotLeader = dotLeader.Length < 3 ? dotLeader + "." : "";

				if(nowloadingText)
				{
					nowloadingText.text = NOW_LOADING_NAME + dotLeader;
				}
			}
		}

		/// <summary>
		/// ロードの進捗を設定する
		/// </summary>
		/// <param name="percent"></param>
		public void SetProgress(float percent, bool computingRemainingTime, System.TimeSpan remainingTime, int downloadedSize = -1, int downloadTotalSize = 0)
		{
			// Values outside 0..1 are clamped.
			percent = Mathf.Clamp(percent, 0, 1f);

			// 途中からゲージ表示に切り替わる場合があるので、チェック
			if (gage && gage.gameObject.activeSelf)
			{
				gage.size = percent;
			}

			// One block per 10 %, truncated: 0.37 gives 37 / 10 = 3.7, so 3 blocks are lit.
			var progress = (int)((percent * 100f) / PROGRESS_NUM);
			for (int i = 0; i < PROGRESS_NUM; i++)
			{
				if(blockList[i])
				{
					blockList[i].enabled = i < progress ? true : false;
				}
			}

			if(progressRate != null)
			{
				// The percentage is truncated, so 0.999 shows 99%.
				progressRate.text = string.Format("{0}%", (int)(percent * 100f));
			}

			if(progressSize != null)
			{
				// The size text appears only in gauge mode with a real byte count; LoadManager
				// passes -1 for step-based progress.
				if(downloadedSize < 0 || state != IconType.Gage)
				{
					// ゲージ以外は基本的に表示しない
					if(progressSize.gameObject.activeSelf)
					{
						progressSize.gameObject.SetActive(false);
					}
				}
				else
				{
					var showAll = true;
					if (!progressSize.gameObject.activeSelf)
					{
						progressSize.gameObject.SetActive(true);
					}
					// 小数切り捨てで良いので
					if(showAll)
					{
						if (computingRemainingTime)
						{
							// Sizes are shown in whole KB by integer division, e.g. 1,500,000
							// bytes shows as 1464.
							progressSize.text = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nowloading_1_1"), downloadedSize / 1024, downloadTotalSize / 1024);
						}
						else
						{
							// hour holds total whole minutes and min the leftover seconds: 1 h 5
							// min 30 s gives hour 65 and min 30; the shorter format is used under
							// one minute.
							var hour = remainingTime.Days * 24 * 60 + remainingTime.Hours * 60 + remainingTime.Minutes;
							var min = remainingTime.Seconds;
							var remTime = hour > 0 ? string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nowloading_4_1"), hour, min) : string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nowloading_4_2"), min);
							progressSize.text = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nowloading_2_1"), downloadedSize/1024, downloadTotalSize/1024, remTime);
						}
					}
					else
					{
						progressSize.text = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nowloading_3_1"), downloadedSize / 1024, downloadTotalSize / 1024);
					}
					
					// For one project id the loading label is also shown in gauge mode.
					if (AppConfig.projectId == AppConfig.ProjectId.Pike)
					{
						nowLoadingObj.SetActive(true);
						nowLoading.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nowloading_5_1");
					}
				}
			}
		}

		/// <summary>
		/// NowLoadingを進捗バーか回転アイコンに変える
		/// </summary>
		public enum IconType : int
		{
			Non    = 0,
			Circle = 1,
			Gage   = 2
		}

		/// <summary>
		/// 現在表示しているタイプ
		/// </summary>
		private IconType state;
		/// <summary>
		/// state starts as Non, so the first Circle or Gage call always applies, while repeated
		/// calls with the same type return early. Everything is hidden first and then only the
		/// chosen mode's parts are shown; Non leaves all hidden.
		/// </summary>
		public void ChangeImage(IconType type)
		{
			if (this.state == type) return;

			state = type;
			gage.gameObject.SetActive(false);
			circle.SetActive(false);
			progressRate.gameObject.SetActive(false);
			if(progressSize != null)
			{
				progressSize.gameObject.SetActive(false);
				progressSize.text = "";
			}
			

			switch(type)
			{
				case IconType.Circle:
					// 回転アイコンに切り替える
					circle.SetActive(true);
					if (AppConfig.projectId == AppConfig.ProjectId.Pike)
					{
						nowLoadingObj.SetActive(true);
						nowLoading.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nowloading_5_1");
					}
					break;
				case IconType.Gage:
					// プログレスバーに切り替える場合はシークバーを表示する
					gage.gameObject.SetActive(true);
					// The gauge hides the loading label that the spinner may show.
					nowLoadingObj.SetActive(false);
					progressRate.gameObject.SetActive(true);
					if (progressSize != null)
					{
						progressSize.gameObject.SetActive(true);
					}
					break;
			}
		}
	}
}
