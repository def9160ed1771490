/*
 * Extends WebViewPrefab so that each pointer press is first raycast from the device camera through
 * the mouse position. A hit on a UiColliderOtherPlayer collider disables clicking and scrolling,
 * and any other hit enables them.
 */
using UnityEngine;
using Vuplex.WebView;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.GameMenu;

namespace Delta.Webview
{
   /// <summary>
   /// XRモード用　上に書かれているスクリプトを上書きする用の新しいスクリプト
   /// ６DOFでwebview上の操作ができない問題解決。
   /// </summary>
   public class XR_WebViewPrefab : WebViewPrefab
	{


		protected override void InputDetector_PointerDown(object sender, PointerEventArgs eventArgs)
		{
			RaycastHit hit;
			// The ray's range is 30 units. When nothing is hit, the flags keep their previous
			// values before the base handler runs.
			if (Physics.Raycast(SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.ScreenPointToRay(Input.mousePosition), out hit, 30f))
			{
				if (hit.collider.gameObject.GetComponent<UiColliderOtherPlayer>() != null)
				{
					//もし他のプレイヤーがマウスが当たっている状態でクリックしたら、webview上では何もできないようにブロックをかける
					ClickingEnabled = false;
					ScrollingEnabled = false;

				}
				else            //他のプレイヤーじゃなかったら通常通りインプットをできるようにする
				{
					Debug.Log("Ray HIT");
					ClickingEnabled = true;
					ScrollingEnabled = true;
				}



			}
			base.InputDetector_PointerDown(sender, eventArgs);

		}


	}
}
