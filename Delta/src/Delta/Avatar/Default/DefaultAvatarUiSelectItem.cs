/*
 * Builds the list of choices for one avatar customization slot and hands it to a scroll view.
 * Initialize builds the list in one of two ways: for coordinates it takes one entry per coordinate
 * record, and for the other slot types GetContentListData filters part records by a category id.
 * It then goes over every entry to localize its name and wire its selection callbacks. Finally it
 * sets up the scroll view with the locally saved id as the selection and the server-saved id as
 * the attached item. Release tears the list down again.
 */
#pragma warning disable 0219, 0414

using System.Collections.Generic;
using System;
using UnityEngine;
using static Delta.Network.Container.DefaultAvatarContainer.List;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Core.Language;
using Delta.Core.Utility;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// Each instance drives one scroll view and can be rebuilt by calling Initialize again.
	/// </summary>
	public class DefaultAvatarUiSelectItem : DefaultAvatarUiBase
	{
		/// <summary>
		/// The Left and Right variants of ears and arms use the same category id and differ only in
		/// the side flag set on their entries.
		/// </summary>
		public enum Type
		{
			Hair,
			Face,

			Coordinate,

			Tops,
			Bottoms,
			Socks,
			Shoes,

			Pupil,
			Eyebrow,

			AccessoryHead,
			AccessoryFace,
			AccessoryChest,
			AccessoryBack,
			AccessoryEarLeft,
			AccessoryEarRight,
			AccessoryArmLeft,
			AccessoryArmRight,
		}

		/// <summary>
		/// Set to the saved id at the end of a successful Initialize; an early return leaves the
		/// previous value.
		/// </summary>
		private int initSelectMstId = 0;

		/// <summary>
		/// Initialize and Release call this through null-conditional operators, so without it no
		/// view setup happens.
		/// </summary>
		[SerializeField] private DefaultAvatarScrollView scrollview = null;

		/// <summary>
		/// スクロールビューデータ生成と初期化
		/// </summary>
		public void Initialize(Type type, int saveData_wearId, int serverSaveData_wearId, DefaultAvatarScrollData.OnSelect onSelectFunc)
		{
			// Gender chooses which record set is read from the cache; partsList is read only in
			// the coordinate branch.
			var gender = MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.wrapper.GetGender();
			var partsList = MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.propertyParts;

			var scrollData = new List<DefaultAvatarScrollData>();

			switch (type)
			{
				case Type.Coordinate:
					var coordinateRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetCoordinateRecords(gender);
					// With no records the method returns before touching the scroll view, so the
					// view keeps its previous contents.
					if (coordinateRecord == null)
					{
						return;
					}

					for (int count = 0; count < coordinateRecord.Length; ++count)
					{
						// Each part id above 0 is looked up in the matching array of partsList,
						// and ids not found are gathered in errors; ids of 0 or less are skipped,
						// and the entry is added either way.
						var errors = new List<int>();
						if (coordinateRecord[count].mst_avatar_parts_tops_id > 0)
						{
							if (Array.Find(partsList.topsList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_tops_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_tops_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_bottoms_id > 0)
						{
							if (Array.Find(partsList.bottomsList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_bottoms_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_bottoms_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_socks_id > 0)
						{
							if (Array.Find(partsList.socksList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_socks_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_socks_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_shoes_id > 0)
						{
							if (Array.Find(partsList.shoesList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_shoes_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_shoes_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_accessory_head_id > 0)
						{
							if (Array.Find(partsList.accessoryHeadList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_accessory_head_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_accessory_head_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_accessory_face_id > 0)
						{
							if (Array.Find(partsList.accessoryFaceList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_accessory_face_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_accessory_face_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_accessory_chest_id > 0)
						{
							if (Array.Find(partsList.accessoryChestList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_accessory_chest_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_accessory_chest_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_accessory_back_id > 0)
						{
							if (Array.Find(partsList.accessoryBackList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_accessory_back_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_accessory_back_id);
							}
						}
						// The left and right arm ids are both checked against accessoryArmList,
						// and the ears share accessoryEarList in the same way.
						if (coordinateRecord[count].mst_avatar_parts_accessory_left_arm_id > 0)
						{
							if (Array.Find(partsList.accessoryArmList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_accessory_left_arm_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_accessory_left_arm_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_accessory_right_arm_id > 0)
						{
							if (Array.Find(partsList.accessoryArmList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_accessory_right_arm_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_accessory_right_arm_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_accessory_left_ear_id > 0)
						{
							if (Array.Find(partsList.accessoryEarList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_accessory_left_ear_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_accessory_left_ear_id);
							}
						}
						if (coordinateRecord[count].mst_avatar_parts_accessory_right_ear_id > 0)
						{
							if (Array.Find(partsList.accessoryEarList, r => r.mstAvatarPartsId == coordinateRecord[count].mst_avatar_parts_accessory_right_ear_id) == null)
							{
								errors.Add(coordinateRecord[count].mst_avatar_parts_accessory_right_ear_id);
							}
						}

						var scroll = new DefaultAvatarScrollData();
						scroll.color = new Color(255, 255, 255, 1f);
						scroll.thumbnailName = coordinateRecord[count].thumbnail_name;
						scroll.mstDataId = coordinateRecord[count].id;
						// Here index equals the position in scrollData, because every coordinate
						// record yields one entry.
						scroll.index = count;
						scroll.name = coordinateRecord[count].name;
						scrollData.Add(scroll);
					}
					break;

				// Left and right ears share one category id, and so do left and right arms, so
				// both sides list the same parts.
				case Type.Hair:
					scrollData = GetContentListData(gender, type, 1001002);
					break;
				case Type.Face:
					scrollData = GetContentListData(gender, type, 1001003);
					break;
				case Type.Tops:
					scrollData = GetContentListData(gender, type, 1001004);
					break;
				case Type.Bottoms:
					scrollData = GetContentListData(gender, type, 1001005);
					break;
				case Type.Socks:
					scrollData = GetContentListData(gender, type, 1001006);
					break;
				case Type.Shoes:
					scrollData = GetContentListData(gender, type, 1001007);
					break;

				case Type.Pupil:
					scrollData = GetContentListData(gender, type, 1003007);
					break;
				case Type.Eyebrow:
					scrollData = GetContentListData(gender, type, 1003006);
					break;

				case Type.AccessoryHead:
					scrollData = GetContentListData(gender, type, 1002001);
					break;
				case Type.AccessoryFace:
					scrollData = GetContentListData(gender, type, 1002002);
					break;
				case Type.AccessoryChest:
					scrollData = GetContentListData(gender, type, 1002003);
					break;
				case Type.AccessoryBack:
					scrollData = GetContentListData(gender, type, 1002004);
					break;
				case Type.AccessoryEarLeft:
					scrollData = GetContentListData(gender, type, 1002006);
					break;
				case Type.AccessoryEarRight:
					scrollData = GetContentListData(gender, type, 1002006);
					break;
				case Type.AccessoryArmLeft:
					scrollData = GetContentListData(gender, type, 1002005);
					break;
				case Type.AccessoryArmRight:
					scrollData = GetContentListData(gender, type, 1002005);
					break;
			}

			// The start index stays 0 when no entry matches the saved id; if several entries
			// match, the last one wins. Index is the record's position in the source array, not
			// its position in scrollData. For example, if matching part records sit at positions 3
			// and 7, the entries carry indexes 3 and 7 but are list items 0 and 1.
			int scrollSelectIdx = 0;
			foreach (var scroll in scrollData)
			{
				if (scroll.mstDataId == saveData_wearId)
				{
					scrollSelectIdx = scroll.index;
				}

				// Names come from the records as master-text keys and are replaced here with the
				// localized text.
				scroll.name = Singleton<ApplicationLanguage>.Instance.Localiz.GetMasterText(scroll.name);
				// Clearing first and then adding the highlight before onSelectFunc means the view
				// marks the selection before the caller's callback runs.
				scroll.onSelect = null;
				scroll.onSelect += (DefaultAvatarScrollData selectData) => { scrollview.ApplaySelectByMasterDataId(selectData.mstDataId); };
				scroll.onSelect += onSelectFunc;

				scroll.removeSelectStyle = null;
				// The foreach variable is fresh for each iteration, so each closure removes the
				// style of its own entry's id.
				scroll.removeSelectStyle = () =>
				{
					scrollview.RemoveSelectByMasterDataId(scroll.mstDataId);
				};
			}

			// The selection applied from the locally saved id and the attached mark from the
			// server-saved id are set separately, so the two can point at different entries.
			scrollview?.Initialize(scrollData, scrollSelectIdx);
			scrollview?.ApplaySelectByMasterDataId(saveData_wearId);
			scrollview?.SetAttacheStateByMasterDataId(serverSaveData_wearId);

			initSelectMstId = saveData_wearId;
		}

		public override void Release()
		{
			base.Release();
			// Runs the base release first, then empties the scroll view's list.
			scrollview?.ClearListView();
		}

		/// <summary>
		/// Scans every part record of the gender and keeps the ones whose category matches. Index
		/// is set to the record's position in the full array, so it can have gaps.
		/// </summary>
		private List<DefaultAvatarScrollData> GetContentListData(DefaultAvatar.Gender gender, Type type, int mstcategoryid)
		{
			var scrollData = new List<DefaultAvatarScrollData>();

			var partsRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecords(gender);
			for (int count = 0; count < partsRecord.Length; ++count)
			{
				if (partsRecord[count].mst_category_id == mstcategoryid)
				{
					var data = partsRecord[count];
					var scroll = new DefaultAvatarScrollData();
					scroll.thumbnailName = data.thumbnail_name;
					scroll.index = count;
					scroll.mstDataId = data.id;
					// The side flags are set only for ear and arm types; every other type leaves
					// both unset.
					if (type == Type.AccessoryEarLeft || type == Type.AccessoryArmLeft)
					{
						scroll.isLeftEquipment = true;
					}
					if (type == Type.AccessoryEarRight || type == Type.AccessoryArmRight)
					{
						scroll.isRightEquipment = true;
					}
					scroll.color = new Color(255, 255, 255, 1f);
					scroll.name = data.name;
					scrollData.Add(scroll);
				}
			}
			return scrollData;
		}

		/// <summary>
		/// Walks the given parts list and pairs each item with the part record of the same id.
		/// Items with no matching record are dropped, and index is the position in partsList, so
		/// indexes can skip.
		/// </summary>
		private List<DefaultAvatarScrollData> GetContentListDataFromPartsList(PartsData[] partsList, DefaultAvatar.Gender gender, Type type)
		{
			List<DefaultAvatarScrollData> scrollData = new List<DefaultAvatarScrollData>();

			var partsRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecords(gender);
			for (int count = 0; count < partsList.Length; ++count)
			{
				var data = Array.Find(partsRecord, r => r.id == partsList[count].mstAvatarPartsId);
				if (data != null)
				{
					var scroll = new DefaultAvatarScrollData();
					scroll.thumbnailName = data.thumbnail_name;
					scroll.index = count;
					scroll.mstDataId = data.id;
					if (type == Type.AccessoryEarLeft || type == Type.AccessoryArmLeft)
					{
						scroll.isLeftEquipment = true;
					}
					if (type == Type.AccessoryEarRight || type == Type.AccessoryArmRight)
					{
						scroll.isRightEquipment = true;
					}
					scroll.color = new Color(255, 255, 255, 1f);
					scroll.name = data.name;
					scrollData.Add(scroll);
				}
			}

			return scrollData;
		}
	}
}
