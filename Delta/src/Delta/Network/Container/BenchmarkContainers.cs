/*
 * Form builders and parsers for the two benchmark endpoints: one stores a test result given as
 * JSON text, the other sends an inquiry together with a reply address.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 通信テストの結果の保存(/benchmark/send/result)
	/// </summary>
	public class BenchmarkSendResultContainer
	{
		/// <summary>
		/// Adds nothing to BaseResponse, so only __bas and __err are read from the answer.
		/// </summary>
		[Serializable]
		public class Response : BaseResponse
		{
		}

		public static Response GetResponse(string json)
		{
			return JsonUtility.FromJson<Response>(json);
		}

		/// <param name="result">結果のJSON</param>
		public static BaseRequestData GetRequestData(string result)
		{
			var data = new BaseRequestData();
			data.AddField("result", result);
			return data;
		}
	}

	/// <summary>
	/// 通信テストの問い合わせ(/benchmark/send/inquiry)
	/// </summary>
	public class BenchmarkSendInquiryContainer
	{
		/// <summary>
		/// The inquiry has no response type of its own and is parsed straight into BaseResponse.
		/// </summary>
		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}

		/// <param name="mail_address">返信先</param>
		/// <param name="text">問い合わせ内容(JSON)</param>
		public static BaseRequestData GetRequestData(string mail_address, string text)
		{
			var data = new BaseRequestData();
			data.AddField("mail_address", mail_address);
			data.AddField("text", text);
			return data;
		}
	}
}
