/*
 * Tracks each cast character, keyed by character UUID, with a running tip point total and a level,
 * and attaches a level-specific effect prefab under that character's avatar. Initialize rebuilds
 * three tables from the room-entry response: casts, the equipment master by id and the level
 * master list. Point updates then flow AddCastPoint → UpdateCast(uuid, total) → CalcLevel →
 * UpdateCast(uuid, total, level). Only a level change reaches ActiveCast, which replaces the
 * effect object. Every public entry point ignores a null or unlisted UUID, so only characters
 * given to Initialize are ever tracked.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Network.RealTime;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// キャスト(投げ銭を受け取る人)ごとの累計ポイントとレベルを持ち、
    /// レベルに応じた装飾エフェクトをそのアバターに付ける。
    /// 一覧とマスターはルーム入室許可の応答で受け取る
    /// </summary>
    public class CastManager : SingletonMonoBehaviour<CastManager>
    {
        /// <summary>
        /// 装飾エフェクトのプレハブの場所
        /// </summary>
        private const string EFFECT_PREFAB_PATH = "Prefab/Effect/Cast/";

        /// <summary>
        /// Mutable per-cast state. effect is the spawned decoration instance this manager owns, or
        /// null when none is attached.
        /// </summary>
        private class Cast
        {
            public int mstTipEquipmentId;
            public int totalPoint;
            public int level;
            public GameObject effect;
        }

        /// <summary>
        /// Keyed by character UUID. If the room list repeats a UUID, the last entry wins.
        /// </summary>
        private readonly Dictionary<string, Cast> casts_ = new Dictionary<string, Cast>();

        /// <summary>
        /// Equipment master keyed by id; only GetCastStyleName reads it.
        /// </summary>
        private readonly Dictionary<int, MstTipEquipment> equipments_ = new Dictionary<int, MstTipEquipment>();

        /// <summary>
        /// Level thresholds for all equipment types together. Each record is matched by both
        /// equipment id and level.
        /// </summary>
        private readonly List<MstTipEquipmentLevel> levels_ = new List<MstTipEquipmentLevel>();

        /// <summary>
        /// ルーム入室時: キャストの一覧と装飾のマスターを入れ直す
        /// </summary>
        public void Initialize(TipEquipment[] tipEquipmentList, MstTipEquipment[] mstTipEquipmentList, MstTipEquipmentLevel[] mstTipEquipmentLevelList)
        {
            // Effects are destroyed before the table is cleared; otherwise they would stay on
            // avatars with no reference left to remove them.
            foreach (var cast in casts_.Values)
            {
                if (cast.effect != null)
                {
                    Destroy(cast.effect);
                }
            }
            casts_.Clear();
            equipments_.Clear();
            levels_.Clear();

            // Any of the three arrays may be null, and its table is then left empty.
            if (mstTipEquipmentList != null)
            {
                foreach (var mst in mstTipEquipmentList)
                {
                    equipments_[mst.id] = mst;
                }
            }
            if (mstTipEquipmentLevelList != null)
            {
                levels_.AddRange(mstTipEquipmentLevelList);
                // 必要ポイントの低い順にしておく
                levels_.Sort((a, b) => a.point.CompareTo(b.point));
            }
            if (tipEquipmentList != null)
            {
                foreach (var equipment in tipEquipmentList)
                {
                    // No effect is created here; ActiveCast has to be called for it to appear.
                    casts_[equipment.characterUuid] = new Cast
                    {
                        mstTipEquipmentId = equipment.mstTipEquipmentId,
                        totalPoint = equipment.totalPoint,
                        level = equipment.level,
                    };
                }
            }
        }

        /// <summary>
        /// 他の人からの投げ銭: アイテムの効果値をポイントに足す
        /// </summary>
        public void AddCastPoint(string characterUuid, int itemId)
        {
            Cast cast;
            if (characterUuid == null || !casts_.TryGetValue(characterUuid, out cast))
            {
                return;
            }
            var item = Singleton<InventoryMasterManager>.Instance.GetItemMaster(itemId);
            if (item == null)
            {
                return;
            }
            // The item's value is added to the current total, e.g. total 120 plus an item of value
            // 30 gives 150, which then goes through the level recalculation.
            UpdateCast(characterUuid, cast.totalPoint + item.value);
        }

        /// <summary>
        /// 累計ポイントを置き換え、レベルをポイントから求め直す。レベルが変わったら true
        /// </summary>
        public bool UpdateCast(string characterUuid, int totalPoint)
        {
            Cast cast;
            if (characterUuid == null || !casts_.TryGetValue(characterUuid, out cast))
            {
                return false;
            }
            // Example: with level records for this equipment at points 0, 100 and 500 for levels
            // 1, 2 and 3, a total of 150 gives level 2.
            return UpdateCast(characterUuid, totalPoint, CalcLevel(cast.mstTipEquipmentId, totalPoint));
        }

        /// <summary>
        /// 累計ポイントとレベルを置き換える。レベルが変わったら装飾を付け直して true
        /// </summary>
        public bool UpdateCast(string characterUuid, int totalPoint, int level)
        {
            Cast cast;
            if (characterUuid == null || !casts_.TryGetValue(characterUuid, out cast))
            {
                return false;
            }
            // The new total is stored even when the level is unchanged, so a false return still
            // keeps the points.
            cast.totalPoint = totalPoint;
            if (cast.level == level)
            {
                return false;
            }
            cast.level = level;
            // The effect depends only on the level, so it is rebuilt only when the level changes.
            ActiveCast(characterUuid);
            return true;
        }

        /// <summary>
        /// キャストの装飾の名前(キャストでなければ空文字)
        /// </summary>
        public string GetCastStyleName(string characterUuid)
        {
            Cast cast;
            MstTipEquipment mst;
            if (characterUuid == null || !casts_.TryGetValue(characterUuid, out cast)
                || !equipments_.TryGetValue(cast.mstTipEquipmentId, out mst))
            {
                // A character that is not a cast, or whose equipment id has no master, gets an
                // empty string; a null styleName also gives "".
                return "";
            }
            return mst.styleName ?? "";
        }

        /// <summary>
        /// キャストのアバターに今のレベルの装飾を付ける(アバターを読み込み直したときも呼ぶ)
        /// </summary>
        public void ActiveCast(string characterUuid)
        {
            Cast cast;
            if (characterUuid == null || !casts_.TryGetValue(characterUuid, out cast))
            {
                return;
            }
            // The old effect is removed first, so a call that then finds no level record or effect
            // name, such as level 0, leaves the avatar bare.
            if (cast.effect != null)
            {
                Destroy(cast.effect);
                cast.effect = null;
            }

            var levelRecord = levels_.Find(l => l.mstTipEquipmentId == cast.mstTipEquipmentId && l.level == cast.level);
            if (levelRecord == null || string.IsNullOrEmpty(levelRecord.effectName))
            {
                return;
            }
            GameObject avatar = null;
            // Scans every MunObjSync in the scene for this character id. If none is found, or the
            // prefab fails to load, the method returns without an effect, and a later call is
            // needed once the avatar exists.
            foreach (var sync in FindObjectsOfType<MunObjSync>())
            {
                if (sync.CharacterID == characterUuid)
                {
                    avatar = sync.avatarObj;
                    break;
                }
            }
            // The resource path is the effect folder constant followed by the record's effectName.
            var prefab = Resources.Load<GameObject>(EFFECT_PREFAB_PATH + levelRecord.effectName);
            if (avatar == null || prefab == null)
            {
                return;
            }
            // Parenting to the avatar makes the effect follow it and be destroyed along with it.
            cast.effect = Instantiate(prefab, avatar.transform);
        }

        /// <summary>
        /// ポイントで届いている一番高いレベル(どれにも届かなければ0)
        /// </summary>
        private int CalcLevel(int mstTipEquipmentId, int totalPoint)
        {
            int level = 0;
            // Keeps the highest level among matching records whose point is at or below the total,
            // so the result does not depend on the sort order. A record exactly at the total
            // counts as reached.
            foreach (var record in levels_)
            {
                if (record.mstTipEquipmentId == mstTipEquipmentId && record.point <= totalPoint && record.level > level)
                {
                    level = record.level;
                }
            }
            return level;
        }
    }
}
