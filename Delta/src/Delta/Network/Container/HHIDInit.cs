/*
 * Serializable shape of the HHID init reply: __dat holds the state, hash and URL strings sent back
 * by the server.
 */
using UnityEngine;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	[Serializable]
	public class HHIDInitResponse : BaseResponse 
	{
		public HHIDInitData __dat;
	}

	[Serializable]
	public class HHIDInitData
	{
		public string state;
		public string hash;
		public string url;
	}
}
