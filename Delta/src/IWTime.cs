using UnityEngine;

/// <summary>
/// [IW共通] サーバーの時間を使用する機能
/// </summary>
public class IWTime
{
	#region 時間操作

	// 前回サーバー受信から秒を取得し、次の受信がない時に変な時間にならないようにする上限
	public const float PING_PERIOD = 5f;

	// サーバー時間 取得
	public static double CurrentTime
	{
		get
		{
			// Elapsed local time since the last server update is capped at PING_PERIOD, so a
			// stalled connection makes the clock stop advancing 5 seconds past the last server
			// time instead of running on freely.
			float diff_time = Time.realtimeSinceStartup - clientTime;
			if (diff_time > PING_PERIOD)
			{
				diff_time = PING_PERIOD;
			}
			return serverTime + diff_time;
		}
	}

	// サーバー時間が取れていなければ0を返す
	public static double GetCurrentTimeIfReceiveTime()
	{
		// Zero marks "no server time received yet", since serverTime starts at 0 and
		// UpdateServerTime only raises it.
		if(serverTime == 0)
		{
			return 0;
		}
		return CurrentTime;
	}

	// サーバー時間 取得
	public static double ServerTime
	{
		get
		{
			return serverTime;
		}
	}

	// サーバー時間
	// 初回時間が入るまでは 0
	private static double serverTime = 0;

	// サーバー時間更新時のローカル時間
	private static float clientTime = 0f;

	#endregion

	#region ギミックの時間操作

    // ワールドのギミック初期化時間
    // -1の時は以降設定しません
    private static double worldGimmickInitTime = -1;
    private static double worldGimmickInitTimeTemp = -1;

    /// <summary>
    /// Only strictly positive values count as set, so both -1 and a server time of 0 read as unset.
    /// </summary>
    public static bool IsWorldGimmickInitTime { get { return worldGimmickInitTime > 0; } }

    /// <summary>
    /// サーバー時間の更新
    /// </summary>
    public static void UpdateServerTime(double time)
	{
		// The server time never moves backwards; an older or equal value is ignored, and the local
		// anchor moves only with it.
		if (time > serverTime)
		{
			serverTime = time;
			clientTime = Time.realtimeSinceStartup;
		}
    }

	/// <summary>
	/// ワールドのギミック初期化時間を初回のみ設定
	/// </summary>
	/// <param name="isPrevTime">直前の時間を使用するか</param>
	public static void SetGimmickInitTime(bool isPrevTime = false)
    {
		// Restores the value saved by ResetGimmickInitTime, even if that saved value is -1.
		if(isPrevTime)
        {
			worldGimmickInitTime = worldGimmickInitTimeTemp;
		}
		else if (!IsWorldGimmickInitTime)
		{
			worldGimmickInitTime = serverTime;
		}

		// The saved value is used at most once; any later call sees -1 here.
		worldGimmickInitTimeTemp = -1;
	}

	/// <summary>
	/// ワールドのギミック初期化時間を初期化
	/// </summary>
	public static void ResetGimmickInitTime()
	{
        // Keeps the current value so that SetGimmickInitTime(true) can put it back.
        worldGimmickInitTimeTemp = worldGimmickInitTime;
        worldGimmickInitTime = -1;
	}

    #endregion
}
