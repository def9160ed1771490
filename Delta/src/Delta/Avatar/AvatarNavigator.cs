/*
 * Received route points are held in a FIFO list: AddRouteData appends, GetRouteData peeks at the
 * oldest, and NextRouteData drops it. The caller keeps the point being walked to in
 * targetRouteData. Update advances a shared timer and drops that target after GIVE_UP_TIME, and
 * only ClearTimer or Clear restart the count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// 受信した移動先を順番に辿らせるための経路リスト
	/// </summary>
	public class AvatarNavigator
	{
		/// <summary>
		/// 経路の1点
		/// </summary>
		public class RouteData
		{
			public Vector3 pos;
			public Quaternion rot;
			public bool isRun;
		}

		/// <summary>
		/// 経路点を溜めておく最大数。越えた分は古いものから捨てる
		/// </summary>
		private const int MAX_ROUTE_COUNT = 30;

		/// <summary>
		/// 目的点に着かないまま経過したらその点を諦める秒数
		/// </summary>
		private const float GIVE_UP_TIME = 1.0f;

		private readonly List<RouteData> routeList = new List<RouteData>();

		/// <summary>
		/// 経過時間
		/// </summary>
		private float timer = 0f;

		/// <summary>
		/// 現在向かっている点(着いたら null)
		/// </summary>
		public RouteData targetRouteData = null;

		public void Clear()
		{
			routeList.Clear();
			targetRouteData = null;
			ClearTimer();
		}

		public void AddRouteData(Vector3 pos, Quaternion rot, IWPriorityFactor.MoveType moveType)
		{
			// When a 31st point arrives, the oldest is dropped first, so the list stays at 30.
			if (routeList.Count >= MAX_ROUTE_COUNT)
			{
				routeList.RemoveAt(0);
			}
			// Either run type sets isRun; every other move type counts as walking.
			routeList.Add(new RouteData
			{
				pos = pos,
				rot = rot,
				isRun = moveType == IWPriorityFactor.MoveType.GlobalRun || moveType == IWPriorityFactor.MoveType.LocalRun,
			});
		}

		public bool IsExistRouteData()
		{
			// Still true with an empty list while a target is held.
			return routeList.Count > 0 || targetRouteData != null;
		}

		/// <summary>
		/// 時間を進め、目的点に着かないまま GIVE_UP_TIME を過ぎたら目的点を外して次の点へ進ませる
		/// </summary>
		public void Update()
		{
			timer += Time.deltaTime;
			// The strict '>' means exactly 1.0 s does not give up. The timer keeps growing while
			// there is no target.
			if (targetRouteData != null && timer > GIVE_UP_TIME)
			{
				targetRouteData = null;
			}
		}

		/// <summary>
		/// 目的点に threshold 以内まで近づいたか
		/// </summary>
		public bool IsArrived(Vector3 position, float threshold)
		{
			if (targetRouteData == null)
			{
				// No target counts as arrived, so the caller can move on to the next point.
				return true;
			}
			// Straight-line distance, including height.
			return (targetRouteData.pos - position).magnitude <= threshold;
		}

		/// <summary>
		/// 次に向かう点(無ければ null)
		/// </summary>
		public RouteData GetRouteData()
		{
			return routeList.Count > 0 ? routeList[0] : null;
		}

		/// <summary>
		/// 先頭の点を取り除く
		/// </summary>
		public void NextRouteData()
		{
			if (routeList.Count > 0)
			{
				routeList.RemoveAt(0);
			}
		}

		public void ClearTimer()
		{
			timer = 0f;
		}
	}
}
