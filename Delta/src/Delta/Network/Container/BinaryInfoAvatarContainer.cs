/*
 * Asks binary/info/avatar for one avatar binary by its code and parses the JSON answer; the
 * binary's details sit two levels down, in __dat.binaryInfo.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// アバターのバイナリ情報(binary/info/avatar)
	/// </summary>
	public class BinaryInfoAvatarContainer
	{
		/// <summary>
		/// Endpoint path; GetRequestData only builds the form, so the code that sends it pairs the
		/// form with this constant.
		/// </summary>
		public const string URL = "binary/info/avatar";

		public static BinaryInfoAvatarResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BinaryInfoAvatarResponse>(json);
		}

		public static BaseRequestData GetRequestData(string binary_code)
		{
			var data = new BaseRequestData();
			data.AddField("binary_code", binary_code);
			return data;
		}
	}

	[Serializable]
	public class BinaryInfoAvatarResponse : BaseResponse
	{
		public BinaryInfoAvatarData __dat;
	}

	[Serializable]
	public class BinaryInfoAvatarData
	{
		/// <summary>
		/// A wrapper object, so the JSON nests the info one level inside __dat.
		/// </summary>
		public BinaryInfoAvatarInfo binaryInfo;
	}

	/// <summary>
	/// アバターのバイナリ1つ(AvatarInfo と同じ名前の項目)
	/// </summary>
	[Serializable]
	public class BinaryInfoAvatarInfo
	{
		public int binaryId;
		public string characterId;
		public string binaryCode;
		public int binaryVersion;
		public string binaryName;
		public string binaryProfile;
		public string binaryPath;
		public string publicStarted;
		public string publicEnded;
		public string created;
		public string modified;
	}
}
