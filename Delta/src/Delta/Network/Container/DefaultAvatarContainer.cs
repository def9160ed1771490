/*
 * Client calls for the parts-based default avatar. Data holds one avatar's body and face values
 * and its part master ids, and SlotInfo ties one Data to a save slot. The nested List, Load, Save,
 * LastAvatarUpdate and Detail classes each send one endpoint through
 * WebRequestManager.Instance.StartRequest. Their success callbacks take no arguments, so they read
 * the answer from WebRequestManager.Instance.JsonText, parse it with JsonUtility and pass on only
 * the payload. Failure callbacks get an int code and the ErrorContainer. Save takes the same
 * SlotInfo array type that Load returns, plus the PartsList type that List returns.
 */
using System;
using System.Collections;
using UnityEngine;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
	/// <summary>
	/// デフォルトアバター(パーツを組み合わせるアバター)のAPI
	/// </summary>
	public class DefaultAvatarContainer
	{
		/// <summary>デフォルトアバターを使っていることを示すバイナリコード</summary>
		public const string CUSTOM_AVT_BINARY_CODE = "avt_99999999-9999-9999-9999-999999999999";

		/// <summary>
		/// デフォルトアバター1体の設定
		/// </summary>
		[Serializable]
		public class Data
		{
			public int gender;		//!< DefaultAvatar.Gender の値

			// 体型(プリセット相当の値)
			public int headSize;
			public int aroundTheChest;
			public int bust;
			public int waist;
			public int armLength;
			public int armThickness;
			public int torsoLength;
			public int shoulderWidth;
			public int hipSize;
			public int pelvicWidth;
			public int footLength;
			public int footThickness;

			// 顔
			public int lowerChinSize;
			public int chinSize;
			public int chinPosition;
			public int cheekBulge;
			public int lowerChinProtrusion;
			public int lowerChinCracking;
			public int eyebrowHeight;
			public int eyebrowLength;
			public int eyebrowThickness;
			public int betweenTheEyebrows;
			public int eyebrowAngle;
			public int eyePosition;
			public int eyeSize;
			public int betweenEyes;
			public int eyeVerticalLength;
			public int eyeHorizontalLength;
			public int innerCornersOfEyes;
			public int eyelidsHeight;
			public int eyelashThickness;
			public int eyeCorner;
			public int pupilSize;
			public int nosePosition;
			public int noseHeight;
			public int widthOfNose;
			public int noseLength;
			public int noseTipAngle;
			public int noseTipSize;
			public int mouthPosition;
			public int mouthProtrusion;
			public int lipLength;
			public int lipThickness;
			public int mouthCorner;

			// パーツ・カラーパレット・プリセットのマスターID(使わない所は -1)
			public int mstAvatarPartsBodyId;
			public int mstAvatarPartsSkinId;
			public int mstAvatarPartsFaceId;
			public int mstAvatarPartsHairId;
			public int mstAvatarPartsHairColorPaletteId;
			public int mstAvatarPartsTopsId;
			public int mstAvatarPartsTopsColorPaletteId;
			public int mstAvatarPartsBottomsId;
			public int mstAvatarPartsBottomsColorPaletteId;
			public int mstAvatarPartsSocksId;
			public int mstAvatarPartsShoesId;
			public int mstAvatarPartsShoesColorPaletteId;
			public int mstAvatarPartsAccessoryHeadId;
			public int mstAvatarPartsAccessoryFaceId;
			public int mstAvatarPartsAccessoryFaceColorPaletteId;
			public int mstAvatarPartsAccessoryChestId;
			public int mstAvatarPartsAccessoryBackId;
			public int mstAvatarPartsAccessoryRightArmId;
			public int mstAvatarPartsAccessoryLeftArmId;
			public int mstAvatarPartsAccessoryRightEarId;
			public int mstAvatarPartsAccessoryLeftEarId;
			public int mstAvatarPartsEyelashId;
			public int mstAvatarPartsEyelashColorPaletteId;
			public int mstAvatarPartsEyebrowId;
			public int mstAvatarPartsEyebrowColorPaletteId;
			public int mstAvatarPartsPupilId;
			public int mstAvatarPartsPupilColorPaletteId;
			public int mstAvatarPartsCheekId;
			public int mstAvatarPartsCheekColorPaletteId;
			public int mstAvatarPartsLipId;
			public int mstAvatarPartsLipColorPaletteId;
			public int mstAvatarPartsEyeShadowId;
			public int mstAvatarPartsEyeShadowColorPaletteId;
			public int mstAvatarPartsFacePaintId;
			public int mstAvatarPresetBodyId;
			public int mstAvatarPresetFaceId;
			public int mstAvatarCoordinateId;

			/// <summary>
			/// Deep copy by a JSON round trip: every serialized int field is written out and read
			/// into a new Data, so changing the copy's eyeSize leaves the original untouched.
			/// </summary>
			public Data Clone()
			{
				return JsonUtility.FromJson<Data>(JsonUtility.ToJson(this));
			}
		}

		/// <summary>
		/// 保存スロット1つ(slotNo は 1 から)
		/// </summary>
		[Serializable]
		public class SlotInfo
		{
			public int slotNo;
			public Data defaultAvatar;
		}

		/// <summary>
		/// 保存スロットの名前
		/// </summary>
		[Serializable]
		public class SlotDetails
		{
			public int slotNo;
			public string slotName;
		}

		/// <summary>
		/// パーツ一覧とスロット名(default_avatar/list)
		/// </summary>
		public class List
		{
			public const string URL = "default_avatar/list";

			/// <summary>
			/// Besides the slot names, it carries one list of allowed parts per body area; Save
			/// sends an object of this type back as parts_list.
			/// </summary>
			[Serializable]
			public class PartsList
			{
				public SlotDetails[] slotList;
				// 部位ごとの選べるパーツ
				public PartsData[] topsList;
				public PartsData[] bottomsList;
				public PartsData[] socksList;
				public PartsData[] shoesList;
				public PartsData[] accessoryHeadList;
				public PartsData[] accessoryFaceList;
				public PartsData[] accessoryChestList;
				public PartsData[] accessoryBackList;
				public PartsData[] accessoryArmList;
				public PartsData[] accessoryEarList;
			}

			/// <summary>
			/// 選べるパーツ1つ
			/// </summary>
			[Serializable]
			public class PartsData
			{
				public int mstAvatarPartsId;	//!< パーツのマスターID
			}

			[Serializable]
			public class Response : BaseResponse
			{
				public PartsList __dat;
			}

			/// <summary>
			/// Posts an empty form; on success the JSON is read again from the manager and only
			/// __dat reaches the caller. failure is passed through unchanged, null included.
			/// </summary>
			public static void Request(Action<PartsList> success, Action<int, ErrorContainer> failure = null)
			{
				WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, new BaseRequestData(), () =>
				{
					var response = JsonUtility.FromJson<Response>(WebRequestManager.Instance.JsonText);
					success?.Invoke(response.__dat);
				}, failure);
			}
		}

		/// <summary>
		/// 保存したスロットの読み込み(default_avatar/load)
		/// </summary>
		public class Load
		{
			public const string URL = "default_avatar/load";

			[Serializable]
			public class LoadResponse : BaseResponse
			{
				public LoadData __dat;
			}

			[Serializable]
			public class LoadData
			{
				public SlotInfo[] slotList;
			}

			public static void Request(Action<SlotInfo[]> success, Action<int, ErrorContainer> failure = null)
			{
				WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, new BaseRequestData(), () =>
				{
					var response = JsonUtility.FromJson<LoadResponse>(WebRequestManager.Instance.JsonText);
					// If __dat is null, success receives null rather than the call throwing.
					success?.Invoke(response.__dat?.slotList);
				}, failure);
			}

			/// <summary>
			/// 終わるまで待つ版(成功でも失敗でも終わる)
			/// </summary>
			public static IEnumerator RequestEnumerator(Action<SlotInfo[]> success, Action<int, ErrorContainer> failure = null)
			{
				// Set by whichever callback runs; the loop below polls it once per frame.
				bool isEnd = false;
				Request(slots =>
				{
					// Set before success runs, so the coroutine ends on its next check even if
					// success throws.
					isEnd = true;
					success?.Invoke(slots);
				}, (code, error) =>
				{
					// A null failure is replaced by WebRequestManager.DefaultFailureHandling here,
					// whereas Request on its own forwards the null.
					isEnd = true;
					(failure ?? WebRequestManager.DefaultFailureHandling)(code, error);
				});
				// yield return null waits one frame; if neither callback is ever called, the
				// coroutine never finishes.
				while (!isEnd)
				{
					yield return null;
				}
			}
		}

		/// <summary>
		/// スロットの保存(default_avatar/save)。スロットとパーツ一覧をJSONで送る
		/// </summary>
		public class Save
		{
			public const string URL = "default_avatar/save";

			/// <summary>
			/// JsonUtility.ToJson cannot serialise a bare array at the top level, so the slots are
			/// wrapped in an object with one field.
			/// </summary>
			[Serializable]
			private class SlotList
			{
				public SlotInfo[] slotList;
			}

			public static void Request(SlotInfo[] slots, List.PartsList parts, Action success, Action<int, ErrorContainer> failure = null)
			{
				var data = new BaseRequestData();
				// For one slot, the field value is
				// {"slotList":[{"slotNo":1,"defaultAvatar":{...}}]}, with every Data field written
				// out.
				data.AddField("slot_list", JsonUtility.ToJson(new SlotList { slotList = slots }));
				// parts_list is left out of the form when no parts list is given; slot_list is
				// always sent.
				if (parts != null)
				{
					data.AddField("parts_list", JsonUtility.ToJson(parts));
				}
				// The answer body is not parsed; success only learns that the manager reported
				// success.
				WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, data, () =>
				{
					success?.Invoke();
				}, failure);
			}
		}

		/// <summary>
		/// 最後に使ったアバターの記録(my/last_avatar/update)
		/// </summary>
		public class LastAvatarUpdate
		{
			/// <param name="binary_avatar_code">アップロードしたアバターのコード(デフォルトアバターなら "")</param>
			/// <param name="slot_no">デフォルトアバターのスロット(使わないなら -1)</param>
			/// <param name="binary_avatar_detail">VRoidのアバター</param>
			public static void Request(string binary_avatar_code, int slot_no, string binary_avatar_detail, Action success = null, Action<int, ErrorContainer> failure = null)
			{
				// The form fields and the endpoint path come from LastAvatarUpdateContainer; this
				// wrapper only adds the callbacks and, like Save, reads nothing from the answer.
				var data = LastAvatarUpdateContainer.GetRequestData(binary_avatar_code, slot_no, binary_avatar_detail);
				WebRequestManager.Instance.StartRequest(LastAvatarUpdateContainer.URL, WebRequestManager.ReceiveType.Json, data, () =>
				{
					success?.Invoke();
				}, failure);
			}
		}

		/// <summary>
		/// 他のキャラクターのデフォルトアバター(default_avatar/detail)
		/// </summary>
		public class Detail
		{
			public const string URL = "default_avatar/detail";

			[Serializable]
			public class DetailData
			{
				public string characterUuid;
				public Data defaultAvatar;
			}

			[Serializable]
			public class Response : BaseResponse
			{
				public DetailList __dat;
			}

			[Serializable]
			public class DetailList
			{
				public DetailData[] list;
			}

			/// <param name="showErrorPopup">
			/// true なら失敗時は failure(無ければエラー表示)に任せる。
			/// false なら失敗したリクエストを飛ばして次に進め、failure を呼ぶ
			/// </param>
			public static void Request(string character_uuid, Action<DetailData[]> success, Action<int, ErrorContainer> failure = null, bool showErrorPopup = true)
			{
				var data = new BaseRequestData();
				// One character is sent per call, yet the answer is a list of characterUuid and
				// Data pairs.
				data.AddField("character_uuid", character_uuid);
				WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, data, () =>
				{
					var response = JsonUtility.FromJson<Response>(WebRequestManager.Instance.JsonText);
					// As in Load, a missing __dat gives success null.
					success?.Invoke(response.__dat?.list);
				}, (code, error) =>
				{
					// With showErrorPopup true, the failure goes to the caller's handler, or to
					// DefaultFailureHandling when none was given, and nothing else happens.
					if (showErrorPopup)
					{
						(failure ?? WebRequestManager.DefaultFailureHandling)(code, error);
						return;
					}
					// Otherwise the manager is told to move past the failed request before the
					// caller's failure runs; a null failure is then simply skipped.
					WebRequestManager.Instance.FailedNextRequest();
					failure?.Invoke(code, error);
				});
			}
		}
	}
}
