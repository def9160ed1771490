/*
 * Wraps the VRoid SDK: Start reads the credential resource, builds the API controllers and
 * initializes both model loaders, which must happen before other methods are called. Loading your
 * own avatar means a login check, a search of three model lists for the requested id, a
 * download-license post, sending the license id as JSON, and a VRM load whose result goes to a
 * stored delegate or callback. Other participants' avatars load straight from a license id, and
 * results are gated on the main scene and an entered room. Errors are stored as JSON and shown as
 * a popup from Update.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Delta.Avatar;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.Title;
using Delta.VtClient;
using Delta.Webview;
using IwSdk.Component.Gimmick.Avatar;
using Caldatra.VroidSdk;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Api.Params;
using UnityEngine;
using UnityEngine.UI;
using VRoidSDK.Examples.MultiplayExample;

namespace VRoidSDK {
	// アバター情報を送信する用
	[Serializable]
	public class VRoidInfo {
		/// <summary>
		/// Serialized by JsonUtility together with downloadLicenseID into the string sent through
		/// LastAvatarUpdate.
		/// </summary>
		public PersonalityName personalityName;			// パーソナリティ名
		public string downloadLicenseID = "";				// ダウンロードライセンスID

		public VRoidInfo ()
		{
		}

		public VRoidInfo(string downloadLicenseID, PersonalityName personalityName)
		{
			this.downloadLicenseID = downloadLicenseID;
			this.personalityName = personalityName;
		}

		/// <summary>
		/// Treats the five consecutive enum values GIRL_1 through GIRL_1 + 4 as Girl and every
		/// other value as Boy; for example GIRL_1 + 2 gives Girl, while GIRL_1 + 5 gives Boy.
		/// </summary>
		public static IW_AvatarParameter.MotionGenderType ConvertPersonalityToCharacterType(PersonalityName personalityName)
		{
			if (personalityName >= PersonalityName.GIRL_1 &&
				personalityName <= PersonalityName.GIRL_1 + 4)
			{
				return IW_AvatarParameter.MotionGenderType.Girl;
			}
			return IW_AvatarParameter.MotionGenderType.Boy;
		}
	}

	// キャラクターと自分の距離を求める用
	public class VRoidDistance
	{
		public ulong OtherEntityId { get; set; }

		/// <summary>
		/// Returns 1 / distance to the tracked player, so nearer avatars score higher: a distance
		/// of 4 gives 0.25 and a distance of 0.5 gives 2.
		/// </summary>
		public float GetReverseDistance()
		{
			// Stays 0 when the manager does not exist, the entity id is unknown or the distance is
			// exactly zero, which also avoids dividing by zero.
			float reverseDistance = 0f;
			if (SingletonMonoBehaviour<OtherAvatarManager>.HasInstance)
			{
				OtherPlayer opl = SingletonMonoBehaviour<OtherAvatarManager>.Instance.GetAvatarObjectByEntityId(OtherEntityId);
				if (opl != null && opl.distance != 0)
				{
					reverseDistance = 1 / opl.distance;
				}
			}
			return reverseDistance;
		}
	}

	/// <summary>
	/// Singleton that owns every SDK controller; callers reach the SDK only through this object's
	/// wrappers, so Start must have run before any of them is used.
	/// </summary>
	public class VRoidLoader : SingletonMonoBehaviour<VRoidLoader>
	{

		// キャラクター呼び出し数
		public const int LoadNum = 100;
		public const int DefaultMaxCacheCount = 500;

		// キャラクター情報
		private ApiController _apiController;
		/// <summary>
		/// Built from the same OAuth client as _apiController, so both act for the same logged-in
		/// account.
		/// </summary>
		private ZalvivexAppApi _zalvivexApiController;
		private MultiplayApiController _multiplayApiController;     // これが通信モードでの本体アバター読み込み

		/// <summary>
		/// Set by the StartLoad overload that takes a delegate and invoked by Load when the VRM is
		/// ready; a later StartLoad call replaces it before an earlier load has finished.
		/// </summary>
		private AsyncBundleLoader.AsyncDelegate asyncDelegate_;

		// モデル読み込み用のアプリパスワード
		private const string _appPassword = "YOUR_APP_PASSWORD";

		// 取得したダウンロードライセンスID ダウンロードライセンスで行いたいことを他のスクリプト(ActionListButton)でやるのでVroidLoader.xxで切り替える用
		public string downloadLicenseID = "";

		// キャラクター人格名（マルチ通信モード未使用）
		public PersonalityName personalityName  = PersonalityName.GIRL_1;

		/// <summary>
		/// Holds an ErrorMessage as JSON until Update can show it; null means nothing is pending.
		/// </summary>
		private string requestErrorMessage_ = null; // 後でエラーポップアップを表示するメッセージ

		/// <summary>
		/// SDK初期化
		/// </summary>
		private void Start() {
			// Throws before any controller is created if the credential resource is missing or
			// cannot be parsed, so all later calls would then fail on null controllers.
			ISdkConfig sdkConfig = LoadConfigFromTextAsset();

			// Create VroidSDK's instance
			var httpClientDriver = new Caldatra.VroidSdk.Networking.Drivers.HttpClientDriver(System.Threading.SynchronizationContext.Current);
			// Must be created first, because the next two controllers and ModelLoader take their
			// OAuth client and license publisher from it.
			_apiController = new ApiController(sdkConfig, httpClientDriver);
			_zalvivexApiController = new ZalvivexAppApi(_apiController.GetOAuthClient());
			_multiplayApiController = new MultiplayApiController(_apiController.GetOAuthClient());

			// Initialize Model loader
			ModelLoader.Initialize(sdkConfig, _apiController.GetDownloadLicensePublishable(), _appPassword);
			// The multiplay loader uses an unauthorized API built from the same config and HTTP
			// driver, separate from the OAuth controllers above.
			MultiplayModelLoader.Initialize(sdkConfig, new UnAuthorizedMultiplayApi(sdkConfig, httpClientDriver), _appPassword);
			Translator.Lang = new JaMultiplayEx();
		}

		/// <summary>
		/// Clears the license id and restores the default personality, GIRL_1.
		/// </summary>
		public void Reset() {
			downloadLicenseID = "";
			personalityName = PersonalityName.GIRL_1;
		}

		/// <summary>
		/// JSONを読み込む
		/// </summary>
		/// <returns></returns>
		private ISdkConfig LoadConfigFromTextAsset()
		{
			// Load credential json from Resource
			TextAsset textAsset = Resources.Load<TextAsset>("credential.json");
			// Resources.Load returns null when no asset has that path, so the error is raised here
			// with a readable message instead of later on textAsset.text.
			if (textAsset == null) {
				throw new NullReferenceException("You have to place the credential.json.bytes in\u00A0any of the\u00A0Resources folders");
			}

			// Parse Json
			try
			{
				ISdkConfig sdkConfig = OauthProvider.CreateSdkConfig(textAsset.text);
				return sdkConfig;
			}
			catch (SerializationException)
			{
				Debug.LogError("Could not parse textAsset: credential.json");
				// Rethrows the original exception after logging, so Start is still aborted.
				throw;
			}
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		private async void Update()
		{
			// The loader's per-frame work runs first; the pending error is checked only after that
			// await completes.
			await MultiplayModelLoader.OnUpdateAsync();

			// Waits until loading is Ready and no popup is animating, so the error popup does not
			// overlap a loading screen or another popup.
			if (requestErrorMessage_ != null &&
				SingletonMonoBehaviour<LoadManager>.Instance.loadState == LoadManager.LoadState.Ready &&
				!PopupManager.Instance.PopupAnimation)
			{
				// The field is cleared before handling so that each stored message is shown only
				// once, even if ErrorHandling throws.
				string errorMessage = requestErrorMessage_;
				requestErrorMessage_ = null;

				this.ErrorHandling(errorMessage);
			}
		}

		public void ExecuteAuthentication()
		{
			// ログインの実行
			Button startButton = MenuSingleton<TitleUi>.Instance.startLoginButton.GetComponent<Button>();
			// Re-enabled only in the logged-in callback below, so the button stays disabled until
			// login completes.
			startButton.interactable = false; // スタートボタンを押せないようにする

			// Passes dummy as the response callback; the webview is closed and the button restored
			// only in the Account callback.
			b.CheckLogin(
				_apiController,
				dummy,
				(Account r) =>
				{
					startButton.interactable = true; // スタートボタンを押せるようにする
					SingletonMonoBehaviour<WebviewControl>.Instance.Close();
				}
				);
		}

		public void Logout()
		{
			// Once logout completes, the login flow starts again through ExecuteAuthentication.
			_apiController.Logout((IRenderer r) =>
				{
					ExecuteAuthentication();
				}
			);
		}

		public void Login()
		{
			_apiController.Login((IRenderer r) =>
				{
				}
			);
		}

		// BaseController.CheckLoginで登録</br>
		// Renderは使わんので適当に初期化
		/// <summary>
		/// ダミー処理
		/// </summary>
		/// <param name="r"></param>
		private void dummy(IRenderer r) { }

		/// <summary>
		/// チェック処理
		/// </summary>
		/// <param name="onResponse">レスポンス時の処理</param>
		/// <param name="onLoggedIn">ログイン後の処理</param>
		public void	CheckLogin(Action<IRenderer> onResponse, Action<Account> onLoggedIn)
		{
			// Same login check as the private uses, but the caller supplies both callbacks.
			this.b.CheckLogin(this._apiController, onResponse, onLoggedIn);
		}

		/// <summary>
		/// 読み込み開始
		/// </summary>
		///
		/// <param name="_id"></param>
		/// <param name="delg">読み込み終了後の動作</param>
		public void StartLoad(string _id = "", AsyncBundleLoader.AsyncDelegate delg = null)
		{
			// Stored before the login check starts, so Load can call it once the model has loaded.
			this.asyncDelegate_ = delg;   // 読み込み後の処理のデリゲートを登録

			// ログイン中か確認にいき、その後処理を開始する
			this.b.CheckLogin(
				this._apiController,
				dummy,
				(Account _) => {
					// Runs only after the login check reports an account; the model search then
					// uses _id.
					this.AfterAuthentication(true, _id);
				}
				);

		}

		/// <summary>
		/// 自分のアバターを読み込む処理</br>
		/// VroidSDKが出したダウンロードライセンスを使いアバター読み込む処理もここ</br>
		/// 読み込み終了後にセットする
		/// </summary>
		///
		/// <param name="_id">ダウンロードライセンス</param>
		/// <param name="_callBack">アバター用のデータ</param>
		public void StartLoad(string _id, Action<GameObject> _callBack)
		{
			// ログイン中か確認にいき、その後処理を開始する
			this.b.CheckLogin(
				this._apiController,
				dummy,
				(Account acc) =>
				{
					// ダウンロードライセンスポストする
					// コールバックからモデル読み込み開始処理へ
					this._multiplayApiController.PostDownloadLicenses(_id,
						(DownloadLicense downloadLicense)
						=>
						{
							// Stored on the singleton so other scripts can read the latest license
							// id.
							this.downloadLicenseID = downloadLicense.id;

							// Uses the current personalityName field as it stands; this path does
							// not reset it to GIRL_1, but Load does.
							var json = new VRoidInfo(this.downloadLicenseID, this.personalityName);   // ダウンロードライセンスIDと人格名をセットして
							string vroidString = JsonUtility.ToJson(json); // Json形式に変換して

							DefaultAvatarContainer.LastAvatarUpdate.Request("", -1, vroidString, null); // サーバーに送る

							Debug.Log(string.Format("downloadLicense.id:{0}", downloadLicense.id));
							Debug.Log(string.Format("personalityName:{0}", this.personalityName));

							// 読み込み終了後の処理を登録して、読み込み処理を実行する
							string _licanseid		= downloadLicense.id;
							// Passed to LoadVrm as its second argument, the same true value that
							// every other LoadVrm call in this class uses.
							bool _breset			= true;

							// Empty progress handler, supplied because LoadVrm takes a progress
							// delegate.
							Action<float> _ = delegate (float progress)
							{
							};

							// モデル読み込み
							MultiplayModelLoader.LoadVrm(_licanseid, _breset,
								delegate (GameObject characterObj)
								{
									// A null _callBack is allowed; the loaded object is then not
									// handed to anyone.
									_callBack?.Invoke(characterObj);
								}
								,
								_,  // 進捗表示用のデリゲート
								delegate (ModelLoadFailException e)
								{
									// 処理中に警告が出たり、キャッチすることがあるのでログに出す
									this.onError(e);
								}
								);
						},
						(ApiErrorFormat e) => {
							// The API error is wrapped in an Exception so that onError can log its
							// message.
							this.onError( new Exception(e.message) );
						}
					);
				}
				);
		}


		/// <summary>
		/// 本体キャラの所有者判定や、通信モード判別後に行われる処理
		/// モデルを読み込んで終了後に通信モードの処理を走らせる
		/// 単一モードの場合は終了後close処理が走る
		/// </summary>
		///
		/// <param name="isSuccess">読み込み成功の場合true</param>
		/// <param name="_id">アバターのID</param>
		private void AfterAuthentication(bool isSuccess, string _id)
		{
			// Three list requests run independently and may finish in any order; each completion
			// sets its flag and calls callback, so the not-found error is raised only when all
			// three have ended without a match.
			bool foundCharacterModel = false;
			bool endGetAccountCharacterModels = false;
			bool endGetHearts = false;
			bool endGetZalvivexPresetCharacterModels = false;
			Action callback = () => {
				// Example: account models fail, hearts have no match, then presets finish without
				// a match; only this third call sees all flags true and stores NotFoundMyAvatar.
				if (!foundCharacterModel &&
					endGetAccountCharacterModels &&
					endGetHearts &&
					endGetZalvivexPresetCharacterModels)
				{
					ErrorMessage errorMessage = new ErrorMessage("NotFoundMyAvatar", "");
					// Stored rather than shown directly; Update passes it to ErrorHandling, which
					// shows the popup that returns to the ticket menu.
					this.SetErrorMessage(JsonUtility.ToJson(errorMessage));
				}
			};

			/* モデル情報の取得処理を行う */

			// アカウントのキャラクターモデルを取得する
			this.GetAccountCharacterModels(
			(List<CharacterModel> characterModels, ApiLinksFormat f) =>
			{
				// 処理中のアバターのIDが見つかった場合は読み込む
				foreach (var c in characterModels)
				{
					// Compares model ids with the requested id; break stops after the first match
					// in this list.
					if (c.id == _id)
					{
						foundCharacterModel = true;
						this.Load(c);
						break;
					}
				}

				// The flag is set whether or not a match was found, so the final check can
				// complete.
				endGetAccountCharacterModels = true;
				callback();
			},
			(ApiErrorFormat errorFormat) =>
			{
				Debug.LogError(errorFormat.message);

				// A failed request also counts as finished, so one failing list does not stop the
				// not-found check.
				endGetAccountCharacterModels = true;
				callback();
			});

			// お気に入りにしているキャラクターモデルを全て取得する
			this.GetHearts(
			(characterModels, f) =>
			{
				// 処理中のアバターのIDが見つかった場合は読み込む
				foreach (var c in characterModels)
				{
					if (c.id == _id)
					{
						foundCharacterModel = true;
						this.Load(c);
						break;
					}
				}

				endGetHearts = true;
				callback();
			},
			(ApiErrorFormat errorFormat) =>
			{
				Debug.LogError(errorFormat.message);

				endGetHearts = true;
				callback();
			});

			// Neoketで使用してよいキャラクターを全部取得する
			this.GetZalvivexPresetCharacterModels(
			(List<CharacterModel> characterModels, ApiLinksFormat f) =>
			{
				// Same matching as for the account and heart lists, applied to the preset list.
				foreach (var c in characterModels)
				{
					if (c.id == _id)
					{
						foundCharacterModel = true;
						this.Load(c);
						break;
					}
				}

				endGetZalvivexPresetCharacterModels = true;
				callback();
			},
			(ApiErrorFormat errorFormat) =>
			{
				Debug.LogError(errorFormat.message);

				endGetZalvivexPresetCharacterModels = true;
				callback();
			});
		}


		/// <summary>
		/// モデル読み込み
		/// </summary>
		private void Load(CharacterModel model)
		{
			// Requests a download license for the model, then sends the license id and loads the
			// VRM with that license.
			this._multiplayApiController.PostDownloadLicenses(model.id,
				(DownloadLicense downloadLicense) =>
				{
					this.downloadLicenseID = downloadLicense.id;
					// Always resets the personality to GIRL_1 before it is serialized below.
					this.personalityName = PersonalityName.GIRL_1;

					Debug.Log(string.Format("downloadLicense.id:{0}", downloadLicense.id));
					Debug.Log(string.Format("personalityName:{0}", this.personalityName));

					var json = new VRoidInfo(this.downloadLicenseID, this.personalityName);   // ダウンロードライセンスIDと人格名をセットして
					string vroidString = JsonUtility.ToJson(json); // Json形式に変換して

					DefaultAvatarContainer.LastAvatarUpdate.Request("", -1, vroidString); // サーバーに送る

					// VRMモデルを読み込む
					MultiplayModelLoader.LoadVrm(this.downloadLicenseID, true,
						vrm =>
						{
							// Passing false keeps the model's local position, rotation and scale,
							// now relative to this loader's transform.
							vrm.transform.SetParent(this.transform, false);

							// そのオブジェクトをセットして終わり
							asyncDelegate_?.Invoke(true, null, null, true, true, vrm, null);  // 読み込み終了後の処理を呼び出す
						}
						,
						progress =>
						{
						}
						,
						e =>
						{
							// 処理中に警告が出たり、キャッチすることがあるのでログに出す
							this.onError(e);
						}
					);
				},
				(ApiErrorFormat e) =>
				{
					// A failed license request is only logged; asyncDelegate_ is not invoked in
					// that case.
					this.onError(new Exception(e.message));
				}
			);
		}

		/// <summary>
		/// 他の参加者のアバターを生成する
		/// </summary>
		///
		/// <param name="id">ダウンロードライセンスID</param>
		/// <param name="personalityName">人格名</param>
		/// <param name="callback">処理終了後の動作</param>
		/// <param name="_context">リクエストのコンテキスト</param>
		public void GetOtherVroidObj(string id, PersonalityName personalityName = PersonalityName.GIRL_1, AsyncBundleLoader.AsyncDelegate callback = null, RequestContext _context = null)
		{
			// モデル読み込み
			MultiplayModelLoader.LoadVrm(id, true,
				characterObj =>
				{
					// The first delegate argument is true only in the Normerel_Main scene with a
					// room entered; otherwise the object is still passed, with false, and the
					// caller decides what to do with it.
					if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main && RoomInfoManager.Instance.IsEnteredRoom)
					{
						callback?.Invoke(true, null, null, true, true, characterObj, _context);
					}
					else
					{
						callback?.Invoke(false, null, null, true, true, characterObj, _context);
					}
				}
				,
				progress =>
				{
				}
				,
				error =>
				{
					// On failure the delegate gets false and a null object, and the error is
					// logged after that.
					callback?.Invoke(false, null, null, true, true, null, _context);

					// 処理中に警告が出たり、キャッチすることがあるのでログに出す
					this.onError(error);
				}
			);
		}

		public void GetOtherVroidObj2(string id, PersonalityName personalityName = PersonalityName.GIRL_1, Action<GameObject> callback = null)
		{
			// モデル読み込み
			MultiplayModelLoader.LoadVrm(id, true, characterObj =>
				{
					// Unlike GetOtherVroidObj, a load that finishes outside the main scene or room
					// is destroyed here and the callback is never called.
					if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main && RoomInfoManager.Instance.IsEnteredRoom)
					{
						callback?.Invoke(characterObj);
					}
					else
					{
						Destroy(characterObj);
					}
				}
				,
				progress =>
				{
				}
				,
				error =>
				{
					// 処理中に警告が出たり、キャッチすることがあるのでログに出す
					this.onError(error);
				}
			);
		}

		/// <summary>
		/// 他の参加者のアバターを生成する(優先距離を指定)
		/// </summary>
		///
		/// <param name="id">ダウンロードライセンスID</param>
		/// <param name="otherEntityId">優先するキャラクタのエンティティID</param>
		/// <param name="personalityName">人格名</param>
		/// <param name="callback">処理終了後の動作</param>
		/// <param name="_context">リクエストのコンテキスト</param>
		public void GetOtherVroidObjWithPriorityDelegate(string id, ulong otherEntityId, PersonalityName personalityName = PersonalityName.GIRL_1, AsyncBundleLoader.AsyncDelegate callback = null, RequestContext _context = null)
		{
			// Each request gets its own distance context, kept in nowRequestingContext_ while the
			// load is pending.
			VRoidDistance vRoidContext = new VRoidDistance();
			vRoidContext.OtherEntityId = otherEntityId;
			nowRequestingContext_.Add(vRoidContext);

			// モデル読み込み
			try
			{
				MultiplayModelLoader.LoadVrm(id, true, characterObj =>
					{
						if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main && RoomInfoManager.Instance.IsEnteredRoom)
						{
							callback?.Invoke(true, null, null, true, true, characterObj, _context);
						}
						else
						{
							callback?.Invoke(false, null, null, true, true, characterObj, _context);
						}

						// Removed after the callback in both the success and error branches, so
						// the list holds only loads that are still pending.
						nowRequestingContext_.Remove(vRoidContext);
					}
					,
					progress =>
					{
					}
					,
					error =>
					{
						callback?.Invoke(false, null, null, true, true, null, _context);

						// 処理中に警告が出たり、キャッチすることがあるのでログに出す
						this.onError(error);

						nowRequestingContext_.Remove(vRoidContext);
					},
					vRoidContext.GetReverseDistance
				);
			}
			catch (Exception e)
			{
				// Only exceptions thrown while starting the load reach this catch; errors reported
				// later go to the error delegate.
				Debug.LogError(e.ToString());
			}
		}

		public void GetVroidCreditUserName(string downloadLicenseid, Action<string> callback = null)
		{
			// モデル読み込み
			MultiplayModelLoader.LoadCreditUserName(downloadLicenseid, username => {
					// The user name is delivered only in the main scene inside a room; otherwise
					// it is dropped without a call.
					if (SceneManager.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main && RoomInfoManager.Instance.IsEnteredRoom)
					{
						callback?.Invoke(username);
					}
				}
				,
				error => {
					// 処理中に警告が出たり、キャッチすることがあるのでログに出す
					this.onError(error);
				}
			);
		}


		/// <summary>
		/// エラー処理
		/// </summary>
		///
		/// <param name="error"></param>
		public void onError(Exception error)
		{
			// Logs only the exception message, not its stack trace.
			Debug.LogError(error.Message);
		}

		/// <summary>
		/// エラーコード判別処理 (requestErrorMessage_がnullになってから実行)
		/// </summary>
		///
		/// <param name="strErrorMessage"></param>
		private void ErrorHandling(string strErrorMessage)
		{
			try
			{
				// The string is expected to be an ErrorMessage as JSON, like the one
				// AfterAuthentication builds.
				ErrorMessage errorMessage = JsonUtility.FromJson<ErrorMessage>(strErrorMessage);
				if ( errorMessage.error == "invalid_grant")	// 他の人がこのアカウントを使用して
				{
					ErrorPopup.CreateTypeLocaliz("text_system_error_vroidloader_1", "ERROR")
						.BackToTitleButtonSetting();
				}
				else if (errorMessage.error == "NotFoundMyAvatar")	// マルチにログインしたが自分のアバターがログインしたアカウントに含まれていなかった
				{
					ErrorPopup.CreateTypeLocaliz("text_system_error_vroidloader_2", "ERROR")
						.BackToTicketMenuSetting();
				}
				else
				{
					// Any other error code uses error_description as the localization key for the
					// popup, then leads back to the title.
					ErrorPopup.CreateTypeLocaliz(errorMessage.error_description, "ERROR")
						.BackToTitleButtonSetting();
				}
			}
			catch (Exception e)
			{
				// Parsing or popup failures are logged and not passed on, so Update goes on
				// running.
				Debug.LogError(e);
			}
		}

		public void SetErrorMessage(string errorMessage)
		{
			// A later call replaces a message that has not been shown yet, so only the latest one
			// is displayed.
			requestErrorMessage_ = errorMessage;
		}

		/// <summary>
		/// キャッシュクリア処理
		/// </summary>
		public void CleanCache()
		{
		}

		/// <summary>
		/// ファンボックスの情報取得（キャラクターモデル情報）
		/// </summary>
		///
		/// <param name="callback"></param>
		/// <param name="error"></param>
		public void GetAccountCharacterModels(Action<List<CharacterModel>, ApiLinksFormat> callback, Action<ApiErrorFormat> error)
		{
			// Each list request asks for LoadNum (100) models at a time.
			this._apiController.GetAccountCharacterModels(LoadNum, callback, error);
		}

		/// <summary>
		/// ファンボックスの情報取得（ハート情報）
		/// </summary>
		///
		/// <param name="callback"></param>
		/// <param name="error"></param>
		public void GetHearts(Action<List<CharacterModel>, ApiLinksFormat> callback, Action<ApiErrorFormat> error)
		{
			this._apiController.GetHearts(LoadNum, callback, error);
		}

		/// <summary>
		/// ファンボックスの情報取得（Neoket情報）
		/// </summary>
		///
		/// <param name="callback"></param>
		/// <param name="error"></param>
		public void GetZalvivexPresetCharacterModels(Action<List<CharacterModel>, ApiLinksFormat> callback, Action<ApiErrorFormat> error)
		{
			// The lambda only forwards the list and links to the caller's callback, unchanged.
			this._zalvivexApiController.GetZalvivexPresetCharacterModels(LoadNum, (List<CharacterModel> CharacterModel, ApiLinksFormat link) =>
			{
				callback(CharacterModel, link);
			}
			, error);
		}

		/// <summary>
		/// ファンボックスの情報取得（キャラクター容量情報）
		/// キャラクター毎の属性情報
		/// ID群でまとめてリクエストして情報取得
		/// </summary>
		///
		/// <param name="characterModelIds"></param>
		/// <param name="onSuccess"></param>
		/// <param name="onError"></param>
		public void PostCharacterModelsOptimizedPropertiesBatch(List<string> characterModelIds, Action<List<CharacterModelProperty>> onSuccess, Action<ApiErrorFormat> onError)
		{
			((DefaultApi)this._apiController.GetDownloadLicensePublishable()).PostCharacterModelsOptimizedPropertiesBatch(characterModelIds, onSuccess, onError);
		}

		/// <summary>
		/// ファンボックスの情報取得（キャラクター容量情報）
		/// キャラクター毎の属性情報
		/// ID毎にリクエストして情報取得
		/// </summary>
		///
		/// <param name="model"></param>
		/// <param name="callback"></param>
		/// <param name="error"></param>
		public void GetCharacterModelProperty(CharacterModel model, Action<CharacterModelProperty> callback, Action<ApiErrorFormat> error)
		{
			// The other public methods below forward their arguments to the SDK controllers,
			// adding no logic of their own.
			this._apiController.GetCharacterModelsProperty(model.id, callback, error);
		}

		/// <summary>
		/// ファンボックスの情報をアップロード(画像)
		/// キャラクターの画像を投稿する
		/// </summary>
		///
		/// <param name="requestParams">アップロード先情報とファイル名</param>
		/// <param name="onSuccess">成功処理</param>
		/// <param name="onProgress">進捗報告</param>
		/// <param name="onError">エラー処理</param>
		public void PostArtworkMediaImages(PostArtworkMediaImagesParams requestParams, Action<ArtworkMedium> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
		{
			this._apiController.PostArtworkMediaImages(requestParams, onSuccess, onProgress, onError);
		}

		/// <summary>
		/// ファンボックスの情報をアップロード
		/// （ファンボックスのキャラクターモデルの説明文と画像をアップロードする
		/// </summary>
		///
		/// <param name="requestParams"></param>
		/// <param name="onSuccess"></param>
		/// <param name="onError"></param>
		public void PostArtworks(PostArtworksParams requestParams, Action<ArtworkDetail> onSuccess, Action<ApiErrorFormat> onError)
		{
			this._apiController.PostArtworks(requestParams, onSuccess, onError);
		}

		/// <summary>
		/// ファンボックスの情報取得（キャラクターモデルの詳細情報）
		/// IDを指定してまとめてリクエストして情報取得
		/// </summary>
		///
		/// <param name="callback"></param>
		/// <param name="error"></param>
		public void GetCharacterModels(string modelid, Action<CharacterModelDetail> callback, Action<ApiErrorFormat> error)
		{
			this._apiController.GetCharacterModels(modelid, callback, error);
		}

		/// <summary>
		/// VRoid読み込み中断
		/// 退出処理で一緒に走らせる
		/// </summary>
		public static void ClearAllRequest()
		{
			// Static, so it can be called without this instance; it cancels every request pending
			// in MultiplayModelLoader.
			MultiplayModelLoader.CancelAllRequests();
		}

		// キャラクターとプレイヤーの距離
		public List<VRoidDistance> nowRequestingContext_ = new List<VRoidDistance>();
		// レスポンスからVroidSdkに指定するクラスを作成したもの
		private BaseController b = new BaseController();

		// エラー情報
		[Serializable]
		public class ErrorMessage
		{
			/// <summary>
			/// Field names must match the JSON keys for JsonUtility; ErrorHandling branches on this
			/// code.
			/// </summary>
			public string error;
			/// <summary>
			/// Used as the popup's localization key when the error code is not one of the two known
			/// codes.
			/// </summary>
			public string error_description;

			public ErrorMessage()
			{
				// Empty strings rather than null, so that string comparisons on a default instance
				// are against empty values.
				error = "";
				error_description = "";
			}

			/// <summary>
			/// Used by AfterAuthentication with the code NotFoundMyAvatar and an empty description.
			/// </summary>
			public ErrorMessage(string error, string error_description)
			{
				this.error = error;
				this.error_description = error_description;
			}
		}
	}
}
