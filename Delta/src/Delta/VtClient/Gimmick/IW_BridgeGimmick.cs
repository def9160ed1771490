/*
 * Applies scene changes that gimmick actions request, and synchronizes them between clients:
 * activation bundles, position and rotation, ambient and directional light, chat-popup scale and
 * hand, renderer colour fades, and stored flag bytes. Each action comes as a set of methods. A
 * Send method looks up the object's IW_GimmickSynchronize, packs the values into a byte array at
 * fixed offsets with MrsGen and passes it to SendSynchronize. A Receive method reads the same
 * offsets and calls the matching Set method, which changes the scene locally. Most layouts start
 * with a bool at offset 0 that the receiver checks before applying anything; the position and
 * rotation messages instead start with the sender's entity ID, which the receiver uses to skip its
 * own updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using IwSdk.Common.Constant;
using IWSy = IwSdk.Component.Gimmick.IW_GimmickSynchronize;
using UnityEngine.Timeline;
using UnityEngine.Events;
using Delta.Device;
using UniRx;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using IwSdk.Component.Mark;
using IwSdk.Component.Gimmick.Action;

namespace Delta.VtClient.Gimmick
{
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		private byte[] createObjectBuffer_;
		public Delta.Ui.GameMenu.UiLogPopup selectChatUI_;
		public REQUESTRIST_ lastRequest_;
		private byte[] destroyObjectBuffer_;
		public const int SIZE_CHECK_WIDTH_PC = 512;
		public const int SIZE_CHECK_HEIGHT_PC = 512;
		public const int SIZE_CHECK_WIDTH_SMARTPHONE = 512;
		public const int SIZE_CHECK_HEIGHT_SMARTPHONE = 512;
		private GameObject usingPDFViewer_;
		private bool isLocalViewer_;
		private bool reserveViewerDestroy_;
		private Delta.Ui.Common.PopupCommonPDF popup;
		private GameObject progressObj;
		private const int PDF_MEDIALOAD_MAX = 2;
		private Delta.VtClient.Gimmick.PDF.PDFThumbnailCacheManager pdfThumbnailCacheManager_;
		private Delta.VtClient.Gimmick.PDF.PDFTextureManager pdfTextureManager_;
		private Delta.VtClient.Gimmick.PDF.PDFCacheIDManager pdfCacheIdManager_;
		private const int PDFDOWNLOAD_MAX = 2;
		private const string PDF_FOLDER = "PDF";
		private const string PDFCHACHE_BIN = "DLPDFCHACHE.bin";
		private const string PDFCHACHE_TXT = "DLPDFCHACHE.txt";
		private const int THUMBNAILDOWNLOAD_MAX = 2;
		private const int THUMBNAIL_MEDIALOAD_MAX = 4;
		private MissionUpdatorQueue currentMissionUpdate_;
		private byte[] selfieCameraBuff_;
		private Coroutine selfieCheckCoroutine_;
		private byte[] angularVelocityBuff_;
		private bool onChairGimmick_;
		private IW_Chair onChairObject_;
		private byte[] setComponentActive_;
		private byte[] setForceBuff_;
		private byte[] setLightBuffer_;
		private byte[] setMatBuffer_;
		private byte[] setParticlePlayBuffer_;
		private const float IGNORE_PARTICLE_DIFF_TIME = 5f;
		private List<IW_GimmickAction_AudioChange> audioChangeActionList_;
		private double recieveSoundGimmickTime;
		private byte[] buffSetURL;
		private byte[] addVelosityBuff_;
		private GameObject worldChangeObject_;
		private Delta.Ui.GameMenu.WorldDetail worldDetail_;
		private bool worldRequested_;
		private bool isSetWorldAction_;
		private IWPriorityFactor.Transform holderTransform;
		private IWPriorityFactor.TransformVelocity holderVelocity;
		private PairWebView lastClick_;
		private int ViewLayer;
		private bool ViewMode;
		private int lastCullingMask;
		private Delta.Device.CameraMode lastCameraMode;
		private GameObject tmp_canvas;
		private GameObject canvas;
		private Delta.Device.HandControllerBase.HandType HandType;
		private const float CAMERA_FRAME = 0.25f;
		private const float TOUCH_LENGTH = 20f;
		private const float DISTANCE_CLICK = 10f;
		private const int SERVER_ADD_BYTE = 24;
		private bool enableInteract_;
		public GameObject avatarHitObj_;
		private GameObject cameraBank_;
		private IW_BoothTeleport boothTeleport_;
		private GameObject staticInWorld_;
		private GameObject pickupChatObject_;
		private GameObject gameBoardObject_;
		private GameObject pikeBookObject_;
		private GameObject pikeCreatedBook_;
		public IW_WorldParameter worldParamter_;
		public long worldBuildUnixTime_;
		private static GameObject hitObj_;
		private bool isGimmickTimeSet;
		private double serverTimeInRoomInit_;
		private UnityEngine.Rendering.AmbientMode originAmbientMode;
		private float registedTimeTime_;
		private double registedCurrentTime_;
		private Delta.VtClient.Gimmick.PDF.PDFCacheIDManager thumbnailCacheIdManager_;
		private Delta.VtClient.Gimmick.Thumbnail.ThumbnailOnOffManager thumbnailOnOffManager_;
		private Delta.VtClient.Gimmick.Thumbnail.ThumbnailTextureManager thumbnailTextureManager_;
		private const float defaultOperatingDistance_ = 20f;
		private const float boothPosterDistance_ = 200f;
		private const string THUMBNAIL_FOLDER = "Thumbnail";
		private const string THUMBNAILCHACHE_BIN = "THUMBNAILCHACHE.bin";
		private const int NEWTHUMBNAIL_MEDIALOAD_MAX = 4;
		private const int NEWTHUMBNAILDOWNLOAD_MAX = 2;

		#region CastAction

		#region SetActivateObjectBund
		/// <summary>
		/// Updates the bundle's stored on/off states without touching the target objects. A
		/// negative assign means every entry; a non-negative assign selects one entry and must be
		/// below the list length. With isRepeat, each chosen entry is inverted and isEnable is
		/// ignored. For example, states [true, false] with assign -1 and isRepeat become [false,
		/// true]. Returns false on a null list, a null state list or an out-of-range index, so that
		/// the caller sends nothing.
		/// </summary>
		private bool _SetActivateObjectBundleStateList(IW_ActivateObjectBundleList list, int assign, bool isEnable, bool isRepeat)
        {
			if (null == list || null == list.StateList || list.StateList.Length <= assign)
            {
				return false;
            }

			if(0 > assign)
            {//全項目対象
				for (var i = 0; i < list.StateList.Length; i++)
				{
					bool val = isEnable;
					if (isRepeat)
					{
						val = !list.StateList[i];
					}

					list.SetState(i, val);
				}
			}
            else
            {
				bool val = isEnable;
				if (isRepeat)
				{
					val = !list.StateList[assign];
				}
				list.SetState(assign, val);
			}
			return true;
		}
		/// <summary>
		/// Switches each target GameObject active or inactive from one byte per target, where any
		/// non-zero byte means active. Nothing happens unless the buffer length equals
		/// GetActiveTargetNum exactly, and null target slots are skipped.
		/// </summary>
		private void SetActivateObjectBundle(GameObject obj, byte[] buffer)
        {
			if (null != buffer && null != obj)
			{
				IW_ActivateObjectBundleList list;
				if (obj.TryGetComponent<IW_ActivateObjectBundleList>(out list))
				{
					if (buffer.Length == list.GetActiveTargetNum())
                    {
						for (var i = 0; i < buffer.Length; i++)
						{
                            if (null != list.ActiveTarget[i])
                            {
								list.ActiveTarget[i].SetActive(0 != buffer[i] ? true : false);
							}					
						}
					}
				}
			}
		}
		/// <summary>
		/// Changes only the local state list and then broadcasts the whole list, not just the
		/// changed entry, so receivers can overwrite their state wholesale. The target objects
		/// themselves are switched in ReceiveActivateObjectBundle through SetActivateObjectBundle.
		/// </summary>
		private void SendActivateObjectBundle(GameObject obj, int assign, bool isEnable, bool isRepeat, bool isBroadCast)
        {
			IW_ActivateObjectBundleList list;
			if (null != obj && obj.TryGetComponent<IW_ActivateObjectBundleList>(out list) && _SetActivateObjectBundleStateList(list, assign, isEnable, isRepeat))
			{
				IWSy synchronize = GetGimmickSynchronize(obj);
				if (synchronize)
				{
					UInt16 size = synchronize.GetEachSize(IW_GimmickActionType.WAS_PROTO_ACTIVATEOBJECTBUNDLE_SET);
					byte[] bundleStateList = ActiveBundleStateToByte(list);
					// The layout is a bool flag at byte 0 followed by one byte per target from
					// byte 1. The size reported by GetEachSize must therefore be at least the
					// target count plus one, or BlockCopy throws.
					byte[] send = new byte[size];
					Buffer.BlockCopy(bundleStateList, 0, send, 1, bundleStateList.Length);
					MrsGen.set_bool(send, 0u, true);

					SendSynchronize(synchronize, IW_GimmickActionType.WAS_PROTO_ACTIVATEOBJECTBUNDLE_SET, send, isBroadCast);
				}
				else
				{
					Debug.LogError("Cannot find IW_GimmickSynchronize when SendActivateObjectBundle : " + obj);
				}
			}
			else
			{
				// Reached when the object is null, has no IW_ActivateObjectBundleList, or the
				// state update rejected the index.
				Debug.LogError("IW_GimmickAction_ActivateObjectBundle パラメータ不備");
			}
		}
		/// <summary>
		/// Handles only messages whose flag at byte 0 is set. It copies exactly GetActiveTargetNum
		/// bytes from offset 1, stores them as the new state list and applies them. Because the
		/// copied array is sized from the same count, the length check in SetActivateObjectBundle
		/// always passes here.
		/// </summary>
		private void ReceiveActivateObjectBundle(IWSy obj, byte[] data)
		{
            if (MrsGen.get_bool(data, 0u))
            {
				IW_ActivateObjectBundleList list;

				if (obj && obj.TryGetComponent<IW_ActivateObjectBundleList>(out list))
				{
					byte[] bundleStateList = new byte[list.GetActiveTargetNum()];
					Buffer.BlockCopy(data, 1, bundleStateList, 0, bundleStateList.Length);
					list.SetStateList(bundleStateList);
					SetActivateObjectBundle(obj.gameObject, bundleStateList);
				}
			}
			
		}
		/// <summary>
		/// Converts each state to 1 or 0. The array is sized by GetActiveTargetNum but filled by
		/// StateList.Length, so the state list must not be longer than the target count. A null
		/// list yields an empty array.
		/// </summary>
		private byte[] ActiveBundleStateToByte(IW_ActivateObjectBundleList list)
        {
			if(null == list) return new byte[0];
			byte[] ret = new byte[list.GetActiveTargetNum()];
            for (int i = 0; i < list.StateList.Length; i++)
            {
				ret[i] = (byte)(list.StateList[i] == true ? 1 : 0);
			}
			return ret;
		}
		#endregion

		#region SetPos
		/// <summary>
		/// Allocated on first use and reused for every send. Layout: u64 player entity ID at byte
		/// 0, then x, y and z as f32 at bytes 8, 12 and 16.
		/// </summary>
		private byte[] addPosBuffer_ = null;
		/// <summary>
		/// When NeedCast is true, the position is only sent and the local transform is not moved
		/// here. Otherwise the object moves at once and nothing is sent. A missing synchronizer
		/// drops the move silently.
		/// </summary>
		private void SendAddPos(GameObject obj, Vector3 movePos_,IW_GimmickBase gmk, bool isBroadCast)
		{
			if (obj == null) return;
			if (NeedCast(gmk))
			{
				IWSy synchronize = GetGimmickSynchronize(obj);
				if (synchronize == null)
					return;
				if (addPosBuffer_ == null)
				{
					addPosBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.WAS_PROTO_ADDPOS)];
				}
				var position = movePos_;
				MrsGen.set_u64(addPosBuffer_, 0u, IWClient.Instance.PlayerEntityID);
				MrsGen.set_f32(addPosBuffer_, 8u, position.x);
				MrsGen.set_f32(addPosBuffer_, 12u, position.y);
				MrsGen.set_f32(addPosBuffer_, 16u, position.z);
				SendSynchronize(synchronize, IW_GimmickActionType.WAS_PROTO_ADDPOS, addPosBuffer_, isBroadCast);
			}
			else
			{
				obj.transform.position = movePos_;
			}
		}
		/// <summary>
		/// Ignores an ID of 0 and the local player's own ID, so a position this client sent is not
		/// reapplied if it comes back. The position is written as a world position, not added to
		/// the current one.
		/// </summary>
		private void ReceiveAddPosData(IWSy obj, byte[] data)
		{
			ulong id = MrsGen.get_u64(data, 0u);
			if (id > 0 && id != IWClient.Instance.PlayerEntityID)
			{
				Vector3 pos = Vector3.zero;
				pos.x = MrsGen.get_f32(data, 8u);
				pos.y = MrsGen.get_f32(data, 12u);
				pos.z = MrsGen.get_f32(data, 16u);

				obj.gameObject.transform.position = pos;
			}
		}
		#endregion
		#region SetRotate
		private byte[] addRotateBuffer_ = null;
		/// <summary>
		/// Unlike SendAddPos, this applies the rotation locally in both branches, before any send.
		/// Rotations travel as Euler angles in degrees, using the same 20-byte layout as positions.
		/// </summary>
		private void SendAddRotation(GameObject obj, Vector3 rotation, IW_GimmickBase gmk, bool isBroadCast)
		{
			if (obj == null) return;
			if (NeedCast(gmk))
			{
				obj.gameObject.transform.rotation = Quaternion.Euler(rotation);
				IWSy synchronize = GetGimmickSynchronize(obj);
				if (synchronize == null)
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_AddPosr : " + obj);
				}
				if (addRotateBuffer_ == null)
				{
					addRotateBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.WAS_PROTO_ADDROTATION)];
				}
				MrsGen.set_u64(addRotateBuffer_, 0u, IWClient.Instance.PlayerEntityID);
				MrsGen.set_f32(addRotateBuffer_, 8u, rotation.x);
				MrsGen.set_f32(addRotateBuffer_, 12u, rotation.y);
				MrsGen.set_f32(addRotateBuffer_, 16u, rotation.z);
				SendSynchronize(synchronize, IW_GimmickActionType.WAS_PROTO_ADDROTATION, addRotateBuffer_, isBroadCast);
			}
			else
			{
				obj.gameObject.transform.rotation = Quaternion.Euler(rotation);
			}
		}
		/// <summary>
		/// Uses the same entity-ID filter as ReceiveAddPosData and rebuilds the rotation from the
		/// three Euler angles with Quaternion.Euler.
		/// </summary>
		private void ReceiveAddRotationData(IWSy obj, byte[] data)
		{
			ulong id = MrsGen.get_u64(data, 0u);
			if (id > 0 && id != IWClient.Instance.PlayerEntityID)
			{
				Vector3 rotation = Vector3.zero;
				rotation.x = MrsGen.get_f32(data, 8u);
				rotation.y = MrsGen.get_f32(data, 12u);
				rotation.z = MrsGen.get_f32(data, 16u);
				
				obj.gameObject.transform.rotation = Quaternion.Euler(rotation);
			}
		}
		#endregion
		#region SetAmbientLight
		// 環境光の設定
		void SetAmbientLightData(GameObject obj, bool useAmbient, Color ambientColor)
		{
			// obj only has to be non-null; the ambient setting applies to the whole scene, not to
			// the object. With useAmbient, the mode becomes Flat with the given colour; otherwise
			// ResetAmbient is called.
			if (obj != null)
			{
				if (useAmbient)
				{
					SetAmbient(UnityEngine.Rendering.AmbientMode.Flat, ambientColor);
				}
				else
				{
					ResetAmbient();
				}
			}
		}
		// 送信AmbientLight
		void SendAmbientLightData(GameObject obj, bool useAmbient, Color ambientColor, bool isBroadCast)
		{
			if (obj != null)
			{
				IWSy synchronize = GetGimmickSynchronize(obj);

				if (synchronize)
				{
					// Layout: flag at byte 0, useAmbient at byte 1, then r, g and b as f32 at
					// bytes 2, 6 and 10. Alpha is not sent, so the receiver keeps the alpha of
					// Color.white, which is 1.
					byte[] send = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.WAS_PROTO_SET_AMBIENT)];
					// Any exception while packing or sending is caught and only logged as a
					// warning, so a failed send never stops the caller.
					try
					{
						MrsGen.set_bool(send, 0u, true);
						MrsGen.set_bool(send, 1u, useAmbient);
						MrsGen.set_f32(send, 2u, ambientColor.r);
						MrsGen.set_f32(send, 6u, ambientColor.g);
						MrsGen.set_f32(send, 10u, ambientColor.b);

						SendSynchronize(synchronize, IW_GimmickActionType.WAS_PROTO_SET_AMBIENT, send, isBroadCast);
					}
					catch
					{
						Debug.LogWarning("SendHousingLighData NG : " + obj);
					}
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_SetAmbientLightAction : " + obj);
				}
			}
		}
		// 受信ァンビエント
		void RecieveAmbientLight(IWSy obj, byte[] data)
		{
			// Messages whose flag at byte 0 is false are dropped without any change.
			if (MrsGen.get_bool(data,0u))
			{
				bool useAmbient = MrsGen.get_bool(data, 1u);
				Color ambientColor = Color.white;
				ambientColor.r = MrsGen.get_f32(data, 2u);
				ambientColor.g = MrsGen.get_f32(data, 6u);
				ambientColor.b = MrsGen.get_f32(data, 10u);
				SetAmbientLightData(obj.gameObject, useAmbient, ambientColor);
			}
		}

		#endregion 

		#region SetChatPickupParameter

		/// <summary>
		/// UiLogPopUp(ログ)の大きさ設定
		/// </summary>
		public const float CHAT_SCALE_MIN = 0.5f;
		public const float CHAT_SCALE_MAX = 1.5f;

		//ポップアップ外部参照用
		private Delta.Ui.Common.PopupBase imageFullView;
		private Action callbackOpenWebviewAction_;

		/// <summary>
		/// Scales the popup on x and y by scaleRate and keeps z at 1; for example, 1.2 gives (1.2,
		/// 1.2, 1). The hand side is set only when the object carries an IW_PickupableChat.
		/// </summary>
		private void SetChatPickupParameter(GameObject obj, int chatAssign, float scaleRate, bool isR)
		{
			if(null != obj)
            {
				var chat = obj.GetComponent<Frontier.VtClient.Gimmick.IW_PickupableChat>();
				if (null != chat)
				{
					obj.transform.localScale = new Vector3(scaleRate, scaleRate, 1.0f);

					chat.SetHand(isR);
				}
			}
		}
		/// <summary>
		/// The sender applies the change locally with the left hand and always writes false for the
		/// hand flag. Layout: flag at byte 0, i32 assign at byte 1, f32 scale at byte 5, bool hand
		/// at byte 9.
		/// </summary>
		private void SendPickupChatInfo(GameObject obj, int assign, float scaleRate, bool isBroadCast)
        {
			if (null != obj)
			{
				SetChatPickupParameter(obj.gameObject, assign, scaleRate, false);
				IWSy synchronize = GetGimmickSynchronize(obj);
				if (synchronize)
				{
					byte[] send = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.WAS_PROTO_PICKUP_CHAT)];
					MrsGen.set_bool(send, 0u, true);
					MrsGen.set_i32(send, 1u, assign);
					MrsGen.set_f32(send, 5u, scaleRate);
					MrsGen.set_bool(send, 9u, false);

					SendSynchronize(synchronize, IW_GimmickActionType.WAS_PROTO_PICKUP_CHAT, send, isBroadCast);
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_PickupChatInfo : " + obj);
				}
			}
		}
		private void RecievePickupChatInfo(IWSy obj, byte[] data)
        {
			if(MrsGen.get_bool(data, 0u))
            {
				int chatAssign = MrsGen.get_i32(data, 1u);
				float scaleRate = MrsGen.get_f32(data, 5u);
				bool isR = MrsGen.get_bool(data, 9u);
				SetChatPickupParameter(obj.gameObject, chatAssign, scaleRate, isR);
			}
		}
		#endregion

		#region SetLight
		/// <summary>
		/// Changes only a Light whose type is Directional, and any other object is logged as a
		/// warning. Colour and intensity are each applied only when their own flag is set, so
		/// either one can change alone.
		/// </summary>
		void SetDirectionalLightData(GameObject obj, bool use, bool useColor, Color color, bool useIntensity, float intensity)
		{
			if (obj != null)
			{
				var light = obj.GetComponent<Light>();
				if (light != null && light.type == LightType.Directional)
				{
					if (useColor) light.color = color;
					if (useIntensity) light.intensity = intensity;
				}
				else
				{
					Debug.LogWarning("ライトがNull または Directionalではない " + obj);
				}
			}
		}
		void SendDirectionalLightData(GameObject obj, bool use, bool useColor, Color color, bool useIntensity, float intensity, bool isBroadCast)
		{
			if (obj != null)
			{
				IWSy synchronize = GetGimmickSynchronize(obj);
				if (synchronize)
				{
					// Layout: flag at byte 0, use at byte 1, useColor at byte 2, r, g and b as f32
					// at bytes 3, 7 and 11, useIntensity at byte 15, and intensity as f32 at byte
					// 16.
					byte[] send = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.WAS_PROTO_SET_DIRECTIONAL_LIGHT)];
					try
					{
						MrsGen.set_bool(send, 0u, true);
						MrsGen.set_bool(send, 1u, use);
						MrsGen.set_bool(send, 2u, useColor);
						MrsGen.set_f32(send, 3u, color.r);
						MrsGen.set_f32(send, 7u, color.g);
						MrsGen.set_f32(send, 11u, color.b);
						MrsGen.set_bool(send, 15u, useIntensity);
						MrsGen.set_f32(send, 16u, intensity);
						SendSynchronize(synchronize, IW_GimmickActionType.WAS_PROTO_SET_DIRECTIONAL_LIGHT, send, isBroadCast);
					}
					catch
					{
						Debug.LogWarning("NG : " + obj);
					}
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_DirectionalLight : " + obj);
				}
			}
		}

		void RecieveDirectionalLight(IWSy obj, byte[] data)
		{
			if (MrsGen.get_bool(data, 0u))//Onのみ受信
			{
				bool use = MrsGen.get_bool(data, 1u);
				bool useColor = MrsGen.get_bool(data, 2u);

				Color color = Color.white;
				color.r = MrsGen.get_f32(data, 3u);
				color.g = MrsGen.get_f32(data, 7u);
				color.b = MrsGen.get_f32(data, 11u);

				bool useIntensity = MrsGen.get_bool(data, 15u);
				float intensity = MrsGen.get_f32(data, 16u);

				SetDirectionalLightData(obj.gameObject, use, useColor, color, useIntensity, intensity);
			}
		}
		#endregion

		#region Renderer色変更　
		/// <summary>
		/// Fade duration is endTime minus startTime. The elapsed time since startTime, measured on
		/// IWTime.CurrentTime, is passed to Manipulate so that a late receiver jumps to the
		/// matching point of the fade. For example, start 100, end 103 and current 101.5 give a
		/// 3-second fade advanced by 1.5 seconds. FORWARD passes only the target colour; the other
		/// types pass both colours.
		/// </summary>
		void SetFadeColor(GameObject obj, IW_GimmickAction_FadeColor.FadeType type, Color from, Color to, double startTime, double endTime)
		{
			if (null != obj)
			{
				IwSdk.Component.Update.IW_UpdateFadeColor fade;
				if (obj.TryGetComponent<IwSdk.Component.Update.IW_UpdateFadeColor>(out fade))
				{
					float hideTime = (float)(endTime - startTime);
					float pollingTime = (float)(IWTime.CurrentTime - startTime);

					if (type == IW_GimmickAction_FadeColor.FadeType.FORWARD)
					{
						fade.StartFadeColor(to, hideTime);
					}
					else
					{
						fade.StartFadeColor(from, to, hideTime);
					}

					fade.Manipulate(pollingTime);
				}
			}
		}
		void SendFadeColor(GameObject obj, IW_GimmickAction_FadeColor.FadeType type, Color from, Color to, double startTime, double endTime, bool isBroadCast)
		{
			if (null != obj)
			{
				IWSy synchronize = GetGimmickSynchronize(obj);
				if (synchronize)
				{
					// Layout: flag at byte 0, fade type as u8 at byte 1, from as RGBA f32 at bytes
					// 2 to 17, to as RGBA f32 at bytes 18 to 33, then startTime and endTime as f64
					// at bytes 34 and 42. The times are absolute, so every receiver computes the
					// same progress.
					byte[] send = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.WAS_PROTO_RENDERER_SETCOLOR)];
					MrsGen.set_bool(send, 0u, true);
					MrsGen.set_u8(send, 1u, (byte)type);
					MrsGen.set_f32(send, 2u, from.r);
					MrsGen.set_f32(send, 6u, from.g);
					MrsGen.set_f32(send, 10u, from.b);
					MrsGen.set_f32(send, 14u, from.a);

					MrsGen.set_f32(send, 18u, to.r);
					MrsGen.set_f32(send, 22u, to.g);
					MrsGen.set_f32(send, 26u, to.b);
					MrsGen.set_f32(send, 30u, to.a);

					MrsGen.set_f64(send, 34u, startTime);
					MrsGen.set_f64(send, 42u, endTime);

					SendSynchronize(synchronize, IW_GimmickActionType.WAS_PROTO_RENDERER_SETCOLOR, send, isBroadCast);
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetColor : " + obj);
				}
			}
		}
		void RecieveFadeColor(IWSy obj, byte[] data)
		{
			if (MrsGen.get_bool(data, 0u))
			{
				var type = (IW_GimmickAction_FadeColor.FadeType)MrsGen.get_u8(data, 1u);
				Color from = Color.white;
				Color to = Color.white;
				from.r = MrsGen.get_f32(data, 2u);
				from.g = MrsGen.get_f32(data, 6u);
				from.b = MrsGen.get_f32(data, 10u);
				from.a = MrsGen.get_f32(data, 14u);

				to.r = MrsGen.get_f32(data, 18u);
				to.g = MrsGen.get_f32(data, 22u);
				to.b = MrsGen.get_f32(data, 26u);
				to.a = MrsGen.get_f32(data, 30u);

				double startTime = MrsGen.get_f64(data, 34u);
				double endTime = MrsGen.get_f64(data, 42u);
				SetFadeColor(obj.gameObject, type, from, to, startTime, endTime);
			}
		}
		/// <summary>
		/// Pairs the i-th IW_UpdateFadeColor on the GameObject with the i-th Renderer by index and
		/// seeds the fade from that renderer's _BaseColor. For example, if this fade is the second
		/// component but the object has only one Renderer, the loop ends before index 1 and no
		/// initial colour is set.
		/// </summary>
		void InitializeFadeColor(IwSdk.Component.Update.IW_UpdateBase action)
		{
			IwSdk.Component.Update.IW_UpdateFadeColor fade = (IwSdk.Component.Update.IW_UpdateFadeColor)action;
			var renderers = fade.gameObject.GetComponents<Renderer>();
			var updates = fade.gameObject.GetComponents<IwSdk.Component.Update.IW_UpdateFadeColor>();
			for (var i = 0; i < updates.Length && i < renderers.Length; i++)
			{
				if (renderers[i] != null && updates[i] != null && updates[i] == fade)
				{
					// Reading Renderer.material creates a per-renderer copy of the material, so
					// the colour comes from that instance and not from the shared asset.
					fade.InitColor(renderers[i].material.GetColor("_BaseColor"));
					break;
				}
			}
		}
		/// <summary>
		/// Finds the renderer with the same index pairing as InitializeFadeColor. It writes the
		/// current fade colour to both material.color and _BaseColor, so shaders that read either
		/// property show the change.
		/// </summary>
		void ExecutePollingFadeColor(float delta, IwSdk.Component.Update.IW_UpdateBase action)
		{
			IwSdk.Component.Update.IW_UpdateFadeColor fade = (IwSdk.Component.Update.IW_UpdateFadeColor)action;
			var renderers = fade.gameObject.GetComponents<Renderer>();
			var updates = fade.gameObject.GetComponents<IwSdk.Component.Update.IW_UpdateFadeColor>();
			for (var i = 0; i < updates.Length && i < renderers.Length; i++)
			{
				if (renderers[i] != null && updates[i] != null && updates[i] == fade)
				{
					renderers[i].material.color = fade.GetColor();
					renderers[i].material.SetColor("_BaseColor", fade.GetColor());
					break;
				}
			}
		}
		#endregion
        #region FlagStore
		/// <summary>
		/// Passes the raw flag bytes to the object's IW_ValueCheckFlagStore, if it has one.
		/// </summary>
		void SetFlagStore(GameObject obj, byte[] data)
		{
			if (obj != null)
			{
				IW_ValueCheckFlagStore flagStore;
				if (obj.TryGetComponent<IW_ValueCheckFlagStore>(out flagStore))
				{
					flagStore.StoreValue(data);
				}
			}
		}
		/// <summary>
		/// Prefixes the caller's flag bytes with the true flag at byte 0. The size from GetEachSize
		/// must be at least send.Length plus 1, or Array.Copy throws.
		/// </summary>
		void SendFlagStore(GameObject obj, byte[] send, bool isBroadCast)
		{
			if (null != obj)
			{
				IWSy synchronize = GetGimmickSynchronize(obj);
				if (synchronize)
				{
					byte[] set = new byte[synchronize.GetEachSize(IW_GimmickActionType.WAS_PROTO_FLAGSTORE_SET)];
					MrsGen.set_bool(set, 0u, true);
					Array.Copy(send, 0, set, 1, send.Length);
					SendSynchronize(synchronize, IW_GimmickActionType.WAS_PROTO_FLAGSTORE_SET, set, isBroadCast);
				}
				else
				{
					Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetScheduleOffset : " + obj);
				}
			}
		}
		/// <summary>
		/// With the flag set, the payload after byte 0 is copied, up to 128 bytes. For example, a
		/// 50-byte message gives 49 flag bytes and a 200-byte message gives 128. With the flag
		/// cleared, the store is only told FirstDirty and its values are left unchanged.
		/// </summary>
		void RecieveFlagStore(IWSy obj, byte[] data)
		{
			if (MrsGen.get_bool(data, 0u))
			{	
				int len = 128;
                if (data.Length < 128 + 1)
                {
					len = data.Length - 1;
                }
				byte[] flag = new byte[len];
				Array.Copy(data, 1, flag, 0, len);
				SetFlagStore(obj.gameObject, flag);
			}
			else
			{
				if (null != obj)
				{
					IW_ValueCheckFlagStore flagStore;
					if (obj.TryGetComponent<IW_ValueCheckFlagStore>(out flagStore))
					{
						flagStore.FirstDirty();
					}
				}
			}
		}
		#endregion

		#region SetSharaContentsView
		/// <summary>
		/// Forwards every view parameter, including the optional close callback, to
		/// CreateSharePDFContents on the ShareContentsManager singleton.
		/// </summary>
		private void SetSharaContentsView(int bankId, int curPage, float scaleValue, Vector3 imgPos,Vector2 pointerPos, Delta.Ui.ContentsShare.Popup_ShareContents.UI_STATE state, Action closeAction = null)
		{
			var obj = Core.Utility.SingletonMonoBehaviour<Delta.Ui.GameMenu.ShareContentsManager>.Instance;
			obj.CreateSharePDFContents(bankId, curPage, scaleValue, imgPos, pointerPos, state, closeAction);
		}
        #endregion

        #region SetShareContentsView
		/// <summary>
		/// Opens the popup for contentParam through CreateShareContentPopup on the
		/// ShareContentManager singleton, passing null as its second argument.
		/// </summary>
		private void SetSharaContentsView(Delta.Ui.GameMenu.ShareContent.ShareContentManager.ContentParam contentParam, Action closeAction = null)
        {
			Delta.Ui.GameMenu.ShareContent.ShareContentManager obj = SingletonMonoBehaviour<Delta.Ui.GameMenu.ShareContent.ShareContentManager>.Instance;
			obj.CreateShareContentPopup(contentParam, null);
		}
		#endregion

		#endregion
	}
}
