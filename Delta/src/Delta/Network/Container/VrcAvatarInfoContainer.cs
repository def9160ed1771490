/*
 * Reads and updates a VRC avatar record through three endpoints: one lookup for the current
 * character, one lookup by relation ID, and one update. Both lookups parse with GetResponse, which
 * builds a VrcAvatarInfo only when the reply's result is OK. They call the caller's action only in
 * that case and otherwise log an error. All three calls send request failures to ErrorHandling,
 * which only logs, so the caller's action is not invoked on error.
 */
using Delta.Vrc.VrcSdk;
using Delta.Network.WebRequest;
using UnityEngine.Events;

namespace Delta.Network.Container
{
	public class VrcAvatarInfoContainer
	{
		#region Private - Property
		private const string URLGetByCharacterID		= "vrc/get_by_character_id";
		private const string URLGetByRelationID			= "vrc/get_by_relation_id";
		private const string URLUpdate					= "vrc/update";

		#region URLGetByCharacterID
		#endregion URLGetByCharacterID

		#region URLGetByRelationID
		#endregion URLGetByRelationID

		#region URLUpdate
		#endregion URLUpdate

		#endregion Private - Property

		#region Private - Method
		/// <summary>
		/// Gives the two codes -34001 and -34000 named log messages, and logs any other code by
		/// number alone. The ErrorContainer argument is not read.
		/// </summary>
		private static void ErrorHandling(int errCode, ErrorContainer container)
		{
			switch (errCode)
			{
				case -34001:	UnityEngine.Debug.LogError("VrcAvatarInfoContainer.ErrorHandling - error code : " + errCode + " ERROR_VRC_AVATAR_DATA_UPDATE_FAILED");	break;
				case -34000:	UnityEngine.Debug.LogError("VrcAvatarInfoContainer.ErrorHandling - error code : " + errCode + " ERROR_VRC_AVATAR_DATA_NOT_FOUND");		break;

				default:		UnityEngine.Debug.LogError("VrcAvatarInfoContainer.ErrorHandling - error code : " + errCode);											break;
			}
		}

		#region URLGetByCharacterID
		#endregion URLGetByCharacterID

		#region URLGetByRelationID
		private static BaseRequestData GetByRelationIdRequestData(string relationId)
		{
			var requestData = new BaseRequestData();
			requestData.AddField("relation_id", relationId);
			return requestData;
		}

		/// <summary>
		/// Returns null whenever __bas.result is anything but OK, and both lookups treat that null
		/// as failure. On success only vrcId, relationId and fileName are filled in, and the other
		/// four constructor arguments are empty strings.
		/// </summary>
		private static VrcAvatarInfo GetResponse(string json)
		{
			var response = UnityEngine.JsonUtility.FromJson<VrcAvatarInfoResponse>(json);
			if (response.__bas.result != "OK")
			{
				return null;
			}

			UnityEngine.Debug.Log("VrcAvatarInfoContainer.Response - vrcId : " + response.__dat.vrcId + ", relationId : " + response.__dat.relationId + ", fileName : " + response.__dat.fileName + "\n");
			return new VrcAvatarInfo(response.__dat.vrcId, response.__dat.relationId, "", "", "", response.__dat.fileName, "");
		}
		#endregion URLGetByRelationID

		#region URLUpdate
		private static BaseRequestData GetUpdateRequestData(string vrcId, string relationId, string fileName)
		{
			var requestData = new BaseRequestData();
			requestData.AddField("vrc_id", vrcId);
			requestData.AddField("relation_id", relationId);
			requestData.AddField("file_name", fileName);
			return requestData;
		}
		#endregion URLUpdate
		#endregion Private - Method

		#region Public - Method
		#region URLGetByCharacterID
		/// <summary>
		/// No fields are sent, so no ID is passed from this side. action is invoked without a null
		/// check, so it must be non-null whenever an OK reply arrives.
		/// </summary>
		public static void GetVrcAvatarInfoByCharacterId(UnityAction<VrcAvatarInfo> action)
		{
			var requestData = new BaseRequestData();

			WebRequestManager.Instance.StartRequest(URLGetByCharacterID, WebRequestManager.ReceiveType.Json, requestData, () =>
			{
				var vrcAvatarInfo = GetResponse(WebRequestManager.Instance.JsonText);
				if (vrcAvatarInfo == null)
				{
					UnityEngine.Debug.LogError("VrcAvatarInfoContainer.GetVrcAvatarInfoByCharacterId vrcAvatarInfo = null.");
					return;
				}

				action.Invoke(vrcAvatarInfo);
			}, ErrorHandling);
		}
		#endregion URLGetByCharacterID

		#region URLGetByRelationID
		/// <summary>
		/// The relation ID is sent as relation_id. As in the character lookup, action is invoked
		/// without a null check after an OK reply.
		/// </summary>
		public static void GetVrcAvatarInfoByRelationId(string relationId, UnityAction<VrcAvatarInfo> action)
		{
			var requestData = GetByRelationIdRequestData(relationId);

			WebRequestManager.Instance.StartRequest(URLGetByRelationID, WebRequestManager.ReceiveType.Json, requestData, () =>
			{
				var vrcAvatarInfo = GetResponse(WebRequestManager.Instance.JsonText);
				if (vrcAvatarInfo == null)
				{
					UnityEngine.Debug.LogError("VrcAvatarInfoContainer.GetVrcAvatarInfoByRelationId vrcAvatarInfo = null.");
					return;
				}

				action.Invoke(vrcAvatarInfo);
			}, ErrorHandling);
		}
		#endregion URLGetByRelationID

		#region URLUpdate
		/// <summary>
		/// Sends only VrcId, RelationId and VrcFileName, so vrcAvatarInfo must be non-null. The
		/// optional action runs with no arguments on success, and the reply body is not parsed or
		/// checked for OK.
		/// </summary>
		public static void UpdateVrcAvatarInfo(VrcAvatarInfo vrcAvatarInfo, UnityAction action = null)
		{
			var requestData = GetUpdateRequestData(vrcAvatarInfo.VrcId, vrcAvatarInfo.RelationId, vrcAvatarInfo.VrcFileName);

			WebRequestManager.Instance.StartRequest(URLUpdate, WebRequestManager.ReceiveType.Json, requestData, () => action?.Invoke(), ErrorHandling);
		}
		#endregion URLUpdate
		#endregion Public - Method
	}

	[System.Serializable]
	public class VrcAvatarInfoResponse : BaseResponse
	{
		public VrcAvatarInfoData __dat;
	}

	/// <summary>
	/// These three fields are the only reply values that GetResponse copies into a VrcAvatarInfo.
	/// </summary>
	[System.Serializable]
	public class VrcAvatarInfoData
	{
		public string vrcId;
		public string relationId;
		public string fileName;
	}
}
