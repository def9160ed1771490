/*
 * Maps each character uuid to the nameplate Image found on that character's MunObjSync and asks
 * ThumbnailManager to load the user's thumbnail into it, with the "user" loading image shown
 * meanwhile. Each request is matched by a RemoveReference call in Remove. World join, world leave
 * and cache cleaning release every request.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Network.Thumbnail;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// ネームプレートに出す顔写真(ユーザーのサムネイル)を読み込む。
	/// 読み込みはサムネイル管理に任せ、誰の分をどの Image へ読んだかを持つ
	/// </summary>
	public class FacePictureLoader : SingletonMonoBehaviour<FacePictureLoader>
	{
		/// <summary>
		/// 読み込み中に出す画像の種類
		/// </summary>
		private const string LOADING_IMAGE_KEY = "user";

		/// <summary>
		/// キャラクターごとの読み込み先
		/// </summary>
		private readonly Dictionary<string, Image> requested_ = new Dictionary<string, Image>();

		/// <summary>
		/// 起動時に1度呼び、シーンをまたいで残る管理オブジェクトを作る
		/// </summary>
		public static void Setup()
		{
			DontDestroyOnLoad(Instance.gameObject);
		}

		/// <summary>
		/// そのキャラクターのネームプレートへ顔写真を読み込む(読み直す)
		/// </summary>
		public void Request(string characterUuid)
		{
			if (string.IsNullOrEmpty(characterUuid))
			{
				return;
			}
			// A character with no MunObjSync in the scene, or whose sync object returns no face
			// picture, is ignored and nothing is recorded.
			var image = FindFacePicture(characterUuid);
			if (image == null)
			{
				return;
			}
			// Any earlier request for the same character is released first, so a repeated request
			// keeps one thumbnail reference per character.
			Remove(characterUuid);
			requested_[characterUuid] = image;
			ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.User, characterUuid, image, LOADING_IMAGE_KEY);
		}

		/// <summary>
		/// 読み込みを頼んだ顔写真が Image に入っているか
		/// </summary>
		public bool IsLoaded(string characterUuid)
		{
			Image image;
			if (string.IsNullOrEmpty(characterUuid) || !requested_.TryGetValue(characterUuid, out image) || image == null)
			{
				return false;
			}
			return image.sprite != null;
		}

		/// <summary>
		/// そのキャラクターの顔写真を手放す
		/// </summary>
		public void Remove(string characterUuid)
		{
			Image image;
			if (characterUuid == null || !requested_.TryGetValue(characterUuid, out image))
			{
				return;
			}
			requested_.Remove(characterUuid);
			if (image != null)
			{
				ThumbnailManager.Instance.RemoveReference(characterUuid, image);
			}
		}

		public void WorldJoinSetUp()
		{
			RemoveAll();
		}

		public void WorldLeave()
		{
			RemoveAll();
		}

		/// <summary>
		/// キャッシュ削除時: 持っている顔写真をすべて手放す
		/// </summary>
		public void CleanCache()
		{
			RemoveAll();
		}

		private void RemoveAll()
		{
			// The keys are copied first because Remove changes the dictionary, and changing it
			// while enumerating it would throw.
			foreach (var uuid in new List<string>(requested_.Keys))
			{
				Remove(uuid);
			}
		}

		/// <summary>
		/// そのキャラクターのアバターのネームプレートの顔写真欄
		/// </summary>
		private static Image FindFacePicture(string characterUuid)
		{
			// Returns the picture of the first matching sync object. FindObjectsOfType searches
			// every active object of that type, so each request scans the whole scene.
			foreach (var sync in FindObjectsOfType<MunObjSync>())
			{
				if (sync.CharacterID == characterUuid)
				{
					return sync.GetFacePicture();
				}
			}
			return null;
		}
	}
}
