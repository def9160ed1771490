/*
 * Holds, as a serialized ScriptableObject, one asset bundle url string per ConnectURLtype value,
 * sized by that enum's member count.
 */
using System;
using UnityEngine;
using Delta.Network.WebRequest;
using Delta.Core.Utility;

namespace Delta.Core.Asset_Bundle
{
	public class AssetBundleURLByConnectURLType : ScriptableObject
	{
		public string[] AssetBundleURLList{ get { return assetBundleURLList; } }
        [SerializeField, EnumNamedArray(typeof(WebRequestManager.ConnectURLtype))] private string[] assetBundleURLList= new string[Enum.GetNames(typeof(WebRequestManager.ConnectURLtype)).Length];
	}
}
