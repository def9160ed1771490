using Delta.Network.RealTime;

namespace Delta.Avatar
{
	/// <summary>
	/// 自分のハート(コミュニケーション)状態を周りへ伝える
	/// </summary>
	public class Communicator
	{
		/// <summary>
		/// ネームプレートに出すハートの種類
		/// </summary>
		public enum HeartId
		{
			None = 0,
			Walk,
			Talk,
		}

		/// <summary>
		/// ハートボタンの状態
		/// </summary>
		public bool enabled = false;

		/// <summary>
		/// 送信するハート
		/// </summary>
		public HeartId heartId = HeartId.None;

		/// <summary>
		/// 現在のハートを自分のアバター(sender を渡せばそれ)から送信する。アバターがまだ無ければ送らない
		/// </summary>
		public void SendCommunicationHeart(MunObjSync sender = null)
		{
			var self = sender ?? NetworkPlayerManager.Instance.SelfAvatar;
			if (self == null)
			{
				return;
			}
			self.RpcSend_CommunicationHeart(heartId);
		}
	}
}
