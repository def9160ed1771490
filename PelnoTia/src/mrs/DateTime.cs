namespace mrs
{
	/// <summary>
	/// ログ用の時刻
	/// </summary>
	public static class DateTime
	{
		/// <summary>
		/// 現在時刻（ミリ秒まで）の文字列
		/// </summary>
		public static string Now()
		{
			return System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
		}
	}
}
