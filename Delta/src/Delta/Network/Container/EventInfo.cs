namespace Delta.Network.Container
{
	/// <summary>
	/// Event ticket record filled from the server's JSON by JsonUtility, so field names must match
	/// the JSON keys exactly.
	/// </summary>
	[System.Serializable]
	public class EventTicketInfo
	{
		public bool isLoadMeasures; // 優待センターからロードするか
		public int organizationId; // 組織ID
		public int eventId; // イベントID
		public string name; // 名前
		public string description; // 説明文
		public string thumbnailBinaryCode; // サムネイルバイナリコードSHA512

		public bool isUseFacePicture; // フェイスピクチャ利用設定
		public bool isProfileExchange; // プロフィール交換成約設定

		public bool isUseCamera; // カメラ利用設定
		public bool isPicInPicSingle; // PinP仕入先のみ利用
		public bool isPicInPicList; // PinPリスト一覧利用

		public int cameraBitrate; // カメラビットレート
		public int panelBitrate; // パネルビットレート

		public int ticketType; // チケットの種別
		public int accountGrade; // チケット利用に必要な権限レベル
		public int price; // 料金
		/// <summary>
		/// Only 0 and 1 are listed; with 0, startDate and endDate give no period.
		/// </summary>
		public int periodSetting; // 利用期間の設定 0：指定しない 1：時間指定
		public string startDate; // イベント開始日時
		public string endDate; // イベント終了日時
		/// <summary>
		/// Kept as a string although the values are 0 and 1, so compare it as text.
		/// </summary>
		public string kickEnded; // イベント終了後の自動退出 0:なし 1:あり
		public int eventStatus; // 可動状態 0：動作中 1：ロック中(操作は可能)　2：凍結中(操作はできない)
		public string ticketPreviewURL; // チケットプレビュー要url

		public bool enabledDevicePC; // PC動作フラグ
		public bool enabledDeviceSmartPhone; // スマートフォン動作フラグ
		public bool enabledDeviceVIVE; // HTC Vive動作フラグ
		public bool enabledDeviceOculusQuest; // Oculus Quest動作フラグ
		public int joinTotal; // 現在の入場者数
		/// <summary>
		/// Each area has its own rooms, avatars and voice distances.
		/// </summary>
		public EventAreaInfo[] eventAreaInfos; // エリア情報
	}

	/// <summary>
	/// One area of an event, with its binary, room, entry limits and voice range settings.
	/// </summary>
	[System.Serializable]
	public class EventAreaInfo
	{
		public string binaryCode = "";    // バイナリコード
		/// <summary>
		/// Starts at -1 so a record with no version set differs from a real version 0.
		/// </summary>
		public int binaryVersion = -1; // バイナリバージョン
		public ulong id; // エリアID
		public string name;    // エリアの名前
		public string description;  // エリアの説明文
		public string thumbnailBinaryCode;    // サムネイルバイナリコードのsha512
		public string roomUuid; // ルームのUUID
		public bool isOfficialWorld; // 公式ワールドか
		public bool isParallel; // 並列モードか
		public int binarySize; // バイナリのサイズ
		public int characterId; // キャラクターID
		public bool needPassword; // 入室パスワードが必要かどうか
		public string roomPassword; // 入室パスワード
		public int joinNum; // このエリアへの入場人数
		/// <summary>
		/// Shares the comment of joinNum, but the two are separate values from the server.
		/// </summary>
		public int joinRealNum; // このエリアへの入場人数
		public int joinMax; // 入場制限数
		public ParallelInfo[] parallelInfos; // ルーム情報
		public bool isUseDefaultAvatar; // デフォルトアバター利用設定
		public EventAvatarInfo[] eventAvatarInfos; // アバター情報
		public NearCastRange[] nearCastRanges; // 近傍キャストありの領域
		public int conversationalDistance; // 会話に成功する距離：ユーザーの近傍
		public int audibleDistance; // 近くの声(声優の声、音楽などが聞き取れる距離：ユーザーの周りでな複数人で会話できる
		public ulong roomId; // ルームのID
		public int nearDistance; // 近いと判定される距離
		public int farDistance; // 遠いと判定される距離

		public enum FolderNameRegexParam
		{
			TAG,
			FOLDER_NAME
		}

		/// <summary>
		/// After an optional leading slash, the lazy group takes text up to the first slash.
		/// "/stage/Main Hall" gives "/stage/" and "stage".
		/// </summary>
		public const string FOLDER_NAME_REGEX = "^\\/?(.*?)\\/";

		/// <summary>
		/// エリア名からフォルダー名を取得
		/// </summary>
		/// <remarks>
		/// true：正規表現でフォルダー名を取得できる
		/// false：正規表現でフォルダー名を取得できない
		/// </remarks>
		public static bool GetFolderNameRegexParam(string areaName, ref string tag, ref string folderName)
		{
			var regex = new System.Text.RegularExpressions.Regex(FOLDER_NAME_REGEX);
			var isMatch = regex.IsMatch(areaName);
			if (isMatch)
			{
				// Match is run a second time only to read the groups; a match is certain here.
				var match = regex.Match(areaName);
				// Group 0 is the whole match, slashes included, and is what GetAreaName strips.
				tag = match.Groups[0].Value;
				folderName = match.Groups[1].Value;
			}
			return isMatch;
		}

		/// <summary>
		/// エリア名
		/// </summary>
		/// <remarks>
		/// 正規表現で取得したタグ名を除外したエリア名を取得
		/// </remarks>
		public static string GetAreaName(string areaName)
		{
			string tag = string.Empty;
			string folderName = string.Empty;

			var regexResult = GetFolderNameRegexParam(areaName, ref tag, ref folderName);
			// Replace removes every copy of the tag, not only the leading one.
			return regexResult ? areaName.Replace(tag, "") : areaName;
		}
	}

	[System.Serializable]
	public class EventAvatarInfo
	{
		public string id; // アバター登録ID
		public string name; // アバター名
		public string description; // アバターの説明
		public string thumbnailBinaryCode; // サムネイルバイナリコードSHA512
		public int characterId; // キャラクターID
		public bool isOfficialAvatar; // 公式作品である
		public string binaryCode; // バイナリコード
		public int binaryVersion; // バイナリバージョン
		public string binaryPath; // バイナリパス SceneFeeModelDir/
		/// <summary>
		/// The three motion flags default to true, so the avatar can move, jump and rotate unless
		/// the data sets them false.
		/// </summary>
		public bool isCanMove = true; // 動作 移動できる
		public bool isCanJump = true; // 動作 ジャンプできる
		public bool isCanRotate = true; // 動作 回転できる
		public string publicGrade; // アバター提供対象権限
		public string publicStarted; // アバター提供開始日時
		public string publicEnded; // アバター提供終了日時
		public string created; // 登録日時
		public string modified; // 最終更新日時
	}

	[System.Serializable]
	public class VoiceChatServerInfo
	{
		public string host;
		public string port;
		public string wsHost;
	}

	[System.Serializable]
	public class ShareCameraServerInfo
	{
		public string host;
		public string port;
		public string wsHost;
	}
}
