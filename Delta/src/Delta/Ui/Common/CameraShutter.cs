/*
 * Runs the camera-mode shutter: a button press either shoots at once or starts a countdown
 * coroutine, and the screenshot is then shown in the preview and saved. Start must run before any
 * shot because it wires the button, finds or adds the ScreenShot component on the chosen camera,
 * picks the preview by project id and creates the shared photo texture. Every frame, Update
 * enables or disables the shutter button while a capture or countdown is in progress.
 * OnExitCameraMode cancels a running countdown and restores the timer UI that the coroutine would
 * otherwise have reset itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.GameMenu;
using Delta.Device;
using Delta.Core.Utility;
using Delta.Utility;

namespace Delta.Ui.Common
{
	public class CameraShutter : MonoBehaviour
	{
		[SerializeField]
		private UiColliderCallbacker shutter;

		/// <summary>
		/// 生成したいテクスチャのRenderTexture
		/// </summary>
		[SerializeField]
		private PhotoTextureGenerator photoTextureGenerator;

		/// <summary>
		/// Stays null for a project id outside the two preview cases in Start.
		/// </summary>
		private PhotoPreview photoPreview;
		private bool isPreparingPhotoImage = false;

		/// <summary>
		/// The one texture for every shot: the same object is given to the preview and passed to
		/// each ScreenShot call.
		/// </summary>
		private Texture2D photoImage;

		private PhotoSave photoSave;
		private ScreenShot screenShot;

		/// <summary>
		/// Non-null only while a countdown runs, so OnExitCameraMode knows whether there is
		/// anything to stop and restore.
		/// </summary>
		private Coroutine timerCoroutine = null; // タイマーコルーチン

		/// <summary>
		/// True during a countdown; ShutterButtonUpdate reads it to keep the shutter button
		/// disabled.
		/// </summary>
		private bool isWaitTimedPhotoShot = false;

		[SerializeField]
		private Camera vrPhotoCamera;

		public Camera VRPhotoCamera {
			set => vrPhotoCamera = value;
			get => vrPhotoCamera;
		}

		//--------------------------------------------タイマーここから--------------------------------------------------
		[Header("タイムゲージ画像")]
		[SerializeField] private Image _timerGauge;
		//--------------------------------------------タイマーここまで--------------------------------------------------

		// Start is called before the first frame update
		void Start()
		{
			// スクリーンショットボタン
			shutter.Callback = TakePhoto;


			// スクリーンショット処理
			var camera = DeviceTypeManager.Instance.Camera_;
			// Devices ordered below Pc, or any device using the 3D UI, shoot from the VR photo
			// camera instead of the device manager's camera.
			if( DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Pc || DeviceTypeManager.Instance.ui3D) {
				camera = VRPhotoCamera;
			}
			// Reuses an existing ScreenShot component on that camera and adds one only when none
			// is attached.
			screenShot = camera.gameObject.GetComponent<ScreenShot>();
			if (screenShot == null) {
				screenShot = camera.gameObject.AddComponent<ScreenShot>();
			}

			// 写真の保存
			photoSave = PhotoSave.Instance;

			// プロジェクトによってプレビュー参照先を変更
			switch (AppConfig.projectId) {
				case AppConfig.ProjectId.Delta:
				case AppConfig.ProjectId.Life:
				case AppConfig.ProjectId.Chemistry:
					photoPreview = CameraUIManager.Instance.PhotoPreview;
					break;
				case AppConfig.ProjectId.Pike:
					photoPreview = CaldatraCameraUIManager.Instance.PhotoPreview;
					break;
			}

			if (photoPreview != null) {
				photoPreview.OnEndPreview += (onCloseButton, onCliclPreviewImage) =>
				{
					if (!onCloseButton) return;
				};
			}

			// テクスチャジェネレーターが指定されていなかったら自動で取得
			if (photoTextureGenerator == null) {
				// If no generator is found here either, photoImage stays null and SavePhoto does
				// nothing.
				photoTextureGenerator = GetComponent<PhotoTextureGenerator>();
			}

			// 写真画像用テクスチャをセット
			if (photoTextureGenerator != null) {
				SetPhotoImageTexture(photoTextureGenerator.GenerateRenderTexture());
			}
		}

		// Update is called once per frame
		void Update()
		{
			ShutterButtonUpdate();
		}

		/// <summary>
		/// シャッターボタンの有効/無効化
		/// </summary>
		public void ShutterButtonUpdate()
		{

			switch (AppConfig.projectId) {
				case AppConfig.ProjectId.Delta:
				case AppConfig.ProjectId.Life:
				case AppConfig.ProjectId.Chemistry:

					// Before Start has found the ScreenShot component there is no state to read,
					// so the button is left as it is.
					if ((CameraUIManager.Instance == null) || (screenShot == null)) return;

					// スクリーンショットスクリプトが画像処理中だったら
					if (screenShot.isSplitReadingPixels || isWaitTimedPhotoShot) {
						CameraUIManager.Instance.DisableShutterButton();
					}
					else {
						CameraUIManager.Instance.EnableShutterButton();
					}

					break;
				case AppConfig.ProjectId.Pike:

					if ((CaldatraCameraUIManager.Instance == null) || (screenShot == null)) return;

					// スクリーンショットスクリプトが画像処理中だったら
					if (screenShot.isSplitReadingPixels || isWaitTimedPhotoShot) {
						CaldatraCameraUIManager.Instance.DisableShutterButton();
					}
					else {
						CaldatraCameraUIManager.Instance.EnableShutterButton();
					}

					break;
			}
		}

		/// <summary>
		/// 撮影開始
		/// </summary>
		public void TakePhoto()
		{
			int waitSec = 0;

			switch (AppConfig.projectId) {
				case AppConfig.ProjectId.Delta:
				case AppConfig.ProjectId.Life:
				case AppConfig.ProjectId.Chemistry:

					waitSec = CameraUIManager.Instance.GetCurrentShutterTimerSec();

					break;
				case AppConfig.ProjectId.Pike:

					waitSec = CaldatraCameraUIManager.Instance.GetCurrentShutterTimerSec();

					break;
			}

			// A negative timer value means nothing is shot; zero shoots at once; a positive value
			// shoots after that many seconds.
			if (waitSec < 0) {
				return;
			}
			else if (waitSec == 0) {
				TakeScreenShot();
			}
			else {
				timerCoroutine = StartCoroutine(TakeTimedPhoto(waitSec));
			}
		}

		/// <summary>
		/// タイムシャッター開始
		/// </summary>
		/// <param name="waitSec">待機時間（秒）</param>
		/// <returns></returns>
		private IEnumerator TakeTimedPhoto(int waitSec)
		{
			// Set before the first yield so the next Update already disables the shutter button.
			isWaitTimedPhotoShot = true;

			switch (AppConfig.projectId) {
				
				case AppConfig.ProjectId.Delta:
				case AppConfig.ProjectId.Life:
				case AppConfig.ProjectId.Chemistry:

					CameraUIManager.Instance.DisableShutterTimerButton(); // タイマーボタンを無効化

					var waittime = (float)waitSec;

					while (waittime > 0) {
						waittime -= Time.deltaTime;

						//--------------------------------------------タイマーここから--------------------------------------------------
						if (_timerGauge != null) {
							// The gauge shows only the fractional part of the remaining time, so
							// it empties once per second: at 2.7 s left, integer is 2 and
							// fillAmount is 0.7.
							int integer = (int)waittime; // 浮動小数点以下切り捨て。例: 5.3 → 5
							float subValue = waittime; // waittimeの値をコピー。subValue = 5.3(5.4とか5.7とかランダム)
							subValue -= integer; // "5.3"-"5" = "0.3"

							// On the last frame waittime can fall just below zero, e.g. -0.02; the
							// cast gives 0 and the difference is negated to 0.02.
							if (subValue < 0) {
								subValue *= -1; // [-]の値を[+]に変換。
							}

							_timerGauge.fillAmount = subValue; // "0.3"をfillAmountに適用する。減っていくゲージ
						}
						//--------------------------------------------タイマーここまで--------------------------------------------------

						if (waitSec > waittime + 1) {
							CameraUIManager.Instance.ChangeShutterTimerSecText(--waitSec);
						}

						yield return new WaitForEndOfFrame();
					}

					//--------------------------------------------タイマーここから--------------------------------------------------
					if (_timerGauge != null) {
						_timerGauge.fillAmount = 1f; // fillAmountを1に戻す。
					}
					//--------------------------------------------タイマーここまで--------------------------------------------------

					TakeScreenShot();
					// After the shot the label and timer button are reset for the next countdown.
					CameraUIManager.Instance.SetCurrentShutterTimerSecText();
					CameraUIManager.Instance.EnableShutterTimerButton();

					break;
				case AppConfig.ProjectId.Pike:

					CaldatraCameraUIManager.Instance.DisableShutterTimerButton(); // タイマーボタンを無効化

					waittime = (float)waitSec;

					while (waittime > 0) {
						waittime -= Time.deltaTime;

						//--------------------------------------------タイマーここから--------------------------------------------------
						if (_timerGauge != null) {
							int integer = (int)waittime; // 浮動小数点以下切り捨て。例: 5.3 → 5
							float subValue = waittime; // waittimeの値をコピー。subValue = 5.3(5.4とか5.7とかランダム)
							subValue -= integer; // "5.3"-"5" = "0.3"

							if (subValue < 0) {
								subValue *= -1; // [-]の値を[+]に変換。
							}

							_timerGauge.fillAmount = subValue; // "0.3"をfillAmountに適用する。減っていくゲージ
						}
						//--------------------------------------------タイマーここまで--------------------------------------------------

						if (waitSec > waittime + 1) {
							CaldatraCameraUIManager.Instance.ChangeShutterTimerSecText(--waitSec);
						}

						yield return new WaitForEndOfFrame();
					}

					//--------------------------------------------タイマーここから--------------------------------------------------
					if (_timerGauge != null) {
						_timerGauge.fillAmount = 1f; // fillAmountを1に戻す。
					}
					//--------------------------------------------タイマーここまで--------------------------------------------------

					TakeScreenShot();
					CaldatraCameraUIManager.Instance.SetCurrentShutterTimerSecText();
					CaldatraCameraUIManager.Instance.EnableShutterTimerButton();

					break;
			}

			// Cleared only when the countdown completes; if OnExitCameraMode stops the coroutine
			// first, it clears these itself.
			isWaitTimedPhotoShot = false;
			timerCoroutine = null;
		}

		/// <summary>
		/// スクリーンショットを撮影
		/// </summary>
		private void TakeScreenShot()
		{
			// カメラの描画完了後に画像を保存
			screenShot.TakeScreenShot(photoImage, () =>
			{
				// プレビュー表示
				photoPreview.ShowPreviewImage();

				// 写真を保存
				SavePhoto();
			});
		}

		/// <summary>
		/// 写真を保存
		/// </summary>
		public void SavePhoto()
		{
			if (photoImage == null) return;

			// The second argument is passed as null.
			photoSave.Save(photoImage, null);
		}

		/// <summary>
		/// 写真画像用テクスチャをセット
		/// </summary>
		/// <param name="texture">Texture2D</param>
		private void SetPhotoImageTexture(Texture2D texture)
		{
			photoImage = texture;
			photoPreview.SetPreviewImage(photoImage);
			// The aspect comes from the generator, so this is only reached after Start has checked
			// photoTextureGenerator is non-null.
			photoPreview.SetPreviewImageAspect(photoTextureGenerator.TextureAspect);
		}

		/// <summary>
		/// カメラモード終了
		/// </summary>
		public void OnExitCameraMode()
		{
			// カメラボタンを無効化
			if (MainMenu.HasInstance) {
				MainMenu.Instance.Bottom.SetButtonEnabled(HUDBottom.FooterType.Camera, false);
			}

			// StopCoroutine stops the countdown before its last steps run, so the label, timer
			// button, flag and gauge are restored here instead; no photo is taken.
			if (timerCoroutine != null) {

				switch (AppConfig.projectId) {
					case AppConfig.ProjectId.Delta:
					case AppConfig.ProjectId.Life:
					case AppConfig.ProjectId.Chemistry:

						CameraUIManager.Instance.SetCurrentShutterTimerSecText();
						CameraUIManager.Instance.EnableShutterTimerButton();

						break;
					case AppConfig.ProjectId.Pike:

						CaldatraCameraUIManager.Instance.SetCurrentShutterTimerSecText();
						CaldatraCameraUIManager.Instance.EnableShutterTimerButton();

						break;
				}

				if (isWaitTimedPhotoShot) {
					isWaitTimedPhotoShot = false;
				}

				if (_timerGauge != null) {
					_timerGauge.fillAmount = 1f; // fillAmountを1に戻す。
				}

				StopCoroutine(timerCoroutine);
				timerCoroutine = null;
			}
		}
	}
}
