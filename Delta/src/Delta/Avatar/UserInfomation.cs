/*
 * Holds the logged-in user's state for the session: login results, the device identity, the
 * default room and avatar, the joined room and its password, and a trial avatar. The device
 * identity, link-login credentials, social account and mute setting are stored through
 * SaveDataManager. The mute setting is stored per character uuid, so LoginInfo must be set before
 * it is used. RestoreNowDefaultAvatarInfo chooses the avatar to wear on room entry from the trial
 * avatar, the original avatar and the default slot.
 */
using System;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.SaveData;
using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// ログイン中のユーザーの情報(ログイン、端末、所属ルーム、アバター)
	/// </summary>
	public class UserInfomation
	{
		/// <summary>
		/// 端末の識別情報。端末ごとに1度作って保存しておく。GetData は自身を返す
		/// </summary>
		[Serializable]
		public class DeviceData
		{
			/// <summary>
			/// These stay empty until Initialize runs.
			/// </summary>
			public string uuid = "";
			public string password = "";
			public string location = "";
			/// <summary>
			/// 新しく作ったがまだサーバーに登録していないか
			/// </summary>
			public bool newUuid = false;

			private const string UUID_KEY = "Delta_DeviceUUID";
			private const string PASSWORD_KEY = "Delta_DevicePassword";

			/// <summary>
			/// 保存済みの識別情報を読む。無ければ作って保存する
			/// </summary>
			public void Initialize()
			{
				// If either stored value is missing, both are regenerated and saved together, so
				// the uuid and password always change as a pair. newUuid tells later code to
				// register them.
				uuid = SaveDataManager.GetString_Environment(UUID_KEY, "");
				password = SaveDataManager.GetString_Environment(PASSWORD_KEY, "");
				if (string.IsNullOrEmpty(uuid) || string.IsNullOrEmpty(password))
				{
					SetUuid();
					newUuid = true;
					SavePrefs();
				}
				// The region comes from the current system region, such as "JP". It is not saved
				// and is read again on each Initialize.
				location = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
			}

			public DeviceData GetData()
			{
				return this;
			}

			/// <summary>
			/// 新しい識別情報を作る(保存は SavePrefs)
			/// </summary>
			public void SetUuid()
			{
				uuid = Guid.NewGuid().ToString();
				// The "N" format gives 32 hex digits without hyphens, while the uuid keeps the
				// default hyphenated form.
				password = Guid.NewGuid().ToString("N");
			}

			/// <summary>
			/// 今の識別情報を端末に保存する
			/// </summary>
			public void SavePrefs()
			{
				SaveDataManager.SetString_Environment(UUID_KEY, uuid);
				SaveDataManager.SetString_Environment(PASSWORD_KEY, password);
			}
		}

		/// <summary>
		/// 連携ログインに使うアカウント名とパスワード(端末に保存)
		/// </summary>
		public class LinkLoginData
		{
			private const string NAME_KEY = "LinkLoginAccountName";
			private const string PASSWORD_KEY = "LinkLoginAccountPassword";

			public string accountName;
			public string accountPassword;

			public LinkLoginData()
			{
				// The values load from storage when this object is constructed, which happens when
				// UserInfomation itself is created. Missing keys give empty strings.
				accountName = SaveDataManager.GetString_Environment(NAME_KEY, "");
				accountPassword = SaveDataManager.GetString_Environment(PASSWORD_KEY, "");
			}

			public void Save()
			{
				// Null fields are saved as empty strings.
				SaveDataManager.SetString_Environment(NAME_KEY, accountName ?? "");
				SaveDataManager.SetString_Environment(PASSWORD_KEY, accountPassword ?? "");
			}
		}

		/// <summary>
		/// SNS連携のアカウント(端末に保存)
		/// </summary>
		public class SocialAccount
		{
			public string socialType;
			public string socialId;
			public bool loginEnable;

			/// <summary>
			/// 端末に保存する(socialId が空なら連携なしとして読まれる)
			/// </summary>
			public void Save()
			{
				// Uses the outer class's key constants, which HasSosialAccount reads back.
				// loginEnable is not saved.
				SaveDataManager.SetString_Environment(SOCIAL_TYPE_KEY, socialType ?? "");
				SaveDataManager.SetString_Environment(SOCIAL_ID_KEY, socialId ?? "");
			}
		}

		/// <summary>
		/// ログイン直後に決まる既定の情報
		/// </summary>
		public class DefaultInfomation
		{
			/// <summary>
			/// 既定のルーム
			/// </summary>
			public RoomInfo DefaultRoomInfo;

			/// <summary>
			/// オリジナルアバター(デフォルトアバターを使うときは null)
			/// </summary>
			public AvatarInfo OriginalAvatarInfo;
		}

		private const string MIC_MUTE_KEY = "MicMute";
		private const string SOCIAL_TYPE_KEY = "SocialType";
		private const string SOCIAL_ID_KEY = "SocialId";

		/// <summary>
		/// Starts as an empty instance so its fields can be read before login. SetLoginData
		/// replaces it.
		/// </summary>
		public LoginInfomation LoginInfo { get; private set; } = new LoginInfomation();

		public DeviceData DeviceInfo { get; private set; } = new DeviceData();

		public DefaultInfomation DefaultInfo { get; private set; } = new DefaultInfomation();

		/// <summary>
		/// 参加中のルーム (before the first join an empty one: AreaDetail joins when its roomName is null)
		/// </summary>
		public RoomInfo JoinRoomInfo { get; private set; } = new RoomInfo();

		/// <summary>
		/// 参加中のルームのパスワード
		/// </summary>
		public string RoomPassword { get; private set; }

		public LinkLoginData linkLoginData { get; private set; } = new LinkLoginData();

		/// <summary>
		/// 透明アバターを使っているか
		/// </summary>
		public bool InvisibleAvatar { get; set; } = false;

		/// <summary>
		/// 未処理のフレンド申請数
		/// </summary>
		public int FriendRequestCount { get; set; } = 0;

		/// <summary>
		/// HHID 連携の状態
		/// </summary>
		public string hhidState;
		public string hhidHash;

		/// <summary>
		/// お試し中のアバター(無ければ null)
		/// </summary>
		private AvatarInfo tryalAvatarInfo_ = null;

		/// <summary>
		/// ブロックしているユーザー
		/// </summary>
		private readonly System.Collections.Generic.List<string> blockList_ = new System.Collections.Generic.List<string>();

		public void SetLoginData(LoginInfomation loginInfo)
		{
			LoginInfo = loginInfo;
		}

		public void SetDefaultRoomInfo(RoomInfo roomInfo)
		{
			DefaultInfo.DefaultRoomInfo = roomInfo;
		}

		public void SetOriginalAvatarInfo(AvatarInfo avatarInfo)
		{
			DefaultInfo.OriginalAvatarInfo = avatarInfo;
		}

		public void SetJoinRoomInfo(RoomInfo roomInfo, string roomPassword)
		{
			JoinRoomInfo = roomInfo;
			RoomPassword = roomPassword;
		}

		/// <summary>
		/// アバターをお試しで着る
		/// </summary>
		public void TryalAvatarInfo(AvatarInfo avatarInfo)
		{
			tryalAvatarInfo_ = avatarInfo;
		}

		public void ClearTryalAvatarInfo()
		{
			tryalAvatarInfo_ = null;
		}

		/// <summary>
		/// 入室時に着るアバター: お試し中のもの、なければオリジナルアバター。
		/// どちらも無くデフォルトアバターのスロットがあればデフォルトアバター(コードは空、バージョン -1)。
		/// 着るものが無ければ false
		/// </summary>
		public bool RestoreNowDefaultAvatarInfo(out string url, out int version)
		{
			// The trial avatar takes priority. An avatar with an empty binaryCode is treated as
			// absent.
			var avatarInfo = tryalAvatarInfo_ ?? DefaultInfo.OriginalAvatarInfo;
			if (avatarInfo != null && !string.IsNullOrEmpty(avatarInfo.binaryCode))
			{
				url = avatarInfo.binaryCode;
				version = avatarInfo.binaryVersion;
				return true;
			}
			// With no trial avatar, no original avatar and a saveDataSlotNum of 2, this returns
			// true with version -1. With slot 0 it returns false and url is null.
			if (LoginInfo != null && LoginInfo.saveDataSlotNum > 0)
			{
				url = "";
				version = -1;
				return true;
			}
			url = null;
			version = 0;
			return false;
		}

		/// <summary>
		/// ブロックしている一覧に存在すれば true
		/// </summary>
		public bool CheckBlockList(string characterUuid)
		{
			// A null uuid returns false without searching the list.
			return characterUuid != null && blockList_.Contains(characterUuid);
		}

		/// <summary>
		/// そのユーザーが参加中のルームのキャストか
		/// </summary>
		public bool IsCast(ulong userId)
		{
			if (!RoomInfoManager.HasInstance)
			{
				return false;
			}
			// Searches the scene for the sync object with this user id and uses its character id.
			// Only the first match is checked, and a missing staff record means not a cast member.
			foreach (var sync in UnityEngine.Object.FindObjectsOfType<MunObjSync>())
			{
				if (sync.UserID == userId)
				{
					var staff = RoomInfoManager.Instance.GetStaffInfo(sync.CharacterID);
					return staff != null && staff.roleId == StaffInfo.RoleId.Cast;
				}
			}
			return false;
		}

		/// <summary>
		/// 保存してある SNS 連携アカウント(無ければ null)
		/// </summary>
		public SocialAccount HasSosialAccount()
		{
			string socialId = SaveDataManager.GetString_Environment(SOCIAL_ID_KEY, "");
			if (string.IsNullOrEmpty(socialId))
			{
				return null;
			}
			// loginEnable is always true for a stored account, because it is never saved.
			return new SocialAccount
			{
				socialType = SaveDataManager.GetString_Environment(SOCIAL_TYPE_KEY, ""),
				socialId = socialId,
				loginEnable = true,
			};
		}

		/// <summary>
		/// マイク設定(ミュート)を保存する
		/// </summary>
		public void SaveMicSetting(bool isMute)
		{
			// The setting is stored under the current character uuid, so each character on the
			// device keeps its own setting.
			SaveDataManager.SetBool_UserData(LoginInfo.characterUuid, MIC_MUTE_KEY, isMute);
		}

		/// <summary>
		/// 保存したマイク設定(ミュートなら true。未保存ならミュート)
		/// </summary>
		public bool LoadMicSetting()
		{
			return SaveDataManager.GetBool_UserData(LoginInfo.characterUuid, MIC_MUTE_KEY, true);
		}

		/// <summary>
		/// 自分の状態(フレンド申請数、ブロック一覧)を取り直す。
		/// 取得する API は最初のコミットのどこにも無いため、今は持っている値をそのまま使う
		/// </summary>
		public void GetMyStatus()
		{
		}
	}

	/// <summary>
	/// ログインで受け取った情報
	/// </summary>
	public class LoginInfomation
	{
		/// <summary>
		/// The token and uuid start empty so they are never null before login.
		/// </summary>
		public string accountToken = "";
		public string characterUuid = "";
		public ulong accessKey;
		public int characterId;
		public string accountMail;
		public bool isMaintenanceAccount;
		/// <summary>
		/// 使っているデフォルトアバターのスロット(0ならオリジナルアバター)
		/// </summary>
		public int saveDataSlotNum;
		/// <summary>
		/// リアルタイムサーバーの接続先(ルーム入室許可で更新される)
		/// </summary>
		public string accessHost;
		public string accessPort;
		public string accessWsHost;
	}
}
