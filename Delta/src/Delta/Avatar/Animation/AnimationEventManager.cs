/*
 * Raised hands are tracked with two flags set once by RaisedHandCheck, plus per-character chat log
 * lines. This class never clears the flags, so lowering the hand is left to other code. Applause
 * sounds use one 3D AudioSource per character, each on its own child object.
 * PlayOnePersonApplauseSe creates and moves them. They are destroyed only by a cancelled
 * OnEndApplauseEmote or by StopAllApplauseSe, both through StopApplauseSe.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using UnityEngine;

namespace Delta.Avatar.Animation
{
	/// <summary>
	/// エモートのうち周りへ知らせるもの(挙手、拍手)の状態を持つ。
	/// 挙手はチャットログへ行動メッセージとして流し、拍手は拍手した人の位置で拍手音を鳴らす
	/// </summary>
	public class AnimationEventManager : SingletonMonoBehaviour<AnimationEventManager>
	{
		/// <summary>
		/// 挙手した人ごとのチャットログの行。まだ無いキャラクターを読むと空の一覧を作って返す
		/// </summary>
		public class RaisedHandsLog : Dictionary<string, List<UiRTLogNode>>
		{
			/// <summary>
			/// `new` hides Dictionary's indexer only when the object is typed as RaisedHandsLog.
			/// Through a plain Dictionary reference, a missing key still throws
			/// KeyNotFoundException.
			/// </summary>
			public new List<UiRTLogNode> this[string characterUuid]
			{
				get
				{
					List<UiRTLogNode> list;
					if (!TryGetValue(characterUuid, out list))
					{
						list = new List<UiRTLogNode>();
						// A mere read adds the key: reading log["x"] on an empty log leaves Count
						// at 1 with an empty list.
						Add(characterUuid, list);
					}
					return list;
				}
				// Setting uses the base indexer, which replaces an existing entry or adds a new
				// one.
				set { base[characterUuid] = value; }
			}
		}

		/// <summary>
		/// 拍手音の場所
		/// </summary>
		private const string APPLAUSE_SE_PATH = "Sound/SE/se_applause";

		/// <summary>
		/// 行動メッセージを流すチャット入力
		/// </summary>
		public NodeTextChatInput nodeTextChatInput;

		/// <summary>
		/// 自分が挙手モーション中か
		/// </summary>
		public bool isPlayRaisedHands = false;

		/// <summary>
		/// 自分の挙手が続いているか(拡声マイクを受け取ったら下ろす)
		/// </summary>
		public bool raisedHandsKeep = false;

		/// <summary>
		/// 管理者の画面で強調している挙手者
		/// </summary>
		public string raiseHandUserUuid = "";

		/// <summary>
		/// 最後に拡声マイクを渡された人の名前とID
		/// </summary>
		public string userName = "";
		public string userID = "";

		public RaisedHandsLog raisedHandsLog = new RaisedHandsLog();

		/// <summary>
		/// 拍手中の人と、その人の拍手音
		/// </summary>
		private readonly Dictionary<string, AudioSource> applauseSe_ = new Dictionary<string, AudioSource>();

		/// <summary>
		/// Characters in the applause motion. Entries are added when it starts and removed on a
		/// cancelled end or on StopAllApplauseSe.
		/// </summary>
		private readonly HashSet<string> applausePlayers_ = new HashSet<string>();

		/// <summary>
		/// Loaded on the first play and shared by every source made afterwards.
		/// </summary>
		private AudioClip applauseClip_ = null;

		/// <summary>
		/// 自分の挙手: まだ挙手していなければ状態を立て、挙手したことをチャットへ行動メッセージとして流す
		/// </summary>
		public void RaisedHandCheck(string emoteName)
		{
			// While the flag is set, further calls post nothing, so one raise yields one chat
			// message.
			if (isPlayRaisedHands)
			{
				return;
			}
			isPlayRaisedHands = true;
			raisedHandsKeep = true;

			if (nodeTextChatInput == null)
			{
				// The lookup result is cached. If the scene has no chat input, the message is
				// skipped and the lookup repeats on the next raise.
				nodeTextChatInput = FindObjectOfType<NodeTextChatInput>();
			}
			nodeTextChatInput?.SystemMessage(emoteName, true);
		}

		/// <summary>
		/// 拍手モーションを始めた
		/// </summary>
		public void OnPlayApplauseEmote(string characterUuid, GameObject avatar)
		{
			if (string.IsNullOrEmpty(characterUuid))
			{
				return;
			}
			// HashSet ignores a second start for the same character.
			applausePlayers_.Add(characterUuid);
		}

		/// <summary>
		/// 拍手モーションが1回終わった。止める要求があれば拍手音も止める
		/// </summary>
		public void OnEndApplauseEmote(string characterUuid, bool isCancel)
		{
			// An end without isCancel leaves both the set and the sound untouched.
			if (string.IsNullOrEmpty(characterUuid) || !isCancel)
			{
				return;
			}
			applausePlayers_.Remove(characterUuid);
			StopApplauseSe(characterUuid);
		}

		/// <summary>
		/// その人の位置で拍手音を鳴らす。鳴っている間は位置だけ動かす
		/// </summary>
		public void PlayOnePersonApplauseSe(string characterUuid, Vector3 position)
		{
			if (string.IsNullOrEmpty(characterUuid))
			{
				return;
			}
			if (applauseClip_ == null)
			{
				// Loaded from Resources once. Sources created earlier keep the clip they were
				// given.
				applauseClip_ = Resources.Load<AudioClip>(APPLAUSE_SE_PATH);
			}

			AudioSource source;
			// `source == null` also catches an AudioSource whose object Unity has destroyed
			// elsewhere. A new one is then made and overwrites the stale entry.
			if (!applauseSe_.TryGetValue(characterUuid, out source) || source == null)
			{
				var obj = new GameObject("ApplauseSe_" + characterUuid);
				// Parented under this manager with worldPositionStays false, so it is destroyed
				// along with the manager.
				obj.transform.SetParent(transform, false);
				source = obj.AddComponent<AudioSource>();
				source.clip = applauseClip_;
				// A spatialBlend of 1 makes the sound fully 3D, heard from the clapper's position.
				source.spatialBlend = 1f;
				applauseSe_[characterUuid] = source;
			}
			source.transform.position = position;
			// Repeated calls only move a playing source. Once the clip has finished, isPlaying is
			// false and the next call plays it again.
			if (!source.isPlaying)
			{
				source.Play();
			}
		}

		/// <summary>
		/// 鳴っている拍手音をすべて止める(ワールド退室時)
		/// </summary>
		public void StopAllApplauseSe()
		{
			// The keys are copied because StopApplauseSe removes entries. Enumerating Keys
			// directly while removing would throw InvalidOperationException.
			foreach (var key in new List<string>(applauseSe_.Keys))
			{
				StopApplauseSe(key);
			}
			applausePlayers_.Clear();
		}

		private void StopApplauseSe(string characterUuid)
		{
			AudioSource source;
			if (!applauseSe_.TryGetValue(characterUuid, out source))
			{
				return;
			}
			// The entry is removed before the null check, so entries whose object is already
			// destroyed are dropped too.
			applauseSe_.Remove(characterUuid);
			if (source != null)
			{
				source.Stop();
				Destroy(source.gameObject);
			}
		}
	}
}
