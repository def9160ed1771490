/*
 * Runs the default avatar editing menu: opening starts a coroutine that builds the preview avatar,
 * and closing destroys it and hides the loading display. A first-start flag, set only by
 * OpenAtFirstStart, hides the close button while the menu is open. The next Close clears that flag
 * and marks the avatar update complete.
 */
using System;
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// デフォルトアバターの編集メニュー。プレビューのアバター、カメラ、プリセット(お気に入りスロット)の各部を持つ
	/// </summary>
	public class DefaultAvatarMenu : MenuSingleton<DefaultAvatarMenu>
	{
		/// <summary>
		/// お気に入りスロット
		/// </summary>
		[Serializable]
		public class Favorite
		{
			public string slotName;
		}

		/// <summary>
		/// プリセットの部
		/// </summary>
		[Serializable]
		public class PresetMenu
		{
			/// <summary>
			/// Starts empty rather than null, so readers see zero slots.
			/// </summary>
			public Favorite[] favorites = new Favorite[0];
		}

		/// <summary>
		/// プレビューのアバター
		/// </summary>
		public DefaultPreviewAvatarControl avatarSetting;

		/// <summary>
		/// プレビューのカメラ
		/// </summary>
		public DefaultAvatarCustomizeUICameraControl cameraSetting;

		public PresetMenu presetMenu = new PresetMenu();

		/// <summary>
		/// 読み込み中に出す表示
		/// </summary>
		[SerializeField] private GameObject loadingObject = null;

		/// <summary>
		/// 閉じるボタン(初回起動の編集中は出さない)
		/// </summary>
		[SerializeField] private GameObject closeButton = null;

		/// <summary>
		/// アバターの保存が済んだか(初回起動の編集が終わるまで false)
		/// </summary>
		public bool IsUpdateCompleteAvatar { get; set; } = false;

		private bool isFirstStart_ = false;

		public override void Initialize(string option = null)
		{
			base.Initialize(option);
			avatarSetting?.Initialize();
			// The loading display starts hidden after setup.
			SetLoadingState(false);
		}

		public override void Open()
		{
			base.Open();
			if (closeButton != null)
			{
				// The close button is hidden only during first-start editing.
				closeButton.SetActive(!isFirstStart_);
			}
			if (avatarSetting != null)
			{
				StartCoroutine(avatarSetting.CreateAvatar());
			}
		}

		/// <summary>
		/// 保存済みのアバターが無い初回起動: 保存するまで閉じられない編集画面として開く
		/// </summary>
		public void OpenAtFirstStart()
		{
			// This must be set before Open, which reads it to decide the close button's
			// visibility.
			isFirstStart_ = true;
			IsUpdateCompleteAvatar = false;
			Open();
		}

		public override void Close()
		{
			// Clearing the flag here means a later plain Open shows the close button again.
			if (isFirstStart_)
			{
				// 初回の編集を閉じたら保存が済んだものとする
				isFirstStart_ = false;
				IsUpdateCompleteAvatar = true;
			}
			avatarSetting?.DestroyPreviewAvatar();
			SetLoadingState(false);
			base.Close();
		}

		/// <summary>
		/// 読み込み中の表示を切り替える
		/// </summary>
		public void SetLoadingState(bool isLoading)
		{
			if (loadingObject != null)
			{
				loadingObject.SetActive(isLoading);
			}
		}
	}
}
