/*
 * One focus Transform per part is kept in an array indexed by Type. SetCamera picks a part, and
 * each LateUpdate eases the camera toward a point distance in front of that focus along its root's
 * forward axis, looking at the focus. The move ends by snapping once the camera is close, or stops
 * when that part has no focus.
 */
using UnityEngine;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// デフォルトアバター編集画面のプレビュー用カメラ。
	/// 部位ごとの注視点(ボーンや装飾品の取り付け位置)を持ち、選んだ部位へカメラを寄せる
	/// </summary>
	public class DefaultAvatarCustomizeUICameraControl : MonoBehaviour
	{
		/// <summary>
		/// 注視する部位。MAX は全部位を指す
		/// </summary>
		public enum Type
		{
			BODY,
			FACE,
			UPPER_BODY,
			LOWER_BODY,
			FOOT,
			RIGHT_EAR,
			LEFT_EAR,
			NECK,
			BACK,
			RIGHT_HAND,
			LEFT_HAND,
			MAX,
		}

		/// <summary>
		/// 動かすカメラ
		/// </summary>
		[SerializeField] private Transform cameraTransform = null;

		/// <summary>
		/// 部位ごとの注視点からの距離(Type の順。足りない分は defaultDistance)
		/// </summary>
		[SerializeField] private float[] distances = null;
		[SerializeField] private float defaultDistance = 1.5f;

		/// <summary>
		/// 寄る速さ(1秒あたりの補間率)
		/// </summary>
		[SerializeField] private float moveSpeed = 5.0f;

		/// <summary>
		/// The array size is MAX (11), so MAX itself is no valid index; each method checks for it
		/// first.
		/// </summary>
		private readonly Transform[] focuses_ = new Transform[(int)Type.MAX];

		private Type current_ = Type.BODY;

		private bool isMoving_ = false;

		public void SetCameraFocus(Type type, Transform focus)
		{
			if (type == Type.MAX)
			{
				return;
			}
			focuses_[(int)type] = focus;
		}

		/// <summary>
		/// 注視点を外す。MAX なら全部位
		/// </summary>
		public void ResetCameraFocus(Type type)
		{
			if (type == Type.MAX)
			{
				for (int i = 0; i < focuses_.Length; i++)
				{
					focuses_[i] = null;
				}
				return;
			}
			focuses_[(int)type] = null;
		}

		/// <summary>
		/// その部位へカメラを寄せる
		/// </summary>
		public void SetCamera(Type type)
		{
			if (type == Type.MAX)
			{
				return;
			}
			current_ = type;
			isMoving_ = true;
		}

		private void LateUpdate()
		{
			if (!isMoving_ || cameraTransform == null)
			{
				return;
			}
			var focus = focuses_[(int)current_];
			if (focus == null)
			{
				isMoving_ = false;
				return;
			}

			// If distances has 3 entries and current_ is FOOT (index 4), defaultDistance is used.
			float distance = distances != null && (int)current_ < distances.Length ? distances[(int)current_] : defaultDistance;
			// 注視点の正面(アバターの前方)から見る
			Vector3 target = focus.position + focus.root.forward * distance;
			// At speed 5 and 60 fps, t ≈ 0.083, so each frame closes about 8% of the remaining
			// gap. Clamping to 1 on a long frame lands exactly on the target without overshooting.
			float t = Mathf.Clamp01(moveSpeed * Time.deltaTime);
			cameraTransform.position = Vector3.Lerp(cameraTransform.position, target, t);
			cameraTransform.LookAt(focus.position);
			// A squared distance of 0.0001 means within 0.01 units, which ends the easing tail by
			// snapping.
			if ((cameraTransform.position - target).sqrMagnitude < 0.0001f)
			{
				cameraTransform.position = target;
				isMoving_ = false;
			}
		}
	}
}
