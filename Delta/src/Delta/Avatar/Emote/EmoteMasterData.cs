/*
 * Holds the emote master table in static storage, built from the EmoteMaster records in
 * MasterDataManager. Initialize must run first: it allocates one list per DataType and loads All,
 * which also builds the ID map that Get reads. Loading another type refills just that type's list
 * with records whose IDs fall in the type's range. IsContainBundleName searches such a list, so it
 * finds nothing for a type that was never loaded.
 */
using Delta.Core.Utility;
using Delta.Network.Master;
using Delta.Core.Language;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar.Emote
{
	public class EmoteMasterData
	{
		public enum DataType
		{
			All = 0,
			Emote,
			Voice,
			PikeEmote,
			PikeVoice,
			Pose
		}

		private static List<EmoteData>[] emoteDataLists;

		private static Dictionary<int, EmoteData> emoteDataMaps;

		private static bool isLoaded;

		public static void Initialize()
		{
			// One list per enum value, indexed by the DataType's integer value, which runs from 0
			// to 5 without gaps.
			emoteDataLists = new List<EmoteData>[Enum.GetNames(typeof(DataType)).Length];
			for (int i = 0; i < emoteDataLists.Length; i++)
			{
				emoteDataLists[i] = new List<EmoteData>();
			}
			Load(DataType.All);
		}

		public static void Get(int id, out EmoteData result)
		{
			// Unknown IDs, and calls made before Initialize, yield null rather than throwing.
			if (emoteDataMaps != null && emoteDataMaps.ContainsKey(id))
			{
				result = emoteDataMaps[id];
			}
			else
			{
				result = null;
			}
		}

		public static bool DataCheck(int id, DataType type)
		{
			// Each type owns a block of IDs. For example, Voice accepts 1910001 through 1919999,
			// so 1915000 passes and 1920001 fails. All has no case here and accepts every ID.
			switch (type)
			{
			case DataType.Emote:
				if (id < 1900001 || id > 1909999)
				{
					return false;
				}
				break;
			case DataType.Voice:
				if (id < 1910001 || id > 1919999)
				{
					return false;
				}
				break;
			case DataType.PikeEmote:
				if (id < 1920001 || id > 1929999)
				{
					return false;
				}
				break;
			case DataType.PikeVoice:
				if (id < 1930001 || id > 1939999)
				{
					return false;
				}
				break;
			case DataType.Pose:
				if (id < 1940001 || id > 1949999)
				{
					return false;
				}
				break;
			}
			return true;
		}

		public static EmoteData[] Load(DataType type)
		{
			List<EmoteData> list = new List<EmoteData>();
			// The type's list is replaced even when the master data is missing; the list then
			// stays empty and null is returned.
			emoteDataLists[(int)type] = list;
			EmoteMaster masterData = SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<EmoteMaster>();
			if (masterData == null)
			{
				return null;
			}
			EmoteMasterRecord[] recordValues = masterData.GetRecordValues<EmoteMasterRecord>();
			if (recordValues != null)
			{
				EmoteMasterRecord[] array = recordValues;
				foreach (EmoteMasterRecord emoteMasterRecord in array)
				{
					EmoteData emoteData = new EmoteData();
					emoteData.ID = emoteMasterRecord.emote_id;
					emoteData.Name = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText(emoteMasterRecord.name);
					emoteData.IconName = emoteMasterRecord.icon_name;
					emoteData.AssetBundleName = emoteMasterRecord.assetbundle_name;
					emoteData.MotionName = emoteMasterRecord.motion_name;
					emoteData.EffectName = emoteMasterRecord.effect_name;
					emoteData.isUserFree = emoteMasterRecord.is_use_free;
					emoteData.isOnChair = emoteMasterRecord.is_on_chair;
					emoteData.EffectEndTime = emoteMasterRecord.effect_end_time;
					emoteData.SortNo = emoteMasterRecord.sort_no;
					emoteData.publicStarted = emoteMasterRecord.publicStarted;
					emoteData.publicEnded = emoteMasterRecord.publicEnded;
					if (DataCheck(emoteMasterRecord.emote_id, type))
					{
						list.Add(emoteData);
					}
				}
			}
			if (type == DataType.All)
			{
				// Only an All load rebuilds the map. Dictionary.Add throws if two records share an
				// emote_id.
				emoteDataMaps = new Dictionary<int, EmoteData>();
				foreach (EmoteData item in list)
				{
					emoteDataMaps.Add(item.ID, item);
				}
			}
			return list.ToArray();
		}

		private static bool IsContainBundleName(DataType type, string bundleName)
		{
			List<EmoteData> list = emoteDataLists[(int)type];
			if (list != null)
			{
				foreach (EmoteData item in list)
				{
					if (item.AssetBundleName == bundleName)
					{
						return true;
					}
				}
			}
			return false;
		}

		public static bool IsContainBundleName(string bundleName)
		{
			DataType dataType = DataType.All;
			// Projects not listed leave the type at All, and the method then returns false.
			switch (AppConfig.projectId)
			{
			case AppConfig.ProjectId.Delta:
			case AppConfig.ProjectId.Life:
			case AppConfig.ProjectId.Chemistry:
				dataType = DataType.Emote;
				break;
			case AppConfig.ProjectId.Pike:
				dataType = DataType.PikeEmote;
				break;
			}
			if (dataType != DataType.All && IsContainBundleName(dataType, bundleName))
			{
				return true;
			}
			return false;
		}
	}
}
