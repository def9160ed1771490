/*
 * Shows a tip item's effect between two characters. When the tip-effect option is on, the item's
 * effectName picks a prefab under Prefab/Effect/Tip/. The prefab is spawned at the receiver's
 * position, turned toward the giver, and removed after effectLifeTime seconds.
 */
using Delta.Core.Utility;
using Delta.Network.Master;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 投げ銭(チップ)の演出を出す。演出はアイテムマスターのエフェクト名のプレハブを、
    /// 受け取る人の位置に送る人の方を向けて置く
    /// </summary>
    public class TipEffectManager : SingletonMonoBehaviour<TipEffectManager>
    {
        /// <summary>
        /// 演出の種類(アイテムのカテゴリー)
        /// </summary>
        public enum TipEffectType
        {
            None = 0,
        }

        /// <summary>
        /// 演出のプレハブの場所
        /// </summary>
        private const string EFFECT_PREFAB_PATH = "Prefab/Effect/Tip/";

        /// <summary>
        /// 演出を消すまでの秒数
        /// </summary>
        [SerializeField] private float effectLifeTime = 5.0f;

        /// <summary>
        /// 演出を出す。オプションで演出を切っているときは出さない
        /// </summary>
        public void CreateTipEffect(int itemId, string useCharacterUuid, string targetCharacterUuid, Vector3 usePosition, Vector3 targetPosition)
        {
            if (!AppConfig.Instance.tipEffect)
            {
                return;
            }

            var item = Singleton<InventoryMasterManager>.Instance.GetItemMaster(itemId);
            // Unknown ids and items without an effect name show nothing and log nothing. Only a
            // missing prefab logs a warning.
            if (item == null || string.IsNullOrEmpty(item.effectName))
            {
                return;
            }
            var prefab = Resources.Load<GameObject>(EFFECT_PREFAB_PATH + item.effectName);
            if (prefab == null)
            {
                Debug.LogWarning("[TipEffectManager] effect not found: " + item.effectName);
                return;
            }

            Vector3 direction = usePosition - targetPosition;
            // Flattening Y keeps the effect upright. A giver at (0,0,5) and a receiver at (0,2,0)
            // give direction (0,0,5), so the effect faces +Z. When X and Z are the same, the
            // vector is zero and the identity rotation is used instead of LookRotation.
            direction.y = 0f;
            Quaternion rotation = direction.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(direction) : Quaternion.identity;
            var effect = Instantiate(prefab, targetPosition, rotation, transform);
            effect.name = "TipEffect_" + itemId + "_" + targetCharacterUuid;
            Destroy(effect, effectLifeTime);
        }
    }
}
