/*
 * Sends a tip item to another character and plays the matching effect. Open stores the target uuid
 * and shows the tool, and OnSelectUseTip stores the chosen item id and asks for confirmation.
 * Confirming posts a request with the target, the joined room uuid and the id. On success an
 * effect is created between the sender's and the target's positions, and the target's count is
 * updated from the response. On failure, the error code chooses between an error popup that
 * returns to the title, a notice popup, and the default handling. The static helpers resolve a
 * character uuid to a position, transform or avatar, checking the local user before the other
 * avatars.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.World;
using System;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// いろしずくメニューツール
	/// </summary>
	public class UseTipController : MonoBehaviour
	{
		#region Const
		// 不明
		private const int ERROR_NONE_TIP_ITEM				= -28000;
		private const int ERROR_NOT_TIP_ITEM				= -28001;
		private const int ERROR_SHORTAGE_POINT				= -28002;
		private const int ERROR_SHORTAGE_TIP_ITEM			= -28003;
		private const int ERROR_NOT_HOST_CHARACTER			= -28005;
		private const int ERROR_OVER_BUY					= -28006;
		private const int ERROR_ABSENCE_CHARACTER			= -28007;	// 相手がいない
		private const int ERROR_BAN_CHARACTER				= -28008;	// 相手がBAN
		private const int ERROR_NOT_MATCH					= -28009;	// 相手が違う

		/// <summary>
		/// These general codes are handled together with the -28xxx group in FailedUseTip. The
		/// exception is ERROR_NONE_TRADE_ITEM, which shows the notice popup instead.
		/// </summary>
		private const int ERROR_UNEXPECTED					= -10000;
		private const int ERROR_WRITE_DB					= -13000;
		private const int ERROR_NONE_TRADE_ITEM				= -18200;
		private const int ERROR_POINT_USE					= -22102;
		private const int ERROR_ABSENCE_ROOM				= -25000;
		private const int ERROR_NONE_CHARACTER				= -30000;	// キャラクターがいない
		#endregion

		#region 公開フィールド
		/// <summary>
		/// Each non-null element is initialized once in Awake, and null slots are skipped.
		/// </summary>
		[SerializeField, Tooltip("各種部品")] private UiColliderBase[] uis = null;
		#endregion

		#region 非公開フィールド
		/// <summary>
		/// Set by Open and read when the request is sent and when the effect is created, so Open
		/// must run before a tip is confirmed.
		/// </summary>
		private string targetUuid = null;
		/// <summary>
		/// Item id from the last OnSelectUseTip. It is sent with the request and also keys the item
		/// master lookup for the effect type.
		/// </summary>
		private int tipId = 0;
		#endregion

		#region MonoBehaviourコールバック関数
		/// <summary>
		/// 起動時
		/// </summary>
		private void Awake()
		{
			// 部品初期化
			for (int i = 0, len = uis.Length; i < len; i++)
			{
				if(uis[i])
				{
					uis[i].Initialize();
				}
			}
		}
		#endregion

		#region UIイベントコールバック
		/// <summary>
		/// ギフト一覧を開く
		/// </summary>
		public void OnClickAction()
		{
			// The cast assumes the gift_list popup is a PopupSelectTip. Any other type throws
			// InvalidCastException here.
			var popup = (PopupSelectTip)PopupManager.Instance.OpenPopup("gift_list", false);
			popup.Initialize();
		}


		/// <summary>
		/// いろしずく選択時
		/// </summary>
		public void OnSelectUseTip(int id)
		{
			// Stored before confirmation, so that RequestUseTip, run later from the OK callback,
			// sends this id.
			tipId = id;

			// サウンド
			IWAudioManager.Instance.PlaySound("se_common_ok");


			// ポップアップ
			{
				var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false);
				popup.Initialize(
					Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_usetipcontroller_1_1"),
					Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_usetipcontroller_1_2"),
					new Common2ButtonPopup.Param("text_system_common_button_ok"
					,new Action(() =>
					{
						// The request is only started here, and all popups close right away. Its
						// result arrives later through CompleteUseTip or FailedUseTip.
						RequestUseTip();
						PopupManager.Instance.CloseAllPopup(null);
					})),
					new Common2ButtonPopup.Param("text_system_common_button_cancel"));
			}
		}
		#endregion

		#region 非公開メソッド
		private void RequestUseTip()
		{
			// The room uuid comes from the currently joined room, so JoinRoomInfo must be set when
			// a tip is confirmed.
			var wwwForm = UseTipContainer.GetRequestData(targetUuid, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomUuid, tipId);
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("tip/use", WebRequestManager.ReceiveType.Json, (WWWForm)wwwForm, CompleteUseTip, FailedUseTip);
		}

		/// <summary>
		/// サーバー通信成功時
		/// </summary>
		private void CompleteUseTip()
		{
			// The response is read from UseTipContainer rather than passed in. The effect is
			// created before the count update.
			var container = UseTipContainer.GetResponse();

			// タッグ演出
			CreateTipEffect();

			// カウント反映
			CastManager.Instance.UpdateCast(targetUuid, container.__dat.tipValue);
		}

		private void FailedUseTip(int errCode, ErrorContainer container)
		{
			// Both the return-to-title group and the notice group clear the pending requests.
			// Codes not listed go to the shared default handler.
			switch (errCode)
			{
				// エラーポップ：強制退会(TOP画面)
				case ERROR_SHORTAGE_POINT:			// ポイント不足
				case ERROR_NONE_TIP_ITEM:			// アイテムなし？
				case ERROR_NOT_TIP_ITEM:			// いろしずくじゃない
				case ERROR_SHORTAGE_TIP_ITEM:		// いろしずく不足
				case ERROR_NOT_HOST_CHARACTER:		// ホストではない
				case ERROR_OVER_BUY:				// 購入できない
				case ERROR_BAN_CHARACTER:			// 相手がBAN
				case ERROR_NOT_MATCH:				// 相手が違った

				case ERROR_UNEXPECTED:
				case ERROR_WRITE_DB:
				case ERROR_POINT_USE:
				case ERROR_ABSENCE_ROOM:
				case ERROR_NONE_CHARACTER:			// キャラクターがいない
					ErrorPopup.CreateTypeAPI(container.errMsg, container.errCode).BackToTitleButtonSetting();
					SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
					break;
				case ERROR_ABSENCE_CHARACTER:		// 相手がいない
				case ERROR_NONE_TRADE_ITEM:			// 商品在庫がない
					{
						var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
						popup.Initialize(Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_usetipcontroller_2_1"), Core.Utility.Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_usetipcontroller_2_2"));
					}
					SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
					break;

				default:
					WebRequestManager.DefaultFailureHandling(errCode, container);
					break;
			}
		}

		/// <summary>
		/// タッグ演出
		/// </summary>
		private void CreateTipEffect()
		{
			// 使用者
			var userCharacterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
			// タップエフェクトの種類
			var type = (TipEffectManager.TipEffectType)Singleton<InventoryMasterManager>.Instance.GetItemMaster(tipId).category;
			Debug.LogFormat("[UseTipController] id:{0} type:{1}", tipId, type);

			// 送る人自体
			var model = Vector3.zero;
			// The sender lookup's result is ignored, so if the sender is not found, model stays at
			// Vector3.zero.
			GetCharacterPosition(userCharacterUuid, ref model);

			// 送られる人自体
			var target = Vector3.zero;
			var found = GetCharacterPosition(targetUuid, ref target);
			if (found == false)
			{
				// When the first lookup fails, for example because a listed avatar has no
				// avatarObj, this reads the synced position, which succeeds for any listed uuid.
				found = GetTargetPositionBySyncAvatarT(targetUuid, ref target);
			}

			if (found)
			{
				// The local effect needs a found target. The network call below runs regardless
				// and passes zero vectors for any position that was not found.
				TipEffectManager.Instance.CreateTipEffect(tipId, userCharacterUuid, targetUuid, model, target);
			}

			SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetStandardTipEffect(tipId, userCharacterUuid, targetUuid, model, target);
		}
		#endregion

		#region パブリックメソッド
		/// <summary>
		/// 開く
		/// </summary>
		public void Open(string targetUuid)
		{
			this.gameObject.SetActive(true);

			this.targetUuid = targetUuid;
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		public void Close()
		{
			this.gameObject.SetActive(false);
		}
		#endregion

		#region utility
		/// <summary>
		/// uuid→ポジション取得
		/// </summary>
		public static bool GetCharacterPosition(string characterUuid, ref Vector3 position)
		{
			// Error
			if(String.IsNullOrEmpty(characterUuid))
			{
				Debug.LogError("[GetCharacterPosition] useCharacterUuid is Null");
				return false;
			}

			// 自分
			if(characterUuid.Equals(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid))
			{
				// The local user resolves through MoveManager and never through the other-avatar
				// list.
				position = SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position;
				return true;
			}

			// 他の人
			var userList = SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.UserDic.Values;
			// The first uuid match decides the result: a match without avatarObj returns false
			// without checking later entries.
			foreach(var userInfo in userList)
			{
				if(characterUuid.Equals(userInfo.SyncObj.CharacterID))
				{
					if(userInfo.SyncObj.avatarObj != null)
					{
						position = userInfo.SyncObj.avatarObj.transform.position;
						return true;
					}
					else
					{
						Debug.LogFormat("[GetCharacterPosition] !none character avatar! <{0}>", characterUuid);
					}

					return false;
				}
			}

			Debug.LogWarningFormat("[GetCharacterPosition] !none character! <{0}>", characterUuid);
			return false;
		}


		/// <summary>
		/// Unlike GetCharacterPosition, this succeeds for any listed uuid by reading
		/// PositionByAvatarT. It has no empty or local-user check, so callers must pass a non-null
		/// uuid.
		/// </summary>
		private static bool GetTargetPositionBySyncAvatarT(string characterUuid, ref Vector3 position)
		{
			// 他の人
			// OtherSyncObjのAvatarのTransformが切れているかもしれないので直接比較
			var userList = SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.UserDic.Values;
			foreach (var userInfo in userList)
			{
				if (characterUuid.Equals(userInfo.SyncObj.CharacterID))
				{
					position = userInfo.SyncObj.PositionByAvatarT;
					return true;
				}
			}
			Debug.LogWarningFormat("[GetTargetPositionBySyncAvatarT] !none character! <{0}>", characterUuid);
			return false;
		}

		public static Quaternion GetLookRotation(Vector3 startPos, Vector3 targetPos)
		{
			// The rotation faces from startPos toward targetPos. Equal positions give a zero
			// vector, for which Unity returns the identity rotation.
			return Quaternion.LookRotation(targetPos - startPos);
		}


		/// <summary>
		/// uuid→どうぐトランスフォーム取得
		/// </summary>
		public static Transform GetCharacterTransform(string characterUuid)
		{
			// Error
			if (String.IsNullOrEmpty(characterUuid))
			{
				Debug.LogError("[GetCharacterTransform] useCharacterUuid is Null");
				return null;
			}

			// 自分
			if (characterUuid.Equals(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid))
			{
				// The local user's transform is the MoveManager position transform. For others,
				// the first uuid match's AvatarObjTransform is returned.
				return SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform;
			}

			// 他の人
			var userList = SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.UserDic.Values;
			foreach (var userInfo in userList)
			{
				if (characterUuid.Equals(userInfo.SyncObj.CharacterID))
				{
					return userInfo.SyncObj.AvatarObjTransform;
				}
			}

			Debug.LogWarningFormat("[GetCharacterTransform] !none character! <{0}>", characterUuid);
			return null;
		}

		/// <summary>
		/// uuid→アバター取得
		/// </summary>
		public static GameObject GetCharacterAvatar(string characterUuid)
		{
			// Error
			if (String.IsNullOrEmpty(characterUuid))
			{
				Debug.LogError("[GetCharacterTransform] useCharacterUuid is Null");
				return null;
			}

			// 自分
			if (characterUuid.Equals(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid))
			{
				// Uses the same lookup order as GetCharacterTransform and returns null when the
				// uuid is empty or not found.
				return SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosObject;
			}

			// 他の人
			var userList = SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.UserDic.Values;
			foreach (var userInfo in userList)
			{
				if (characterUuid.Equals(userInfo.SyncObj.CharacterID))
				{
					return userInfo.SyncObj.avatarObj;
				}
			}

			Debug.LogWarningFormat("[GetCharacterTransform] !none character! <{0}>", characterUuid);
			return null;
		}
		#endregion
	}
}
