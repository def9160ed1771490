/*
 * After BeginDisplayLimit supplies a center, every interval seconds this gathers every MunObjSync
 * avatar except the center and forces excluded characters visible. It sorts the rest by squared
 * distance to the center, then keeps the nearest maxDisplayCount active and deactivates the
 * others. Instance refers to the last component that ran Awake, and only that one clears it on
 * destroy.
 */
using System.Collections.Generic;
using Delta.Network.RealTime;
using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// 表示する他人のアバターを自分に近い順に上限数までに絞る。
	/// キャストなど除外登録されたキャラクターは常に表示する
	/// </summary>
	public class AvatarDisplayLimit : MonoBehaviour
	{
		public static AvatarDisplayLimit Instance { get; private set; }

		/// <summary>
		/// 同時に表示する他人のアバター数
		/// </summary>
		[SerializeField] private int maxDisplayCount = 30;

		/// <summary>
		/// 判定の間隔(秒)
		/// </summary>
		[SerializeField] private float interval = 1.0f;

		/// <summary>
		/// 距離の基準(自分のアバター)
		/// </summary>
		private GameObject center = null;

		private readonly HashSet<string> ignoreCharacterUuids = new HashSet<string>();

		private float timer = 0f;

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		/// <summary>
		/// 表示数の制限から外すキャラクターを登録する
		/// </summary>
		public void AddIgnoreCharacterUuid(string characterUuid)
		{
			if (string.IsNullOrEmpty(characterUuid))
			{
				return;
			}
			ignoreCharacterUuids.Add(characterUuid);
		}

		/// <summary>
		/// 自分のアバターを基準に制限を始める
		/// </summary>
		public void BeginDisplayLimit(GameObject selfAvatar)
		{
			center = selfAvatar;
			// Starting at interval makes the first Update after this call apply the limit at once.
			timer = interval;
		}

		private void Update()
		{
			if (center == null)
			{
				return;
			}
			timer += Time.deltaTime;
			if (timer < interval)
			{
				return;
			}
			// Resetting to 0 instead of subtracting drops any overshoot, so the period is at least
			// interval.
			timer = 0f;
			ApplyLimit();
		}

		private void ApplyLimit()
		{
			var others = new List<MunObjSync>();
			foreach (var sync in FindObjectsOfType<MunObjSync>())
			{
				if (sync.avatarObj == null || sync.avatarObj == center)
				{
					continue;
				}
				if (ignoreCharacterUuids.Contains(sync.CharacterID))
				{
					sync.avatarObj.SetActive(true);
					continue;
				}
				others.Add(sync);
			}

			Vector3 pos = center.transform.position;
			// Squared distances keep the same order without a square root: 3 m and 4 m compare as
			// 9 and 16.
			others.Sort((a, b) =>
				(a.transform.position - pos).sqrMagnitude.CompareTo((b.transform.position - pos).sqrMagnitude));
			for (int i = 0; i < others.Count; i++)
			{
				// With maxDisplayCount 30 and 45 others, indices 0–29 are shown and 30–44 hidden.
				// SetActive is called only when the state actually changes.
				bool show = i < maxDisplayCount;
				if (others[i].avatarObj.activeSelf != show)
				{
					others[i].avatarObj.SetActive(show);
				}
			}
		}
	}
}
