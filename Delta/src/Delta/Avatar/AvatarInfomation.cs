using Delta.Network.Container;
using Delta.Vrc.VrcSdk;
using IwSdk.Component.Gimmick.Avatar;
using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// 自分のアバターの情報(モデルと制御用コンポーネント)
	/// </summary>
	public class AvatarInfomation
	{
		/// <summary>
		/// アバターのモデル
		/// </summary>
		public GameObject Avatar { get; set; }

		/// <summary>
		/// アバターの制御用パラメーター
		/// </summary>
		public AvatarParameter AvatarParameter { get; set; }

		/// <summary>
		/// ワールド側から見たアバターの設定
		/// </summary>
		public IW_AvatarCustom AvatarCustom { get; set; }

		/// <summary>
		/// 使用中の VRoid アバター(使っていなければ null)
		/// </summary>
		public AvatarInfo VroidAvatarInfo { get; set; }

		/// <summary>
		/// 使用中の VRC アバター(使っていなければ null)
		/// </summary>
		public AvatarInfo VrcAvatarInfo { get; set; }

		/// <summary>
		/// エリアで指定されたアバター(移動やジャンプの可否を持つ。無ければ null)
		/// </summary>
		public AvatarInfo AreaAvatarInfo { get; set; }

		/// <summary>
		/// 自分で作成した VRC アバター(無ければ null)
		/// </summary>
		public VrcAvatarInfo CreatedVrcAvatarInfo { get; set; }

		/// <summary>
		/// VR 以外で物を持ったとき: 左手を体の前に出す
		/// </summary>
		public void SetnonVRLHand()
		{
			if (AvatarParameter == null || Avatar == null)
			{
				return;
			}
			var t = Avatar.transform;
			AvatarParameter.SetLeftHand(t.TransformPoint(NON_VR_LEFT_HAND_POSITION), t.rotation);
		}

		/// <summary>
		/// VR 以外で物を持つときの左手の位置(アバターから見た位置)
		/// </summary>
		private static readonly Vector3 NON_VR_LEFT_HAND_POSITION = new Vector3(-0.15f, 1.0f, 0.3f);
	}
}
