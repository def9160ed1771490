using UnityEngine;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// The realtime (public) chat log: its rows are UiRTLogNode children of this object.
	/// </summary>
	public class UiRTLog : MonoBehaviour
	{
		/// <summary>
		/// ログメニューを生成. Null when the prefab is missing.
		/// </summary>
		public static GameObject CreateUILogMenu(Vector3 position)
		{
			var prefab = Resources.Load(UIPrefabPath.LogMenu) as GameObject;
			if (prefab == null)
			{
				return null;
			}
			return Instantiate(prefab, position, Quaternion.identity);
		}

		/// <summary>
		/// メッセージの行を削除
		/// </summary>
		public void DeleteSlotNode(string msg_uuid)
		{
			foreach (var node in GetComponentsInChildren<UiRTLogNode>(true))
			{
				if (node.GetLogNodeData().msg_uuid == msg_uuid)
				{
					Destroy(node.gameObject);
				}
			}
		}
	}
}
