namespace Delta.Avatar.Emote
{
	/// <summary>
	/// エモート1件の情報(エモートマスターのレコードから作る)
	/// </summary>
	public class EmoteData
	{
		/// <summary>
		/// エモートID
		/// </summary>
		public int ID;

		/// <summary>
		/// 表示名(ローカライズ済み)
		/// </summary>
		public string Name;

		/// <summary>
		/// アイコン名
		/// </summary>
		public string IconName;

		/// <summary>
		/// モーションとエフェクトが入っているアセットバンドル名
		/// </summary>
		public string AssetBundleName;

		/// <summary>
		/// モーション名
		/// </summary>
		public string MotionName;

		/// <summary>
		/// エフェクト名(無ければ空)
		/// </summary>
		public string EffectName;

		/// <summary>
		/// 誰でも無料で使えるか
		/// </summary>
		public bool isUserFree;

		/// <summary>
		/// 椅子に座ったまま使えるか
		/// </summary>
		public bool isOnChair;

		/// <summary>
		/// エフェクトを消すまでの時間(秒)
		/// </summary>
		public float EffectEndTime;

		/// <summary>
		/// 並び順
		/// </summary>
		public int SortNo;

		/// <summary>
		/// 公開開始日時
		/// </summary>
		public string publicStarted;

		/// <summary>
		/// 公開終了日時
		/// </summary>
		public string publicEnded;

		/// <summary>
		/// 自分が使えるか(サーバーの所持情報で決まる)
		/// </summary>
		public bool isUsable;
	}
}
