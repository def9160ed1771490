/*
 * Pairs an empty request form with a GetResponse that returns the received byte array itself,
 * unparsed and uncopied.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;

namespace Delta.Network.Container
{
	public class MasterDataContainer : MonoBehaviour
	{
		public static byte[] GetResponse(byte[] data)
		{
			return data;
		}


		public static BaseRequestData GetRequestData()
		{
			var data = new BaseRequestData();

			return data;
		}
	}
}
