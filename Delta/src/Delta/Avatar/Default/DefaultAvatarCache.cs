/*
 * Holds the avatar master data tables and per-character default avatar data for a single shared
 * Unity component. Initialize copies eight record arrays from MasterDataManager, and every lookup
 * and filter reads those arrays, so it must run before any of them. Gender filters return the
 * records for one gender plus the records whose gender is 0. GetDefaultData builds a starting
 * avatar from the first matching part and palette in each required category. A dictionary keyed by
 * character uuid stores the resulting data for later retrieval.
 */
using System.Collections.Generic;
using System;
using System.IO;
using Delta.Network;
using Delta.Network.Master;
using Delta.Core.Utility;
using System.Linq;
using Delta.Core;
using UnityEngine;
using Delta.Network.Container;

namespace Delta.Avatar.Default
{
	public class DefaultAvatarCache : SingletonMonoBehaviour<DefaultAvatarCache>
	{
		/// <summary>
		/// Per-character avatar data keyed by character uuid; setting an existing key replaces its
		/// value, and a null key makes the Dictionary calls throw ArgumentNullException.
		/// </summary>
		private Dictionary<string, DefaultAvatarContainer.Data> defaultAvatarDataCache_ = new Dictionary<string, DefaultAvatarContainer.Data>();

		//Assetbundle上のアセット格納場所
		const string avatarBody_AssetBundlePath = "avatar_bodies";

		//カテゴリ
		public const int mst_category_avatar_parts_body = 1001001;
		/// <summary>
		/// Category ids share a leading group of digits with their section: 1001xxx for body and
		/// clothing, 1002xxx for accessories and 1003xxx for make-up; GetDefaultData and the
		/// palette lookups compare record mst_category_id against these values.
		/// </summary>
		public const int mst_category_avatar_parts_hair = 1001002;
		public const int mst_category_avatar_parts_face = 1001003;
		public const int mst_category_avatar_parts_tops = 1001004;
		public const int mst_category_avatar_parts_bottoms = 1001005;
		public const int mst_category_avatar_parts_socks = 1001006;
		public const int mst_category_avatar_parts_shoes = 1001007;
		public const int mst_category_avatar_parts_accessory_head = 1002001;
		public const int mst_category_avatar_parts_accessory_face = 1002002;
		public const int mst_category_avatar_parts_accessory_chest = 1002003;
		public const int mst_category_avatar_parts_accessory_bcack = 1002004;
		public const int mst_category_avatar_parts_accessory_arm = 1002005;
		public const int mst_category_avatar_parts_accessory_ear = 1002006;
		public const int mst_category_avatar_parts_make_up_cheek = 1003001;
		public const int mst_category_avatar_parts_make_up_face_paint = 1003002;
		public const int mst_category_avatar_parts_make_up_eye_shadow = 1003003;
		public const int mst_category_avatar_parts_make_up_lip = 1003004;
		public const int mst_category_avatar_parts_make_up_eyelash = 1003005;
		public const int mst_category_avatar_parts_make_up_eyebrow = 1003006;
		public const int mst_category_avatar_parts_make_up_pupil = 1003007;

		/// <summary>
		/// アバターパーツマスターデータ
		/// </summary>
		public AvatarPartsRecord[] partsRecords { get; private set; }
		/// <summary>
		/// アバタープリセットボディマスターデータ
		/// </summary>
		public AvatarPresetBodyRecord[] presetBodyRecords { get; private set; }
		/// <summary>
		/// アバタープリセットフェイスマスターデータ
		/// </summary>
		public AvatarPresetFaceRecord[] presetFaceRecords { get; private set; }
		/// <summary>
		/// アバタースキンパーツマスターデータ
		/// </summary>
		public AvatarSkinPartsRecord[] skinPartsRecords { get; private set; }
		/// <summary>
		/// アバターコーデネートマスターデータ
		/// </summary>
		public AvatarCoordinateRecord[] coordinateRecords { get; private set; }
		/// <summary>
		/// アバター見た目パーツマスターデータ
		/// </summary>
		public AvatarViewPartsRecord[] viewPartsRecords { get; private set; }
		/// <summary>
		/// カラーパレットマスターデータ
		/// </summary>
		public ColorPaletteRecord[] colorPaletteRecords { get; private set; }
		/// <summary>
		/// カラーマスターデータ
		/// </summary>
		public ColorRecord[] colorRecords { get; private set; }
		/// <summary>
		/// サムネイルアセットの格納Dictionary
		/// </summary>
		public Dictionary<string, object> thumbnailAssetDic { get; private set; }

		/// <summary>
		/// サムネイルスプライト取得
		/// </summary>
		/// <param name="assetBundleName">取得したいスプライトのアセットバンドル名</param>
		/// <returns>指定したサムネイルスプライト</returns>
		public Sprite GetThumbnail(string assetBundleName)
		{
			// Thumbnail keys are compared in lower case, so the lookup name is lowered to match
			// the lowered names built in GetLoadThumbnailAssetName.
			object thumbnailObject = null;

			thumbnailAssetDic.TryGetValue(assetBundleName.ToLower(), out thumbnailObject);

			// A missing key leaves thumbnailObject null, so an unknown name returns null instead
			// of a sprite.
			if (thumbnailObject == null)
			{
				return null;
			}

			Texture2D thumbnailTexture2D = thumbnailObject as Texture2D;
			// Each call creates a new Sprite covering the whole texture, with its pivot at
			// Vector2.zero (the bottom-left corner); for a 128x64 texture the rect is (0, 0, 128,
			// 64).
			Sprite thumbnailSprite = Sprite.Create(thumbnailObject as Texture2D, new UnityEngine.Rect(0, 0, thumbnailTexture2D.width, thumbnailTexture2D.height), Vector2.zero);
			return thumbnailSprite;
		}

		/// <summary>
		/// アバターに関するマスターデータの取得
		/// </summary>
		public void Initialize()
		{
			// Each assignment replaces the whole array. Until this runs the arrays are null, and
			// the gender filters and id lookups below iterate them directly.
			partsRecords = MasterDataManager.Instance.GetMasterData<AvatarPartsMaster>().GetRecordValues<AvatarPartsRecord>();
			presetBodyRecords = MasterDataManager.Instance.GetMasterData<AvatarPresetBodyMaster>().GetRecordValues<AvatarPresetBodyRecord>();
			presetFaceRecords = MasterDataManager.Instance.GetMasterData<AvatarPresetFaceMaster>().GetRecordValues<AvatarPresetFaceRecord>();
			skinPartsRecords = MasterDataManager.Instance.GetMasterData<AvatarSkinPartsMaster>().GetRecordValues<AvatarSkinPartsRecord>();
			coordinateRecords = MasterDataManager.Instance.GetMasterData<AvatarCoordinateMaster>().GetRecordValues<AvatarCoordinateRecord>();
			viewPartsRecords = MasterDataManager.Instance.GetMasterData<AvatarViewPartsMaster>().GetRecordValues<AvatarViewPartsRecord>();
			colorPaletteRecords = MasterDataManager.Instance.GetMasterData<ColorPaletteMaster>().GetRecordValues<ColorPaletteRecord>();
			colorRecords = MasterDataManager.Instance.GetMasterData<ColorMaster>().GetRecordValues<ColorRecord>();
		}

		/// <summary>
		/// Searches only the gender-filtered records, so an id that belongs to the other gender
		/// returns null. Array.Find returns the first match, or null when no id matches.
		/// </summary>
		public AvatarPartsRecord GetPartsRecordByPartsId(int mst_parts_id, DefaultAvatar.Gender gender)
		{
			return Array.Find(GetPartsRecords(gender),
				r => r.id == mst_parts_id
			);
		}

		public AvatarPresetBodyRecord GetPresetBodyRecordByPresetId(int mst_avatar_preset_body_id, DefaultAvatar.Gender gender)
		{
			return Array.Find(GetPresetBodyRecords(gender),
				r => r.id == mst_avatar_preset_body_id
			);
		}

		public AvatarPresetFaceRecord GetPresetFaceByPresetId(int mst_avatar_preset_face_id, DefaultAvatar.Gender gender)
		{
			return Array.Find(GetPresetFaceRecords(gender),
				r => r.id == mst_avatar_preset_face_id
			);
		}

		/// <summary>
		/// Color palettes have no gender column in use here, so the lookup scans all records; it
		/// returns null for an unknown id.
		/// </summary>
		public ColorPaletteRecord GetColorPaletteRecordByColorPaletteId(int mst_color_palette_id)
		{
			return Array.Find(colorPaletteRecords,
				r => r.id == mst_color_palette_id
			);
		}

		/// <summary>
		/// Same first-match search over the full color table, returning null when the id is absent.
		/// </summary>
		public ColorRecord GetColorRecordByColorId(int mst_color_id)
		{
			return Array.Find(colorRecords,
				r => r.id == mst_color_id
			);
		}

		public AvatarSkinPartsRecord GetSkinRecordById(int mst_avatar_parts_skin_id, DefaultAvatar.Gender gender)
		{
			return Array.Find(GetSkinPartsRecords(gender),
				r => r.id == mst_avatar_parts_skin_id
			);
		}
		public AvatarCoordinateRecord GetCoordinateRecordById(int mst_avatar_coordinate_id, DefaultAvatar.Gender gender)
		{
			return Array.Find(GetCoordinateRecords(gender),
				r => r.id == mst_avatar_coordinate_id
			);
		}

		/// <summary>
		/// View parts are searched without a gender filter.
		/// </summary>
		public AvatarViewPartsRecord GetViewPartsRecordById(int mst_avatar_view_parts_id)
		{
			return Array.Find(viewPartsRecords,
				r => r.id == mst_avatar_view_parts_id
			);
		}

		/// <summary>
		/// Builds a new array on every call. A record is kept when its gender equals the requested
		/// enum value or is 0; for a gender whose value is 1, records with gender 1 and gender 0
		/// pass and gender 2 is dropped.
		/// </summary>
		public AvatarPartsRecord[] GetPartsRecords(DefaultAvatar.Gender gender)
		{
			var records = new List<AvatarPartsRecord>();
			foreach (var row in partsRecords)
			{
				if (row.gender == (int)gender || row.gender == 0)
				{
					records.Add(row);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// Same gender filter as GetPartsRecords, applied to preset bodies.
		/// </summary>
		public AvatarPresetBodyRecord[] GetPresetBodyRecords(DefaultAvatar.Gender gender)
		{
			var records = new List<AvatarPresetBodyRecord>();
			foreach (var row in presetBodyRecords)
			{
				if (row.gender == (int)gender || row.gender == 0)
				{
					records.Add(row);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// Same gender filter, applied to preset faces.
		/// </summary>
		public AvatarPresetFaceRecord[] GetPresetFaceRecords(DefaultAvatar.Gender gender)
		{
			var records = new List<AvatarPresetFaceRecord>();
			foreach (var row in presetFaceRecords)
			{
				if (row.gender == (int)gender || row.gender == 0)
				{
					records.Add(row);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// Same gender filter, applied to skin parts.
		/// </summary>
		public AvatarSkinPartsRecord[] GetSkinPartsRecords(DefaultAvatar.Gender gender)
		{
			var records = new List<AvatarSkinPartsRecord>();
			foreach (var row in skinPartsRecords)
			{
				if (row.gender == (int)gender || row.gender == 0)
				{
					records.Add(row);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// Same gender filter, applied to coordinates.
		/// </summary>
		public AvatarCoordinateRecord[] GetCoordinateRecords(DefaultAvatar.Gender gender)
		{
			var records = new List<AvatarCoordinateRecord>();
			foreach (var row in coordinateRecords)
			{
				if (row.gender == (int)gender || row.gender == 0)
				{
					records.Add(row);
				}
			}

			return records.ToArray();
		}

		/// <summary>
		/// Returns null, after logging, when the master data lacks any category this method needs.
		/// Otherwise every part id comes from master data, and body and face shape values are all
		/// 0.
		/// </summary>
		public DefaultAvatarContainer.Data GetDefaultData(DefaultAvatar.Gender gender)
		{
			//デフォルトのアバターデータ
			DefaultAvatarContainer.Data data = new DefaultAvatarContainer.Data();

			// Each First call throws InvalidOperationException when nothing matches, and the catch
			// below turns any such failure into a null result.
			try
			{
				//ボディ
				var body = GetPartsRecords(gender).First<AvatarPartsRecord>((AvatarPartsRecord value) => ((int)gender == value.gender) && value.mst_category_id == mst_category_avatar_parts_body);
				//フェイス
				var face = GetPartsRecords(gender).First<AvatarPartsRecord>((AvatarPartsRecord value) => ((int)gender == value.gender) && value.mst_category_id == mst_category_avatar_parts_face);

				//髪
				var hair = GetPartsRecords(gender).First<AvatarPartsRecord>((AvatarPartsRecord value) => ((int)gender == value.gender) && value.mst_category_id == mst_category_avatar_parts_hair);
				// Palettes are picked by category alone, taking the first palette in table order
				// for that category, whatever the gender.
				var hair_colorPalette = colorPaletteRecords.First<ColorPaletteRecord>((ColorPaletteRecord value) => (value.mst_category_id == mst_category_avatar_parts_hair));

				//服
				var tops = GetPartsRecords(gender).First<AvatarPartsRecord>((AvatarPartsRecord value) => ((int)gender == value.gender) && value.mst_category_id == mst_category_avatar_parts_tops);
				// Parts filters demand an exact gender match, so shared gender-0 records returned
				// by GetPartsRecords are never chosen as defaults.
				var tops_colorPalette = colorPaletteRecords.First<ColorPaletteRecord>((ColorPaletteRecord value) => (value.mst_category_id == mst_category_avatar_parts_tops));

				var bottoms = GetPartsRecords(gender).First<AvatarPartsRecord>((AvatarPartsRecord value) => ((int)gender == value.gender) && value.mst_category_id == mst_category_avatar_parts_bottoms);
				// Each part lookup calls GetPartsRecords again, rebuilding the filtered array once
				// per category.
				var bottoms_colorPalette = colorPaletteRecords.First<ColorPaletteRecord>((ColorPaletteRecord value) => (value.mst_category_id == mst_category_avatar_parts_bottoms));

				//靴
				var shoes = GetPartsRecords(gender).First<AvatarPartsRecord>((AvatarPartsRecord value) => ((int)gender == value.gender) && value.mst_category_id == mst_category_avatar_parts_shoes);
				// The shoes palette comes from the shoes category, just as the tops and bottoms
				// palettes come from their own categories.
				var shoes_colorPalette = colorPaletteRecords.First<ColorPaletteRecord>((ColorPaletteRecord value) => (value.mst_category_id == mst_category_avatar_parts_shoes));

				var eyebrow = GetPartsRecords(gender).First<AvatarPartsRecord>((AvatarPartsRecord value) => ((int)gender == value.gender) && value.mst_category_id == mst_category_avatar_parts_make_up_eyebrow);
				// Eyebrow and pupil use the make-up category ids for both the part and its
				// palette.
				var eyebrow_colorPalette = colorPaletteRecords.First<ColorPaletteRecord>((ColorPaletteRecord value) => (value.mst_category_id == mst_category_avatar_parts_make_up_eyebrow));

				var pupil = GetPartsRecords(gender).First<AvatarPartsRecord>((AvatarPartsRecord value) => ((int)gender == value.gender) && value.mst_category_id == mst_category_avatar_parts_make_up_pupil);
				var pupil_colorPalette = colorPaletteRecords.First<ColorPaletteRecord>((ColorPaletteRecord value) => (value.mst_category_id == mst_category_avatar_parts_make_up_pupil));

				// This palette is taken from the face-accessory category. Below it is stored as
				// the face-accessory palette while the face-accessory part itself stays -1.
				var eyelashes_colorPalette = colorPaletteRecords.First<ColorPaletteRecord>((ColorPaletteRecord value) => (value.mst_category_id == mst_category_avatar_parts_accessory_face));

				// Slots the method does not fill from master data are set to -1 instead of a
				// record id. The skin is one of them.
				data.mstAvatarPartsBodyId = body.id;
				data.mstAvatarPartsSkinId = -1;
				data.gender = (int)gender;

				//Body
				data.headSize = 0;
				// All body shape values start at 0.
				data.aroundTheChest = 0;
				data.bust = 0;
				data.waist = 0;
				data.armLength = 0;
				data.armThickness = 0;
				data.torsoLength = 0;
				data.shoulderWidth = 0;
				data.hipSize = 0;
				data.pelvicWidth = 0;
				data.footLength = 0;
				data.footThickness = 0;

				//Face
				data.lowerChinSize = 0;
				// All face shape values, from chin through mouth, also start at 0.
				data.chinSize = 0;
				data.chinPosition = 0;
				data.cheekBulge = 0;
				data.lowerChinProtrusion = 0;
				data.lowerChinCracking = 0;

				data.eyebrowHeight = 0;
				data.eyebrowLength = 0;
				data.eyebrowThickness = 0;
				data.betweenTheEyebrows = 0;
				data.eyebrowAngle = 0;

				data.eyePosition = 0;
				data.eyeSize = 0;
				data.betweenEyes = 0;
				data.eyeVerticalLength = 0;
				data.eyeHorizontalLength = 0;
				data.innerCornersOfEyes = 0;
				data.eyelidsHeight = 0;
				data.eyelashThickness = 0;
				data.eyeCorner = 0;
				data.pupilSize = 0;

				data.nosePosition = 0;
				data.noseHeight = 0;
				data.widthOfNose = 0;
				data.noseLength = 0;
				data.noseTipAngle = 0;
				data.noseTipSize = 0;

				data.mouthPosition = 0;
				data.mouthProtrusion = 0;
				data.lipLength = 0;
				data.lipThickness = 0;
				data.mouthCorner = 0;


				//服
				data.mstAvatarPartsTopsId = tops.id;
				// Each clothing slot stores both the chosen part id and the id of the first
				// palette of that category.
				data.mstAvatarPartsTopsColorPaletteId = tops_colorPalette.id;

				//下衣
				data.mstAvatarPartsBottomsId = bottoms.id;
				data.mstAvatarPartsBottomsColorPaletteId = bottoms_colorPalette.id;

				//靴下
				data.mstAvatarPartsSocksId = -1;

				//靴
				data.mstAvatarPartsShoesId = shoes.id;
				data.mstAvatarPartsShoesColorPaletteId = shoes_colorPalette.id;

				//小物
				data.mstAvatarPartsAccessoryHeadId = -1;
				data.mstAvatarPartsAccessoryFaceId = -1;
				// Takes the face-accessory palette found above, although the part id on the
				// previous line is -1.
				data.mstAvatarPartsAccessoryFaceColorPaletteId = eyelashes_colorPalette.id;
				data.mstAvatarPartsAccessoryChestId = -1;
				data.mstAvatarPartsAccessoryBackId = -1;
				data.mstAvatarPartsAccessoryRightArmId = -1;
				data.mstAvatarPartsAccessoryLeftArmId = -1;
				data.mstAvatarPartsAccessoryRightEarId = -1;
				data.mstAvatarPartsAccessoryLeftEarId = -1;

				data.mstAvatarPartsFaceId = face.id;
				data.mstAvatarPartsHairId = hair.id;
				// Hair uses the hair category for both part and palette.
				data.mstAvatarPartsHairColorPaletteId = hair_colorPalette.id;

				//メイク
				data.mstAvatarPartsEyelashId = -1;
				// Eyelash part and palette are both -1. The eyelashes_colorPalette variable feeds
				// the face-accessory palette instead.
				data.mstAvatarPartsEyelashColorPaletteId = -1;

				data.mstAvatarPartsEyebrowId = eyebrow.id;
				data.mstAvatarPartsEyebrowColorPaletteId = eyebrow_colorPalette.id;

				data.mstAvatarPartsPupilId = pupil.id;
				data.mstAvatarPartsPupilColorPaletteId = pupil_colorPalette.id;

				// Cheek, lip, eye shadow and face paint stay at -1 for both part and palette.
				data.mstAvatarPartsCheekId = -1;
				data.mstAvatarPartsCheekColorPaletteId = -1;

				data.mstAvatarPartsLipId = -1;
				data.mstAvatarPartsLipColorPaletteId = -1;

				data.mstAvatarPartsEyeShadowId = -1;
				data.mstAvatarPartsEyeShadowColorPaletteId = -1;

				data.mstAvatarPartsFacePaintId = -1;

				//プリセット・コーディネート
				data.mstAvatarPresetBodyId = -1;
				// Preset body, preset face and coordinate are not applied, so all three ids are
				// -1.
				data.mstAvatarPresetFaceId = -1;
				data.mstAvatarCoordinateId = -1;

			}
			catch (Exception e)
			{
				// The exception is logged together with the message, and data becomes null so
				// callers get no partly filled object.
				Debug.LogErrorFormat("マスターデータの整合性が取れませんでした。マスターデータがクライアントの定義と合っているか確認してください。\n  exception:{0}", e);
				data = null;
			}

			return data;
		}

		public void SetDefaultAvatarDataCache(string character_uuid, DefaultAvatarContainer.Data data)
		{
			// Indexer assignment adds a new entry or replaces the existing one for the same uuid.
			defaultAvatarDataCache_[character_uuid] = data;
		}

		public void RemoveDefaultAvatarDataCache(string character_uuid)
		{
			// The existence check means removing an unknown uuid does nothing.
			if (IsExistDefaultAvatarDataCache(character_uuid))
			{
				defaultAvatarDataCache_.Remove(character_uuid);
			}
		}

		/// <summary>
		/// Returns null for an unknown uuid. The data is returned by reference, so later changes to
		/// it are visible in the cache.
		/// </summary>
		public DefaultAvatarContainer.Data GetDefaultAvatarDataCache(string character_uuid)
		{
			if (IsExistDefaultAvatarDataCache(character_uuid))
			{
				return defaultAvatarDataCache_[character_uuid];
			}

			return null;
		}

		public bool IsExistDefaultAvatarDataCache(string character_uuid)
		{
			return defaultAvatarDataCache_.ContainsKey(character_uuid);
		}



		/// <summary>
		/// Gathers thumbnail names from parts, preset bodies, preset faces and coordinates; skin
		/// and view part records are not included. Names are lowered to match GetThumbnail's keys.
		/// </summary>
		private List<string> GetLoadThumbnailAssetName()
		{
			List<string> assetNames = new List<string>();

			foreach (var row in partsRecords)
			{
				// A record whose thumbnail_name is null makes ToLower throw here.
				string thumbNailName = row.thumbnail_name.ToLower();
				assetNames.Add(thumbNailName);
			}

			foreach (var row in presetBodyRecords)
			{
				string thumbNailName = row.thumbnail_name.ToLower();
				assetNames.Add(thumbNailName);
			}

			foreach (var row in presetFaceRecords)
			{
				string thumbNailName = row.thumbnail_name.ToLower();
				assetNames.Add(thumbNailName);
			}

			foreach (var row in coordinateRecords)
			{
				string thumbNailName = row.thumbnail_name.ToLower();
				assetNames.Add(thumbNailName);
			}

			// Distinct drops repeated names and keeps first-seen order. "Hat" and "hat" both lower
			// to "hat" and appear once.
			return assetNames.Distinct().ToList();
		}
	}
}
