using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// アバターの移動量に手を加える処理(重力、ジャンプ)
	/// </summary>
	public interface IAvatarMovementProcess
	{
		/// <summary>
		/// movePosition を書き換える。param は処理ごとの値(地面の高さなど)
		/// </summary>
		void Processing(ref Vector3 movePosition, object param, IKController iKController, bool isControllerHit);
	}
}
