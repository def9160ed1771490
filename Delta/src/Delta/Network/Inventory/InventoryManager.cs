/*
 * Holds an in-memory inventory cache that maps each master ID (mstId) to the cached item objects,
 * and answers lookups against it. A coroutine requests the full list from the server and waits one
 * frame at a time until the response callback has rebuilt the cache. Afterwards, add, remove and
 * update diffs patch the cache in place. Ordinary items, avatar parts and housing items share one
 * cache, because each is stored as ItemBase. Category queries ask the inventory master singleton
 * which mstIds belong to a category and then gather the matching cached items. The manager is a
 * singleton created by Initialize, so Instance is null until Initialize has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Master;
using static Delta.Network.Container.InventoryContainer;

namespace Delta.Network.Inventory
{
    /// <summary>インベントリーの表示用データ </summary>
    public class InventoryDetailData
    {
        /// <summary>インベントリーのカテゴリID </summary>
        public int categoryId = 0;
        /// <summary>インベントリーの表示名 </summary>
        public string name = "";
        /// <summary>インベントリーの説明文 </summary>
        public string profile = "";
        /// <summary>インベントリーの表示用アイコンパス </summary>
        public string thumbnailPath = "";
        /// <summary>インベントリーのソート番号 </summary>
        public int sortNo = 0;
        /// <summary>インベントリーの公開基準 </summary>
        public int publicGrade = 0;
        /// <summary>インベントリーのレアリティ </summary>
        public int rarity = 0;
        /// <summary>インベントリーのプレゼント可否 </summary>
        public bool isPresent = false;
        /// <summary>インベントリーの取引可否 </summary>
        public bool isTrade = false;
        /// <summary>インベントリーの露店可否 </summary>
        public bool isStall = false;
        /// <summary>インベントリーの売却額 </summary>
        public int price = 0;

        /// <summary>
        /// Leaves every field at its declared default: zeros, empty strings and false flags.
        /// </summary>
        public InventoryDetailData()
        {
        }

        /// <summary>
        /// インベントリー詳細表示用のデータを生成
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="name"></param>
        /// <param name="profile"></param>
        /// <param name="thumbnailPath"></param>
        /// <param name="sortNo"></param>
        /// <param name="publicGrade"></param>
        /// <param name="rarity"></param>
        /// <param name="isPresent"></param>
        /// <param name="isTrade"></param>
        /// <param name="isStall"></param>
        /// <param name="price"></param>
        public InventoryDetailData(int categoryId, string name, string profile, string thumbnailPath, int sortNo, int publicGrade, int rarity, bool isPresent, bool isTrade, bool isStall, int price)
        {
            this.categoryId = categoryId;
            this.name = name;
            this.profile = profile;
            this.thumbnailPath = thumbnailPath;
            this.sortNo = sortNo;
            this.publicGrade = publicGrade;
            this.rarity = rarity;
            this.isPresent = isPresent;
            this.isTrade = isTrade;
            this.isStall = isStall;
            this.price = price;
        }
    }
    /// <summary>
    /// Unlike InventoryDetailData, name and thumbnailName start as null rather than empty strings.
    /// </summary>
    public class InventoryCommonData
    {
        public int categoryId = 0;
        public string name;
        public string thumbnailName;
    }

    public class InventoryManager
    {
        /// <summary>通信完了確認 通信完了後にtrueになる</summary>
        private bool isApiWait = false;
        /// <summary>
        /// Stays null until Initialize runs, and Instance returns it as it is, so callers that
        /// reach Instance before Initialize get null.
        /// </summary>
        private static InventoryManager instance;
        /// <summary>
        /// インベントリーマネージャーの管理型を取得する
        /// </summary>
        public static InventoryManager Instance
        {
            get { return instance; }
        }

        /// <summary>インベントリー情報のキャッシュデータ</summary>
        private Dictionary<int, List<ItemBase>> mDicDataList = new Dictionary<int, List<ItemBase>>();

        /// <summary>
        /// インベントリーマネージャーの初期化
        /// </summary>
        public static void Initialize()
        {
            // Repeated calls keep the first instance and its cache.
            if (null != instance)
            {
                return;
            }
            instance = new InventoryManager();
        }
        /// <summary>
        /// インベントリーの取得
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetInventoryData()
        {
            // Reset before the request so that the loop below waits for this request's callback
            // and not an earlier one.
            isApiWait = false;
            // SetResponseData is the completion callback, and it sets isApiWait only after a
            // non-null response has been merged into the cache.
            Delta.Network.Container.InventoryContainer.ListAll.Request(SetResponseData, null);
            // Because the check comes after the yield, the coroutine always waits at least one
            // frame, even if the callback runs at once, and then polls once per frame.
            do
            {
                yield return null;
            } while (!isApiWait);
        }
        /// <summary>
        /// インベントリーのキャッシュクリア
        /// </summary>
        public void Clear()
        {
            mDicDataList.Clear();
        }
        /// <summary>
        /// インベントリ情報のキャッシュデータを取得
        /// </summary>
        public Dictionary<int, List<ItemBase>> InventoryDicData
        {
            get { return mDicDataList; }
        }

        /// <summary>
        /// 引数のインベントリーデータをキャッシュから削除する関数
        /// </summary>
        /// <param name="removeData"></param>
        private void RemoveData(ItemBase removeData)
        {
            // The key check matters because GetItemData goes through GetDataList, which would
            // otherwise add an empty list for an unknown mstId.
            if (mDicDataList.ContainsKey(removeData.mstId))
            {
                // The cached object is found by instanceId, not by the identity of the incoming
                // object. If nothing matches, itemData is null and no cached item is removed.
                ItemBase itemData = GetItemData<ItemBase>(removeData.mstId, removeData.instanceId);
                mDicDataList[removeData.mstId].Remove(itemData);
            }
        }

        /// <summary>
        /// 引数のインベントリーデータの内容をキャッシュのデータに上書きする処理
        /// </summary>
        /// <param name="updateData"></param>
        private void UpdateData(ItemBase updateData)
        {
            // An mstId that is not yet cached is ignored here, unlike AddDiff, which creates the
            // entry.
            if(mDicDataList.ContainsKey(updateData.mstId))
            {
                ItemBase itemData = GetItemData<ItemBase>(updateData.mstId, updateData.instanceId);
                // The old object is dropped and the new one appended, so an updated item moves to
                // the end of its list. If no cached item has that instanceId, the new data is
                // still added.
                mDicDataList[updateData.mstId].Remove(itemData);
                mDicDataList[updateData.mstId].Add(updateData);
            }
        }
        /// <summary>
        /// mstIdごとのアイテム取得
        /// </summary>
        /// <param name="mstId"></param>
        /// <returns></returns>
        private List<ItemBase> GetDataList(int mstId)
        {
            List<ItemBase> itemData = null;
            if (mDicDataList.TryGetValue(mstId, out itemData))
            {
                return itemData;
            }
            // GetDataList never returns null: a missing mstId gets a new empty list stored in the
            // cache, so even read-only lookups such as GetItemCount add entries.
            itemData = new List<ItemBase>();
            mDicDataList[mstId] = itemData;
            return itemData;
        }

        /// <summary>
        /// インベントリー詳細表示用のデータを生成する
        /// </summary>
        private InventoryDetailData SetItemData(int categoryId, string name, string profile, string thumbnailPath, int sortNo, int publicGrade, int rarity, bool isPresent, bool isTrade, bool isStall, int price)
        {
            return new InventoryDetailData(categoryId, name, profile, thumbnailPath, sortNo, publicGrade, rarity, isPresent, isTrade, isStall, price);
        }

        /// <summary>
        /// マスターデータのレコード一覧を取得する
        /// </summary>
        private List<U> GetMasterDataList<T, U>()where T : BaseMasterData, new() where U : IMasterDataRecord
        {
            T masterData = SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<T>();
            return GetMasterData<T, U>(masterData);
        }
        /// <summary>
        /// Copies the records into a new list, so adding to or removing from the result leaves the
        /// master data's own collection as it was.
        /// </summary>
        private List<U> GetMasterData<T, U>(T mst) where T : BaseMasterData, new() where U : IMasterDataRecord
        {
            return new List<U>(mst.GetRecordValues<U>());
        }
        /// <summary>
        /// 通信完了時に呼び出す処理
        /// </summary>
        /// <param name="inventoryDatas">通信結果</param>
        public void SetResponseData(InventoryListResponse inventoryDatas = null)
        {
            // When called with no argument or with null, both the cache and isApiWait are left as
            // they were, so GetInventoryData keeps waiting.
            if (inventoryDatas == null)
            {
                return;
            }
            // The response is the full list, so the cache is emptied before the three lists are
            // merged into it.
            mDicDataList.Clear();
            // Each of the three lists may be null and then adds nothing. Entries are appended
            // under their mstId in arrival order, with no duplicate check; when items, avatar
            // parts and housing items share an mstId, they come in that order.
            if (inventoryDatas.__dat.itemList != null)
            {
                foreach (ItemData data in inventoryDatas.__dat.itemList)
                {
                    List<ItemBase> itemData = GetDataList(data.mstId);
                    itemData?.Add(data);
                }
            }
            if (inventoryDatas.__dat.avatarPartsList != null)
            {
                foreach (AvatarPartsData data in inventoryDatas.__dat.avatarPartsList)
                {
                    List<ItemBase> itemData = GetDataList(data.mstId);
                    itemData?.Add(data);
                }
            }
            if (inventoryDatas.__dat.housingItemList != null)
            {
                foreach (HousingData data in inventoryDatas.__dat.housingItemList)
                {
                    List<ItemBase> itemData = GetDataList(data.mstId);
                    itemData?.Add(data);
                }
            }
            // Set last, so the waiting coroutine resumes only after all three lists are in the
            // cache.
            isApiWait = true;
        }

        /// <summary>
        /// 通信結果をキャッシュデータに上書きする
        /// </summary>
        /// <param name="inventoryDatas"></param>
        public void AddDiff(InventoryData inventoryDatas = null)
        {
            if (inventoryDatas == null)
            {
                return;
            }
            // Nothing is cleared first, and a new mstId gets a new list. Contains uses ItemBase's
            // Equals, so an object that is already present is not added a second time.
            if (inventoryDatas.itemList != null)
            {
                foreach (ItemData data in inventoryDatas.itemList)
                {
                    List<ItemBase> itemData = GetDataList(data.mstId);
                    if (!itemData.Contains(data))
                    {
                        itemData.Add(data);
                    }
                }
            }
            if (inventoryDatas.avatarPartsList != null)
            {
                foreach (AvatarPartsData data in inventoryDatas.avatarPartsList)
                {
                    List<ItemBase> itemData = GetDataList(data.mstId);
                    if (!itemData.Contains(data))
                    {
                        itemData.Add(data);
                    }
                }
            }
            if (inventoryDatas.housingItemList != null)
            {
                foreach (HousingData data in inventoryDatas.housingItemList)
                {
                    List<ItemBase> itemData = GetDataList(data.mstId);
                    if (!itemData.Contains(data))
                    {
                        itemData.Add(data);
                    }
                }
            }

        }

        /// <summary>
        /// 引数のインベントリーデータをキャッシュから削除する処理
        /// </summary>
        /// <param name="inventoryDatas"></param>
        public void RemoveDiff(InventoryData inventoryDatas = null)
        {
            if (inventoryDatas == null)
            {
                return;
            }
            // Each entry is removed by mstId and instanceId through RemoveData, and entries that
            // are not cached are skipped. A list emptied this way stays in the dictionary with no
            // items.
            if (inventoryDatas.itemList != null)
            {
                foreach (ItemData data in inventoryDatas.itemList)
                {
                    RemoveData(data);
                }
            }
            if (inventoryDatas.avatarPartsList != null)
            {
                foreach (AvatarPartsData data in inventoryDatas.avatarPartsList)
                {
                    RemoveData(data);
                }
            }
            if (inventoryDatas.housingItemList != null)
            {
                foreach (HousingData data in inventoryDatas.housingItemList)
                {
                    RemoveData(data);
                }
            }
        }
        /// <summary>
        /// 引数のインベントリーデータの内容をキャッシュのデータに上書きする処理
        /// </summary>
        /// <param name="inventoryDatas"></param>
        public void UpdateDiff(InventoryData inventoryDatas = null)
        {
            if (inventoryDatas == null)
            {
                return;
            }
            // Each entry replaces the cached object that has the same instanceId; under an unknown
            // mstId nothing changes.
            if (inventoryDatas.itemList != null)
            {
                foreach (ItemData data in inventoryDatas.itemList)
                {
                    UpdateData(data);
                }
            }
            if (inventoryDatas.avatarPartsList != null)
            {
                foreach (AvatarPartsData data in inventoryDatas.avatarPartsList)
                {
                    UpdateData(data);
                }
            }
            if (inventoryDatas.housingItemList != null)
            {
                foreach (HousingData data in inventoryDatas.housingItemList)
                {
                    UpdateData(data);
                }
            }
        }
        /// <summary>
        /// 引数のmstIDに一致するキャッシュデータの数を返す
        /// </summary>
        /// <param name="mstId"></param>
        /// <returns></returns>
        public int GetItemCount(int mstId)
        {
            // Counts every cached entry under mstId, whatever its type. For an unknown mstId it
            // returns 0 and leaves an empty list in the cache.
            return GetDataList(mstId).Count();
        }
        /// <summary>
        /// 引数のmstIDとインベントリーのデータを比較して同じものの数を返す
        /// </summary>
        /// <param name="mstId"></param>
        /// <param name="baseData"></param>
        /// <returns></returns>
        public int GetItemCount<T>(int mstId, T baseData) where T : ItemBase
        {
            // Counts only the entries for which == with baseData holds; without an == overload on
            // the types involved, this is reference identity.
            return GetDataList(mstId).Count(dat => dat == baseData);
        }
        /// <summary>
        /// 引数のmstIDとインスタンスIdと一致するデータを返す
        /// </summary>
        /// <param name="mstId"></param>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public T GetItemData<T>(int mstId, int instanceId) where T : ItemBase
        {
            // Returns the first entry whose instanceId matches. Because of the as cast, the result
            // is null when nothing matches or when that entry is not a T.
            return GetDataList(mstId)?.FirstOrDefault(dat => dat.instanceId == instanceId) as T;
        }
        /// <summary>
        /// 引数のmstIDのデータを指定した数まで返す
        /// </summary>
        /// <param name="mstId"></param>
        /// <param name="baseDat"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<T> GetItemDataList<T>(int mstId, ItemBase baseDat,int number = 1) where T : ItemBase
        {
            // Filters with == against baseDat and keeps at most number entries: 1 by default, and
            // 0 or less gives an empty list. Unlike GetItemData, Cast throws InvalidCastException
            // if a kept entry is not a T.
            return GetDataList(mstId)?.Where(dat => dat == baseDat).Take(number).Cast<T>().ToList();
        }

        public List<T> GetItemListToCategory<T>(int categoryId) where T : ItemBase
        {
            // Returns an empty list, never null, when the category or its mstId list is missing;
            // the CategoryRecord overload returns null in those cases.
            List<T> allItemList = new List<T>();
            //指定したIDのアイテム一覧を取得
            CategoryRecord category = Singleton<InventoryMasterManager>.Instance.GetCategoryMatchData(categoryId);
            if (category != null)
            {
                //そのカテゴリーに紐づくmstIDを取得
                List<int> idList = Singleton<InventoryMasterManager>.Instance.GetMstIdListFromCategory(category);
                if (idList != null)
                {
                    foreach (var id in idList)
                    {

                        List<ItemBase> itemList = null;
                        // TryGetValue is used instead of GetDataList, so uncached mstIds are
                        // skipped without adding empty entries. OfType silently drops entries that
                        // are not a T, and an mstId listed twice adds its items twice.
                        if (mDicDataList.TryGetValue(id, out itemList))
                            allItemList.AddRange(itemList.OfType<T>());
                    }
                }
            }
            
            return allItemList;
        }
        public List<T> GetItemListToCategory<T>(CategoryRecord category) where T: ItemBase
        {
            if (category == null)
            {
                return null;
            }
            //そのカテゴリーに紐づくmstIDを取得
            List<int> idList = Singleton<InventoryMasterManager>.Instance.GetMstIdListFromCategory(category);

            // A null mstId list gives null rather than an empty list; GetItemListToLargeCategory
            // checks for this.
            if (idList != null)
            {
                List<T> allItemList = new List<T>();
                foreach (var id in idList)
                {
                    List<ItemBase> itemList = null;
                    if (mDicDataList.TryGetValue(id, out itemList))
                    {
                        allItemList.AddRange(itemList.OfType<T>());
                    }   
                }
                return allItemList;
            }
            return null;
        }
        public List<T> GetItemListToLargeCategory<T>(int largeId) where T : ItemBase
        {
            //引数のIDに基づいた大項目に属するカテゴリーをリストで取得
           List< CategoryRecord> category = Singleton<InventoryMasterManager>.Instance.GetCategories(largeId);
            // A null category list gives null. Otherwise the result joins each category's items in
            // category order and skips categories whose lookup returned null, so items under an
            // mstId shared by two categories appear twice.
            if (category != null)
            {
                List<T> allItemList = new List<T>();
                foreach(var cat in category)
                {
                    List<T> list = GetItemListToCategory<T>(cat);
                    if (list != null)
                    {
                        allItemList.AddRange(list);
                    }
                }
                return allItemList;
            }
            return null;
        }
    }
}
