/*
 * Holds the state of one remote player's avatar on its networked object. Awake looks up the
 * MunObjSync component and an optional child ProvisionalAvatar placeholder. CreateAvatar then
 * builds the displayed avatar, either by cloning AvatarObj or through a default-avatar load
 * coroutine. Once built, SetupSyncObj hands the clone to MunObjSync, sets the name plate and voice
 * icon, removes the distant symbol and hides the placeholder. DestroyMUNAvatarObject tears the
 * displayed avatar down again and can leave a distant symbol in its place. Setting the cancel flag
 * while a build runs makes the build destroy its own result as soon as it finishes.
 */
using UnityEngine;
using VRoidSDK;
using Delta.Network.RealTime;
using Delta.Sound;
using IwSdk.Component.Gimmick.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.VtClient;

namespace Delta.Avatar {
	public class OtherPlayer : MonoBehaviour {
		// Scripts

		// GameObject

		public GameObject munObjavatarObj { get; private set; } = null;   // 表示用Avatar格納用変数

		// Variables

		public GameObject AvatarObj { get; set; } = null;      // 本来のアバター

		public Vector3 Position { get; set; } = new Vector3(0.0f, 0.0f, 0.0f);

		/// <summary>
		/// True from the start of CreateAvatar until the clone has been set up or, for a default
		/// avatar, until the load callback runs; it is also reset when a default-avatar load is
		/// skipped.
		/// </summary>
		public bool IsCreatingAvatar { get; private set; }

		public volatile bool isUpdate = false;

		public volatile bool inDisplayRange = false;

		public float distance = 0.0f;

		public bool isVRM = false;
		public bool isFemale = false;

		public bool isDefaultAvatar = false;    // VroidAPIから取得したデフォルトアバターであるか

		/// <summary>
		/// Callers set this while a build is in flight; CreateAvatar clears it at the start and, if
		/// it is set again after SetupSyncObj, clears it and destroys the avatar it just made.
		/// </summary>
		public bool requestCancelCreateAvatar {
			get {
				return requestCancelCreateAvatar_;
			}
			set {
				requestCancelCreateAvatar_ = value;
			}
		}
		private bool requestCancelCreateAvatar_ = false;

		/// <summary>
		/// Placeholder shown until the real avatar exists; it is null when the synced object has no
		/// child named ProvisionalAvatar, so every use checks it first.
		/// </summary>
		private ProvisionalAvatar dummyObj = null;

		private AudioSource voiceAudio;

		public MunObjSync SyncObj { get; private set; }

		/// <summary>
		/// Resolves SyncObj and the placeholder before any CreateAvatar call; the placeholder
		/// starts visible with no avatar linked, and any distant symbol left for this entity is
		/// removed.
		/// </summary>
		private void Awake() {
			SyncObj = GetComponent<MunObjSync>();
			Transform dummyAvatarTf = SyncObj.transform.Find("ProvisionalAvatar");
			dummyObj = (dummyAvatarTf == null) ? null : dummyAvatarTf.GetComponent<ProvisionalAvatar>();
			if (dummyObj != null) {
				dummyObj.gameObject.SetActive(true);
				dummyObj.AvatarObject = null;
			}
			DestroyDistantSymbol();
		}

		//===========================================================
		// 初期化処理
		//===========================================================
		private void Start() {

		}

		/// <summary>
		/// 同期オブジェクトにアバターの情報をセットする
		/// </summary>
		private void SetupSyncObj() {
			if (SyncObj) {
				// 名札用プレハブをアクティブにする
				if(CameraModeManager.CurrentCameraMode != CameraMode.Photo && CameraModeManager.CurrentCameraMode != CameraMode.CaldatraPhoto) {
					bool _active = (SyncObj.EntityType != MunObjSync.ENTITY_TYPE.MyPlayerCharacter)
						&& AppConfig.Instance.showOtherNamePlate;
					SyncObj.SetNamePlateActive(_active, true);
					SyncObj.SetVoiceChatIconActive(_active, true);
				}

				// 生成したアバターをMunObjに追加
				SyncObj.SetAvatarObj(munObjavatarObj);

				// 遠方アイコンを削除
				DestroyDistantSymbol();

				// ダミーアバターを非アクティブにする
				SetDummyAvatarActive(false);

				if (dummyObj != null) {
					dummyObj.AvatarObject = munObjavatarObj;
				}
			}
		}

		/// <summary>
		/// アバター設定用のオブジェクトを生成する
		/// </summary>
		/// <param name="parent"> 親情報 </param>
		public void CreateAvatar(Transform parent, bool isLoadDefaultAvatar) {
			// Each call resets the cancel flag, so a cancel requested before this call is dropped.
			IsCreatingAvatar = true;
			requestCancelCreateAvatar = false;

			// For default avatars, isLoadDefaultAvatar decides: false shows no avatar at all and
			// hides the name plate, while true starts an asynchronous load whose callback does the
			// parenting and setup.
			if (isDefaultAvatar) {
				if (!isLoadDefaultAvatar) {
					IsCreatingAvatar = false;
					munObjavatarObj = null;
					if (SyncObj) {
						SyncObj.SetNamePlateActive(false, true);
					}
					return;
				}

				// Falls back to a fresh GetComponent lookup when SyncObj is null; characterId can
				// still end up null.
				string characterId = SyncObj?.CharacterID ?? GetComponent<MunObjSync>()?.CharacterID;
				// CreateAvatar returns before this callback runs, so IsCreatingAvatar stays true
				// in the meantime, and a cancel requested in that window is honoured inside the
				// callback.
				StartCoroutine(IW_Bridge.Instance.DefaultAvatarLoadCoroutine(AvatarObj, (GameObject avatar) => {
					IsCreatingAvatar = false;
					munObjavatarObj = avatar;
					avatar.transform.parent = parent;
					SetupSyncObj();
					if (requestCancelCreateAvatar) {
						requestCancelCreateAvatar = false;
						DestroyMUNAvatarObject();
					}
				},
							characterId));
			} else {
				// For Pike, an avatar already on display is destroyed before the new clone takes
				// its reference.
				if (AppConfig.projectId == AppConfig.ProjectId.Pike && munObjavatarObj != null) {
					Debug.LogError("VRoidSDK.ModelLoaderBase.Destroy(munObjavatarObj);");
					Destroy(munObjavatarObj);
					munObjavatarObj = null;
				}

				munObjavatarObj = Instantiate(AvatarObj);

				if (munObjavatarObj != null) {
					munObjavatarObj.transform.parent = parent;
					munObjavatarObj.transform.localScale = Vector3.one;
					// A clone whose name contains "vrcapp" is scaled to a hundredth; for example,
					// a model 180 units tall is shown at 1.8.
					if (munObjavatarObj.gameObject.name.Contains("vrcapp")) {
						munObjavatarObj.transform.localScale = Vector3.one * 0.01f;
					}

					munObjavatarObj.SetActive(true);
					IW_AvatarCustom.MakeAdjustNode(munObjavatarObj, true, false);

					var param = munObjavatarObj.GetComponent<IW_AvatarParameter>();
					// Delta, Life and Chemistry always replace the base animation from
					// IW_AvatarParameter. Pike does the same when that component exists or the
					// download license id is empty; otherwise it maps the synced personality name
					// to a character type. Any other project id gets no replacement.
					switch (AppConfig.projectId) {
						case AppConfig.ProjectId.Delta:
						case AppConfig.ProjectId.Life:
						case AppConfig.ProjectId.Chemistry:
							IW_Bridge.ReplaceBaseAnimation(munObjavatarObj.GetComponent<Animator>(), param);
							break;

						case AppConfig.ProjectId.Pike:
							if (param != null || SyncObj.VRoidDownloadLicenseID == "") {
								IW_Bridge.ReplaceBaseAnimation(munObjavatarObj.GetComponent<Animator>(), param);
							}
							else {
								var type = VRoidInfo.ConvertPersonalityToCharacterType((Caldatra.VroidSdk.Api.DataModel.PersonalityName)SyncObj.VRoidPersonalityName);
								IW_Bridge.ReplaceBaseAnimation(munObjavatarObj.GetComponent<Animator>(), type);
							}
							break;
					}

					SetupSyncObj();

					if (requestCancelCreateAvatar) {
						requestCancelCreateAvatar = false;
						DestroyMUNAvatarObject();
					}
				}
				// Reached even when Instantiate gives null, so on this path the flag is always
				// cleared.
				IsCreatingAvatar = false;
			}
		}

		private void OnDisable()
		{
			// For Pike, releases the hand effect on the displayed avatar's AnimationManager;
			// nothing happens when no avatar is displayed.
			if (AppConfig.projectId == AppConfig.ProjectId.Pike) {
				AnimationManager aniMgr = munObjavatarObj?.GetComponent<AnimationManager>();
				if(aniMgr != null) {
					aniMgr.ReleaseHandEffect();
				}
			}
		}

		/// <summary>
		/// Drops this player from OtherAvatarManager's delayed-destroy tracking, unlinks the
		/// placeholder and destroys the displayed avatar; for Pike it also destroys the source
		/// AvatarObj that CreateAvatar only cloned.
		/// </summary>
		private void OnDestroy() {
			if (voiceAudio != null) {
				IWAudioManager.Instance.RemoveVoiceChatAudioSource(voiceAudio);
			}
			SingletonMonoBehaviour<OtherAvatarManager>.Instance.RemoveDelayDestroyAvatar(this);

			if (dummyObj != null) {
				dummyObj.AvatarObject = null;
			}

			if (munObjavatarObj != null) {
				if (AppConfig.projectId == AppConfig.ProjectId.Pike) {
					// Prika用の処理を分離
					Destroy(munObjavatarObj);
					if (AvatarObj != null) {
						Destroy(AvatarObj);
						AvatarObj = null;
					}
				} else {
					Destroy(munObjavatarObj);
				}
				munObjavatarObj = null;
			}
		}

		/// <summary>
		/// 他者アバターごとに処理を行う
		/// </summary>
		public void OtherPlayerUpdate() {
			// 他者アバターの名札とビルボードを他者アバターから見たカメラの方向に回転
			SyncObj?.SetScalingOfBillboard();
		}

		/// <summary>
		/// Does nothing when no avatar is displayed. A requested distant symbol is placed at the
		/// synced object's position before the avatar goes. For Pike the avatar is handed to
		/// OtherAvatarManager for delayed destruction instead of being destroyed here. In every
		/// case the reference is cleared, so a later CreateAvatar starts fresh.
		/// </summary>
		public void DestroyMUNAvatarObject(bool isCreateDistantSymbol = false) {
			if (munObjavatarObj != null) {
				if (isCreateDistantSymbol && SyncObj) {
					CreateDistantSymbol(SyncObj.transform.position);
				}

				SyncObj?.SetNamePlateActive(false, true);
				if (AppConfig.projectId == AppConfig.ProjectId.Pike) {
					SingletonMonoBehaviour<OtherAvatarManager>.Instance.AddDelayDestroyAvatar(this, munObjavatarObj);
				} else {
					Destroy(munObjavatarObj);
				}
				munObjavatarObj = null;
			}
		}

		/// <summary>
		/// ダミーアバターのアクティブ状態を設定する
		/// </summary>
		public void SetDummyAvatarActive(bool isOn) {
			if (dummyObj != null && dummyObj.gameObject != null && dummyObj.gameObject.activeSelf != isOn) {
				dummyObj.gameObject.SetActive(isOn);
			}
		}

		/// <summary>
		/// ダミーアバターがアクティブ状態かどうかを取得する
		/// </summary>
		public bool DummyAvatarActive() {
			return dummyObj != null && dummyObj.gameObject != null && dummyObj.gameObject.activeSelf;
		}

		/// <summary>
		/// ボイスチャットアイコンのアクティブ状態を設定する
		/// </summary>
		public void SetVoiceChatIconActive(bool _active) {
			SyncObj?.SetVoiceChatIconActive(_active, true);
		}

		/// <summary>
		/// 名札のアクティブ状態を設定する
		/// </summary>
		public void SetNamePlateActiveAll(bool _active) {
			SyncObj?.SetNamePlateActive(_active, true);
		}

		public void SetChatHidden() {
			SyncObj?.HideChatText();
		}

		/// <summary>
		/// 遠方にいるプレイヤーを表す板を生成する
		/// </summary>
		/// <param name="position"> 生成位置 </param>
		public void CreateDistantSymbol(Vector3 position) {
			// Nothing is made for characters on the user's block list. The symbol is lowered by
			// the avatar height: a position at y = 1.6 with AvatarHeight 1.6 puts it at y = 0.
			if (SyncObj != null) {

				// ブロックリストに登録されていたら生成しない
				var blockList = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo;
				if (blockList.CheckBlockList(SyncObj.CharacterID)) {
					return;
				}

				position.y -= SyncObj.AvatarHeight;

				SingletonMonoBehaviour<DistantSymbolManager>.Instance.CreateSymbol(
					SyncObj.EntityID,
					position,
					Quaternion.identity,
					null,
					Vector3.zero
					);
			}
		}

		public void DestroyDistantSymbol() {
			// Skips the local player's own entity and the case where no DistantSymbolManager
			// instance exists yet, which lets Awake call this early.
			if (SyncObj != null && SyncObj.EntityType != MunObjSync.ENTITY_TYPE.MyPlayerCharacter && SingletonMonoBehaviour<DistantSymbolManager>.HasInstance) {
				SingletonMonoBehaviour<DistantSymbolManager>.Instance.DestroySymbol(SyncObj.EntityID);
			}
		}

		/// <summary>
		/// Sets MoveManager's hand parameter on the displayed avatar to the pickup state; it does
		/// nothing when the avatar, its AnimationManager or the parameter manager is missing.
		/// </summary>
		public void UpdatePickup(bool pickup) {
			AnimationManager animMgr = munObjavatarObj?.GetComponent<AnimationManager>();
			if(animMgr != null) {
				Animation.AnimationParameterManager paramsMgr = animMgr.AnimationParamMgr;
				if(paramsMgr != null) {
					paramsMgr.SetAnimationParameter(SingletonMonoBehaviour<MoveManager>.Instance.HandParam, pickup);
				}
			}
		}
	}
}
