/*
 * Supplies the file name version.db and an empty request form; this class defines no URL and no
 * response parser.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;

namespace Delta.Network.Container {
	public class MasterVersionListContainer : MonoBehaviour
	{
		public const string DBFileName = "version.db";
		
		public static BaseRequestData GetRequestData()
		{
			var data = new BaseRequestData();
			
			return data;
		}

	}
}
