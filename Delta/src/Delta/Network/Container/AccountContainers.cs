/*
 * Request and response types for the account endpoints. The containers with GetRequestData each
 * build a BaseRequestData form whose field names match the endpoint's parameters. The GetResponse
 * methods turn the JSON body into a BaseResponse subclass whose __dat holds that endpoint's
 * payload. The link and link-retry containers share AccountValidateResponse, whose data is only
 * the confirmation page URL. Nothing here sends a request or checks __bas.result; callers do that
 * with the objects returned.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 端末アカウントの作成(account/create)
	/// </summary>
	public class CreateAccountContainer
	{
		public static BaseRequestData GetRequestData(int device_platform, string device_password, string device_location)
		{
			var data = new BaseRequestData();
			// AddField's int overload writes the platform number as text in the form.
			data.AddField("device_platform", device_platform);
			data.AddField("device_password", device_password);
			data.AddField("device_location", device_location);
			return data;
		}
	}

	/// <summary>
	/// アカウントの削除(account/delete)。レスポンスをそのまま持つ
	/// </summary>
	[Serializable]
	public class DeleteAccountContainer : BaseResponse
	{
		public DeleteAccountData __dat;

		/// <summary>
		/// JsonUtility fills DeleteAccountContainer directly, so __bas, __err and __dat are all
		/// read from the one body.
		/// </summary>
		public static DeleteAccountContainer GetResponse(string json)
		{
			return JsonUtility.FromJson<DeleteAccountContainer>(json);
		}
	}

	[Serializable]
	public class DeleteAccountData
	{
		public string result;	//!< "OK" で削除した
	}

	/// <summary>
	/// メール連携の状態(account/mail_link_check)
	/// </summary>
	public class AccountMailLinkCheckContainer
	{
		public static AccountMailLinkCheckResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AccountMailLinkCheckResponse>(json);
		}

		public static BaseRequestData GetRequestData()
		{
			// The mail link check adds no fields of its own, so the form is empty.
			return new BaseRequestData();
		}
	}

	[Serializable]
	public class AccountMailLinkCheckResponse : BaseResponse
	{
		public AccountMailLinkCheckData __dat;
	}

	[Serializable]
	public class AccountMailLinkCheckData
	{
		public string mail;			//!< 連携したメールアドレス
		public int mailStatus;		//!< 認証の状態(0 未連携、1 認証待ち、2 認証済み)
	}

	/// <summary>
	/// メールアドレスとの連携(確認メールを送る)
	/// </summary>
	public class AccountLinkContainer
	{
		public static AccountValidateResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AccountValidateResponse>(json);
		}
	}

	/// <summary>
	/// メールアドレスとの連携のやり直し(確認メールを送り直す)
	/// </summary>
	public class AccounCreatetLinkRetryContainer
	{
		/// <summary>
		/// Parses the same response type as AccountLinkContainer, so both calls yield a validateUrl
		/// in __dat.
		/// </summary>
		public static AccountValidateResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AccountValidateResponse>(json);
		}
	}

	[Serializable]
	public class AccountValidateResponse : BaseResponse
	{
		public AccountValidateData __dat;
	}

	[Serializable]
	public class AccountValidateData
	{
		public string validateUrl;	//!< 確認ページのURL
	}

	/// <summary>
	/// ビジネス情報つきのアカウント作成(account/create_melsarix)
	/// </summary>
	public class AccountCreateMelsaRixContainer
	{
		public static BaseRequestData GetRequestData(string device_password, string device_id, string mail_address, string password, string full_name, string life_office, string life_department, string life_position)
		{
			// Eight text fields, each named after its parameter, go into one form.
			var data = new BaseRequestData();
			data.AddField("device_password", device_password);
			data.AddField("device_id", device_id);
			data.AddField("mail_address", mail_address);
			data.AddField("password", password);
			data.AddField("full_name", full_name);
			data.AddField("life_office", life_office);
			data.AddField("life_department", life_department);
			data.AddField("life_position", life_position);
			return data;
		}
	}
}
