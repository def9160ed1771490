/*
 * Serializable record pairing an execution result string with a server timestamp; nothing here
 * builds or parses it.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	[Serializable]
	public class GimmickContentSharePdfStopData 
	{
		public string result; //実行結果
		public long serverTime; // サーバー時刻
		
	}
}
