/*
 * Assets created from the Create menu hold one InventoryListResponse, which starts as an empty
 * object and is serialized with the asset.
 */
using static Delta.Network.Container.InventoryContainer;
using UnityEngine;

namespace Delta.Network.Inventory
{
    /// <summary>
    /// ScriptableObjectに保存
    /// </summary>
    [CreateAssetMenu(fileName = "InventoryData", menuName = "ScriptableObject/InventoryData", order = 0)]
    public class InventoryScriptableCode : ScriptableObject
    {
        public InventoryListResponse response = new InventoryListResponse();
    }
}
