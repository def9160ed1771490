/*
 * Posts a texture as a VRoid artwork using two network calls. The image is first PNG-encoded off
 * the calling thread and uploaded as a medium. The returned medium id is then published with the
 * caption, age limit and archive flag. Each outcome invokes the optional callback and then opens a
 * popup: a success popup that offers to open the artwork page in a browser, or one of two error
 * popups depending on which call failed.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine;

using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Api.Params;

using System.Threading.Tasks;
using VRoidSDK;

using System.Collections.Generic;


/// <summary>
/// [IW共通] VRoidSDKを使用して写真投稿をする処理
/// </summary>
public class PhotoShareVRoid : MonoBehaviour
{
	#region Public

	/// <summary>
	/// VRoidへ写真投稿を行う
	/// 2ステップ構成
	///		①写真投稿(texture2D⇒ArtworkMedium medium.id（投稿写真idみたいなもの）)
	///		②投稿した写真へのタイトルやタグ付け処理PostArtworks
	///	VRoid仕様上、タグは5個まで＆英数字のみ
	/// </summary>
	/// <param name="image">画像</param>
	/// <param name="caption">タイトル</param>
	/// <param name="limit">投稿可能ユーザ</param>
	/// <param name="is_archived">投稿後すぐ公開するか</param>
	/// <param name="callback">成功失敗に関わらず実行するコールバック</param>
	public async void ShareVRoid(Texture2D image, string caption, EnumAgeLimit limit, bool is_archived = false, System.Action callback = null)
	{
		//投稿したい画像（VRoidの仕様上アスペクト比が1：1でないとダメ）
		PostArtworkMediaImagesParams post_artwork_media_images_params = new PostArtworkMediaImagesParams(await AsyncEncodeToPNG(image));

		// First step: uploads the encoded image. Progress reports are received but ignored.
		VRoidLoader.Instance.PostArtworkMediaImages(post_artwork_media_images_params, (ArtworkMedium medium) =>
		{
			//タグ付け
			var artworkIds = new List<string>();
			// The publish call takes a list of medium ids; here it holds just the one medium from
			// this upload.
			artworkIds.Add(medium.id);
			var postArtworksParams = new PostArtworksParams(caption, limit, artworkIds, is_archived);

			// The callback runs on success and on both failure paths, as the parameter
			// description says.
			VRoidLoader.Instance.PostArtworks(postArtworksParams, (artworkDetail) =>
			{
				//投稿完了ポップアップ
				callback?.Invoke();
				(PopupManager.Instance.OpenPopup(
					"Prefab/Menu/_Main/PopupCommon_2Button", false, false) as Common2ButtonPopup).Initialize(
						ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_photosharevroid_1_1"),
						ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_photosharevroid_1_2"),
						new Common2ButtonPopup.Param(
						ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_photosharevroid_1_3"),
						() => {
							//自動でブラウザからVRoidへ飛ぶ処理
							Application.OpenURL("https://hub.vroid.com/artworks/" + artworkDetail.artwork.id);
						}, true),
						new Common2ButtonPopup.Param(
							ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
						null, true),
						maxWord: 1000
					);
			},
			error =>
			{
				callback?.Invoke();
				//失敗時ポップアップ
				(PopupManager.Instance.OpenPopup(
					"Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk).Initialize(
						ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_photosharevroid_2_1"),
						ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_photosharevroid_2_2"),
						null,
						null,
						showCloseButton: true);
			});
		}, (progress) => { },
		error =>
		{
			// This failure is the upload's, shown with the third set of text keys, so users can
			// tell it apart from a failed publish.
			callback?.Invoke();
			//失敗時ポップアップ
			(PopupManager.Instance.OpenPopup(
			"Prefab/Menu/_Main/PopupCommon_ok", false, false) as PopupCommonOk).Initialize(
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_photosharevroid_3_1"),
					ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_photosharevroid_3_2"),
					null,
					null,
					showCloseButton: true);
		});
	}

	#endregion Public

	/// <summary>
	/// ファイルサイズが大きいと処理に時間がかかる為RawTextureDataをがっつり使う方式にする
	/// </summary>
	/// <param name="image"></param>
	/// <returns></returns>
	private static async Task<byte[]> AsyncEncodeToPNG(Texture2D image)
	{
		// The texture is read here, on the calling thread, so only the byte-array encoding is
		// moved to a pool thread by Task.Run.
		var buffer = image.GetRawTextureData();
		var format = image.graphicsFormat;
		var width = (uint)image.width;
		var height = (uint)image.height;

        // In the linear colour space setting the raw bytes are labelled with the UNorm format
        // before encoding.
        if (AppConfig.colorSpaceSettingType == AppConfig.ColorSpaceSettingType.Linear)
        {
            // リニアの場合はUNorm形式で書き出す
            format = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8_UNorm;
        }
        // Encoding uses copies of width and height taken above, so the texture itself is not
        // touched on the pool thread.
        return await Task.Run(() => { return ImageConversion.EncodeArrayToPNG(buffer, format, width, height); });
	}
}
