/*
 * Forwards Unity's LateUpdate to a settable callback, which BenchmarkAvatar uses to mark when the
 * update phase ends.
 */
using System;
using UnityEngine;

namespace Delta.Avatar.Benchmark
{
	public class BenchmarkLateUpdateListener : MonoBehaviour
	{
		public Action OnLateUpdate;

		private void LateUpdate()
		{
			if (OnLateUpdate != null)
				OnLateUpdate();
		}
	}
}
