/*
 * Routes gimmick triggers from several inputs through one gate: per-hand ray selection and
 * interaction, collisions, enable events, timers and external calls, plus the per-frame Update and
 * LateUpdate polling. Pointer selection picks the first non-area collider hit by a ray, finds the
 * gimmick on it or on an ancestor, and checks interaction distance, room authority and platform
 * before storing it per hand in currentSelect_. A later UpdateGimmickExecute call runs the
 * INTERACT trigger on that stored selection and, where allowed, on its children. Every
 * ExecuteTrigger overload applies the same null, authority and platform checks before handing
 * actions to ExecuteTriggerInside. ExecuteTriggerInside either routes them through CheckHolder or
 * runs them directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Update;
using Delta;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.VtClient.Gimmick;
using Frontier.VtClient.Gimmick;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.VtClient.Gimmick
{
	/// <summary>
	/// ギミックを管理するクラス
	/// </summary>
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		/// <summary>
		/// Runs only the first OBJECT_DESTROY action found on the gimmick under pikeCreatedBook_.
		/// </summary>
		public void DestroyPikeBook()
		{
			if (pikeCreatedBook_ != null)
			{
				var gimmick = pikeCreatedBook_.GetComponentInChildren<IW_GimmickBase>();
				var action = FindAction(gimmick, IW_GimmickActionType.OBJECT_DESTROY);
				if (action.Length != 0)
				{
					Debug.Log("削除アクション実行");
					ExecuteTrigger(gimmick, action[0]);
				}
				// The reference is cleared even when no destroy action was found, so a second call
				// does nothing.
				pikeCreatedBook_ = null;
			}
		}

		/// <summary>
		/// Finds the createActionList entry whose ObjectCreate action has this same instance as
		/// createObject_. The match is by reference and its list position becomes the index. If a
		/// request entity comes back, addId is stored as anyId_ and also as the buffer's 64-bit
		/// parameter. Returns false when there are no world parameters, no match, or no entity.
		/// </summary>
		public bool CallDynamicGimmick_PresentBox(GameObject instance,Vector3 pos,int addId)
		{
			if(worldParamter_ == null)
			{
				return false;
			}

			var index = worldParamter_.createActionList.FindIndex(
				e => e != null &&
				instance == e.GetComponent<IW_GimmickAction_ObjectCreate>().createObject_);
			
			if(index < 0)
			{ 
				return false;
			}
			var reqEntity = RequestDynamicObjectEntity(instance,index,pos,false);
			if(reqEntity != null)
			{
				reqEntity.anyId_ = addId;
				AddDynamicCreateBuffer(reqEntity, "", (ulong)addId, null,null);
				return true;
			}

			return false;
		}

		//SETメソッドが他スクリプトから呼ばれるので、絶対にこの呼び方はすること
		public void AddDynamicCreateBuffer(REQUESTRIST_ list, string strParam, ulong ui64Param, int[] iParam, IW_DynamicCreateObjectBase.EntityDelegate entityDelg)
		{
			if (list == null)
			{
				Debug.Log("リストがnullです");
				return;
			}

			// A new buffer replaces whatever dynamicObjectBuffer the list already held, and
			// entityID_ always starts at 0.
			IW_DynamicCreateObjectBase.DynamicObjectBuffer buffer = new IW_DynamicCreateObjectBase.DynamicObjectBuffer();

			buffer.entityID_ = 0;
			buffer.str_ = strParam;
			buffer.i32_ = iParam;
			buffer.ui64_ = ui64Param;
			buffer.entityDelegate_ = entityDelg;

			list.dynamicObjectBuffer = buffer;
		}

		//chat scale
		public void CallPickableChatScale(float rate, Device.HandControllerBase.HandType handType)
		{
			// The rate is a delta added to the current scale. For example, 0.4 plus 0.3 gives 0.7,
			// while 0.6 minus 0.3 is clamped up to 0.5. The clamped value is kept even when no
			// hand holds a chat object.
			chatScaleRate_ = Mathf.Clamp(chatScaleRate_ + rate, 0.5f, CHAT_SCALE_MAX);
			// Only hand values 1 and 2 are used as pickupObject_ indexes. Any other value changes
			// the scale but executes nothing.
			if (0 < (int)handType && (int)handType < 3)
			{
				if (pickupObject_[(int)handType] != null && pickupObject_[(int)handType].GetComponent<IW_PickupableChat>() != null)
				{
					var chatPickInfoAction = pickupObject_[(int)handType].GetComponent<IW_PickupableChat>().GetChatPickInfoAction(1, chatScaleRate_);
					if (chatPickInfoAction != null)
					{
						Debug.Log("ChatPickInfo実行します");
						ExecuteTrigger(pickupObject_[(int)handType].GetComponent<IW_Pickup>(), chatPickInfoAction);
					}
				}
				else
				{
					//左右どちらもつかめていない
					IWLog.Log("");
				}
			}
		}

		public void CallPickupTest(Device.HandControllerBase.HandType handType)
		{
			if (0 < (int)handType && (int)handType < 3)
			{
				if (pickupObject_[(int)handType] != null)
				{
					var setTextAction = pickupObject_[(int)handType].GetComponent<IW_PickupableChat>().GetTextAction("テストテキスト");
					if (setTextAction != null)
					{
						Debug.Log("setText実行します");
						ExecuteTrigger(pickupObject_[(int)handType].GetComponent<IW_Pickup>().GetComponent<IW_Pickup>(), setTextAction);
					}
					// Runs after the text action with the fixed arguments 1 and 2.
					var chatPickInfoAction = pickupObject_[(int)handType].GetComponent<IW_PickupableChat>().GetChatPickInfoAction(1, 2);
					if (chatPickInfoAction != null)
					{
						Debug.Log("ChatPickInfo実行します");
						ExecuteTrigger(pickupObject_[(int)handType].GetComponent<IW_Pickup>(), chatPickInfoAction);
					}
				}
				else
				{
					//左右どちらもつかめていない
					IWLog.Log("");
				}
			}
		}

		/// <summary>
		/// The checks run in this fixed order every frame. The two menu checks run only after the
		/// bridge reports EndGimmickSetting.
		/// </summary>
		private void Update()
		{
			CheckKey();
			CheckSchedule();
			CheckValue();
			CheckDynamicObject();
			CheckPDFObject();
			CheckThumbnail();
			CheckPickup();
			CheckPDFFullScreen();
			CheckPlayVideoArea();
			CheckPlayShareCameraArea();
			CheckSaveDataUpdate();
			if (SingletonMonoBehaviour<Delta.VtClient.IW_Bridge>.Instance.EndGimmickSetting)
			{
				CheckDispVideoPlayerMenu();
				CheckDispShareCameraPlayMenu();
			}
			// Runs once, on the first frame where server time has passed the room-init time.
			// Clearing IsGimmickTimeSet stops it from repeating.
			if (IsGimmickTimeSet && ServerTimeInRoomInit < IWTime.ServerTime)
			{
				ServerTimeStep = ServerTimerCheckStep.Normal;
				IWTime.SetGimmickInitTime();
				RegistScheduleBaseTime();
				IsGimmickTimeSet = false;
			}
			// Each poller receives the frame delta and itself.
			foreach (var polling in pollings_)
			{
				if (polling != null)
				{
					polling.Polling(Time.deltaTime, polling);
				}
			}
		}

		/// <summary>
		/// The PDF late check runs before the camera bank's LateExecute.
		/// </summary>
		private void LateUpdate()
		{
			LateCheckPDFObject();

			if (cameraBank_ != null && cameraBank_.TryGetComponent(out IW_SceneCameraBank bank))
			{
				bank.LateExecute();
			}
		}

		public IW_SceneCameraBank GetSceneCameraBank()
		{
			if (cameraBank_ != null && cameraBank_.TryGetComponent(out IW_SceneCameraBank bank))
			{
				return bank;
			}
			return null;
		}

		// 出入り口からの入退室可能エリアならtrue
		private bool CheckEntryAuthorityArea(IW_EntryAuthorityArea area)
		{
			var authType = SingletonMonoBehaviour<UserInfoManager>.getInstance.userRoomAuthority;
			// Bitmask test, shown with illustrative numbers: an area mask of 6 and a user
			// authority value of 2 share a bit, so entry is allowed.
			if ((area.EnableAuthorityType_s32 & (Int32)authType) > 0)
			{
				return true;
			}
			return false;
		}

		//ギミック衝突
		public bool GimmickCollisionEnter(IW_GimmickBase rThis, IW_GimmickTriggerType trigger)
		{
			// Collisions are ignored while any warp is in progress.
			if (SingletonMonoBehaviour<MoveManager>.Instance.NowWarping > 0)
			{
				return false;
			}

			// avatarHitObj_ changes only when the trigger passed the authority and platform gates.
			var success = ExecuteTrigger(rThis, trigger);
			if (success)
			{
				if (trigger == IW_GimmickTriggerType.COLLISION_ENTER)
				{
					avatarHitObj_ = rThis.gameObject;
				}
				else if (trigger == IW_GimmickTriggerType.COLLISION_EXIT)
				{
					avatarHitObj_ = null;
				}
			}
			// Returns true whenever not warping, whatever ExecuteTrigger returned.
			return true;
		}

		/// <summary>
		/// ギミック登録 トリガータイマー(レコーダー用)
		/// </summary>
		private void GimmickTimerEnter(IW_GimmickBase rThis, IW_GimmickTrigger_OnTimer timerTrigger)
		{
			ExecuteTrigger(rThis, timerTrigger);
		}

		/// <summary>
		/// ギミック登録 トリガーオンエネーブル(レコーダー用)
		/// </summary>
		private void GimmickOnEnable(IW_GimmickBase rThis)
		{
			// If FindTrigger throws, the error is logged and trigs stays null, so no trigger runs.
			// The cast type is still set and restored.
			List<IW_GimmickTriggerCluster> trigs = null;
			try
			{
				trigs = rThis.FindTrigger(IW_GimmickTriggerType.ON_ENABLE);
			}
			catch (System.Exception e)
			{
				Debug.LogError(e);
			}
			// The cast type is switched to LOCAL_ONLY only while the ON_ENABLE triggers run, then
			// put back.
			var oldCastType = rThis.CastType;
			rThis.SetCastType(IW_CastType.LOCAL_ONLY);
			if (trigs != null)
			{
				foreach (var trig in trigs)
				{
					ExecuteTrigger(rThis, trig);
				}
			}
			rThis.SetCastType(oldCastType);
		}

		/// <summary>
		/// Like the action-array variant and the dropdown read below, this returns without work
		/// while enableInteract_ is true.
		/// </summary>
		private void GimmickExternalExecute(IW_GimmickBase rThis, IW_GimmickTriggerType trigger)
		{
			if (enableInteract_)
			{
				return;
			}
			ExecuteTrigger(rThis, trigger);
		}

		private void GimmickExternalExecuteAction(IW_GimmickBase rThis, IW_GimmickActionCluster[] actions)
		{
			if (enableInteract_)
			{
				return;
			}
			ExecuteTrigger(rThis, actions);
		}

		/// <summary>
		/// val is left untouched whenever false is returned.
		/// </summary>
		private bool ExtractionDropdownValue(GameObject obj, ref int val)
		{
			if (enableInteract_)
			{
				return false;
			}

			if (obj == null)
			{
				return false;
			}
			var dropdown = obj.GetComponent<Dropdown>();
			if (dropdown == null)
			{
				return false;
			}
			val = dropdown.value;
			return true;
		}

		/// <summary>
		/// Starts at the parent, not baseObj itself, and climbs upward. The nearest ancestor whose
		/// child colliders include this collider wins.
		/// </summary>
		private IW_GimmickBase FindParentGimmick(GameObject baseObj, Collider collider)
		{
			var parentTransform = baseObj.transform.parent;
			while (parentTransform != null)
			{
				foreach (var parentComp in parentTransform.gameObject.GetComponents<IW_GimmickBase>())
				{
					if (parentComp.GetComponentsInChildren<Collider>().Contains(collider))
					{
						return parentComp;
					}
				}
				parentTransform = parentTransform.parent;
			}
			return null;
		}

		public bool UpdateGimmickSelect(Ray ray, bool isHitUI, out Vector3 hitPos, Device.HandControllerBase.HandType handType, float rayLength = 10.0f)
		{
			return UpdateGimmickSelect(ray, isHitUI, out hitPos, handType, rayLength, false, Vector3.zero, false);
		}

		/// <summary>
		/// Hand L maps to slot 1 and any other non-None hand to slot 2. hitPos stays zero unless a
		/// gimmick is selected.
		/// </summary>
		public bool UpdateGimmickSelect(Ray ray, bool isHitUI, out Vector3 hitPos, Device.HandControllerBase.HandType handType, float rayLength, bool useParam, Vector3 mousePos, bool isDownMoment)
		{
			hitPos = Vector3.zero;
			if (handType == Device.HandControllerBase.HandType.None)
			{
				Debug.LogError($"UpdateGimmickSelect : unknown device {handType}");
				return false;
			}
			if (enableInteract_)
			{
				return false;
			}

			//マウスカーソルとのレイキャストをして、ギミックの選択を実行
			//UI操作の場合はここに入らない
			//何かしらのUIにカーソルが乗っている場合(UIの裏でギミックがあったとしても)はこちらにこない
			//UIEventSystemに処理とばされる


			if (!SingletonMonoBehaviour<MoveManager>.HasInstance || SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform == null)
			{
				return false;
			}
			Vector3 avaPos = SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position;
			int index = (handType == Device.HandControllerBase.HandType.L) ? 1 : 2;

			IW_GimmickBase selectGimmick = null;
			GameObject target = null;
			hitObj_ = null;

			if (isHitUI == false && pushFocusOut_[index] == false)
			{

				// Hits on the Ignore Raycast and Player layers are excluded.
				var raycastHits = Physics.RaycastAll(ray, Mathf.Infinity, ~LayerMask.GetMask("Ignore Raycast", "Player"));//Player含まなくていいはず

				// Hits are taken nearest first. Area colliders are skipped, but the first non-area
				// hit ends the loop, so a nearer plain collider hides gimmicks behind it.
				foreach (var rayhit in raycastHits.OrderBy(rayhit => rayhit.distance))
				{
					if (rayhit.collider.gameObject.GetComponent<IW_AreaBase>() != null)
					{
						continue;
					}

					// With no gimmick on the hit object, the array is grown from zero to one slot
					// to hold the ancestor gimmick found by FindParentGimmick.
					var gimmicks = rayhit.collider.gameObject.GetComponents<IW_GimmickBase>();
					if(gimmicks.Length == 0)
					{
						var parentGimmickBase = FindParentGimmick(rayhit.collider.gameObject, rayhit.collider);
						if(parentGimmickBase != null)
						{
							System.Array.Resize<IW_GimmickBase>(ref gimmicks, gimmicks.Length + 1);
							gimmicks[0] = parentGimmickBase;
						}
					}

					// Distance is measured from the avatar to the collider object's position, not
					// to the hit point.
					float distance = Vector3.Distance(avaPos, rayhit.collider.gameObject.transform.position);
					foreach (var comp in gimmicks)
					{
						// Distance below 0 means no limit, 0 means the DISTANCE_CLICK limit, and a
						// positive value is its own limit. For example, Distance 3 with the avatar
						// 5 units away is rejected.
						if (comp != null && comp.IsOnInteractGimmick() && 
								((comp.Distance < 0f) || 
							 (!(comp.Distance == 0 && DISTANCE_CLICK < distance) && 
								!(comp.Distance > 0 && comp.Distance < distance))))
						{
							//ギミックディスタンス外ならスルー
							//DISTANCE_CLICKを基本値　ディスタンスが0なら基本値を参照する
							//ディスタンスが-1なら無制限
							if (comp.IsEnableSelectableArea())
							{
								// A failed authority or platform check moves on to the next
								// gimmick on the same object.
								if (!CheckRoomInfo(comp.GetAuthority()))
								{
									continue;
								}
								if(!CheckPlatform(comp.GetPlatformId()))
								{
									continue;
								}
								selectGimmick = comp;
								target = comp.gameObject;
								hitPos = rayhit.point;
								hitObj_ = comp.gameObject;
								break;
							}
						}
					}
					break;
				}
			}

			// The old selection is unselected only if it changed and is still active. Select is
			// called again every time a target exists, even an unchanged one.
			if (target != currentSelect_[index] &&
				currentSelect_[index] != null &&
				currentSelect_[index].activeSelf == true)
			{
				Unselect(currentSelect_[index]);
			}
			currentSelect_[index] = null;
			if (target != null && selectGimmick != null)
			{
				currentSelect_[index] = target;
				Select(currentSelect_[index]);
			}
			// checkSelect_ is marked for this hand whether or not anything was selected.
			checkSelect_[index] = true;
			
			return currentSelect_[index] != null;
		}

		public bool IsHittingGimmick(Device.HandControllerBase.HandType handType)
		{
			if (handType == Device.HandControllerBase.HandType.None)
			{
				return false;
			}
			int index = (handType == Device.HandControllerBase.HandType.L) ? 1 : 2;

			return currentSelect_[index] != null;
		}

		/// <summary>
		/// Records the hand in HandType before executing that hand's current selection.
		/// </summary>
		public bool UpdateGimmickExecute(Device.HandControllerBase.HandType handType)
		{
			bool isExec = false;
			if (handType == Device.HandControllerBase.HandType.None)
			{
				return isExec;
			}
			HandType = handType;
			int index = (handType == Device.HandControllerBase.HandType.L) ? 1 : 2;
			if (currentSelect_[index] != null)
			{
				InteractGimmickExecRecursive(currentSelect_[index], ref isExec);
			}

			return isExec;
		}

		/// <summary>
		/// isexec becomes true if any INTERACT trigger passed its gates. Children are visited
		/// unless some gimmick here has InteractChild off, and objects without gimmicks always pass
		/// through to their children.
		/// </summary>
		private void InteractGimmickExecRecursive(GameObject execTarget, ref bool isexec)
		{
			bool isRecurse = true;
			var gimmicks = execTarget.GetComponents<IW_GimmickBase>();
			foreach (var obj in gimmicks)
			{
				if (obj != null)
				{
					if (ExecuteTrigger(obj, IW_GimmickTriggerType.INTERACT))
					{
						isexec = true;
					}
					if (!obj.InteractChild)
					{
						isRecurse = false;
					}
				}
			}

			if (isRecurse || gimmicks.Length == 0)
			{
				for (int i = 0; i < execTarget.transform.childCount; ++i)
				{
					InteractGimmickExecRecursive(execTarget.transform.GetChild(i).gameObject, ref isexec);
				}
			}
		}

		#region Interact
		//浅いギミックを探す
		private int ChildShallowGimmickRecursive(int now ,Transform parent)
		{
			// Returns the depth of the shallowest object with a gimmick, counting the start
			// object. If the start has none, one child holds a gimmick and another holds one only
			// in a grandchild, the result is now+1. Int32.MaxValue means none was found.
			if (parent.gameObject.GetComponents<IW_GimmickBase>().Length != 0)
			{
				return now;
			}

			//浅い方から調べる
			int shortHigh = Int32.MaxValue;
			for(int i = 0;i < parent.childCount; i++)
			{
				int current = ChildShallowGimmickRecursive(now + 1,parent.transform.GetChild(i));
				if (current < shortHigh)
				{
					shortHigh = current;
				}
			}

			return shortHigh;
		}

		//浅いギミックを実行するための再帰子供探索
		private void ExecShallowGimmick(int count, Transform parent, ref List<IW_GimmickBase> collection)
		{
			// At count 0, the gimmicks found on this object are collected and the search stops
			// going deeper. Used with the depth from ChildShallowGimmickRecursive, this gathers
			// gimmicks at that depth.
			if (count == 0 )
			{
				var gimmicks = parent.gameObject.GetComponents<IW_GimmickBase>();
				if (gimmicks.Length != 0)
				{
					collection.AddRange(gimmicks);
					return;
				}
			}

			//浅い方から調べる
			for (int i = 0; i < parent.childCount; i++)
			{
				ExecShallowGimmick(count - 1, parent.transform.GetChild(i), ref collection);
			}
		}
		#endregion

		#region GimmickExecute
		/// <summary>
		/// Public entry points that forward to the private ExecuteTrigger overloads with the same
		/// gates.
		/// </summary>
		public bool ExecuteTriggerEntry(IW_GimmickBase gimmick, IW_GimmickTriggerType type)
		{
			return ExecuteTrigger(gimmick, type);
		}

		public bool ExecuteTriggerEntry(IW_GimmickBase gimmick, IW_GimmickActionCluster[] clusters)
		{
			return ExecuteTrigger(gimmick, clusters);
		}

		/// <summary>
		/// NONE allows everyone. The ALL_USER bit admits any role except TEMP, and each other bit
		/// requires an exact role match. For example, MANAGER|HOST admits a HOST but not a TEMP
		/// user. An exception in the checks yields false.
		/// </summary>
		private bool CheckRoomInfo(IW_AuthorityType authType)
		{
			if (authType == IW_AuthorityType.NONE)
			{
				// ERSで権限指定なし
				return true;
			}

			IW_AuthorityType roomUserType = Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.getInstance.userRoomAuthority;
			try
			{
				if ((authType & IW_AuthorityType.ALL_USER) != 0)
				{
					if (roomUserType != IW_AuthorityType.TEMP)
					{
						return true;
					}
				}

				if ((authType & IW_AuthorityType.MANAGER) != 0)
				{
					if (roomUserType == IW_AuthorityType.MANAGER)
					{
						return true;
					}
				}

				if ((authType & IW_AuthorityType.HOST) != 0)
				{
					if (roomUserType == IW_AuthorityType.HOST)
					{
						return true;
					}
				}

				if ((authType & IW_AuthorityType.TEMP) != 0)
				{
					if (roomUserType == IW_AuthorityType.TEMP)
					{
						return true;
					}
				}

			}
			catch (Exception)
			{
			}
			return false;
		}

		private bool CheckPlatform(PlatformGimmickId platform)
		{
			if (platform == PlatformGimmickId.NONE)
			{
				//指定なし
				return true;
			}

			// The PC device checks the PC bit, and every other device type checks the VR bit.
			if (Delta.Core.Utility.SingletonMonoBehaviour<Delta.Device.DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
			{
				if((platform & PlatformGimmickId.PC) != 0)
				{
					return true;
				}
			}
			else
			{
				if((platform & PlatformGimmickId.VR) != 0)
				{
					return true;
				}
			}

			return false;
		}

		//ギミックマネージャからの実行要請
		private bool ExecuteTrigger(IW_GimmickBase gimmick, IW_GimmickTriggerType trigger)
		{
			// True means the gates passed, not that any action exists for this trigger type.
			IW_GimmickActionCluster[] actions = null;
			if (!gimmick)
			{
				return false;
			}

			if (!CheckRoomInfo(gimmick.GetAuthority()))
			{
				return false;
			}

			if (!CheckPlatform(gimmick.GetPlatformId()))
			{
				return false;
			}

			actions = gimmick.GetUnderTriggerAction(trigger);
			ExecuteTriggerInside(gimmick, actions);
			return true;
		}

		private bool ExecuteTrigger(IW_GimmickBase gimmick, IW_GimmickTriggerCluster cluster)
		{
			if (!gimmick || !cluster)
			{
				return false;
			}

			if (!CheckRoomInfo(gimmick.GetAuthority()))
			{
				return false;
			}

			if (!CheckPlatform(gimmick.GetPlatformId()))
			{
				return false;
			}

			List<IW_GimmickActionCluster> clusters = new List<IW_GimmickActionCluster>();
			// Collects the action-cluster component of each entry in the trigger's action list,
			// keeping their order.
			foreach (var cl in cluster.GetActionList())
			{
				clusters.Add(cl.GetComponent<IW_GimmickActionCluster>());
			}
			ExecuteTriggerInside(gimmick, clusters.ToArray());
			return true;
		}

		/// <summary>
		/// Wraps a single cluster into a one-element array so it takes the same path as the others.
		/// </summary>
		private bool ExecuteTrigger(IW_GimmickBase gimmick, IW_GimmickActionCluster cluster)
		{
			if (!gimmick || !cluster)
			{
				return false;
			}

			if (!CheckRoomInfo(gimmick.GetAuthority()))
			{
				return false;
			}

			if (!CheckPlatform(gimmick.GetPlatformId()))
			{
				return false;
			}

			var execCl = new IW_GimmickActionCluster[] { cluster };
			ExecuteTriggerInside(gimmick, execCl);
			return true;
		}

		/// <summary>
		/// A null or empty array returns false before any gate is checked.
		/// </summary>
		private bool ExecuteTrigger(IW_GimmickBase gimmick, IW_GimmickActionCluster[] clusters)
		{
			if (!gimmick || clusters == null || clusters.Length == 0)
			{
				return false;
			}

			if (!CheckRoomInfo(gimmick.GetAuthority()))
			{
				return false;
			}

			if (!CheckPlatform(gimmick.GetPlatformId()))
			{
				return false;
			}

			ExecuteTriggerInside(gimmick, clusters);
			return true;
		}
		#endregion

		/// <summary>
		/// Null or empty actions skip execution, but the local execute components still run
		/// afterwards.
		/// </summary>
		private void ExecuteTriggerInside(IW_GimmickBase gimmick, IW_GimmickActionCluster[] actions)
		{
			if (actions != null && actions.Length > 0)
			{
				// If any action needs a holder while in a room, the whole set goes through
				// CheckHolder. Otherwise it is executed directly.
				if (IWClient.Instance.inRoom &&
					actions.Any(a => a != null && a.NeedHolder))
				{
					CheckHolder(gimmick, actions);
				}
				else
				{
					ExecuteActions(gimmick, actions);
				}
			}
			//アクション実行後
			var comps = gimmick.GetComponents<IW_LocalExecuteComponentBase>();
			// Each IW_LocalExecuteComponentBase on the gimmick runs after the actions are
			// dispatched.
			foreach (var comp in comps)
			{
				comp.Execute();
			}
		}
	}
}
