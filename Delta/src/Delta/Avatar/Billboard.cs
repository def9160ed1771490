/*
 * LateUpdate copies the main camera's rotation, after the camera has moved for the frame, so the
 * object faces the same way as the view. SizeScaling runs only when called.
 */
using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// 頭上の表示物を常にカメラへ向け、距離に応じて大きさを変える
	/// </summary>
	public class Billboard : MonoBehaviour
	{
		/// <summary>
		/// この距離で baseScale の大きさになる
		/// </summary>
		[SerializeField] private float baseDistance = 5.0f;

		/// <summary>
		/// 拡大率の上下限
		/// </summary>
		[SerializeField] private float minScale = 1.0f;
		[SerializeField] private float maxScale = 3.0f;

		private Vector3 baseScale = Vector3.one;

		private void Awake()
		{
			baseScale = transform.localScale;
		}

		private void LateUpdate()
		{
			var cam = Camera.main;
			if (cam == null)
			{
				return;
			}
			transform.rotation = cam.transform.rotation;
		}

		/// <summary>
		/// カメラからの距離に合わせて大きさを変える。遠いほど大きくし、見かけの大きさを保つ
		/// </summary>
		public void SizeScaling()
		{
			var cam = Camera.main;
			if (cam == null || baseDistance <= 0f)
			{
				return;
			}
			float distance = Vector3.Distance(cam.transform.position, transform.position);
			// With baseDistance 5: at distance 10 the rate is 2, so the scale doubles; at distance
			// 2 it is 0.4, clamped up to 1.
			float rate = Mathf.Clamp(distance / baseDistance, minScale, maxScale);
			transform.localScale = baseScale * rate;
		}
	}
}
