/*
 * Exposes the Text used for an unread-log message, and its Start and Update do nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	public class UnreadLog : MonoBehaviour
	{
		#region 公開フィールド
		[SerializeField] public Text message;
		#endregion

		#region メソッド
		private void Start()
		{}

		private void Update()
		{}
		#endregion
	}
}
