/*
 * Initialize collects the AnimationManager, EmoteManager and IKController on this GameObject,
 * adding any that are missing. The limb setters and releasers forward to IKController. Before
 * Initialize the controller is null, and the null-conditional calls do nothing. IKSync only
 * records whether limbs are to be synced: SetIKParam sets it, and IKParamNull clears it after
 * releasing all four goals.
 */
using Delta.Avatar.Emote;
using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// アバター1体の制御用コンポーネントをまとめて持つ
	/// </summary>
	public class AvatarParameter : MonoBehaviour
	{
		public AnimationManager AnimationManager { get; private set; }

		public EmoteManager EmoteManager { get; private set; }

		public IKController IKController { get; private set; }

		/// <summary>
		/// 視点(カメラ)の位置と向き。他人のアバターは同期された値が入る
		/// </summary>
		public Transform CameraTransform { get; private set; }

		/// <summary>
		/// 手足のIKを同期するか
		/// </summary>
		public bool IKSync { get; set; } = false;

		/// <summary>
		/// 制御用コンポーネントを取得し、なければ追加する
		/// </summary>
		public void Initialize()
		{
			AnimationManager = GetComponent<AnimationManager>();
			// Looking up first lets a repeated Initialize reuse existing components instead of
			// adding duplicates.
			if (AnimationManager == null) AnimationManager = gameObject.AddComponent<AnimationManager>();
			EmoteManager = GetComponent<EmoteManager>();
			if (EmoteManager == null) EmoteManager = gameObject.AddComponent<EmoteManager>();
			// 感情表現はこのアニメーション管理で再生する(一度だけ結び付けて初期化する)
			if (EmoteManager.animationManager == null)
			{
				EmoteManager.animationManager = AnimationManager;
				EmoteManager.Init();
			}
			IKController = GetComponent<IKController>();
			if (IKController == null) IKController = gameObject.AddComponent<IKController>();
		}

		/// <summary>
		/// 自分のアバター: 端末のカメラを視点にする
		/// </summary>
		public void SetCamera(Transform camera)
		{
			// The transform itself is stored, so the view point follows the camera as it moves.
			CameraTransform = camera;
		}

		/// <summary>
		/// 他人のアバター: 同期されたカメラの位置を受ける空のオブジェクトを視点にする
		/// </summary>
		public void SetCameraMunObj()
		{
			// Each call makes a new child named SyncCamera, placed at the avatar's local origin,
			// and points CameraTransform at it.
			var camera = new GameObject("SyncCamera");
			camera.transform.SetParent(transform, false);
			CameraTransform = camera.transform;
		}

		public void SetLeftHand(Vector3 position, Quaternion rotation)
		{
			IKController?.SetGoal(AvatarIKGoal.LeftHand, position, rotation);
		}

		public void SetRightHand(Vector3 position, Quaternion rotation)
		{
			IKController?.SetGoal(AvatarIKGoal.RightHand, position, rotation);
		}

		public void SetLeftFoot(Vector3 position, Quaternion rotation)
		{
			IKController?.SetGoal(AvatarIKGoal.LeftFoot, position, rotation);
		}

		public void SetRightFoot(Vector3 position, Quaternion rotation)
		{
			IKController?.SetGoal(AvatarIKGoal.RightFoot, position, rotation);
		}

		public void NonActiveLeftHand()
		{
			IKController?.ReleaseGoal(AvatarIKGoal.LeftHand);
		}

		public void NonActiveRightHand()
		{
			IKController?.ReleaseGoal(AvatarIKGoal.RightHand);
		}

		public void NonActiveLeftFoot()
		{
			IKController?.ReleaseGoal(AvatarIKGoal.LeftFoot);
		}

		public void NonActiveRightFoot()
		{
			IKController?.ReleaseGoal(AvatarIKGoal.RightFoot);
		}

		/// <summary>
		/// 手足のIKを同期対象にする
		/// </summary>
		public void SetIKParam()
		{
			IKSync = true;
		}

		/// <summary>
		/// 手足のIK目標をすべて外し、同期もやめる
		/// </summary>
		public void IKParamNull()
		{
			// Hands are released before feet, and IKSync is cleared last.
			NonActiveLeftHand();
			NonActiveRightHand();
			NonActiveLeftFoot();
			NonActiveRightFoot();
			IKSync = false;
		}

		/// <summary>
		/// VR以外で掴んでいた手を離す
		/// </summary>
		public void NonVRHandRelease()
		{
			// Foot goals and IKSync are left unchanged.
			NonActiveLeftHand();
			NonActiveRightHand();
		}
	}
}
