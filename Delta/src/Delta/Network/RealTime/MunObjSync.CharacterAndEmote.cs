/*
 * Synchronizes a networked entity's character and emote state. Each RpcSend_ method packs values
 * into a fixed-layout byte buffer with MrsGen at running offsets and passes it to EntityNearcast
 * or EntityBroadcast. The matching RpcRecv_ method unpacks the same layout in the same order and
 * applies it to the avatar, name plate, emote, tip or cast state. Avatar creation flows from
 * RpcRecv_CharacterCreate or RpcRecv_DefaultAvatarChanged into CharacterCreate or direct IW_Bridge
 * requests, and CharacterCreate can defer its request through defaultAvatarCreateRequest_ until
 * RpcRecv_CharacterInfo supplies the character ID. Offsets follow only from field order, so a send
 * layout and its receive layout must be changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using IwSdk.Component.Gimmick.Avatar;

using Delta;
using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Avatar.Animation;
using Delta.Avatar.Emote;
using Delta.Device;
using Delta.Ui;
using Delta.Ui.World;
using Delta.Ui.GameMenu;
using Delta.VtClient;
using Delta.Network.Container;

namespace Delta.Network.RealTime
{
	public partial class MunObjSync : MonoBehaviour
	{
		/// <summary>
		/// Reads a version string of at most 16 bytes from the start of the payload. Only when it
		/// differs from the stored faceIconVersion_ does it store the new value and ask
		/// FacePictureLoader to reload the picture for CharacterID, so resending the same version
		/// triggers no request.
		/// </summary>
		public void RpcRecv_FaceIconVersion(byte[] _data)
		{
			var faceIconVersion = "";
			uint ofs = 0;
			MrsGen.get_str(_data, ofs, ref faceIconVersion, 16);

			if (faceIconVersion_ != faceIconVersion)
			{
				faceIconVersion_ = faceIconVersion;
				SingletonMonoBehaviour<FacePictureLoader>.Instance.Request(CharacterID);
			}
		}

		/// <summary>
		/// キャラクター追加の送信
		/// [4]avatar_version
		/// [50]avatar_code
		/// [50]vroidDownloadLicenseID
		/// [4]vroidPersonalityName
		/// [16]faceIconVersion
		/// </summary>
		public void RpcSend_CharacterCreate(int version, string code, string downloadLicenseID = "", int personalityName = 0, string faceIconVersion = "")
		{
			// A null version becomes an empty string, so the 16-byte field is always written and
			// RpcSend_FaceIconVersion below receives a non-null value.
			if(faceIconVersion == null)
			{
				faceIconVersion = "";
			}

			// When the user info marks the avatar invisible, the real code is replaced by a fixed
			// code; RpcRecv_CharacterCreate checks for this same literal and stores it directly.
			if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.InvisibleAvatar)
			{
				code = "avt_99999999-9999-9999-9999-999999999999";
			}

			uint ofs = 0;
			// 124 bytes is the exact sum of the fields: 4 + 50 + 50 + 4 + 16.
			var param = new byte[124];
			MrsGen.set_i32(param, ofs, version); ofs += 4; // avatar_version
			MrsGen.set_str(param, ofs, code, 50); ofs += 50; // avatar_code
			MrsGen.set_str(param, ofs, downloadLicenseID, 50); ofs += 50; // vroidDownloadLicenseID
			MrsGen.set_i32(param, ofs, personalityName); ofs += 4; // vroidPersonalityName
			MrsGen.set_str(param, ofs, faceIconVersion, 16); ofs += 16; // faceIconVersion

			EntityNearcast(NearcastType.AVATAR_BINCODE, param);

			// faceIconVersionを設定
			// faceIcon都合でCharacterCreateの値を使わずに代入してしまう
			// (set後のget-requestが遅く、faceIconVersion未設定でdiffが起こる)
			RpcSend_FaceIconVersion(faceIconVersion);
		}

		/// <summary>
		/// キャラクター追加の受信
		/// </summary>
		public void RpcRecv_CharacterCreate(int version, string code, string downloadLicenseID, int personalityName, string faceIconVersion)
		{
			// -1はデフォルトアバターを意味するため、アバター変更処理用拡張実行後に値を代入する。
			if (AppConfig.DefaultAvatarEnabled && version == 0 && string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(downloadLicenseID) && personalityName == -1)
			{
				// This combination (version 0, empty code, non-empty license field, personality
				// -1) is exactly what RpcSend_DefaultAvatarChanged sends when DefaultAvatarEnabled
				// is on, so downloadLicenseID carries a character UUID here. The
				// SettingCustomAvatar key is added before the asynchronous request and removed in
				// both the success and the error callback, so other-player updates stay disabled
				// for the whole request.
				disabledOtherPlayerUpdateStacker.Add("SettingCustomAvatar");
				if (otherPlayer)
				{
					// The current avatar object is destroyed up front, before the detail request
					// is even sent.
					otherPlayer.DestroyMUNAvatarObject();
				}

				var character_uuid = downloadLicenseID;
				DefaultAvatarContainer.Detail.Request(character_uuid, async (DefaultAvatarContainer.Detail.DetailData[] responseData) =>
				{
					if (responseData != null)
					{
						foreach (var res in responseData)
						{
							// Only the entry whose characterUuid matches the requested one is
							// used, and the loop breaks after it. If nothing matches, no avatar is
							// created, but the lock is still released below.
							if (res.characterUuid == character_uuid)
							{
								var wrapper = gameObject.GetComponentInChildren<DefaultAvatarWrapper>(true);
								// Version and code are cleared, so a later custom-avatar message
								// with a real code compares as different and leads to
								// CharacterCreate.
								this.avatarVersion = 0;
								this.avatarCode = "";

								// The search includes inactive children. With no wrapper, a new
								// default avatar is requested for this game object; with one,
								// otherPlayer rebuilds the avatar under this transform instead.
								if (wrapper == null)
								{
									await IW_Bridge.Instance.RequestAvatarAsync(
										entityId: IWClient.Instance.PlayerEntityID, // エフェクト付与するのは全員で良さそうなのでローカルエンティティID固定
										code: "",
										binary_version: -1,
										config: IW_Bridge.CONFIG.RETURNOBJ,
										targetObj: gameObject,
										character_uuid: character_uuid
									);
								}
								else
								{
									if (otherPlayer)
									{
										otherPlayer.CreateAvatar(transform, true);
									}
								}

								break;
							}
						}
					}

					// Reached whether or not a match was found, including when the response is
					// null.
					disabledOtherPlayerUpdateStacker.Remove("SettingCustomAvatar");
				},
				(int errorCode, ErrorContainer errorContainer) =>
				{
					disabledOtherPlayerUpdateStacker.Remove("SettingCustomAvatar");
				});
			}
			else
			{
				// The fixed code is recorded on its own, so avatarCode holds it even when the
				// license branch below handles the message.
				if (code == "avt_99999999-9999-9999-9999-999999999999")
				{
					avatarCode = code;
				}
				// A license ID selects the VRoid path, which rebuilds only when the license or
				// personality changed. Otherwise version and code are compared, so an identical
				// resend does nothing. For example, version 3 with the same code sent twice builds
				// the avatar only once.
				if (!string.IsNullOrEmpty(downloadLicenseID))
				{
					if (vroidDownloadLicenseID != downloadLicenseID || vroidPersonalityName != personalityName)
					{
						vroidDownloadLicenseID = downloadLicenseID;
						vroidPersonalityName = personalityName;
						CharacterCreate();
					}
				}
				else if (avatarVersion != version || avatarCode != code)
				{
					avatarVersion = version;
					avatarCode = code;

					if (otherPlayer)
					{
						otherPlayer.DestroyMUNAvatarObject();
					}

					CharacterCreate();
				}
			}
		}

		/// <summary>
		/// 他プレイヤーの移動の当たり判定を登録
		/// </summary>
		private void UpdateAvatarControl()
		{
			// Sizes the controller as a 1-unit-high capsule of radius 0.1 whose center sits half
			// its height below the origin. It therefore spans from local y = 0 down to y = -1; if
			// no CharacterController is present, nothing changes.
			avatarControl = gameObject.GetComponent<CharacterController>();
			if (avatarControl != null)
			{
				avatarControl.height = 1f;
				avatarControl.center = new Vector3(0, -avatarControl.height / 2, 0);
				avatarControl.radius = 0.1f;
			}
		}


		/// <summary>
		/// キャラクター作成要求 (ローカル用）
		/// </summary>
		public async void CharacterCreate()
		{
			// Chooses one source in priority order: a VRoid license, then the Pike ticket-flow
			// hold, then a custom avatarCode, then a default avatar by CharacterID. If neither
			// code nor ID is known, the DeltaTime flow or a clicked link sets
			// defaultAvatarCreateRequest_, which RpcRecv_CharacterInfo consumes once it has stored
			// CharacterID. Being async void, this method cannot be awaited by callers.
			if (!string.IsNullOrEmpty(vroidDownloadLicenseID))
			{
				// VRoidアバター取得
				if (AppConfig.VRoidEnabled)
				{
					// The dummy avatar is shown before the VRoid request. With VRoidEnabled off,
					// this branch does nothing and no other source is tried.
					otherPlayer?.SetDummyAvatarActive(true);
					await IW_Bridge.Instance.RequestAvatarAsync(
						entityId: EntityID,
						code: avatarCode,
						binary_version: avatarVersion,
						config: IW_Bridge.CONFIG.RETURNOBJ,
						targetObj: gameObject,
						character_uuid: CharacterID,
						downloadLicenseID: this.vroidDownloadLicenseID,
						personalityName: this.vroidPersonalityName,
						munObj: this
					);
				}
			}
			else if (AppConfig.projectId == AppConfig.ProjectId.Pike && AppConfig.flowType == AppConfig.FlowType.Ticket && AppConfig.VRoidEnabled)
			{
				// チケット制Pikeは、このタイミングでのデフォルトアバター取得を禁止する(VRoidに切り替わるまで待つ)
				return;
			}
			else if (!string.IsNullOrEmpty(avatarCode))
			{
				// アバターコードを持っている時はそれを使用・・・カスタムキャラクター(Custom)
				await IW_Bridge.Instance.RequestAvatarAsync(
					entityId: EntityID,
					code: avatarCode,
					binary_version: avatarVersion,
					config: IW_Bridge.CONFIG.RETURNOBJ,
					targetObj: gameObject,
					character_uuid: null,
					downloadLicenseID: null,
					personalityName: 0,
					munObj: this
				);
				// The controller is resized only after the awaited request returns; the VRoid
				// branch above does not call it.
				UpdateAvatarControl();
			}
			else if (CharacterID != null)
			{
				// NULLまたは空のアバターコードの場合はカスタムではない・・・デフォルトキャラクター
				await IW_Bridge.Instance.RequestAvatarAsync(
					entityId: EntityID,
					code: avatarCode,
					binary_version: avatarVersion,
					config: IW_Bridge.CONFIG.RETURNOBJ,
					targetObj: gameObject,
					character_uuid: CharacterID,
					downloadLicenseID: null,
					personalityName: 0,
					munObj: this
				);
				UpdateAvatarControl();
			}
			else if(AppConfig.flowType == AppConfig.FlowType.DeltaTime || AppConfig.LinkClicked)
			{
				// 既定のアバターチェンジフローで、アバターコードもキャラクターIDもNULLで生成されたプレイヤーは、
				// RpcRecv_CharacterInfoを契機にキャラクター生成を行う。		<== ※PST-2601 対策
				defaultAvatarCreateRequest_ = true;
			}
		}

		/// <summary>
		/// 簡易アバター変更を送信
		/// </summary>
		public void RpcSend_DefaultAvatarChanged(string character_uuid)
		{
			// With DefaultAvatarEnabled, the change travels as a CharacterCreate message with
			// version 0, an empty code, the UUID in the license field and personality -1, the
			// pattern RpcRecv_CharacterCreate tests for. Otherwise a separate
			// DEFAULT_AVATAR_CHANGED message carries the UUID in a 64-byte field.
			if (AppConfig.DefaultAvatarEnabled)
			{
				RpcSend_CharacterCreate(0, "", character_uuid, -1, SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.faceIconVersion);
			}
			else
			{
				var param = new byte[64];
				MrsGen.set_str(param, 0, character_uuid, (uint)param.Length);
				EntityNearcast(NearcastType.DEFAULT_AVATAR_CHANGED, param);
			}
		}

		/// <summary>
		/// 簡易アバター変更を受信
		/// </summary>
		public void RpcRecv_DefaultAvatarChanged(string character_uuid)
		{
			// キャラクター情報一覧
			DefaultAvatarContainer.Detail.Request(character_uuid, async (DefaultAvatarContainer.Detail.DetailData[] responseData) =>
			{
				// As in the CharacterCreate path, only response entries matching the UUID are
				// used, but here there is no update lock and no break, so every matching entry is
				// processed.
				if (responseData != null)
				{
					foreach (var res in responseData)
					{
						if (res.characterUuid == character_uuid)
						{
							// Unlike the CharacterCreate path, no includeInactive flag is passed,
							// so Unity's default finds only active wrappers.
							DefaultAvatarWrapper wrapper = gameObject.GetComponentInChildren<DefaultAvatarWrapper>();
							if (wrapper == null)
							{
								await IW_Bridge.Instance.RequestAvatarAsync(
									entityId: IWClient.Instance.PlayerEntityID, // エフェクト付与するのは全員で良さそうなのでローカルエンティティID固定
									code: "",
									binary_version: -1,
									config: IW_Bridge.CONFIG.RETURNOBJ,
									targetObj: gameObject,
									character_uuid: character_uuid
								);
							}
							else
							{
								// The original parent is captured first so it can be restored. The
								// wrapper is detached to the world origin with identity rotation
								// while the asset bundle loads, then put back under that parent on
								// completion.
								Transform parent = wrapper.transform.parent;
								wrapper.transform.SetParent(null, false);
								wrapper.transform.position = Vector3.zero;
								wrapper.transform.rotation = Quaternion.identity;
								StartCoroutine(wrapper.LoadAvatar(
									assetBundleInfo: res.defaultAvatar,
									parent: wrapper.gameObject,
									onComplete: () =>
									{
										wrapper.ClearIntermediateTexture();
										wrapper.transform.SetParent(parent, false);
										// Placed avatarHeight below the parent's origin; an
										// avatarHeight of 1.6, for example, gives a local position
										// of (0, -1.6, 0).
										wrapper.transform.localPosition = -Vector3.up * avatarHeight;

										// アニメーション再設定
										var anim = wrapper.GetComponentInChildren<Animator>();
										var gender = wrapper.GetGender();
										// The base animation is replaced to suit the loaded model:
										// Male maps to Man, and any other gender maps to Woman.
										IW_Bridge.ReplaceBaseAnimation(anim, gender == Avatar.Default.DefaultAvatar.Gender.Male
											? IW_AvatarParameter.MotionGenderType.Man
											: IW_AvatarParameter.MotionGenderType.Woman);
									}
								));
							}
						}
					}
				}
			});
		}


		/// <summary>
		/// 同時に複数送信されると座標が飛ぶため、細かく送信専用スクリプトを作成し、感情表現のみ送信出来ないようにする（飛ぶ）
		/// </summary>
		public void RpcSend_EmoteMotion(int emoteID = -1)
		{
			// Calls with 5, 5, -1, -1 send 5 once and -1 twice. last_emote_id is also written by
			// PlayEmote and read by RpcRecv_EmoteMotion.
			if (!(last_emote_id == emoteID && emoteID != -1)) //連続して同じ感情表現は送信しない 再生中のID含むが最初の-1登録時（モーション非再生中）は送信する
			{
				uint ofs = 0;
				// 5 bytes: a 4-byte emote ID followed by the one-byte raised-hands flag that
				// RpcRecv_EmoteMotion reads at offset 4.
				var param = new byte[5];
				MrsGen.set_i32(param, ofs, emoteID); ofs += 4;
				MrsGen.set_bool(param, ofs, SingletonMonoBehaviour<AnimationEventManager>.Instance.isPlayRaisedHands); ofs += 1;
				EntityNearcast(NearcastType.FULL_SYNC_SIZE, param);
				last_emote_id = emoteID;
			}
		}

		/// <summary>
		/// パラメータのリストを感情表現を送るようAvatarParameterに修正したもの
		/// </summary>
		public void RpcSend_MotionParams(AnimationParameter[] parameters, System.Object[] values)
		{
			if (parameters.Length != values.Length)
			{
				return; // Error, parameters and values have different sizes
			}

			// Two 8-byte slots: slot i holds the parameter Index at i*8 and its value at i*8 + 4.
			// Only the first two parameters are considered; with three parameters, numParameters
			// is 2. A parameter with Sync false leaves its slot all zero, and mismatched array
			// lengths send nothing at all.
			byte[] param = new byte[16];

			int numParameters = 2 > parameters.Length ? parameters.Length : 2;	// 送る数に合わせて設定

			for (int i = 0; i < numParameters; i++)
			{
				if (parameters[i].Sync == false)
					continue;

				MrsGen.set_i32(param, (uint)(0 + (i * 8)), parameters[i].Index);

				// A type other than Float, Int or Bool leaves the value bytes zero while the index
				// is still written.
				switch (parameters[i].ParamType)
				{
					case AnimationParameter.Type.Float:
						{
							MrsGen.set_f32(param, (uint)(4 + (i * 8)), (float)values[i]);
						}
						break;

					case AnimationParameter.Type.Int:
						{
							MrsGen.set_i32(param, (uint)(4 + (i * 8)), (int)values[i]);
						}
						break;

					case AnimationParameter.Type.Bool:
						{
							MrsGen.set_bool(param, (uint)(4 + (i * 8)), (bool)values[i]);
						}
						break;
				}
			}
			// 差分なし ⇒ 送信しない
			if (m_MotionParamData != null && m_MotionParamData.SequenceEqual(param))
			{
				return;
			}
			Debug.Log("RpcSend_MotionParams,");
			EntityNearcast(NearcastType.MOTION_PARAMS, param);
			m_MotionParamData = param; // ※送信データの退避
		}

		/// <summary>
		/// パラメータのリストを受信したものを元に
		/// アバターのアニメーションを変更する
		/// </summary>
		public void RpcRecv_MotionParam(GameObject gObj, byte[] _data)
		{
			// SetAvatarParam runs first, so avatarParam reflects gObj before the animation manager
			// is looked up. Both branches read the two 8-byte slots that RpcSend_MotionParams
			// writes.
			SetAvatarParam(gObj);

			int numParameters = 2;

			AnimationParameterManager aPMeg = avatarParam?.AnimationManager?.AnimationParamMgr;

			// Without a parameter manager, nothing is applied to an animator. Only the sit, run
			// and move-direction fields are updated, each read with the type that field needs
			// rather than from a parameter definition.
			if (aPMeg == null)
			{
				// ローカルでデータ取得
				if (_data.Length < numParameters * 8)
				{
					return; // データが足りない！
				}
				// Visits offsets 0 and 8, the two slots; a payload shorter than 16 bytes was
				// rejected above.
				for (uint ofs = 0; ofs < 4 * 2 * 2; ofs += 8)
				{
					int animIndex = MrsGen.get_i32(_data, ofs);

					// 再生してはいけないアニメーションの場合はスキップ
					if (IsIgnoreSyncAnimationParameter(animIndex))
					{
						continue;
					}

					if (animIndex == isOnChairParamIndex)
					{
						bool isOnChair = MrsGen.get_bool(_data, ofs + 4);
						SetRequestSitChair(isOnChair);
					}
					else if (animIndex == runParamIndex)
					{
						isRun = MrsGen.get_bool(_data, ofs + 4);
					}
					else if (animIndex == moveDirParamIndex)
					{
						moveDir = MrsGen.get_i32(_data, ofs + 4);
						// A non-zero direction starts position interpolation; zero leaves the flag
						// as it was.
						if (moveDir != 0)
							isAvatarPosInterpolating = true;
					}
				}
			}
			else
			{
				//AvatarAnimatorに通知するパラメータを獲得
				uint ofs = 0;

				// Each slot's type comes from the registered parameter. Ignored indices still
				// advance ofs by 8 so the next slot stays aligned. An unknown index returns at
				// once, so a bad first slot also drops the second.
				for (int i = 0; i < numParameters; i++)
				{
					int index = MrsGen.get_i32(_data, ofs);

					if (IsIgnoreSyncAnimationParameter(index))
					{
						ofs += 8;
						continue;
					}

					AnimationParameter parameter = aPMeg.GetParameterObject(index);

					if (parameter == null)
					{
						return;
					}

					System.Object value = null;
					switch (parameter.ParamType)
					{
						case AnimationParameter.Type.Float: value = MrsGen.get_f32(_data, ofs + 4); break;
						case AnimationParameter.Type.Int: value = MrsGen.get_i32(_data, ofs + 4); break;
						case AnimationParameter.Type.Bool: value = MrsGen.get_bool(_data, ofs + 4); break;
					}

					// Move direction, sit and run are mirrored into fields before the value is
					// applied; unlike the branch above, move direction does not set
					// isAvatarPosInterpolating here.
					if (index == moveDirParamIndex)
					{
						moveDir = (int)value;
					}
					else if (parameter.Index == isOnChairParamIndex)
					{
						SetRequestSitChair((bool)value);
					}
					else if (index == runParamIndex)
					{
						isRun = (bool)value;
					}

					aPMeg.SetAnimationParameter(parameter, value);	// AnimationParameterに値セット
					ofs += 8;
				}
			}
		}

		/// <summary>
		/// 受信時に再生しないほうがいいアニメーションのパラメータ設定
		/// (RPC用)
		/// </summary>
		private bool IsIgnoreSyncAnimationParameter(int paramIndex)
		{
			// Fall and jump parameters are never applied from the network, in either branch of
			// RpcRecv_MotionParam; every other index passes.
			if (paramIndex == this.fallParamIndex)
			{
				return true;
			}
			else if (paramIndex == this.jumpParamIndex)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 感情表現の送信（受信側はこちら）
		/// </summary>
		public void RpcRecv_EmoteMotion(GameObject gObj, byte[] _data, uint ofs)
		{
			// Layout: a 4-byte emote ID, then a one-byte raised-hands flag. For Pike the flag byte
			// is not read, and the flag is forced to false.
			int emoteID = MrsGen.get_i32(_data, ofs); ofs += 4;
			// PST-1076 Pikeでは手上げポーズのみ出さない
			if (AppConfig.projectId == AppConfig.ProjectId.Pike)
			{
				lastRaisedHandEmote = false;
			}
			else
			{
				lastRaisedHandEmote = MrsGen.get_bool(_data, ofs); ofs += 1;
			}

			// An ID of zero or below counts as a stop: the raised-hands state is cleared, the
			// animation is unpaused and EmoteSpeed returns to 1.
			if (emoteID <= 0)
			{
				lastRaisedHandEmote = false;

				var manager = avatarParam?.AnimationManager;
				if (manager != null)
				{
					manager.animStop = false;
					manager.AvatarAnimator.SetFloat("EmoteSpeed", 1);
				}
			}

			SetAvatarParam(gObj);

			// A received ID equal to last_emote_id is ignored, so a resent emote does not restart
			// its motion.
			if (last_emote_id != emoteID)
			{
				PlayEmote(emoteID);
			}
		}

		/// <summary>
		/// Records the animator state hash with the ID and plays the motion directly, without the
		/// stop handling, voice checks or raised-hands setup of the overload below.
		/// </summary>
		private void PlayEmote(int state, int emoteID)
		{
			last_anim_hash = state;
			last_emote_id = emoteID;
			if (avatarParam != null && avatarParam.EmoteManager != null && avatarParam.gameObject.activeSelf)
			{
				avatarParam.EmoteManager.PlayEmoteMotion(emoteID);
			}
		}
		private void PlayEmote(int emoteID)
		{
			// VoiceEmoteEndCheck must run before last_emote_id is overwritten, because it inspects
			// the previous emote; moving it lower would make it test the new ID.
			VoiceEmoteEndCheck(emoteID);

			last_emote_id = emoteID;
			// -1 is the explicit stop: after the Pike hand-effect release, only other-player
			// characters are returned to idle. Other negative IDs skip this block but still return
			// below.
			if (emoteID == -1)
			{
				// Pikeの映像再生の感情表現の場合、感情表現キャンセル時にAvatarAnimator非アクティブにしているため、戻す必要がある
				if (AppConfig.projectId == AppConfig.ProjectId.Pike)
				{
					var aManager = avatarParam?.AnimationManager;
					if (aManager != null)
					{
						aManager.ReleaseHandEffect();
					}

				}
				// アニメーションが終了したら通常のアニメーションに戻す
				if (avatarParam != null && avatarParam.AnimationManager != null && this.EntityType == ENTITY_TYPE.OtherPlayerCharacter)
				{
					avatarParam?.AnimationManager.PlayIdelAnimation();
				}
			}
			if (emoteID < 0)
			{
				// 止める動作は以下を通す
				return;
			}

			// parallelRoomNum stays 0 unless the current event area is parallel and room allow
			// data exists.
			var parallelRoomNum = 0;
			if (RoomInfoManager.Instance._nowEventAreaInfo != null && RoomInfoManager.Instance._nowEventAreaInfo.isParallel && MoveManager.Instance.roomAllowData != null)
			{
				parallelRoomNum = MoveManager.Instance?.roomAllowData?.parallelRoomNum ?? 0;
			}
			// In a parallel room, a staff character does not play voice-type emotes; last_emote_id
			// already holds the new ID at this point.
			if (parallelRoomNum > 0 &&
				IsParallelStaff() &&
				VoiceEmoteCheck(last_emote_id))
			{
				return;
			}

			if (avatarParam != null && avatarParam.EmoteManager != null && avatarParam.gameObject.activeSelf)
			{
				// With raised hands, the animator is paused through animStop; otherwise EmoteSpeed
				// is set to 1 so an earlier pause does not carry over.
				avatarParam.AnimationManager.raisedHandsEnable = lastRaisedHandEmote;
				if (lastRaisedHandEmote)
				{
					avatarParam.AnimationManager.animStop = true;
				}
				else
				{
					avatarParam.AnimationManager.AvatarAnimator.SetFloat("EmoteSpeed", 1);
				}
				avatarParam.EmoteManager.PlayEmoteMotion(emoteID);
			}
		}

		/// <summary>
		///  感情表現中にジャンプを終えた場合アバターの状態を適切な状態に戻す
		///  ※ボイスチャットのテーブルかをチェックしていない為テーブルに関係なく実行によって例外が起きていない状態
		///  もしボイスチャット関係で例外発生時は種別検索を追加する必要あり
		/// </summary>
		private void VoiceEmoteEndCheck(int emoteID)
		{
			// Only stop IDs (zero or below) get past this check. While jumping, moving with a
			// positive direction or sitting, the current animation is kept. Otherwise, if the
			// previous emote was a voice type, the avatar returns to idle.
			if (emoteID > 0)
			{
				//感情表現の種別チェックではこの処理入らない
				return;
			}

			if (avatarJumpProcess.IsJumping == true)
			{// ジャンプ中は何もしない

				return;
			}

			if (moveDir > 0)
			{//移動中は何もしない
				return;
			}

			if (isOnChair)
			{
				//椅子に座ってる状態は何もしない
				return;
			}

			if (VoiceEmoteCheck(last_emote_id)
				&& avatarParam != null
				&& avatarParam.EmoteManager != null
				&& avatarParam.gameObject.activeSelf
				)
			{
				avatarParam?.AnimationManager.PlayIdelAnimation();
			}
		}

		//ボイスチャット種別判定
		public static bool VoiceEmoteCheck(int emoteID)
		{
			bool ret = false;
			// Delta, Life and Chemistry look the ID up in the Voice table and Pike in the
			// PikeVoice table; any other project returns false.
			switch (AppConfig.projectId)
			{
				case AppConfig.ProjectId.Delta:
				case AppConfig.ProjectId.Life:
				case AppConfig.ProjectId.Chemistry:
					{
						ret = EmoteMasterData.DataCheck(emoteID, EmoteMasterData.DataType.Voice);
						break;
					}
				case AppConfig.ProjectId.Pike:
					{
						ret = EmoteMasterData.DataCheck(emoteID, EmoteMasterData.DataType.PikeVoice);
						break;
					}
			}
			return ret;
		}

		public void DestroyOtherEffect()
		{
			// Effects are cleared only when the avatar exists, has an emote manager and its object
			// is active.
			if (avatarParam != null && avatarParam.EmoteManager != null && avatarParam.gameObject.activeSelf)
			{
				avatarParam?.EmoteManager.particleManager.ResetOtherEffect();
			}
		}

		/// <summary>
		/// touch、atの送信
		/// </summary>
		public void RpcSend_EmoteAction(int effect_id, float dead_time, Transform effect, int anim_state_hash = 0)
		{
			// A negative effect ID or a null transform sends nothing. The payload uses 36 of its
			// 64 bytes: the ID, the dead time, the effect's world rotation as x, y, z, w and its
			// local scale, which RpcRecv_EmoteAction reads in that order.
			if (effect_id >= 0 && effect != null)
			{
				// 感情表現設定
				uint ofs = 0;
				var param = new byte[64];
				MrsGen.set_i32(param, ofs, effect_id); ofs += 4;
				MrsGen.set_f32(param, ofs, dead_time); ofs += 4;
				MrsGen.set_f32(param, ofs, effect.rotation.x); ofs += 4;
				MrsGen.set_f32(param, ofs, effect.rotation.y); ofs += 4;
				MrsGen.set_f32(param, ofs, effect.rotation.z); ofs += 4;
				MrsGen.set_f32(param, ofs, effect.rotation.w); ofs += 4;
				MrsGen.set_f32(param, ofs, effect.localScale.x); ofs += 4;
				MrsGen.set_f32(param, ofs, effect.localScale.y); ofs += 4;
				MrsGen.set_f32(param, ofs, effect.localScale.z); ofs += 4;
				EntityNearcast(NearcastType.EMOTE_ACTION, param);
			}
		}

		/// <summary>
		/// touchの受信
		/// </summary>
		public void RpcRecv_EmoteAction(byte[] _data, uint ofs)
		{
			// touch受信
			int emoteID = MrsGen.get_i32(_data, ofs); ofs += 4;
			float dead_time = MrsGen.get_f32(_data, ofs); ofs += 4;

			var rot_x = MrsGen.get_f32(_data, ofs); ofs += 4;
			var rot_y = MrsGen.get_f32(_data, ofs); ofs += 4;
			var rot_z = MrsGen.get_f32(_data, ofs); ofs += 4;
			var rot_w = MrsGen.get_f32(_data, ofs); ofs += 4;
			var sca_x = MrsGen.get_f32(_data, ofs); ofs += 4;
			var sca_y = MrsGen.get_f32(_data, ofs); ofs += 4;
			var sca_z = MrsGen.get_f32(_data, ofs); ofs += 4;
			var scale = new Vector3(sca_x, sca_y, sca_z);
			int parallelRoomNum = 0;
			if (RoomInfoManager.Instance._nowEventAreaInfo != null && RoomInfoManager.Instance._nowEventAreaInfo.isParallel && MoveManager.Instance.roomAllowData != null)
			{
				parallelRoomNum = MoveManager.Instance?.roomAllowData?.parallelRoomNum ?? 0;
			}

			// Same parallel-room rule as PlayEmote: a staff character skips voice-type emotes.
			if (parallelRoomNum > 0 &&
				IsParallelStaff() &&
				VoiceEmoteCheck(emoteID))
			{
				return;
			}
			// Nothing plays when the animation manager reports isOrihime.
			if (avatarParam != null && avatarParam.AnimationManager.isOrihime)
			{
				return;
			}

			if (avatarParam != null && avatarParam.EmoteManager != null && avatarParam.gameObject.activeSelf)
			{
				// The particle is placed at this entity's own position, not a sent one, with the
				// received rotation, scale and lifetime.
				avatarParam.EmoteManager.particleManager.PlayParticle(emoteID, transform.position, new Quaternion(rot_x, rot_y, rot_z, rot_w), scale, dead_time);
			}
		}

		/// <summary>
		/// 投げ銭エフェクトの送信
		/// </summary>
		public void RpcSend_TipEffect(int item_id, string use_character_id, string target_character_id, Vector3 use_character_pos, Vector3 target_character_pos)
		{
			// Requires a non-negative item ID and both character IDs. The payload is 156 bytes (4
			// + 64 + 64 + 6 × 4) in a TIP_EFFECT_LEN buffer, and unlike the other sends here it
			// goes through EntityBroadcast.
			if (item_id >= 0 && !string.IsNullOrEmpty(use_character_id) && !string.IsNullOrEmpty(target_character_id))
			{
				uint ofs = 0;
				var param = new byte[TIP_EFFECT_LEN];
				MrsGen.set_i32(param, ofs, item_id); ofs += 4;
				MrsGen.set_str(param, ofs, use_character_id, 64); ofs += 64;
				MrsGen.set_str(param, ofs, target_character_id, 64); ofs += 64;
				MrsGen.set_f32(param, ofs, use_character_pos.x); ofs += 4;
				MrsGen.set_f32(param, ofs, use_character_pos.y); ofs += 4;
				MrsGen.set_f32(param, ofs, use_character_pos.z); ofs += 4;
				MrsGen.set_f32(param, ofs, target_character_pos.x); ofs += 4;
				MrsGen.set_f32(param, ofs, target_character_pos.y); ofs += 4;
				MrsGen.set_f32(param, ofs, target_character_pos.z); ofs += 4;
				EntityBroadcast(NearcastType.TIP_EFFECT, param);
			}
		}

		/// <summary>
		/// 投げ銭エフェクトの受信
		/// </summary>
		public void RpcRecv_TipEffect(byte[] _data, uint ofs)
		{
			// Decoding is left to the static RpcGet_TipEffect, which needs no instance.
			int item_id = 0;
			string use_character_id = null;
			string target_character_id = null;
			Vector3 use_character_pos = new Vector3();
			Vector3 target_character_pos = new Vector3();
			RpcGet_TipEffect(_data, ofs, ref item_id, ref use_character_id, ref target_character_id, ref use_character_pos, ref target_character_pos);
			TipEffectManager.Instance.CreateTipEffect(item_id, use_character_id, target_character_id, use_character_pos, target_character_pos);
			// The effect is shown for every tip, but cast points are added only when the sender is
			// not the logged-in character.
			if (use_character_id != SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid)
			{
				CastManager.Instance.AddCastPoint(target_character_id, item_id);
			}

			//log生成
			RTLogData log = new RTLogData(0, EntityID, (int)this.EntityType, UserID, use_character_id, string.Empty, (ushort)CommandId.RCMD_MUN_TIP_EFFECT, _data);
			// The raw payload is logged under the tip command ID with the sender's ID.
			RTLogManager.Instance.Add(RTLogType.Room, log);
		}

		/// <summary>
		/// 投げ銭エフェクトの受信情報の取得
		/// </summary>
		public static void RpcGet_TipEffect(byte[] data, uint ofs, ref int item_id, ref string use_character_id, ref string target_character_id, ref Vector3 use_character_pos, ref Vector3 target_character_pos)
		{
			// Layout from ofs: a 4-byte item ID, two 64-byte character IDs, then sender and target
			// positions as three floats each, 156 bytes in all.
			item_id = MrsGen.get_i32(data, ofs); ofs += 4;
			MrsGen.get_str(data, ofs, ref use_character_id, 64); ofs += 64;
			MrsGen.get_str(data, ofs, ref target_character_id, 64); ofs += 64;
			var use_x = MrsGen.get_f32(data, ofs); ofs += 4;
			var use_y = MrsGen.get_f32(data, ofs); ofs += 4;
			var use_z = MrsGen.get_f32(data, ofs); ofs += 4;
			var target_x = MrsGen.get_f32(data, ofs); ofs += 4;
			var target_y = MrsGen.get_f32(data, ofs); ofs += 4;
			var target_z = MrsGen.get_f32(data, ofs); ofs += 4;
			use_character_pos = new Vector3(use_x, use_y, use_z);
			target_character_pos = new Vector3(target_x, target_y, target_z);
		}

		/// <summary>
		/// キャストレベルアップの受信
		/// </summary>
		public void RpcRecv_CastLevelUp(byte[] data, uint ofs)
		{
			// Layout from ofs: a 64-byte character UUID, 4-byte total points and 4-byte level,
			// then at ofs + 72 a 64-byte target character ID, which is read here rather than in
			// RpcGet_CastLevelUp.
			string character_uuid = string.Empty;
			int total_point = 0;
			int level = 0;
			RpcGet_CastLevelUp(data, ofs, ref character_uuid, ref total_point, ref level);
			string target_character_id = string.Empty;
			MrsGen.get_str(data, ofs + 64 + 4 + 4, ref target_character_id, 64);
			// A log entry with the cast style name is added only when UpdateCast returns true.
			if (CastManager.Instance.UpdateCast(target_character_id, total_point, level))
			{
				string castStyleName = CastManager.Instance.GetCastStyleName(target_character_id);
				RTLogData log = new RTLogData(0, EntityID, (int)EntityType, UserID, character_uuid, string.Empty, (ushort)CommandId.RCMD_QUEST_COMPLETE, data);
				log.s_value = castStyleName;

				RTLogManager.Instance.Add(RTLogType.Room, log);
			}
		}

		/// <summary>
		/// キャストレベルアップの受信情報の取得
		/// </summary>
		public static void RpcGet_CastLevelUp(byte[] data, uint ofs, ref string character_uuid, ref int total_point, ref int level)
		{
			MrsGen.get_str(data, ofs, ref character_uuid, 64); ofs += 64;
			total_point = MrsGen.get_i32(data, ofs); ofs += 4;
			level = MrsGen.get_i32(data, ofs);
		}

		/// <summary>
		/// 個人情報の送信
		/// [64]character_uuid			キャラクターID
		/// [64]character_name			キャラクター名
		/// [64]character_comment		キャラクターコメント
		/// [int64]character_id
		/// </summary>
		public void RpcSend_CharacterInfo(string character_uuid, string character_name, string character_comment, int character_id)
		{
			// The strings are written at offsets 0, 64 and 128 and the ID at 192;
			// RpcRecv_CharacterInfo reads that last field as an unsigned 64-bit value.
			uint ofs = 0;
			var param = new byte[INFO_LEN];
			MrsGen.set_str(param, ofs, character_uuid, 64); ofs += 64;
			MrsGen.set_str(param, ofs, character_name, 64); ofs += 64;		//name
			MrsGen.set_str(param, ofs, character_comment, 64); ofs += 64;	// コメント
			MrsGen.set_i64(param, ofs, character_id); ofs += 64;
			EntityNearcast(NearcastType.CHARACTER_INFO, param);
		}

		/// <summary>
		/// 個人情報の受信
		/// </summary>
		public async void RpcRecv_CharacterInfo(byte[] _data, uint ofs)
		{
			string character_uuid = "";
			string character_name = "";
			string character_comment = "";
			// Reads three 64-byte strings, then a 64-bit value at offset 192 from ofs, matching
			// RpcSend_CharacterInfo.
			MrsGen.get_str(_data, ofs, ref character_uuid, 64); ofs += 64;
			MrsGen.get_str(_data, ofs, ref character_name, 64); ofs += 64;
			MrsGen.get_str(_data, ofs, ref character_comment, 64); ofs += 64;
			var user_id = MrsGen.get_u64(_data, ofs);

			// CharacterID is set before the deferred avatar request below, which passes it as
			// character_uuid.
			CharacterName = character_name;
			CharacterID = character_uuid;
			UserID = user_id;

			if (namePlate != null)
			{
				// The face picture is requested only when a name plate exists.
				namePlate.CreateVoiceChatInfo(character_uuid, IsParallelStaff());
				namePlate.SetName(character_name, character_uuid);
				namePlate.SetCommentText(character_comment);

				SingletonMonoBehaviour<FacePictureLoader>.Instance.Request(character_uuid);
			}

			//メインメニューにNameUUIDTable更新指示
			MainMenu.Instance.UpdateName(character_uuid, character_name);

			var item = new StackUserElement();
			item.username = character_name;
			item.useruuid = character_uuid;
			// An entry is appended on every call, including repeated calls for the same character.
			SingletonMonoBehaviour<RoomInfoManager>.Instance.stackUserList.Add(item);

			// ※PST-2601 フェイスピクチャーの更新ログを受け取りたいので、キャラクター生成をここで行う
			if (defaultAvatarCreateRequest_)
			{
				// The flag set by CharacterCreate is cleared before the await, so a second
				// CharacterInfo arriving while the request is pending does not start another one.
				defaultAvatarCreateRequest_ = false;
				await IW_Bridge.Instance.RequestAvatarAsync(
					entityId: this.EntityID,
					code: avatarCode,
					binary_version: avatarVersion,
					config: IW_Bridge.CONFIG.RETURNOBJ,
					targetObj: gameObject,
					character_uuid: this.CharacterID,
					downloadLicenseID: null,
					personalityName: 0,
					munObj: this
				);
				UpdateAvatarControl();
			}
		}
	}
}
