/*
 * Request and response types for the tip/inventory_all endpoint. The request form has no fields,
 * and the response holds only an __err block.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;

namespace Delta.Network.Container
{
	public class IncentoryTipAllContainer {

		public const string URL = "tip/inventory_all";

		/// <summary>
		/// Parses the shared WebRequestManager.Instance.JsonText, so call it only while the manager
		/// still holds this endpoint's reply.
		/// </summary>
		public static InventoryTipAllResponse GetResponse()
		{
			return JsonUtility.FromJson<InventoryTipAllResponse>(WebRequestManager.Instance.JsonText);
		}

		public static BaseRequestData GetRequestData()
		{
			var data = new BaseRequestData();

			return data;
		}
	}



	[Serializable]
	public class InventoryTipAllResponse
	{
		public ErrorContainer __err;
	}
}
