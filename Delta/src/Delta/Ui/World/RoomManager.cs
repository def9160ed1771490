/*
 * Runs the join flow for a room and keeps the voice range in line with the room's user count. Join
 * blocks input and records the pending room in static fields, then closes popups and starts the
 * loading screen. It then calls "room/allow". On an allowed reply, it clears the previous world's
 * UI, avatar and gimmick state, restores the avatar, downloads the world and subscribes
 * RoomGimmickInitCheck. That handler counts entity queries until every non-holder sync gimmick has
 * reported, which starts the gimmick timer. Failures go through ErrorHandling, which clears the
 * pending state and shows a popup chosen by the error code; the password case retries through
 * StartJoinRoom.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using IwSdk.Common;
using IwSdk.Component.Gimmick;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Network.Thumbnail;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Network.RealTime;
using IwSdk.Common.Constant;

namespace Delta.Ui.World
{
	/// <summary>
	/// ルーム参加管理
	/// </summary>
	public class RoomManager
	{
		// サーバー返答用入室待ちデータ
		private static RoomInfo nextRoomInfo = null;
		/// <summary>
		/// Paired with nextRoomInfo: both are set at the start of Join and cleared when the
		/// room/allow reply arrives or in ErrorHandling. The default error branch puts them back,
		/// and while nextRoomInfo is non-null any new Join returns at once.
		/// </summary>
		private static string nextEventId = null;
		// ギミック初期化カウント
		private static uint roomGimmickCount = 0;
		// 保存用ルーム情報
		private static RoomInfo housingRoomInfo = null;

		/// <summary>
		/// True from Join's setup until the reply's async body finishes (allowed or refused) or
		/// ErrorHandling runs.
		/// </summary>
		private static bool untilRequestEnd = false;

		public static bool NowRequestJoin() { return untilRequestEnd; }

		/// <summary>
		/// クリア処理.
		/// </summary>
		public static void Reset()
		{
			// housingRoomInfo is left untouched, and the OnEntityQuery subscription is not removed
			// here.
			nextRoomInfo = null;
			nextEventId = null;
			roomGimmickCount = 0;
			untilRequestEnd = false;
		}

		/// <summary>
		/// ルーム参加.
		/// </summary>
		/// <param name="info">ルーム情報.</param>
		/// <param name="event_id">イベントID.</param>
		/// <param name="callBack">コールバック.</param>
		/// <param name="roomPassword">ルームパスワード.</param>
		/// <param name="pointName">出現させるSpawnPoint名.</param>
		/// <param name="loadView">ロード表示を行うフラグ</param>
		public static void Join(RoomInfo info, string event_id = null, System.Action<GameObject[]> callBack = null, string roomPassword = null, string pointName = null, bool loadView = true)
		{
			// A Join made while another is still pending is dropped silently: no callback runs and
			// no error is shown.
			if (nextRoomInfo != null)
			{
				return;
			}
			// Stored before validation so that ErrorHandling can read the pending room back if the
			// request fails.
			nextRoomInfo = info;
			nextEventId = event_id;

			// ルームUuidが空の時処理を抜ける
			if (info.roomUuid == "")
			{
				// Rolled back so the re-entry guard above does not block the next Join.
				nextRoomInfo = null;
				nextEventId = null;
				ErrorPopup.CreateTypeLocaliz("text_system_error_roommanager_1", "ERROR");
				return;
			}

			// メニューを閉じる(VRはMainSceneから入る事前提))
			MainMenu.Instance.GraphicRaycasterEnabled(false);
			if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
			{
				SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front);
			}

			// VRモード時に移動のジョイスティック操作抑制を解除
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Mobile || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
			{
				// Device values ordered before Mobile, or any device in 3D UI mode, take the VR
				// path; removing the "TicketMenuVR" entry lifts the hold it placed on movement.
				SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("TicketMenuVR");
			}

			//ルーム参加中はメニューを表示できないため、この値でチケットメニュー操作の排他制御を行う
			untilRequestEnd = true;

			//SpawnPointに出現させる。
			SingletonMonoBehaviour<MoveManager>.Instance.NextSpawnTarget = pointName;

			//ギミック同期処理の初期化
			IWTime.ResetGimmickInitTime();

			//IK無効
			IKController.updateFootPosEnabled = false;

			//IW接続終了フラグを初期化
			SingletonMonoBehaviour<IW_Bridge>.Instance.isEndFinishInitializeWorldScene = false;

			// Runs once the loading screen is ready. progressNum is 1 when a dummy progress step
			// was reserved for the world download and 0 otherwise; it is checked after the
			// download to advance the loader.
			var action1 = new UnityAction<int>(delegate (int progressNum)
			{
				// Network 通信用データ生成.
				BaseRequestData reqData = RoomAllowContainer.GetRequestData(info.roomUuid, event_id, roomPassword);
				// The parallel-room flag is consumed once: the target number goes into this
				// request and the flag is cleared, so the next join is not sent to the same
				// parallel room.
				if (SingletonMonoBehaviour<RoomInfoManager>.Instance.parallelAreaMoveFlag)
				{
					reqData.AddField("parallel_room_num", SingletonMonoBehaviour<RoomInfoManager>.Instance.nextParallelID);
					SingletonMonoBehaviour<RoomInfoManager>.Instance.parallelAreaMoveFlag = false;
				}
				// room/allow を呼出す.
				SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("room/allow", WebRequestManager.ReceiveType.Json, reqData,
					delegate ()
					{
						// Cleared on any reply before parsing, so a new Join is no longer blocked,
						// while untilRequestEnd stays true until the async body below completes.
						nextRoomInfo = null;
						nextEventId = null;
						// 返答を解析する.
						RoomAllowResponse response = RoomAllowContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
						// リクエストを処理する.
						new UnityAction(async () =>
						{
							// カメラ描画開始
							SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera.clearFlags = CameraClearFlags.SolidColor;
							//アクセス要求フラグを取り消す
							if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
							{
								// Matches the Open done in Join.
								SingletonMonoBehaviour<ClickBlocker>.Instance.Close(ClickBlocker.LayerId.Front);
							}
							MainMenu.Instance.GraphicRaycasterEnabled(true);

							// アクセス情報更新
							SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessHost = response.__dat.host;
							SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessPort = response.__dat.port;
							SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accessWsHost = response.__dat.wsHost;

							// ルーム参加可能フラグが "true" だった時
							if (response.__dat.allowJoin == "true")
							{
								// IW初期化
								SingletonMonoBehaviour<Avatar.OtherAvatarManager>.Instance.ClearDelayDestroyAvatar();

								//SpawnPointの位置を取得
								SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData = response.__dat;
								//自分のアバター親の解除
								SingletonMonoBehaviour<MoveManager>.Instance.IsSetParent = false;
								SingletonMonoBehaviour<MoveManager>.Instance.SelfAvatarParent = null;

								//PCならアバターはここで初期化
								if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
								{
									SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosObject?.SetActive(true);
								}
								SingletonMonoBehaviour<UserInfoManager>.Instance.SetupAvatar(SingletonMonoBehaviour<MoveManager>.Instance.oldObj);
								SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RemovePickupObject();
								MainMenu.Instance.Middle.SetGrabIcon(false);
								if (SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarParam())
								{
									SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.NonVRHandRelease();
								}

								// If the avatar is inside a gimmick's trigger, that gimmick gets a
								// LEAVE trigger before the world is replaced.
								GameObject obj = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.avatarHitObj_;
								if (obj != null)
								{
									var hit_gimmick = obj.GetComponent<IW_GimmickBase>();
									SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.GimmickCollisionEnter(hit_gimmick, IW_GimmickTriggerType.IW_GIMMICK_TRIGGER_LEAVE);
								}

								//VR 又は3DUIモードならVRHUDを開く
								if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Mobile || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
								{
									// The HUD is opened, the bottom bar is reset, and then the HUD
									// is closed again, in that order.
									if (MenuSingleton<CommonMenu>.Instance) MainMenu.Instance.HUDOpen();
								}

								if (MenuSingleton<HUDBottom>.Instance)
								{
									MenuSingleton<HUDBottom>.Instance.BottomReset();
								}

								//VR 又は3DUIモードならVRHUDを閉じる
								if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Mobile || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
								{
									if (MenuSingleton<CommonMenu>.Instance) MainMenu.Instance.HUDClose();
									if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Mobile || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
									{
										// Each listed project leaves camera mode with its own
										// camera UI's exit handler; project ids not listed skip
										// this, as does the case where no CameraModeManager
										// exists.
										switch (AppConfig.projectId)
										{
											case AppConfig.ProjectId.Delta:
											case AppConfig.ProjectId.Life:
											case AppConfig.ProjectId.Chemistry:
												SingletonMonoBehaviour<CameraModeManager>.getInstance?.ExitCameraMode(SingletonMonoBehaviour<CameraUIManager>.Instance.OnExitCameraMode);
												break;
											case AppConfig.ProjectId.Pike:
												SingletonMonoBehaviour<CameraModeManager>.getInstance?.ExitCameraMode(SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.OnExitCameraMode);
												break;
										}
									}
								}

								SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.CleanupBridgeGimmick();
								SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.StopChairCoroutine();
								SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.StopSelfieAvatarSearch();
								// Set to Join here; UpdateRoomGimmickCount later moves it to
								// TimerInit once every gimmick has reported.
								IW_BridgeGimmick.ServerTimeStep = IW_BridgeGimmick.ServerTimerCheckStep.Join;

								MainMenu.Instance.GameMenu?.Close();
								// エラーポップアップ表示中は閉じない.
								if (!ErrorPopup.IsShowErrorPopup())
								{
									// An error popup on screen is kept, so the user still sees the
									// error.
									PopupManager.Instance.CloseAllPopup();
								}
								MenuInstance.Instance?.CloseMenu();

								//次の入り直しデータのセット.
								MenuInstance.Instance?.CloseWorldsMenu();

								ThumbnailManager.Instance?.UnloadUnusedCache();

								// キャストエフェクトデータ開設
								CastManager.Instance.Initialize(response.__dat.tipEquipmentList, response.__dat.mstTipEquipmentList, response.__dat.mstTipEquipmentLevelList);

								// ユーザーリスト初期化.
								SingletonMonoBehaviour<Avatar.OtherAvatarManager>.Instance.OtherList.UserDic.Clear();
								//Videoリストクリア
								IW_BridgeGimmick.instance.SetWorldVideoGimmickList(new List<Delta.VtClient.Gimmick.VideoPlayerAction.IW_VideoController>(), true);

								//ワールドに入る前にユーザーが指定してた持ちアバターを
								//初期持ちアバターにリストアしとく
								var selectedAvatar = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo;

								// Only when a default avatar was stored does the method wait for
								// that avatar to be requested again for the local player.
								if (selectedAvatar.RestoreNowDefaultAvatarInfo(out string url, out int version))
								{
									await SingletonMonoBehaviour<IW_Bridge>.Instance.RequestAvatarAsync
									(
													IWClient.Instance.PlayerEntityID, url,
													version,
													IW_Bridge.CONFIG.PLAYER
									);
								}
								// IWユーザー作成
								SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SetJoinRoomInfo(info, roomPassword);
								// Runs after SetJoinRoomInfo because it reads JoinRoomInfo, which
								// that call has just set.
								UpdateNearCastRange();

								//参加に必要な情報をセット
								SingletonMonoBehaviour<RoomInfoManager>.Instance.Initialize();

								// UI更新
								MainMenu.Instance.Top.SetRoomName(EventAreaInfo.GetAreaName(info.roomName));

								// フロンティア通信停止.
								FrontierNetworkManager.Instance.DisConnection();

								//ワールドの取得
								await SingletonMonoBehaviour<IW_Bridge>.Instance.RequestWorldAsync(info.binaryCode, info.binaryVersion, callBack);
									// When Join reserved a dummy step (progressNum 1), the loader
									// moves one step on after the download finishes.
									if (0 < progressNum)
									{
										SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();
									}
								// 他アバターギミック初期化チェック登録
								IWClient.OnEntityQuery -= RoomGimmickInitCheck;
								roomGimmickCount = 0;
								IWClient.OnEntityQuery += RoomGimmickInitCheck;

								// VRまたはUI3Dモード時はメニュー開閉を有効化
								if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.Mobile || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
								{
									if (MenuSingleton<CommonMenu>.Instance) MenuSingleton<CommonMenu>.Instance.CanOpenAndCloseMenu = true;
									if (PopupManager.Instance) PopupManager.Instance.CanOpenAndCloseMenu = true;
								}
								SingletonMonoBehaviour<CameraModeManager>.Instance.ChangeToNormalCameraMode(force: true);
							}
							else
							{
								// A refused join is only logged; the camera flag and
								// untilRequestEnd are still reset below, and input was already
								// re-enabled above.
								Debug.LogError($"response.__dat.allowJoin={response.__dat.allowJoin}");
							}
							//カメラ描画終了
							SingletonMonoBehaviour<DeviceTypeManager>.Instance.TargetCamera.clearFlags = CameraClearFlags.Skybox;
							//ルーム参加リクエスト終了
							untilRequestEnd = false;

						}).Invoke();
					},
					ErrorHandling
				);
			});

			// Runs after popups are closed: it stops gravity updates and decides how the loading
			// screen runs before action1 sends the request.
			var action2 = new System.Action(delegate ()
			{
				//開始時に重力更新を停止
				SingletonMonoBehaviour<MoveManager>.Instance.SetGravityUpdate(false);

				// ロード処理の決定
				bool needDummyLoad = false;

				if (loadView)
				{
					// Looks up the cached file for the world's binary code.
					FileValue noUse = SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetModelIDManager().GetFileName(info.binaryCode);
					// A dummy load step is needed when nothing is cached or the cache is older.
					// Example: cached versionId_ 3 with binaryVersion 4 gives true.
					if ("" == noUse.fileName_ || info.binaryVersion > noUse.versionId_)
					{
						needDummyLoad = true;
					}
					// ロード開始(ロード表示花する場合は 0 もしくは 1 ファイルある前提で, 進捗処理を進めることから 1 か 2 で呼ぶ.)
					if (!IW_Bridge.Instance.WorldDownloadShowProgress)
					{
						// With download progress hidden, no step is reserved, so action1 receives
						// 0.
						SingletonMonoBehaviour<LoadManager>.Instance.LoadOn(0, action1);
					}
					else
					{
						SingletonMonoBehaviour<LoadManager>.Instance.LoadOn((needDummyLoad) ? 1 : 0, action1, info.binarySize);
					}
				}
				else
				{
					// needDummyLoad is only set inside the loadView branch, so here it is false
					// and action1 always gets 0 and shows no loading screen.
					action1((needDummyLoad) ? 1 : 0);
				}


			});


			//エラーポップアップが出ている場合はポップアップを閉じない

			if (ErrorPopup.IsShowErrorPopup())
			{
				// An error popup on screen is left open and the join goes on at once; otherwise
				// action2 runs as the callback of CloseAllPopup.
				action2();
			}
			else
			{
				PopupManager.Instance.CloseAllPopup(action2);
			}

		}

		/// <summary>
		/// ルーム参加リクエストのエラー処理
		/// </summary>
		/// <param name="errCode">エラーコード.</param>
		/// <param name="container">エラー情報.</param>
		private static void ErrorHandling(int errCode, ErrorContainer container)
		{
			// Copied into locals before clearing, so the password retry closure below can rejoin
			// the same room and event.
			RoomInfo roomInfo = nextRoomInfo;
			string eventId = nextEventId;
			nextRoomInfo = null;
			nextEventId = null;
			untilRequestEnd = false;
			// Undoes the gimmick tracking that the allowed path sets up, and ends the loading
			// screen.
			IWClient.OnEntityQuery -= RoomGimmickInitCheck;
			IWTime.SetGimmickInitTime(true);
			SingletonMonoBehaviour<LoadManager>.Instance.LoadEnd();
			if (MainMenu.HasInstance)
			{
				MainMenu.Instance.GraphicRaycasterEnabled(true);
			}
			if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
			{
				SingletonMonoBehaviour<ClickBlocker>.Instance.Close(ClickBlocker.LayerId.Front);
			}

			// Each handled code calls FailedNextRequest before showing its popup; the default
			// branch leaves that to DefaultFailureHandling.
			switch (errCode)
			{
				case -25005:
					{
						// パスワード入力が必要
						SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
						var localiz = Singleton<ApplicationLanguage>.Instance.Localiz;
						var confirmPopup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
						confirmPopup.Initialize(
							localiz.GetUIText("text_ui_custom_roommanager_1_1"),
							localiz.GetUIText("text_ui_custom_roommanager_1_2"),
							new Common2ButtonPopup.Param(localiz.GetUIText("text_ui_custom_roommanager_1_3"), () =>
							{
								var inputLocaliz = Singleton<ApplicationLanguage>.Instance.Localiz;
								PopupCommonInput popupPassword = (PopupCommonInput)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Common_input", true, false);
								popupPassword.Initialize(
									inputLocaliz.GetUIText("text_ui_custom_roommanager_2_1"),
									inputLocaliz.GetUIText("text_ui_custom_roommanager_2_2"),
									new PopupCommonInput.Param(inputLocaliz.GetSystemText("text_system_common_button_ok"), () =>
									{
										// Retries the whole join with the entered text as the
										// password; the field below takes integer input only.
										StartJoinRoom(roomInfo, eventId, popupPassword.GetInputString());
									}, true, ""),
									new PopupCommonInput.Param(inputLocaliz.GetSystemText("text_system_common_button_cancel"), CloseAllClickBlocker, true, "se_common_cancel"));
								popupPassword.SetInputContentType(InputField.ContentType.IntegerNumber);
							}, true, ""),
							new Common2ButtonPopup.Param(localiz.GetSystemText("text_system_common_button_cancel"), CloseAllClickBlocker, true, "se_common_cancel"),
							1000);
					}
					break;
				case -25004:
					{
						// 満員
						SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
						string msg = "";
						if (AppConfig.projectId == AppConfig.ProjectId.Life)
						{
							// For the Life project the full-room message is hard-coded text rather
							// than a localized key.
							msg = "現在満員です。\n時間をあけて、再度ログインをお試しください。";
						}
						else
						{
							msg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_3_2");
						}
						// Outside a parallel area, a single OK popup returns to the ticket menu;
						// the break inside this block leaves the switch.
						if (!SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel)
						{
							var fullPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
							fullPopup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_3_1"), msg, () =>
							{
								CloseAllClickBlocker();
								SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();
							}, null, true);
							break;
						}
						// In a parallel area, a blocker covers the screen during the automatic
						// transition back, and the popup opens in the transition's callback.
						SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front, new Color(255f, 255f, 255f, 255f));
						SingletonMonoBehaviour<MainScene>.Instance.AutoBackToType(AutoTransition.TransitionType.ParallelAreaFailedEnter, () =>
						{
							var parallelPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
							SingletonMonoBehaviour<ClickBlocker>.Instance.Close(ClickBlocker.LayerId.Front);
							parallelPopup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_roommanager_3_1"), msg, CloseAllClickBlocker, null, true);
						});
					}
					break;
				case -42003:
					{
						SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
						var localiz = Singleton<ApplicationLanguage>.Instance.Localiz;
						var confirmPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
						confirmPopup.Initialize(localiz.GetSystemText("text_system_common_confirm"), localiz.GetUIText("text_ui_custom_roommanager_4_1"), null, () =>
						{
							// The second callback returns to the ticket menu only when the main
							// scene is current and a room has been entered.
							if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene == SceneManager.SceneName.Normerel_Main && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
							{
								CloseAllClickBlocker();
								SingletonMonoBehaviour<MainScene>.Instance.BackToTicketMenu();
							}
						}, true);
					}
					break;
				case -25025:
					{
						SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
						var localiz = Singleton<ApplicationLanguage>.Instance.Localiz;
						var confirmPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false);
						confirmPopup.Initialize(localiz.GetSystemText("text_system_common_confirm"), localiz.GetUIText("text_ui_custom_roommanager_5_1"), CloseAllClickBlocker, null, true);
					}
					break;
				default:
					// Restores the pending room and event before the generic handler runs, so they
					// stay set while it works.
					nextRoomInfo = roomInfo;
					nextEventId = eventId;
					WebRequestManager.DefaultFailureHandling(errCode, container);
					break;
			}
		}

		/// <summary>
		/// クリックブロッカーをすべて閉じる
		/// </summary>
		private static void CloseAllClickBlocker()
		{
			if (SingletonMonoBehaviour<ClickBlocker>.HasInstance)
			{
				SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
			}
		}

		/// <summary>
		/// ルーム参加を開始する
		/// </summary>
		/// <param name="roomInfo">ルーム情報.</param>
		/// <param name="event_id">イベントID.</param>
		/// <param name="roomPassword">ルームパスワード.</param>
		private static void StartJoinRoom(RoomInfo roomInfo, string event_id, string roomPassword = null)
		{
			// Only proceeds when an IW_Bridge instance exists; otherwise the password retry does
			// nothing.
			if (SingletonMonoBehaviour<IW_Bridge>.Instance)
			{
				SingletonMonoBehaviour<MoveManager>.Instance.SetGravityUpdate(false);
				// Retries always show the loading screen and pass no callback or spawn point.
				Join(roomInfo, event_id, null, roomPassword, null, true);
			}
		}

		/// <summary>
		/// ギミック同期Queueハンドリング
		/// </summary>
		/// <param name="server_eid"></param>
		/// <param name="uuid"></param>
		/// <param name="holder_eid"></param>
		/// <param name="et"></param>
		/// <param name="data"></param>
		private static void RoomGimmickInitCheck(ulong server_eid, ulong uuid, ulong holder_eid, int et, byte[] data)
		{
			//ギミックの取得
			IW_GimmickSynchronize gimmick = IW_GimmickSynchronize.GetSynchronizeByUUID(uuid);

			// Queries for UUIDs with no sync gimmick are ignored and do not count.
			if (gimmick == null)
			{
				return;
			}
			// エンティティIDが未確定の場合は確定時にカウントする.
			if (gimmick.EntityID < 1)
			{
				// A gimmick with no entity ID yet is counted later, when its ID is set;
				// SetRoomGimmickEntityID then unsubscribes itself so each gimmick is counted once
				// through this path.
				gimmick.OnEntityIDChanged += SetRoomGimmickEntityID;
			}
			else
			{
				UpdateRoomGimmickCount(gimmick);
			}
		}

		private static void SetRoomGimmickEntityID(IW_GimmickSynchronize sync)
		{
			if (sync != null)
			{
				UpdateRoomGimmickCount(sync);
				sync.OnEntityIDChanged -= SetRoomGimmickEntityID;
			}
		}

		/// <summary>
		/// Holder gimmicks are left out of both the running count and the total, so the two stay
		/// comparable.
		/// </summary>
		private static void UpdateRoomGimmickCount(IW_GimmickSynchronize sync)
		{
			// HolderSynchronizeを除いたSyncギミック)
			if ((sync as IW_HolderSynchronize) != null)
			{
				return;
			}
			// 取得済みカウント増加.
			roomGimmickCount++;

			// HolderSynchronizeを除いたSyncギミックの数
			int all_gimmick_sync_count = 0;

			// The total is worked out again on each call from the current SyncList, so gimmicks
			// registered while loading are included.
			foreach (IW_GimmickSynchronize synchronize in IW_GimmickSynchronize.SyncList)
			{
				if ((synchronize as IW_HolderSynchronize) != null)
				{
					continue;
				}
				// Example: 5 entries, one a holder and one with UUID 0, give a total of 3, so the
				// third counted query finishes the check.
				if (synchronize.UUID != 0)
				{
					all_gimmick_sync_count++;
				}
			}
			// 全ギミックデータを取得済みの場合
			if (roomGimmickCount >= all_gimmick_sync_count)
			{
				roomGimmickCount = 0;
				// ルーム初期化残り時間管理
				IW_BridgeGimmick.instance.IsGimmickTimeSet = true;
				IW_BridgeGimmick.instance.ServerTimeInRoomInit = IWTime.ServerTime;
				IW_BridgeGimmick.ServerTimeStep = IW_BridgeGimmick.ServerTimerCheckStep.TimerInit;

				IWClient.OnEntityQuery -= RoomGimmickInitCheck;
			}
		}

		/// <summary>
		/// ルーム入室時・入室者がいるルームで入室・退出した時に呼び出される
		/// ボイスチャット通信品質設定の値をフレームワークに渡す
		/// </summary>
		public static void UpdateNearCastRange()
		{
			// Does nothing unless both managers exist and a room has been joined.
			if (SingletonMonoBehaviour<UserInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
			{
				//入室してるときしか実行しない
				var info = SingletonMonoBehaviour<UserInfoManager>.getInstance.UserInfo.JoinRoomInfo;
				if (info != null)
				{
					if (info.nearCastRanges != null)
					{
						//入室してるフレームワーク上の人数(=最終的に全体チャが閾値を超えて音声通話質設定を変更するタイミングでの入室人数)
						var totalInRoom = SingletonMonoBehaviour<RoomInfoManager>.Instance.joinUserList.Count;
						//人数が最小値以上となる最初のプリセットを採用、該当がなければルームの既定値を使う
						foreach (var aRange in info.nearCastRanges)
						{
							if (aRange.thresholdMin <= totalInRoom)
							{
								//大きい人数プリセットを発見した
								IWClient.NearDistance = aRange.nearCastRangeSmall/10f; //近距離
								IWClient.FarDistance = aRange.nearCastRangeMiddle3/10f;//中距離
								return;
							}
						}
					}
					// Used when the room has no preset list or no preset matches the user count.
					IWClient.NearDistance = info.nearDistance/10f;
					IWClient.FarDistance = info.farDistance/10f;
				}
			}
		}

		/// <summary>
		/// 現在の状態における適用距離を返す(プリセット設定を考慮する)
		/// </summary>
		/// <returns></returns>
		public static NearCastRange GetNearCastRange()
		{
			// Uses the same first-match rule as UpdateNearCastRange but does not change IWClient.
			// It returns null when not in a room, when there is no preset list, or when no preset
			// matches; callers then fall back to the room defaults.
			if (SingletonMonoBehaviour<UserInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
			{
				//入室してるときしか実行しない
				var info = SingletonMonoBehaviour<UserInfoManager>.getInstance.UserInfo.JoinRoomInfo;
				if (info != null && info.nearCastRanges != null)
				{
					//入室してるフレームワーク上の人数(=最終的に全体チャが閾値を超えて音声通話質設定を変更するタイミングでの入室人数)
					var totalInRoom = SingletonMonoBehaviour<RoomInfoManager>.Instance.joinUserList.Count;
					//人数が最小値以上となる最初のプリセットを採用
					foreach (var aRange in info.nearCastRanges)
					{
						if (aRange.thresholdMin <= totalInRoom)
						{
							//大きい人数プリセットを発見した
							return aRange;
						}
					}
				}
			}
			return null;
		}
	}
}
