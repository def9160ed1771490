/*
 * Wires the gimmick components found under a loaded object into this bridge and then serves
 * queries and actions against the lists it built. OnSetupExec walks the hierarchy once and fills
 * the shared registries: gimmicks_, pollings_, webViewDictionary_, thumbnails, PDF displays, video
 * players, save and ranking lists, and the booth teleport. The later methods read those
 * registries. The sorted-gimmick query and the hit/select handling read gimmicks_ and the per-hand
 * arrays. The thumbnail setters match worldThumnails_ or pdfDisplayList_ entries by GimmickName.
 * The action handlers either broadcast a change when NeedCast is true or apply it locally, so
 * OnSetupExec must run for a hierarchy before any of these can see its components.
 */
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Mark;
using IwSdk.Component.SaveData;
using IwSdk.Component.SceneCamera;
using IwSdk.Component.Update;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Delta.VtClient.Gimmick
{
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		public void OnSetupExec(GameObject gameObj)
		{
			// Redirects Timeline and PostProcess gimmicks so their operate calls go through the
			// override handlers on the static instance, which is not necessarily this object. The
			// true argument includes inactive children, so disabled gimmicks are hooked as well.
			foreach (IW_GimmickBase imw_GimmickBase in gameObj.GetComponentsInChildren<IW_GimmickBase>(true))
			{
				if (imw_GimmickBase is IW_Timeline)
				{
					(imw_GimmickBase as IW_Timeline).SetOperateFunction(new IW_Timeline.OperateFunction(IW_BridgeGimmick.instance.OverrideTimelineAction));
				}
				if (imw_GimmickBase is IW_PostProcess)
				{
					(imw_GimmickBase as IW_PostProcess).SetOperateFunction(new IW_PostProcess.OperateFunction(IW_BridgeGimmick.instance.OverridePostProcessAction));
				}
			}
			// gimmicks_ holds GameObjects, not components, and is checked for duplicates, so an
			// object carrying several gimmick components is listed once. Calling setup again on
			// the same hierarchy adds nothing.
			foreach (IW_GimmickBase imw_GimmickBase2 in gameObj.GetComponentsInChildren<IW_GimmickBase>(true))
			{
				if (!this.gimmicks_.Contains(imw_GimmickBase2.gameObject))
				{
					this.gimmicks_.Add(imw_GimmickBase2.gameObject);
				}
			}
			// Each new polling component is registered once. InitializeFadeColor runs for every
			// new update component, but only IW_UpdateFadeColor gets the fade-color polling
			// delegate.
			foreach (IW_UpdateBase imw_UpdateBase in gameObj.GetComponentsInChildren<IW_UpdateBase>(true))
			{
				if (!this.pollings_.Contains(imw_UpdateBase))
				{
					if (imw_UpdateBase is IW_UpdateFadeColor)
					{
						imw_UpdateBase.ExecutePolling = new IW_UpdateBase.executePolling(ExecutePollingFadeColor);
					}
					InitializeFadeColor(imw_UpdateBase);
					this.pollings_.Add(imw_UpdateBase);
				}
			}
			// This call passes no includeInactive argument, so only active UI gimmicks get a world
			// UI. The same holds for the pickup, watch, booth, PDF, thumbnail, video, save,
			// ranking and chair searches below.
			foreach (IW_BaseGimmickUI iw_BaseGimmickUI in gameObj.GetComponentsInChildren<IW_BaseGimmickUI>())
			{
				if (iw_BaseGimmickUI != null)
				{
					IW_BridgeGimmickUI.CreateWorldGimmickUI(iw_BaseGimmickUI.gameObject, iw_BaseGimmickUI);
				}
			}
			this.SetupArea(gameObj);
			// Adds an empty web-view pair for each distinct display mesh. Null meshes are skipped,
			// and a mesh shared by several displays maps to a single pair.
			foreach (IW_WebPageDisplay imw_WebPageDisplay in gameObj.GetComponentsInChildren<IW_WebPageDisplay>(true))
			{
				foreach (IW_WebPageDisplay.WebPageDisplayTargetData webPageDisplayTargetData in imw_WebPageDisplay.GetDisplayTargetList())
				{
					if (!(webPageDisplayTargetData.displayMesh_ == null) && !this.webViewDictionary_.ContainsKey(webPageDisplayTargetData.displayMesh_))
					{
						this.webViewDictionary_.Add(webPageDisplayTargetData.displayMesh_, new IW_BridgeGimmick.PairWebView());
					}
				}
			}
			// Unlike gimmicks_, the lists filled from here on are not checked for duplicates, so
			// running setup twice on the same hierarchy appends the same components again.
			foreach (IW_Pickup item in gameObj.GetComponentsInChildren<IW_Pickup>())
			{
				this.pickupList_.Add(item);
			}
			foreach (IW_AnimatorSetWatch imw_AnimatorSetWatch in gameObj.GetComponentsInChildren<IW_AnimatorSetWatch>())
			{
				imw_AnimatorSetWatch.UnitTimeFunction = new IW_AnimatorSetWatch.GetUnixTimeDelegate(ServerTimeToGimmick);
			}
			IW_BoothTeleport[] componentsInChildren = gameObj.GetComponentsInChildren<IW_BoothTeleport>();
			// More than one booth teleport in this hierarchy logs an error but still uses the
			// first one found. If an earlier setup already stored one, the error is logged and the
			// earlier one is kept.
			if (componentsInChildren.Length > 1)
			{
				Debug.LogError("IW_BoothTeleportが複数あります");
			}
			if (componentsInChildren.Length != 0)
			{
				if (this.boothTeleport_ != null)
				{
					Debug.LogError("IW_BoothTeleportが複数あります");
				}
				else
				{
					this.boothTeleport_ = componentsInChildren[0];
				}
			}
			foreach (IW_PDFDisplay item2 in gameObj.GetComponentsInChildren<IW_PDFDisplay>())
			{
				this.pdfDisplayList_.Add(item2);
			}
			// Each thumbnail stores its initial state before anything can change it, and gets the
			// default operating distance before joining worldThumnails_, which the Set*Action
			// methods search.
			foreach (IW_Thumbnail imw_Thumbnail in gameObj.GetComponentsInChildren<IW_Thumbnail>())
			{
				imw_Thumbnail.StoreInitialize();
				imw_Thumbnail.OperatingDistance = this.GetDefaultOperatingDistance;
				this.worldThumnails_.Add(imw_Thumbnail);
			}
			foreach (IW_WebVideoPlayer item3 in gameObj.GetComponentsInChildren<IW_WebVideoPlayer>())
			{
				this.webVideoPlayerList_.Add(item3);
			}
			foreach (IW_SaveData item4 in gameObj.GetComponentsInChildren<IW_SaveData>())
			{
				this.saveDataList_.Add(item4);
			}
			foreach (IW_SaveRanking item5 in gameObj.GetComponentsInChildren<IW_SaveRanking>())
			{
				this.saveRankingList_.Add(item5);
			}
			foreach (IW_RankingBoard item6 in gameObj.GetComponentsInChildren<IW_RankingBoard>())
			{
				this.saveRankingBoardList_.Add(item6);
			}
			// Chairs are moved onto the layer named Delta_NotGround. NameToLayer returns -1 if no
			// such layer exists.
			int layer = LayerMask.NameToLayer("Delta_NotGround");
			foreach (IW_Chair imw_Chair in gameObj.GetComponentsInChildren<IW_Chair>())
			{
				imw_Chair.gameObject.layer = layer;
			}
			foreach (IW_ActivateObjectBundleList imw_ActivateObjectBundleList in gameObj.GetComponentsInChildren<IW_ActivateObjectBundleList>(true))
			{
				imw_ActivateObjectBundleList.InitializeActiveState();
			}
		}

		/// <summary>
		/// Returns one entry per entered chat area, in list order, with duplicates kept. It returns
		/// an empty array when none are entered.
		/// </summary>
		public IW_AuthorityType[] GetChatAreaAuthority()
		{
			List<IW_AuthorityType> list = new List<IW_AuthorityType>();
			foreach (IW_AuthorityChatArea iw_AuthorityChatArea in this.chatAreaListEntering_)
			{
				list.Add(iw_AuthorityChatArea.AuthorityType);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns a shallow copy, so callers can change the list without affecting gimmicks_. The
		/// GameObjects themselves are shared.
		/// </summary>
		public List<GameObject> GetAllGimmickList()
		{
			return new List<GameObject>(this.gimmicks_);
		}

		/// <summary>
		/// Filters gimmicks_ and orders them with forsort.Compare, which receives descent. When
		/// range is above zero, ascending keeps only gimmicks strictly inside range and descending
		/// keeps only those strictly outside it. With range 5 (squared 25), a gimmick at distance 3
		/// (squared 9) is kept ascending and dropped descending, and one at exactly 5 is dropped
		/// both ways.
		/// </summary>
		public List<GameObject> GetAllGimmickSortedList(Vector3 basePosition, bool onlyInteractive, bool descent = false, float range = 0f, Camera camera = null)
		{
			List<GameObject> list = new List<GameObject>();
			if (this.gimmicks_.Count <= 0)
			{
				return list;
			}
			List<IW_BridgeGimmick.forsort> list2 = new List<IW_BridgeGimmick.forsort>();
			Plane[] frustums = null;
			if (camera != null)
			{
				frustums = GeometryUtility.CalculateFrustumPlanes(camera);
			}
			// Entries that were destroyed or have their own activeSelf flag off are skipped.
			// Distances stay squared because they are only compared, never shown.
			for (int i = 0; i < this.gimmicks_.Count; i++)
			{
				if (!(this.gimmicks_[i] == null) && this.gimmicks_[i].activeSelf)
				{
					float sqrMagnitude = (basePosition - this.gimmicks_[i].transform.position).sqrMagnitude;
					// The interactive test looks only at components on the gimmick object itself,
					// not its children. One component reporting IsOnInteractGimmick is enough to
					// keep it.
					if (onlyInteractive)
					{
						bool flag = false;
						foreach (IW_GimmickBase imw_GimmickBase in this.gimmicks_[i].GetComponents<IW_GimmickBase>())
						{
							if (imw_GimmickBase.IsOnInteractGimmick())
							{
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							continue;
						}
					}
					// Frustum culling applies only when a camera was given. Otherwise frustums
					// stays null and every remaining gimmick passes.
					if (frustums == null || IW_BridgeGimmick.forsort.CameraCheck(frustums, this.gimmicks_[i]))
					{
						if (range > 0f)
						{
							if (descent)
							{
								if (range * range >= sqrMagnitude)
								{
									continue;
								}
							}
							else
							{
								if (range * range <= sqrMagnitude)
								{
									continue;
								}
							}
						}
						list2.Add(new IW_BridgeGimmick.forsort(sqrMagnitude, this.gimmicks_[i]));
					}
				}
			}
			list2.Sort((IW_BridgeGimmick.forsort a, IW_BridgeGimmick.forsort b) => IW_BridgeGimmick.forsort.Compare(a, b, descent));
			for (int j = 0; j < list2.Count; j++)
			{
				list.Add(list2[j].gobj);
			}
			return list;
		}

		/// <summary>
		/// Only writes diagnostic logs: the trigger message, and the ground position when an
		/// IW_CameraParameter is present.
		/// </summary>
		private void OnPresenceCameraTrigger(IW_GimmickBase rThis, IW_GimmickActionCluster[] rActionArray)
		{
			Debug.Log("臨場カメラのやつ実行");
			if (rThis.GetComponent<IW_CameraParameter>() != null)
			{
				Debug.Log("地面位置   " + rThis.GetComponent<IW_CameraParameter>().GetGroundPosition());
			}
		}
		/// <summary>
		/// Toggles the PostProcessLayer on the device manager's camera. If that camera has no such
		/// component, nothing happens in either direction.
		/// </summary>
		public static void PostProcessEnable(bool bEnable)
		{
			if (!bEnable)
			{
				PostProcessLayer component = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.gameObject.GetComponent<PostProcessLayer>();
				if (component != null)
				{
					component.enabled = false;
					return;
				}
			}
			else
			{
				PostProcessLayer component2 = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.gameObject.GetComponent<PostProcessLayer>();
				if (component2 != null)
				{
					component2.enabled = true;
				}
			}
		}
		/// <summary>
		/// Stores the caller's list by reference, not as a copy, and starts the authority checks at
		/// once whenever the list is non-null.
		/// </summary>
		public void SetAuthorityArea(List<IW_EntryAuthorityArea> areas)
		{
			this.userAuthorityAreaList_ = areas;
			if (this.userAuthorityAreaList_ != null)
			{
				this.WorldAuthorityAreaCheck();
			}
		}
		/// <summary>
		/// A null or empty list does nothing. Null entries are skipped, so the remaining areas
		/// still start their checks.
		/// </summary>
		public void WorldAuthorityAreaCheck()
		{
			if (this.userAuthorityAreaList_ == null || this.userAuthorityAreaList_.Count < 1)
			{
				return;
			}
			using (List<IW_EntryAuthorityArea>.Enumerator enumerator = this.userAuthorityAreaList_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_EntryAuthorityArea iw_EntryAuthorityArea = enumerator.Current;
					if (!(iw_EntryAuthorityArea == null))
					{
						iw_EntryAuthorityArea.StartAuthorityCheck();
					}
				}
			}
		}
		/// <summary>
		/// With isReset, every previously stored controller is told to stop before the list is
		/// replaced. Without it, the old controllers are dropped from this list but left as they
		/// were. The new list is kept by reference.
		/// </summary>
		public void SetWorldVideoGimmickList(List<global::Delta.VtClient.Gimmick.VideoPlayerAction.IW_VideoController> videos, bool isReset = false)
		{
			if (isReset)
			{
				using (List<global::Delta.VtClient.Gimmick.VideoPlayerAction.IW_VideoController>.Enumerator enumerator = this.userVideoPlayerList_.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						global::Delta.VtClient.Gimmick.VideoPlayerAction.IW_VideoController iw_VideoController = enumerator.Current;
						iw_VideoController.StopPlayAwake();
					}
				}
			}
			this.userVideoPlayerList_ = videos;
		}
		/// <summary>
		/// Falls back to mainCamera when there is no bank object, the bank lacks
		/// IW_SceneCameraBank, or it reports no selected camera.
		/// </summary>
		public Camera SwitchCamera(Camera mainCamera, bool allowGimmickCamera)
		{
			Camera result = mainCamera;
			if (this.cameraBank_ != null)
			{
				IW_SceneCameraBank component;
				if (this.cameraBank_.TryGetComponent<IW_SceneCameraBank>(out component))
				{
					Camera selectedCamera = component.GetSelectedCamera(allowGimmickCamera);
					if (selectedCamera != null)
					{
						result = selectedCamera;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// The per-hand arrays are indexed by (int)handType, so only L and R are accepted. Clearing
		/// checkSelect_ here means that PostGimmickHit keeps the current selection only if
		/// checkSelect_ is set true in between.
		/// </summary>
		public void PreGimmickHit(global::Delta.Device.HandControllerBase.HandType handType)
		{
			if (handType != global::Delta.Device.HandControllerBase.HandType.L && handType != global::Delta.Device.HandControllerBase.HandType.R)
			{
				return;
			}
			this.checkSelect_[(int)handType] = false;
		}
		public void PostGimmickHit(global::Delta.Device.HandControllerBase.HandType handType, bool useMouseParameter, Vector3 mousePos, bool mouseTrigger, bool mousePush)
		{
			if (handType != global::Delta.Device.HandControllerBase.HandType.L && handType != global::Delta.Device.HandControllerBase.HandType.R)
			{
				return;
			}
			// While the mouse is held, pushTime_ accumulates and the press point from pushPos_ is
			// compared with the current point. Pressing at (100,100) and dragging to (115,115)
			// gives a distance of about 21.2, which is over 20, so pushFocusOut_ is set. It stays
			// set, and blocks timing updates, until the button is released.
			int num = (int)handType;
			if (!mousePush)
			{
				this.pushFocusOut_[num] = false;
			}
			if (useMouseParameter && !this.pushFocusOut_[num])
			{
				if (mouseTrigger)
				{
					this.pushPos_[num] = mousePos;
				}
				else if (mousePush)
				{
					this.pushTime_[num] += Time.deltaTime;
					if (Vector3.Distance(mousePos, this.pushPos_[num]) > 20f)
					{
						this.pushFocusOut_[num] = true;
					}
				}
				else
				{
					// Releasing resets the accumulated hold time. The focus-out flag was already
					// cleared above, because mousePush is false.
					this.pushTime_[num] = 0f;
				}
			}
			// Drops the hand's selection when nothing confirmed it this frame or the pointer
			// dragged away. An inactive selected object is neither unselected nor cleared.
			if (!this.checkSelect_[num] || this.pushFocusOut_[num])
			{
				if (this.currentSelect_[num] != null && this.currentSelect_[num].activeSelf)
				{
					Unselect(this.currentSelect_[num]);
					this.currentSelect_[num] = null;
				}
			}
			// Resetting checkSelect_ after the check means a selection has to be confirmed again
			// each frame.
			this.checkSelect_[num] = false;
		}
		/// <summary>
		/// The PDF URL is overridden only for a non-empty path. The override name then goes to the
		/// first PDF display with this gimmick name, and an empty filename ends the search without
		/// renaming anything.
		/// </summary>
		public void SetOverridePDFInfo(int contentNum, string gimmickName, string path, string filename, int thumbnail)
		{
			int bankAssign = GetBankAssign(contentNum, gimmickName);
			if (!string.IsNullOrEmpty(path))
			{
				OverridePDFURL(bankAssign, WebRequestManager.GetResourceURL() + "gimmick_content/download/pdf/" + path);
			}
			using (List<IW_PDFDisplay>.Enumerator enumerator = this.pdfDisplayList_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_PDFDisplay iw_PDFDisplay = enumerator.Current;
					if (iw_PDFDisplay.GimmickName == gimmickName)
					{
						if (string.IsNullOrEmpty(filename))
						{
							break;
						}
						iw_PDFDisplay.SetOverrideName(filename, contentNum);
						return;
					}
				}
			}
		}
		/// <summary>
		/// Builds the thumbnail download URL from the resource base, a fixed path, the constant 1
		/// written as text, and the given path.
		/// </summary>
		public static string GetThumbnailURL(string path)
		{
			return WebRequestManager.GetResourceURL() + "gimmick_content/download/thumbnail/" + 1.ToString() + "/" + path;
		}
		/// <summary>
		/// Acts only on the first PDF display with the matching name. If that display does not show
		/// a thumbnail, the search stops without changes. The page is set before OverrideRegist,
		/// and the cache file name is derived from the URL before the download is queued under that
		/// name.
		/// </summary>
		public void SetThumbnailDownloadURLByPdfGimmick(int contentNum, string gimmickName, string path, int thumbnail)
		{
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			string thumbnailURL = GetThumbnailURL(path);
			using (List<IW_PDFDisplay>.Enumerator enumerator = this.pdfDisplayList_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_PDFDisplay iw_PDFDisplay = enumerator.Current;
					if (iw_PDFDisplay.GimmickName == gimmickName)
					{
						if (!iw_PDFDisplay.IsThumbnail)
						{
							break;
						}
						iw_PDFDisplay.ThumbnailPage = thumbnail;
						GetPDFThumbnailCacheManager().OverrideRegist(iw_PDFDisplay, contentNum, thumbnail);
						string fileName;
						uint lifetime;
						PDFOverrideURLtoFileName(thumbnailURL, out fileName, out lifetime);
						iw_PDFDisplay.ThumbnailFileName = fileName;
						AddPDFThumbnailDownloadURL(thumbnailURL, fileName, lifetime);
						return;
					}
				}
			}
		}
		/// <summary>
		/// Unlike the Set*Action methods below, this updates only the first thumbnail with the
		/// matching name. It gets the derived file name and URL before its download is queued.
		/// </summary>
		public void SetThumbnailDownloadURLByThumbnailGimmick(int contentNum, string gimmickName, string path, int thumbnail)
		{
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			string thumbnailURL = GetThumbnailURL(path);
			using (List<IW_Thumbnail>.Enumerator enumerator = this.WorldThumbnails.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					if (iw_Thumbnail.GimmickName == gimmickName)
					{
						string fileName;
						uint lifetime;
						PDFOverrideURLtoFileName(thumbnailURL, out fileName, out lifetime);
						iw_Thumbnail.ThumbnailFileName = fileName;
						iw_Thumbnail.ThumbnailURL = thumbnailURL;
						AddNewThumbnailDownloadURL(thumbnailURL, fileName, lifetime, false, null);
						return;
					}
				}
			}
		}
		/// <summary>
		/// Every thumbnail sharing the name is reset, not just the first, and for a world message
		/// the video selector restarts once per match.
		/// </summary>
		public void ResetThumbnailAction(string gimmickName, bool isWorldMessage = false)
		{
			using (List<IW_Thumbnail>.Enumerator enumerator = this.worldThumnails_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					if (iw_Thumbnail.GimmickName == gimmickName)
					{
						ChangeWildcardDefault(iw_Thumbnail);
						this.ResetThumbnail(iw_Thumbnail);
						if (isWorldMessage)
						{
							this.ReStartVideoSelectorInitCoroutine();
						}
					}
				}
			}
		}
		/// <summary>
		/// Each thumbnail with the matching name is switched to PDF. Unmanaged ones are then turned
		/// off through the on/off manager, and the video selector restarts once per match when this
		/// comes from a world message. The setters that follow share this pattern.
		/// </summary>
		public void SetThumbnailPdfAction(string gimmickName, string pdfPath, bool isSave, bool isSync, bool isAvailableToAllUsers, bool isWorldMessage = false)
		{
			string pdfURL = WebRequestManager.GetResourceURL() + "gimmick_content/download/pdf/" + pdfPath;
			using (List<IW_Thumbnail>.Enumerator enumerator = this.worldThumnails_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					if (iw_Thumbnail.GimmickName == gimmickName)
					{
						ChangeWildcardToPDF(iw_Thumbnail, pdfURL, isSave, isSync, isAvailableToAllUsers);
						if (iw_Thumbnail.IsUnmanage)
						{
							this.thumbnailOnOffManager_.ThumbnailUnManageOnOff(iw_Thumbnail.gameObject, false);
						}
						if (isWorldMessage)
						{
							this.ReStartVideoSelectorInitCoroutine();
						}
					}
				}
			}
		}
		public void SetThumbnailMovieAction(GimmickSettingPopup.GimmickType gimmickType, string gimmickName, float playRange, bool isSync, bool isLoop, bool isAutoPlay = false, bool isWorldMessage = false)
		{
			using (List<IW_Thumbnail>.Enumerator enumerator = this.worldThumnails_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					if (iw_Thumbnail.GimmickName == gimmickName)
					{
						ChangeWildcardToADVPro(gimmickType, iw_Thumbnail, gimmickName, playRange, isSync, isLoop, isAutoPlay, isWorldMessage);
						if (iw_Thumbnail.IsUnmanage)
						{
							this.thumbnailOnOffManager_.ThumbnailUnManageOnOff(iw_Thumbnail.gameObject, false);
						}
						if (isWorldMessage)
						{
							this.ReStartVideoSelectorInitCoroutine();
						}
					}
				}
			}
		}
		public void SetThumbnailWebviewAction(string gimmickName, string openUrl, bool isWorldMessage = false)
		{
			using (List<IW_Thumbnail>.Enumerator enumerator = this.worldThumnails_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					if (iw_Thumbnail.GimmickName == gimmickName)
					{
						ChangeWildcardToWebView(iw_Thumbnail, openUrl);
						if (iw_Thumbnail.IsUnmanage)
						{
							this.thumbnailOnOffManager_.ThumbnailUnManageOnOff(iw_Thumbnail.gameObject, false);
						}
						if (isWorldMessage)
						{
							this.ReStartVideoSelectorInitCoroutine();
						}
					}
				}
			}
		}
		public void SetThumbnailBrowserAction(string gimmickName, string openUrl, bool isWorldMessage = false)
		{
			using (List<IW_Thumbnail>.Enumerator enumerator = this.worldThumnails_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					if (iw_Thumbnail.GimmickName == gimmickName)
					{
						ChangeWildcardToBrowser(iw_Thumbnail, openUrl);
						if (iw_Thumbnail.IsUnmanage)
						{
							this.thumbnailOnOffManager_.ThumbnailUnManageOnOff(iw_Thumbnail.gameObject, false);
						}
						if (isWorldMessage)
						{
							this.ReStartVideoSelectorInitCoroutine();
						}
					}
				}
			}
		}
		public void SetThumbnailImageAction(string gimmickName, string imagePath, bool isFullScreen, float dispImageRange, bool isWorldMessage = false)
		{
			// The image URL uses the download root directly, without the pdf or thumbnail segment
			// used elsewhere.
			string imageURL = WebRequestManager.GetResourceURL() + "gimmick_content/download/" + imagePath;
			using (List<IW_Thumbnail>.Enumerator enumerator = this.worldThumnails_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					if (iw_Thumbnail.GimmickName == gimmickName)
					{
						ChangeWildcardToImage(iw_Thumbnail, isFullScreen, imageURL, dispImageRange);
						if (iw_Thumbnail.IsUnmanage)
						{
							this.thumbnailOnOffManager_.ThumbnailUnManageOnOff(iw_Thumbnail.gameObject, false);
						}
						if (isWorldMessage)
						{
							this.ReStartVideoSelectorInitCoroutine();
						}
					}
				}
			}
		}
		public void SetThumbnailShareCameraAction(string gimmickName, float range, int bitrate, bool isAvailableToAllUsers, bool isWorldMessage = false)
		{
			using (List<IW_Thumbnail>.Enumerator enumerator = this.worldThumnails_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					if (iw_Thumbnail.GimmickName == gimmickName)
					{
						ChangeWildcardToShareCamera(iw_Thumbnail, range, bitrate, isAvailableToAllUsers);
						if (iw_Thumbnail.IsUnmanage)
						{
							this.thumbnailOnOffManager_.ThumbnailUnManageOnOff(iw_Thumbnail.gameObject, false);
						}
						if (isWorldMessage)
						{
							this.ReStartVideoSelectorInitCoroutine();
						}
					}
				}
			}
		}
		/// <summary>
		/// Builds the PDF URL the same way as SetThumbnailPdfAction and passes false as the third
		/// argument to ChangeWildcardToPikeViewer.
		/// </summary>
		public void SetThumbnailPikeViewerAction(string gimmickName, string pdfPath, string openUrl, bool isWorldMessage = false)
		{
			string pdfURL = WebRequestManager.GetResourceURL() + "gimmick_content/download/pdf/" + pdfPath;
			using (List<IW_Thumbnail>.Enumerator enumerator = this.worldThumnails_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					if (iw_Thumbnail.GimmickName == gimmickName)
					{
						ChangeWildcardToPikeViewer(iw_Thumbnail, pdfURL, false, openUrl);
						if (iw_Thumbnail.IsUnmanage)
						{
							this.thumbnailOnOffManager_.ThumbnailUnManageOnOff(iw_Thumbnail.gameObject, false);
						}
						if (isWorldMessage)
						{
							this.ReStartVideoSelectorInitCoroutine();
						}
					}
				}
			}
		}
		/// <summary>
		/// Clears TryPlay on web video players that also carry an IW_Thumbnail. It then restarts
		/// VideoSelector.main only if a coroutine was already stored, so nothing starts when none
		/// was running.
		/// </summary>
		private void ReStartVideoSelectorInitCoroutine()
		{
			if (SingletonMonoBehaviour<IW_Bridge>.Instance == null)
			{
				return;
			}
			using (List<IW_WebVideoPlayer>.Enumerator enumerator = this.webVideoPlayerList_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_WebVideoPlayer iw_WebVideoPlayer = enumerator.Current;
					if (!(iw_WebVideoPlayer.GetComponent<IW_Thumbnail>() == null) && iw_WebVideoPlayer.TryPlay)
					{
						iw_WebVideoPlayer.TryPlay = false;
					}
				}
			}
			IW_Bridge instance = SingletonMonoBehaviour<IW_Bridge>.Instance;
			if (instance.videoSelectorInitCoroutine != null)
			{
				Coroutine value = instance.videoSelectorInitCoroutine;
				instance.StopCoroutine(value);
				instance.videoSelectorInitCoroutine = instance.StartCoroutine(VideoSelector.main(instance));
			}
		}
		/// <summary>
		/// For thumbnails whose web video player has this monitor name, showing swaps the player's
		/// own renderer for its monitor mesh and passes true to the on/off manager, and hiding
		/// reverses all three. Null thumbnails are skipped.
		/// </summary>
		public void SwitchDispWebVideoScreen(string monitorName, bool isDisp)
		{
			using (List<IW_Thumbnail>.Enumerator enumerator = this.worldThumnails_.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IW_Thumbnail iw_Thumbnail = enumerator.Current;
					IW_WebVideoPlayer component;
					if (!(iw_Thumbnail == null))
					{
						if (iw_Thumbnail.TryGetComponent<IW_WebVideoPlayer>(out component) && component.MonitorName == monitorName)
						{
							if (isDisp)
							{
								this.GetThumbnailOnOffManager().ThumbnailUnManageOnOff(component.gameObject, true);
								component.GetComponent<MeshRenderer>().enabled = false;
								component.MonitorMesh.gameObject.SetActive(true);
							}
							else
							{
								this.GetThumbnailOnOffManager().ThumbnailUnManageOnOff(component.gameObject, false);
								component.GetComponent<MeshRenderer>().enabled = true;
								component.MonitorMesh.gameObject.SetActive(false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Packs the gimmick and its actions into a holder-check record for SendHolder, which also
		/// receives the actions array directly.
		/// </summary>
		private void CheckHolder(IW_GimmickBase gimmick, IW_GimmickActionCluster[] actions)
		{
			IW_BridgeGimmick.GimmickHolderCheck gimmickHolderCheck = new IW_BridgeGimmick.GimmickHolderCheck();
			gimmickHolderCheck.Gimmick = gimmick;
			gimmickHolderCheck.Action = actions;
			SendHolder(gimmickHolderCheck, actions);
		}

		/// <summary>
		/// When the gimmick needs casting, the colour is only sent, not set here. Otherwise it is
		/// applied directly to each receiver. BINARY cast type selects the binary send form.
		/// </summary>
		private void SetColorAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
		{
			IW_GimmickAction_SetColor imw_GimmickAction_SetColor = (IW_GimmickAction_SetColor)action;
			foreach (GameObject gameObject in imw_GimmickAction_SetColor.GetReceiver())
			{
				if (NeedCast(gimmick))
				{
					SendColor(gameObject, imw_GimmickAction_SetColor.color, gimmick.CastType == IW_CastType.BINARY);
				}
				else
				{
					SetColor(gameObject, imw_GimmickAction_SetColor.color);
				}
			}
		}

		/// <summary>
		/// A target object supplies its world position, read once so every receiver gets the same
		/// point. Without one, setPos_ is used, and the flag passed on is true only when
		/// isWorldPos_ is false.
		/// </summary>
		private void SetPosAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
		{
			IW_GimmickAction_Pos imw_GimmickAction_Pos = (IW_GimmickAction_Pos)action;
			GameObject targetObject_ = imw_GimmickAction_Pos.targetObject_;
			List<GameObject> receiver = imw_GimmickAction_Pos.GetReceiver();
			bool flag = false;
			Vector3 vector = Vector3.zero;
			if (targetObject_ == null)
			{
				if (!imw_GimmickAction_Pos.isWorldPos_)
				{
					flag = true;
				}
				vector = imw_GimmickAction_Pos.setPos_;
			}
			else
			{
				vector = targetObject_.transform.position;
			}
			foreach (GameObject gameObject in receiver)
			{
				// Casting gimmicks apply the position locally and also send it, unlike
				// SetColorAction, which only sends.
				if (NeedCast(gimmick))
				{
					SetPosition(gameObject, vector, flag);
					SendPosition(gameObject, vector, flag, gimmick.CastType == IW_CastType.BINARY);
				}
				else
				{
					SetPosition(gameObject, vector, flag);
				}
			}
		}

		/// <summary>
		/// A missing slide gimmick ends the action. Casting sends sync data instead of applying it,
		/// and the local path uses the slide's current SlideIdx.
		/// </summary>
		private void SetSlideAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
		{
			IW_GimmickAction_Slide imw_GimmickAction_Slide = (IW_GimmickAction_Slide)action;
			IW_Slide slideGimmick_ = imw_GimmickAction_Slide.slideGimmick_;
			if (slideGimmick_ == null)
			{
				return;
			}
			if (NeedCast(gimmick))
			{
				SendSlideSyncData(slideGimmick_, imw_GimmickAction_Slide.slideType_, gimmick.CastType == IW_CastType.BINARY);
				return;
			}
			SetSlideData(imw_GimmickAction_Slide.slideType_, slideGimmick_, slideGimmick_.SlideIdx);
		}

		/// <summary>
		/// A missing sound component ends the action. InterpretSoundAction fills all the playback
		/// parameters, which then go either to the broadcast send or to local SetSoundData.
		/// </summary>
		private void SetSoundAction(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
		{
			IW_GimmickAction_AudioChange imw_GimmickAction_AudioChange = (IW_GimmickAction_AudioChange)action;
			if (imw_GimmickAction_AudioChange._soundData == null)
			{
				return;
			}
			int initTime;
			double unixTime;
			float startPoint;
			float endPoint;
			uint reverbIndex;
			bool isSync;
			IW_Sound.eSET_TYPE type;
			bool loop;
			this.InterpretSoundAction(imw_GimmickAction_AudioChange._soundData, imw_GimmickAction_AudioChange, out initTime, out unixTime, out startPoint, out endPoint, out reverbIndex, out isSync, out type, out loop);
			if (type != ~IW_Sound.eSET_TYPE.PHYSICAL_REVERB)
			{
				if (NeedCast(gimmick))
				{
					SendSyncSoundData(imw_GimmickAction_AudioChange._soundData.gameObject, startPoint, isSync, unixTime, initTime, endPoint, reverbIndex, type, loop, gimmick.CastType == IW_CastType.BINARY);
					return;
				}
				SetSoundData(imw_GimmickAction_AudioChange._soundData, startPoint, reverbIndex, isSync, unixTime, initTime, endPoint, type, loop);
			}
		}
	}
}
