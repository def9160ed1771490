/*
 * Stores up to four IK goals that other code sets and releases, and applies them in OnAnimatorIK
 * with full or zero weight. Foot goals apply only while both the static flag and this instance's
 * flag allow it and no one-time disable is pending. UpdateLookAt is a static helper that computes
 * a gaze point from the camera.
 */
using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// アバターの手足と視線のIK目標を持ち、アニメーターへ反映する
	/// </summary>
	public class IKController : MonoBehaviour
	{
		/// <summary>
		/// 足の接地補正を全アバターで行うか(ワールド読み込み中は止める)
		/// </summary>
		public static bool updateFootPosEnabled = true;

		/// <summary>
		/// 足の接地補正を行うか
		/// </summary>
		public bool updateFootPos = false;

		/// <summary>
		/// 次の1回だけ足のIKを止める(ジャンプの踏み切りなど)
		/// </summary>
		public bool onceDisableFootIK = false;

		/// <summary>
		/// 視線の既定の距離
		/// </summary>
		private const float LOOK_DISTANCE = 10.0f;

		private class Goal
		{
			public bool active;
			public Vector3 position;
			public Quaternion rotation = Quaternion.identity;
		}

		/// <summary>
		/// There is one entry per AvatarIKGoal member (LeftFoot, RightFoot, LeftHand, RightHand),
		/// so the enum value is the array index.
		/// </summary>
		private readonly Goal[] goals = { new Goal(), new Goal(), new Goal(), new Goal() };

		private Animator animator;

		private void Awake()
		{
			// This can find nothing when the model is attached later. OnAnimatorIK tries again.
			animator = GetComponentInChildren<Animator>();
		}

		/// <summary>
		/// 目標を設定して有効にする
		/// </summary>
		public void SetGoal(AvatarIKGoal goal, Vector3 position, Quaternion rotation)
		{
			var g = goals[(int)goal];
			g.active = true;
			g.position = position;
			g.rotation = rotation;
		}

		/// <summary>
		/// 目標を無効にする
		/// </summary>
		public void ReleaseGoal(AvatarIKGoal goal)
		{
			goals[(int)goal].active = false;
		}

		public bool IsActive(AvatarIKGoal goal)
		{
			return goals[(int)goal].active;
		}

		private void OnAnimatorIK(int layerIndex)
		{
			if (animator == null)
			{
				animator = GetComponentInChildren<Animator>();
				if (animator == null)
				{
					return;
				}
			}

			// With both the static flag and updateFootPos true, the feet follow their goals unless
			// onceDisableFootIK is set. Setting the static flag to false turns off foot IK for
			// every instance.
			bool footDisabled = onceDisableFootIK || !(updateFootPosEnabled && updateFootPos);
			// The flag is cleared in the first IK callback after it was set. Unity calls
			// OnAnimatorIK once per layer that has an IK pass, so later layers in the same frame
			// apply the foot goals again.
			onceDisableFootIK = false;

			for (int i = 0; i < goals.Length; i++)
			{
				var goal = (AvatarIKGoal)i;
				bool isFoot = goal == AvatarIKGoal.LeftFoot || goal == AvatarIKGoal.RightFoot;
				bool active = goals[i].active && !(isFoot && footDisabled);
				// Inactive goals get weight 0, so the animation pose is left unchanged for that
				// limb.
				float weight = active ? 1f : 0f;
				animator.SetIKPositionWeight(goal, weight);
				animator.SetIKRotationWeight(goal, weight);
				if (active)
				{
					animator.SetIKPosition(goal, goals[i].position);
					animator.SetIKRotation(goal, goals[i].rotation);
				}
			}
		}

		/// <summary>
		/// 視線の注視点を求める。
		/// 頭の高さ(position + height)から、自分はカメラの向き、他人は同期されたカメラの向きへ視線を伸ばす。
		/// direction は視線の向き(正規化)、vec は頭から注視点へのベクトル
		/// </summary>
		public static Vector3 UpdateLookAt(AvatarParameter avatarParam, Vector3 position, float height, bool isOtherPlayer, out Vector3 direction, out Vector3 vec)
		{
			Vector3 head = position + Vector3.up * height;

			Transform cam = avatarParam != null ? avatarParam.CameraTransform : null;
			if (cam == null && avatarParam != null)
			{
				cam = avatarParam.transform;
			}

			// A zero forward vector falls back to world forward, so Normalize always has a
			// direction to work on.
			direction = cam != null ? cam.forward : Vector3.forward;
			if (direction.sqrMagnitude <= Mathf.Epsilon)
			{
				direction = Vector3.forward;
			}
			direction.Normalize();

			// 自分の視線はカメラの位置から、他人は同期されたカメラ位置から伸ばす
			Vector3 origin = cam != null && !isOtherPlayer ? cam.position : head;
			Vector3 aimingPosition = origin + direction * LOOK_DISTANCE;
			vec = aimingPosition - head;
			return aimingPosition;
		}
	}
}
