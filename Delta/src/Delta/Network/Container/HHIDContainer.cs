/*
 * Holds the request builders and the error logging for the HHID login flow. An init call to
 * /hhid/init/login or /hhid/init/edit sends the device password and location. Its reply,
 * HHIDInitResponse, carries a state, a hash and a URL. The /hhid/login request then sends the
 * device credentials again along with a state and a hash. ErrorHandling only writes to the Unity
 * error log and takes no recovery action.
 */
using UnityEngine;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Core.Language;

namespace Delta.Network.Container {
	public class HHIDContainer {

		/// <summary>
		/// Known codes are logged with the number and a short Japanese description. Any other code
		/// is logged with the number alone.
		/// </summary>
		public static void ErrorHandling(int errCode, ErrorContainer container)
		{
			switch(errCode)
			{
				case -12003: Debug.LogError(String.Format("HHIDContainer.ErrorHandling - error code : {0} 無効な端末", errCode)); break;
				case -13000: Debug.LogError(String.Format("HHIDContainer.ErrorHandling - error code : {0} DBの書き込みに失敗", errCode)); break;
				case -12002: Debug.LogError(String.Format("HHIDContainer.ErrorHandling - error code : {0} 有効なアクセス情報が見つかりません", errCode)); break;
				case -11001: Debug.LogError(String.Format("HHIDContainer.ErrorHandling - error code : {0} メンテナンス中です", errCode)); break;
				case -15011: Debug.LogError(String.Format("HHIDContainer.ErrorHandling - error code : {0} ログインパラメータエラー", errCode)); break;
				case -30000: Debug.LogError(String.Format("HHIDContainer.ErrorHandling - error code : {0} キャラクターが存在しない", errCode)); break;
				case -32003: Debug.LogError(String.Format("HHIDContainer.ErrorHandling - error code : {0} リンク先の資格情報が存在しません", errCode)); break;
				default: Debug.LogError("HHIDContainer.ErrorHandling - error code : " + errCode); break;
			}
			return; 
		}

		#region /hhid/init
		/// <summary>
		/// Both init endpoints use the same request data from GetHHIDInitRequestData and the same
		/// response type; only the path differs.
		/// </summary>
		public const string URLHHIDInitLogin = "/hhid/init/login";
		public const string URLHHIDInitEdit = "/hhid/init/edit";
		
		public static HHIDInitResponse GetHHIDInitResponse(string json)
		{
			return JsonUtility.FromJson<HHIDInitResponse>(json);
		}

		public static BaseRequestData GetHHIDInitRequestData(string devicePassword, string deviceLocation)
		{
			var data = new BaseRequestData();
			data.AddField("device_password", devicePassword);
			data.AddField("device_location", deviceLocation);

			return data;
		}
		#endregion /hhid/init

		#region /hhid/login
		public const string URLHHIDLogin = "/hhid/login";
		
		public static BaseRequestData GetHHIDLoginRequestData(string devicePassword, string deviceLocation, string state, string hash)
		{
			var data = new BaseRequestData();
			data.AddField("device_password", devicePassword);
			data.AddField("device_location", deviceLocation);
			data.AddField("state", state);
			data.AddField("hash", hash);

			return data;
		}
		#endregion //hhid/login
	}
}
