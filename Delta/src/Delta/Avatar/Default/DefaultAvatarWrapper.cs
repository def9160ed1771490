/*
 * Assembles a default avatar from saved master IDs. LoadAvatar resolves each slot's asset name and
 * each part's palette colour, loads the body bundle for the gender, instantiates the parts under
 * the body, recolours them and scales bones from the body preset. Recolouring multiplies a cached
 * source texture for each material by the stored colour, and the new textures are kept until the
 * model is cleared or this object is destroyed. DressUpByAccessories reloads only the face parts
 * on the existing body. Asset names are looked up with the current gender, so the gender must be
 * set before the Set...ByMasterDataId calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Asset_Bundle;
using Delta.Core.Utility;
using Delta.Network.Container;
using UnityEngine;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// デフォルトアバターのモデル。保存データ(部位ごとのマスターID、色、体型)から素体と部位を
	/// アセットバンドルで読み込んで組み立て、部位の色替えと体型の反映をする
	/// </summary>
	public class DefaultAvatarWrapper : MonoBehaviour
	{
		/// <summary>
		/// 素体と部位のアセットバンドルの場所
		/// </summary>
		private const string BODY_BUNDLE_PATH = "avatar_bodies/";
		/// <summary>
		/// A part bundle path is this prefix plus the lowercased asset name, so an asset named
		/// "Hair_01" loads "avatar_parts/hair_01".
		/// </summary>
		private const string PARTS_BUNDLE_PATH = "avatar_parts/";

		/// <summary>
		/// 部位
		/// </summary>
		private enum Slot
		{
			Hair,
			Face,
			Tops,
			Bottoms,
			Shoes,
			Eyebrow,
			Pupil,
			AccessoryFace,
		}

		/// <summary>
		/// 顔まわりの部位(DressUpByAccessories で付け直すもの)
		/// </summary>
		private static readonly Slot[] accessorySlots = { Slot.Eyebrow, Slot.Pupil, Slot.AccessoryFace };

		/// <summary>
		/// 部位ごとのアセット名(空なら付けない)
		/// </summary>
		private readonly Dictionary<Slot, string> assetNames_ = new Dictionary<Slot, string>();

		/// <summary>
		/// 付けている部位のモデル
		/// </summary>
		private readonly Dictionary<Slot, GameObject> partObjects_ = new Dictionary<Slot, GameObject>();

		/// <summary>
		/// 部位ごとの色(無ければ元の色)
		/// </summary>
		private readonly Dictionary<TextureCreator.Type, Color> colors_ = new Dictionary<TextureCreator.Type, Color>();

		/// <summary>
		/// 色替えの元にする、マテリアルごとの元のテクスチャ(中間テクスチャ)
		/// </summary>
		private readonly Dictionary<Material, Texture2D> sourceTextures_ = new Dictionary<Material, Texture2D>();

		/// <summary>
		/// 色替えで作ったテクスチャ
		/// </summary>
		private readonly List<Texture2D> coloredTextures_ = new List<Texture2D>();

		/// <summary>
		/// Decides the body bundle name and the parts and preset lookups. LoadAvatar overwrites it
		/// from saved data.
		/// </summary>
		private DefaultAvatar.Gender gender_ = DefaultAvatar.Gender.Male;

		/// <summary>
		/// Kept so that a LoadAvatar call with null data applies the last preset again.
		/// </summary>
		private int presetBodyId_ = 0;

		private GameObject body_ = null;

		public DefaultAvatar.Gender GetGender()
		{
			return gender_;
		}

		/// <summary>
		/// Each setter only records an asset name. Nothing is loaded until LoadAvatar or
		/// DressUpByAccessories runs LoadPart for that slot.
		/// </summary>
		public void SetHairPartsFileNameByMasterDataId(int mstDataId) { SetAssetName(Slot.Hair, mstDataId); }
		public void SetFacePartsFileNameByMasterDataId(int mstDataId) { SetAssetName(Slot.Face, mstDataId); }
		public void SetTopsPartsFileNameByMasterDataId(int mstDataId) { SetAssetName(Slot.Tops, mstDataId); }
		public void SetBottomsPartsFileNameByMasterDataId(int mstDataId) { SetAssetName(Slot.Bottoms, mstDataId); }
		public void SetShoesPartsFileNameByMasterDataId(int mstDataId) { SetAssetName(Slot.Shoes, mstDataId); }
		public void SetEyebrowFileNameByMasterDataId(int mstDataId) { SetAssetName(Slot.Eyebrow, mstDataId); }
		public void SetPupilFileNameByMasterDataId(int mstDataId) { SetAssetName(Slot.Pupil, mstDataId); }
		public void SetEyewearAccessoryFileNameByMasterDataId(int mstDataId) { SetAssetName(Slot.AccessoryFace, mstDataId); }

		/// <summary>
		/// 部位の色をカラーパレットのマスターIDで決める(パレットの基本色)。見つからなければ元の色に戻す
		/// </summary>
		public void SetColorByMasterDataId(TextureCreator.Type type, int mstColorPaletteId)
		{
			// The palette id leads to its base colour record, whose color_code is parsed as an
			// HTML colour. A missing palette, a missing colour record or a code that fails to
			// parse all remove the entry, so ApplyColor puts the source texture back.
			var cache = SingletonMonoBehaviour<DefaultAvatarCache>.Instance;
			var palette = cache.GetColorPaletteRecordByColorPaletteId(mstColorPaletteId);
			var colorRecord = palette == null ? null : cache.GetColorRecordByColorId(palette.mst_base_color_id);
			Color color;
			if (colorRecord != null && ColorUtility.TryParseHtmlString(ToHtmlColor(colorRecord.color_code), out color))
			{
				colors_[type] = color;
			}
			else
			{
				colors_.Remove(type);
			}
		}

		/// <summary>
		/// 部位に今の色を反映する。元のテクスチャに色を掛けたテクスチャを作って差し替える
		/// </summary>
		public IEnumerator ApplyColor(TextureCreator.Type type)
		{
			GameObject part;
			// ToSlot maps the colour type to its part slot. Parts that are not loaded are skipped.
			if (!partObjects_.TryGetValue(ToSlot(type), out part) || part == null)
			{
				yield break;
			}
			Color color;
			bool hasColor = colors_.TryGetValue(type, out color);
			foreach (var renderer in part.GetComponentsInChildren<Renderer>(true))
			{
				foreach (var material in renderer.materials)
				{
					Texture2D source;
					// The first texture seen on a material is stored as its source. Colouring red
					// and then blue therefore multiplies the source texture both times, not the
					// red result. After ClearIntermediateTexture, the next call takes whatever
					// texture the material shows at that moment as its source.
					if (!sourceTextures_.TryGetValue(material, out source))
					{
						source = material.mainTexture as Texture2D;
						if (source == null)
						{
							continue;
						}
						sourceTextures_[material] = source;
					}
					if (!hasColor)
					{
						material.mainTexture = source;
						continue;
					}
					// Each call makes a new texture. It is tracked in coloredTextures_ and
					// destroyed only by ClearModel or OnDestroy.
					var colored = TextureCreator.CreateColoredTexture(source, color);
					coloredTextures_.Add(colored);
					material.mainTexture = colored;
				}
				// Yielding once per renderer spreads the per-pixel work over several frames.
				yield return null;
			}
		}

		/// <summary>
		/// 保存データからモデルを組み立てる。assetBundleInfo の部位、色、体型をすべて入れ直し、素体から読み込み直す
		/// </summary>
		public IEnumerator LoadAvatar(DefaultAvatarContainer.Data assetBundleInfo, GameObject parent, Action onComplete)
		{
			// With null data, the names, colours and preset set earlier are reused and the model
			// is only rebuilt.
			if (assetBundleInfo != null)
			{
				// The gender is set before the part setters because SetAssetName looks parts up by
				// gender.
				gender_ = (DefaultAvatar.Gender)assetBundleInfo.gender;
				SetHairPartsFileNameByMasterDataId(assetBundleInfo.mstAvatarPartsHairId);
				SetFacePartsFileNameByMasterDataId(assetBundleInfo.mstAvatarPartsFaceId);
				SetTopsPartsFileNameByMasterDataId(assetBundleInfo.mstAvatarPartsTopsId);
				SetBottomsPartsFileNameByMasterDataId(assetBundleInfo.mstAvatarPartsBottomsId);
				SetShoesPartsFileNameByMasterDataId(assetBundleInfo.mstAvatarPartsShoesId);
				SetEyebrowFileNameByMasterDataId(assetBundleInfo.mstAvatarPartsEyebrowId);
				SetPupilFileNameByMasterDataId(assetBundleInfo.mstAvatarPartsPupilId);
				SetEyewearAccessoryFileNameByMasterDataId(assetBundleInfo.mstAvatarPartsAccessoryFaceId);
				SetColorByMasterDataId(TextureCreator.Type.Hair, assetBundleInfo.mstAvatarPartsHairColorPaletteId);
				SetColorByMasterDataId(TextureCreator.Type.Eyebrow, assetBundleInfo.mstAvatarPartsEyebrowColorPaletteId);
				SetColorByMasterDataId(TextureCreator.Type.Pupil, assetBundleInfo.mstAvatarPartsPupilColorPaletteId);
				SetColorByMasterDataId(TextureCreator.Type.Tops, assetBundleInfo.mstAvatarPartsTopsColorPaletteId);
				SetColorByMasterDataId(TextureCreator.Type.Bottoms, assetBundleInfo.mstAvatarPartsBottomsColorPaletteId);
				SetColorByMasterDataId(TextureCreator.Type.Shoes, assetBundleInfo.mstAvatarPartsShoesColorPaletteId);
				SetColorByMasterDataId(TextureCreator.Type.AccessoryFace, assetBundleInfo.mstAvatarPartsAccessoryFaceColorPaletteId);
				presetBodyId_ = assetBundleInfo.mstAvatarPresetBodyId;
			}

			// Destroys the old body and parts and drops the cached source textures, since their
			// materials belonged to the destroyed objects.
			ClearModel();

			GameObject bodyPrefab = null;
			// The body bundle name is the lowercased gender, so Male loads "avatar_bodies/male".
			yield return LoadPrefab(BODY_BUNDLE_PATH + gender_.ToString().ToLower(), prefab => bodyPrefab = prefab);
			if (bodyPrefab == null)
			{
				Debug.LogError("DefaultAvatarWrapper.LoadAvatar - body not found: " + gender_);
				// onComplete still runs when the body fails to load, so callers are not left
				// waiting.
				onComplete?.Invoke();
				yield break;
			}
			body_ = Instantiate(bodyPrefab, parent != null ? parent.transform : transform);

			// Parts load one after another in Slot order, then every colour type is applied, then
			// the bone scales. Colouring needs the part objects to exist first.
			foreach (Slot slot in Enum.GetValues(typeof(Slot)))
			{
				yield return LoadPart(slot);
			}
			foreach (TextureCreator.Type type in Enum.GetValues(typeof(TextureCreator.Type)))
			{
				yield return ApplyColor(type);
			}
			ApplyBodyPreset(presetBodyId_);

			onComplete?.Invoke();
		}

		/// <summary>
		/// 顔まわりの部位(眉、瞳、顔の装飾品)だけを付け直す
		/// </summary>
		public IEnumerator DressUpByAccessories(bool applyColor)
		{
			// Nothing loads without a body, because parts are parented to it.
			if (body_ == null)
			{
				yield break;
			}
			foreach (var slot in accessorySlots)
			{
				yield return LoadPart(slot);
			}
			if (applyColor)
			{
				yield return ApplyColor(TextureCreator.Type.Eyebrow);
				yield return ApplyColor(TextureCreator.Type.Pupil);
				yield return ApplyColor(TextureCreator.Type.AccessoryFace);
			}
		}

		/// <summary>
		/// 体型プリセットを反映する。値は 0 から 100 で 50 が標準、骨の大きさを 0.8 倍から 1.2 倍にする
		/// </summary>
		public void ApplyBodyPreset(int mstDataId)
		{
			// The id is stored even when the record or animator is missing, so a later reload
			// applies it.
			presetBodyId_ = mstDataId;
			var record = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPresetBodyRecordByPresetId(mstDataId, gender_);
			var animator = body_ != null ? body_.GetComponentInChildren<Animator>() : null;
			if (record == null || animator == null)
			{
				return;
			}
			// A head_size of 75 gives 0.8 + 0.4 × 75 / 100 = 1.1 on the head bone. The same
			// foot_length value scales both feet.
			ScaleBone(animator, HumanBodyBones.Head, record.head_size);
			ScaleBone(animator, HumanBodyBones.Chest, record.around_the_chest);
			ScaleBone(animator, HumanBodyBones.Spine, record.waist);
			ScaleBone(animator, HumanBodyBones.Hips, record.hip_size);
			ScaleBone(animator, HumanBodyBones.LeftFoot, record.foot_length);
			ScaleBone(animator, HumanBodyBones.RightFoot, record.foot_length);
		}

		public void SetRendererEnabled(bool enabled)
		{
			foreach (var renderer in GetComponentsInChildren<Renderer>(true))
			{
				renderer.enabled = enabled;
			}
			// The body can be parented under the object passed to LoadAvatar instead of this one,
			// so its renderers are switched separately.
			if (body_ != null && !body_.transform.IsChildOf(transform))
			{
				foreach (var renderer in body_.GetComponentsInChildren<Renderer>(true))
				{
					renderer.enabled = enabled;
				}
			}
		}

		/// <summary>
		/// 色替えの元に取っておいたテクスチャを手放す(読み込みが済んだら呼ぶ)
		/// </summary>
		public void ClearIntermediateTexture()
		{
			sourceTextures_.Clear();
		}

		/// <summary>
		/// モデルのテクスチャのおおよそのメモリ量(バイト)
		/// </summary>
		public long GetModelMemorySize()
		{
			// The set makes each texture count once, even when several materials share it or it is
			// both shown and cached as a source. One 512 × 512 texture adds 1,048,576 bytes.
			var counted = new HashSet<Texture>();
			long size = 0;
			var root = body_ != null ? body_ : gameObject;
			foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
			{
				foreach (var material in renderer.sharedMaterials)
				{
					var texture = material != null ? material.mainTexture : null;
					if (texture != null && counted.Add(texture))
					{
						size += TextureCreator.GetMemorySize(texture);
					}
				}
			}
			foreach (var texture in sourceTextures_.Values)
			{
				if (texture != null && counted.Add(texture))
				{
					size += TextureCreator.GetMemorySize(texture);
				}
			}
			return size;
		}

		/// <summary>
		/// 使われなくなったアセットを解放する
		/// </summary>
		public static void CallUnuseAsset()
		{
			Resources.UnloadUnusedAssets();
		}

		private void OnDestroy()
		{
			DestroyColoredTextures();
		}

		private void SetAssetName(Slot slot, int mstDataId)
		{
			// An id of zero or below clears the slot. So does a missing record or a null
			// asset_name. LoadPart then leaves the slot without a part.
			var record = mstDataId > 0
				? SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(mstDataId, gender_)
				: null;
			assetNames_[slot] = record != null ? record.asset_name ?? "" : "";
		}

		private IEnumerator LoadPart(Slot slot)
		{
			GameObject old;
			// The old part is removed before the name check, so a slot whose name was cleared ends
			// up with no part.
			if (partObjects_.TryGetValue(slot, out old))
			{
				if (old != null)
				{
					Destroy(old);
				}
				partObjects_.Remove(slot);
			}

			string assetName;
			if (!assetNames_.TryGetValue(slot, out assetName) || string.IsNullOrEmpty(assetName) || body_ == null)
			{
				yield break;
			}
			GameObject prefab = null;
			yield return LoadPrefab(PARTS_BUNDLE_PATH + assetName.ToLower(), p => prefab = p);
			if (prefab == null)
			{
				Debug.LogWarning("DefaultAvatarWrapper - part not found: " + assetName);
				yield break;
			}
			partObjects_[slot] = Instantiate(prefab, body_.transform);
		}

		private static IEnumerator LoadPrefab(string path, Action<GameObject> onLoaded)
		{
			bool isDone = false;
			// Turns the callback-based bundle load into a coroutine that yields one frame at a
			// time until the callback has run. Callers treat a null prefab as not found.
			SingletonMonoBehaviour<AssetBundleManager>.Instance.StartLoadAssetBundle<GameObject>(path, prefab =>
			{
				onLoaded(prefab);
				isDone = true;
			});
			while (!isDone)
			{
				yield return null;
			}
		}

		private void ClearModel()
		{
			foreach (var part in partObjects_.Values)
			{
				if (part != null)
				{
					Destroy(part);
				}
			}
			partObjects_.Clear();
			if (body_ != null)
			{
				Destroy(body_);
				body_ = null;
			}
			sourceTextures_.Clear();
			DestroyColoredTextures();
		}

		private void DestroyColoredTextures()
		{
			foreach (var texture in coloredTextures_)
			{
				if (texture != null)
				{
					Destroy(texture);
				}
			}
			coloredTextures_.Clear();
		}

		private static void ScaleBone(Animator animator, HumanBodyBones bone, int value)
		{
			var t = animator.GetBoneTransform(bone);
			if (t == null)
			{
				return;
			}
			// Out-of-range values are clamped, so 150 scales the same as 100, giving 1.2. A value
			// of 25 gives 0.9.
			t.localScale = Vector3.one * (0.8f + 0.4f * Mathf.Clamp(value, 0, 100) / 100f);
		}

		private static Slot ToSlot(TextureCreator.Type type)
		{
			switch (type)
			{
				case TextureCreator.Type.Hair: return Slot.Hair;
				case TextureCreator.Type.Eyebrow: return Slot.Eyebrow;
				case TextureCreator.Type.Pupil: return Slot.Pupil;
				case TextureCreator.Type.Tops: return Slot.Tops;
				case TextureCreator.Type.Bottoms: return Slot.Bottoms;
				case TextureCreator.Type.Shoes: return Slot.Shoes;
				// Any type not listed above, which here is only AccessoryFace, maps to the
				// accessory slot.
				default: return Slot.AccessoryFace;
			}
		}

		private static string ToHtmlColor(string colorCode)
		{
			if (string.IsNullOrEmpty(colorCode))
			{
				return "";
			}
			// Adds a leading "#" when the code has none, so "FF8800" becomes "#FF8800", the form
			// ColorUtility.TryParseHtmlString reads for hex codes.
			return colorCode.StartsWith("#") ? colorCode : "#" + colorCode;
		}
	}
}
