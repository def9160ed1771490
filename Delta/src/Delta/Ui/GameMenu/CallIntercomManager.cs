/*
 * Runs the intercom call feature of a world as a persistent singleton. Setup creates it, and
 * Initialize fetches the room's intercom list and the local user's role through two web requests;
 * the role decides whether a guest controller or a booth-staff controller is attached. A guest's
 * button press passes a chain of checks against the fetched list and the local clock before an
 * apply message is sent and a waiting popup is shown. The Send methods forward the other call
 * steps as messages tagged with the local character uuid and an intercom name. Broadcast changes
 * patch the list or rebuild the role, and Clear resets state when the world is left.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.Common.Intercom;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
   /// <summary>
   /// The manager lives on the object named MANAGER_OBJ_NAME. The role lookup finds that object by
   /// name to attach controllers, then reads them back with GetComponent on this object.
   /// </summary>
   public class CallIntercomManager : SingletonMonoBehaviour<CallIntercomManager>
    {
        /// <summary>
        /// Half-width of the random x and z offset added to a staff warp target.
        /// </summary>
        private const float RANDAM_RANGE = 1.0f;
        /// <summary>
        /// Horizontal distance beyond which a staff member is warped to the booth.
        /// </summary>
        private const float WARP_LENGTH = 6.0f;
        /// <summary>
        /// Distance in front of the warp marker at which the warp target is placed.
        /// </summary>
        private const float WARP_POINT = 5.0f;
        /// <summary>
        /// Name of the area collider object that Clear destroys when a staff controller is present.
        /// </summary>
        public const string COLLIDER_OBJ_NAME = "IntercomNotWarplArea";
        public const string MANAGER_OBJ_NAME = "CallIntercomManager";
        /// <summary>
        /// Starting value of limitTime_, restored each time a guest places a call.
        /// </summary>
        public const float PUSH_BUTTON_TIME = 20f;
        public const float RE_SEARCH_TIME = 60f;
        public const float RE_CONNECT_TIME = 180f;

        /// <summary>
        /// Set by the role lookup. It stays null until that lookup succeeds, and Clear sets it back
        /// to null.
        /// </summary>
        private NormalUserController normalUserController_;
        private BoothStaffController boothStaffController_;
        /// <summary>
        /// Holds Guest or Staff after the role lookup. Before that it holds the enum's default
        /// value.
        /// </summary>
        private USER_TYPE userType_;
        /// <summary>
        /// Per-intercom settings. The intercom/info request replaces the whole list, and
        /// WorldMessageIntercom patches single entries. The int passed to PushCallIntercom,
        /// NotStaffPopup, ResponseTime and ResetTimeCount is an index into this list.
        /// </summary>
        public List<AreaIntecom> intercomData;
        private PushUserData pushUserData_;
        /// <summary>
        /// Reset to PUSH_BUTTON_TIME on each call a guest places. Other code reads and writes it
        /// through limitTime.
        /// </summary>
        private float limitTime_ = PUSH_BUTTON_TIME;
        /// <summary>
        /// The intercom the current call refers to. SendApply, SendStart, SendReply, SendReset,
        /// SendExitStaff and TimeCountFlag all use it.
        /// </summary>
        private string pushIntecomName_ = "";
        /// <summary>
        /// Warp target transform chosen during the staff role lookup. MoveBoothStaff does nothing
        /// while it is null.
        /// </summary>
        private Transform intercomTransform_;
        /// <summary>
        /// False before the role lookup succeeds and after Clear. Initialize uses it to choose
        /// between fetching data and re-initializing the existing controllers.
        /// </summary>
        private bool isWorld_;
        /// <summary>
        /// A successful role lookup resets it to false.
        /// </summary>
        private bool joinReadFlag_;
        private bool callSetting_;
        /// <summary>
        /// WorldMessageIntercom clears it at the end of every call.
        /// </summary>
        private bool worldMessageFlag_;
        /// <summary>
        /// Blocks repeat presses while the out-of-hours notice is open. PushCallIntercom sets it.
        /// The notice's close callback clears it, and so does a successful role lookup.
        /// </summary>
        private bool notStaffPopupFlag_;
        private bool reConnectFlag_;
        private bool warpObjCheck_;

        public NormalUserController normalUserController
        {
            get { return normalUserController_; }
        }
        public BoothStaffController boothStaffController
        {
            get { return boothStaffController_; }
        }
        public USER_TYPE userType
        {
            get { return userType_; }
        }
        public PushUserData pushUserData
        {
            get { return pushUserData_; }
            set { pushUserData_ = value; }
        }
        public float limitTime
        {
            get { return limitTime_; }
            set { limitTime_ = value; }
        }
        public bool isWorld
        {
            get { return isWorld_; }
        }
        public bool joinReadFlag
        {
            get { return joinReadFlag_; } 
            set { joinReadFlag_ = value; }
        }
        public string pushIntecomName
        {
            get { return pushIntecomName_; }
            set { pushIntecomName_ = value; }
        }
        public bool callSetting
        {
            get { return callSetting_; }
            set { callSetting_ = value; }
        }
        public bool worldMessageFlag
        {
            get { return worldMessageFlag_; }
            set { worldMessageFlag_ = value; }
        }
        public bool reconnectFlag
        {
            get { return reConnectFlag_; }
            set { reConnectFlag_ = value; }
        }

        /// <summary>
        /// Popup list created from a prefab under this object during the first Initialize. The
        /// call, notice and log popups are all created through it.
        /// </summary>
        public IntercomPopupList intercomPopup;
        private void Start()
        {
        }
        /// <summary>
        /// 初期設定
        /// </summary>
        public void Initialize()
        {
            // The first call after Setup or Clear fetches data. Once the role lookup has set
            // isWorld_, later calls only re-initialize the existing controller.
            if (!isWorld_)
            {
                // The request form carries the current room id.
                var param = IntercomInfoContainer.GetRequestData((int)RoomInfoManager.Instance.roomInfo.roomId);
                // Both requests are started without waiting for each other, so either success
                // callback may run first. intercomData stays at its previous value until this
                // callback runs.
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                           "intercom/info",
                            WebRequestManager.ReceiveType.Json,
                       (WWWForm)param,
                       onSuccess: () =>
                       {
                           // The list is replaced only when the request succeeds. A result other
                           // than "OK" leaves it empty.
                           intercomData = new List<AreaIntecom>();
                           // The response is read from the request manager's shared JsonText
                           // inside the callback.
                           IntercomResponse data = IntercomInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                           if (data.__bas.result == "OK")
                           {
                               // Each server entry becomes one AreaIntecom, in the server's order.
                               // A time string such as "9:30" becomes hour 9 and minute 30, and an
                               // empty one becomes hour -1.
                               for (int i = 0; i < data.__dat.intercomList.Length; i++)
                               {
                                   int startHour = 0; int startMin = 0;
                                   int endHour = 0, endMin = 0;

                                   StringTimeConvert(data.__dat.intercomList[i].startTime, ref startHour, ref startMin);
                                   StringTimeConvert(data.__dat.intercomList[i].endTime, ref endHour, ref endMin);

                                   AreaIntecom areaWork = new AreaIntecom(data.__dat.intercomList[i].intercomName, startHour, startMin, endHour, endMin);
                                   // The uuid list is copied element by element into a new array
                                   // owned by the entry.
                                   areaWork.characterUuids = new string[data.__dat.intercomList[i].characterUuidList.Length];
                                   for (int shiftCut = 0;shiftCut< data.__dat.intercomList[i].characterUuidList.Length;shiftCut++)
                                   {
                                       areaWork.characterUuids[shiftCut] = data.__dat.intercomList[i].characterUuidList[shiftCut];
                                   }
                                   intercomData.Add(areaWork);
                               }

                           }
                       }
                       );

                // Role lookup for the local user in this room. Its answer decides which controller
                // is attached.
                var param2 = IntercomMyInfoContainer.GetRequestData((int)RoomInfoManager.Instance.roomInfo.roomId);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                           "intercom/my_info",
                            WebRequestManager.ReceiveType.Json,
                       (WWWForm)param2,
                       onSuccess: () =>
                       {
                           // Controllers are attached to the object found by this name. If no such
                           // object exists, the callback changes nothing at all.
                           GameObject call_inter = GameObject.Find(MANAGER_OBJ_NAME);

                           IntercomMyResponse data = IntercomMyInfoContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                           // isWorld_ is set only here, on a successful role lookup. If this
                           // request fails, the next Initialize call repeats both requests.
                           if (data.__bas.result == "OK" && call_inter != null)
                           {
                               // An empty intercomName marks a guest. Any other name marks staff
                               // assigned to that intercom.
                               if (data.__dat.intercomName == "")            //ユーザーの場合
                               {
                                   // The GetComponent check prevents a second controller when the
                                   // callback runs again.
                                   if (GetComponent<NormalUserController>() == null)
                                   {
                                       // The component is added to the named object and then read
                                       // back through this object's GetComponent. Both are the
                                       // same object when Setup created the manager.
                                       call_inter.AddComponent<NormalUserController>();
                                       normalUserController_ = GetComponent<NormalUserController>();
                                       userType_ = USER_TYPE.Guest;
                                   }
                               }
                               else
                               {//ブース担当者の場合
                                   // A staff controller that is already present is left as it is,
                                   // and the warp is not repeated.
                                   if (GetComponent<BoothStaffController>() == null)
                                   {

                                       call_inter.AddComponent<BoothStaffController>();
                                       boothStaffController_ = GetComponent<BoothStaffController>();
                                       // The assigned intercom name stays on the controller. It is
                                       // used to find the booth here, and it tags the SendDone and
                                       // SendReStart messages.
                                       boothStaffController_.haveIntecomName = data.__dat.intercomName;
                                       userType_ = USER_TYPE.Staff;
                                       // The named object's parent is the booth. A child tagged
                                       // "Point" or "OtherSmallProfile" is preferred as the warp
                                       // marker. Without one, the booth itself is used, and
                                       // warpObjCheck_ stays false, which changes the offset and
                                       // facing in MoveBoothStaff.
                                       GameObject intercomObj = GameObject.Find(boothStaffController_.haveIntecomName)?.transform?.parent?.gameObject;
                                       // Null when no object has that name or the object has no
                                       // parent.
                                       if (intercomObj != null)
                                       {
                                           // Children are scanned in hierarchy order, and the
                                           // first tagged one wins.
                                           for (int i = 0; i < intercomObj.transform.childCount; i++)
                                           {
                                               GameObject work = intercomObj.transform.GetChild(i).gameObject;
                                               if (work != null)
                                               {
                                                   if (work.tag == "Point" || work.tag == "OtherSmallProfile")
                                                   {
                                                       warpObjCheck_ = true;
                                                       intercomTransform_ = work.transform;
                                                       break;
                                                   }
                                               }
                                           }
                                           if (!warpObjCheck_)
                                           {
                                               intercomTransform_ = intercomObj.transform;
                                           }
                                           // The warp runs once, right after the staff controller
                                           // is created.
                                           MoveBoothStaff();
                                       }
                                       else
                                       {
                                           // Without a booth object, the staff role is still set
                                           // and isWorld_ still becomes true. Only the warp is
                                           // skipped.
                                           Debug.LogWarning("インターホンオブジェクト取得失敗");
                                       }
                                   }
                               }
                               isWorld_ = true;
                               // Join reading and the out-of-hours popup block both start fresh
                               // for the new world.
                               joinReadFlag_ = false;
                               notStaffPopupFlag_ = false;
                           }
                       }
                       );
                // The popup prefab is created only once and is kept across Clear calls, which only
                // empty its children.
                if (gameObject.transform.childCount == 0)
                {
                    // prefab 生成
                    var obj = (GameObject)Instantiate(Resources.Load("Prefab/Menu/CallIntercom/IntercomPopupList"), transform, false);
                    { obj.gameObject.transform.parent = gameObject.transform; }
                    // The first IntercomPopupList found among the children becomes the shared
                    // popup list.
                    intercomPopup = GetComponentInChildren<IntercomPopupList>();
                }
            }
            else
            {
                // With isWorld_ already true, no request is made. The list and role from the
                // earlier lookups are kept, and each existing controller runs its own Initialize.
                if (normalUserController_ != null)
                {
                    normalUserController_.Initialize();
                }
                if (boothStaffController_ != null)
                {
                    // Pending call data is dropped on re-entry. An open popup is kept only if it
                    // is the finished-call popup.
                    boothStaffController_.applyData = null;
                    if (boothStaffController_.popupObj != null && !boothStaffController_.donePopupFlag) { Destroy(boothStaffController_.popupObj); }
                    boothStaffController_.Initialize();
                }
            }
        }
        /// <summary>
        /// 2023.8.16 途中参加者のバグの為、ワールドの参加時にクリアしていたが、シーン離脱時にクリアする様に変更
        /// </summary>
        public void Clear()
        {   // ワールドチェンジ時の処理
            // Clearing isWorld_ makes the next Initialize fetch both the list and the role again.
            isWorld_ = false;
            if (boothStaffController_ != null)
            {
                // The staff branch takes precedence. The guest controller is removed only when no
                // staff controller is set.
                Destroy(GetComponent<BoothStaffController>());
                boothStaffController_ = null;
                // Staff also remove the area collider object found by name.
                GameObject collider_obj = GameObject.Find(COLLIDER_OBJ_NAME)?.gameObject;
                if (collider_obj != null)
                {
                    Destroy(collider_obj);
                }
            }
            else if (normalUserController_ != null)
            {
                Destroy(GetComponent<NormalUserController>());
                normalUserController_ = null;
            }

            if (intercomPopup != null)
            {
                // Only the popup list's children are destroyed. The list itself stays for the next
                // world.
                for (int i = 0; i < intercomPopup.transform.childCount; i++)
                {
                    // Unity defers Destroy to the end of the frame, so childCount stays the same
                    // during this loop and every child is reached.
                    Destroy(intercomPopup.transform.GetChild(i).gameObject);
                }
            }
        }
        /// <summary>
        /// Handles a broadcast change to one intercom's settings.
        /// </summary>
        public void WorldMessageIntercom(IntercomMessageData inter)
        {
            // Set when the role was rebuilt, so that the entry is not patched below.
            bool delFlag = false;
            // A guest who now appears in the staff list has changed role, so they are rebuilt from
            // scratch.
            if (userType_ == USER_TYPE.Guest)
            {
                // Without login info the uuid is empty, and it then matches only an empty list
                // entry.
                string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                for (int i = 0; i < inter.characterUuids.Length; i++)
                {
                    if (my_uuid == inter.characterUuids[i])
                    {
                        // Clear followed by Initialize reissues both web requests. The new role
                        // comes from the server's answer, not from this message.
                        Clear();
                        Initialize();
                        delFlag = true;
                    }
                }
            }
            else
            {
                string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                // Staff assigned to this intercom who are no longer listed lose the role and are
                // rebuilt. After Clear, until the role lookup answers, there is no
                // boothStaffController_ and nothing is rebuilt.
                if (boothStaffController_ != null && boothStaffController_.haveIntecomName == inter.intercomName)
                {
                    bool flag = false;
                    // Any list entry equal to this user's uuid keeps the staff role.
                    for (int i = 0; i < inter.characterUuids.Length; i++)
                    {
                        if (my_uuid == inter.characterUuids[i])
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        Clear();
                        Initialize();
                        delFlag = true;
                    }
                }
            }
            // After a rebuild, Initialize reloads the whole list, so this entry is not patched in.
            if (!delFlag)
            {
                int startHour = 0; int startMin = 0;
                int endHour = 0, endMin = 0;
                // Message times go through the same parsing as the web list, so an empty time
                // again gives hour -1.
                StringTimeConvert(inter.startTime, ref startHour, ref startMin);
                StringTimeConvert(inter.endTime, ref endHour, ref endMin);
                AreaIntecom areaWork = new AreaIntecom(inter.intercomName, startHour, startMin, endHour, endMin);
                areaWork.characterUuids = new string[inter.characterUuids.Length];
                for (int shiftCut = 0; shiftCut < inter.characterUuids.Length; shiftCut++)
                {
                    areaWork.characterUuids[shiftCut] = inter.characterUuids[shiftCut];
                }
                // An existing entry is replaced by name, and an unknown name is appended.
                if (IntercomGetNumber(inter.intercomName) >= 0)
                {
                    // The index lookup runs twice, and each run is a linear scan by name.
                    intercomData[IntercomGetNumber(inter.intercomName)] = areaWork;
                }
                else
                {
                    intercomData.Add(areaWork);
                }
            }
            // Cleared on every path, after a rebuild as well as after a patch.
            worldMessageFlag_ = false;
        }
        /// <summary>
        /// タイトルシーンに戻ったらクリア
        /// </summary>
        private void Update()
        {
            // Leaving to the title scene clears state once, because Clear sets isWorld_ to false.
            if (isWorld_ && SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene == SceneManager.SceneName.Normerel_Title)
            {
                Clear();
            }
        }
        /// <summary>
        /// シーン開始時に呼び出され、CallIntercomManagerを生成
        /// </summary>
        /// <returns></returns>
        public static bool Setup()
        {
            // new GameObject never returns null, so this always returns true. DontDestroyOnLoad
            // keeps the manager across scene loads.
            var SingletonobjInfo = new GameObject(MANAGER_OBJ_NAME);
            if (SingletonobjInfo != null)
            {
                DontDestroyOnLoad(SingletonobjInfo);
                SingletonobjInfo.AddComponent<CallIntercomManager>();
                return true;
            }
            return false;
        }
        /// <summary>
        /// 呼び出しボタンが押された際の処理
        /// </summary>
        /// <param name="no"></param>
        public void PushCallIntercom(int no)
        {
            // Staff cannot place calls. Guests go through the checks below in order, and the first
            // failing check stops the call.
            if (userType_ == USER_TYPE.Staff)
            {
                ShowToastMessage("ブース担当者に登録されている為、呼出機能を利用できません。\n登録されていないユーザーアカウントでご利用ください。");
                return;
            }
            // Until the role lookup has added a guest controller, a press does nothing.
            if (normalUserController_ != null)
            {
                // Only one call can be pending at a time. A press while one is pending is ignored.
                if (normalUserController_.isPushCallButton)
                {
                    Debug.LogWarning("呼出対応中");
                    return;
                }
                if (notStaffPopupFlag_)
                {
                    Debug.LogWarning("ポップアップ表示中");
                    return;
                }
                // no must be a valid index into intercomData. A negative hour comes from an empty
                // time string.
                if (intercomData[no].startTimeHour_ < 0
                    || intercomData[no].endTimeHour_ < 0)
                {
                    Debug.LogWarning("ボタン有効時間未設定");
                    return;
                }
                // Service hours are checked against the device's local clock.
                if (!ResponseTime(no))
                {
                    Debug.LogWarning("対応時間外");
                    // The flag blocks repeat presses until the notice popup's close button clears
                    // it.
                    notStaffPopupFlag_ = true;
                    NotStaffPopup(no);
                    return;
                }
                // The intercom is already in use by another caller.
                if (intercomData[no].useButtonFlag)
                {
                    ShowToastMessage("現在、大変込み合っております。\nご質問等は質問ポストにお問い合わせください。");
                    return;
                }
                // Stale start data is cleared before the new call is marked pending.
                normalUserController_.startData = null;
                normalUserController_.startDataFlag = false;

                normalUserController_.isPushCallButton = true;
                // The pressed intercom's name is stored for every later Send call and timer check
                // of this call.
                pushIntecomName_ = intercomData[no].intecomName;
                // The pending call's timer restarts at 20 seconds.
                limitTime_ = PUSH_BUTTON_TIME;
                // False marks a first apply rather than a reconnect.
                SendApply(false);

                intercomPopup.CreatePopup(POPUP_TYPE.Call, POPUP_POS.Top, "呼出中です。今しばらくお待ちください。", "", "", null,0, false);
                normalUserController_.popupObj = intercomPopup.popupObj;
            }

        }
        /// <summary>
        /// 申し込みを送る
        /// </summary>
        /// <param name="reConnect"></param>
        public void SendApply(bool reConnect)
        {
            //ユーザーのみ使用
            string myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            // Nothing is sent when no login uuid is available.
            if (!string.IsNullOrEmpty(myUuid))
            {
                // The message carries the caller's uuid, the pressed intercom name and the
                // reconnect flag.
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CallIntercom_Apply(myUuid, pushIntecomName_, reConnect);
            }
        }
        /// <summary>
        /// 担当者の開始ボタン処理
        /// </summary>
        /// <param name="user_id"></param>
        public void SendStart(string user_id)
        {
            // 対象配信
            string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            // A staff controller is required here. PushStart updates it before the start message
            // goes out.
            if (!string.IsNullOrEmpty(my_uuid))
            {
                boothStaffController_.PushStart();
                // Unlike SendDone, this uses pushIntecomName_ as the intercom name, so it must
                // already hold the intercom of this call.
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CallIntercom_Start(my_uuid, user_id, pushIntecomName_);
            }
        }
        /// <summary>
        /// 担当者拒否
        /// </summary>
        /// <param name="staff_id"></param>
        public void SendReply(string staff_id)
        {
            string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            if (!string.IsNullOrEmpty(my_uuid))
            {
                // Sends the staff uuid supplied by the caller, together with this user's uuid and
                // the current intercom name.
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CallIntercom_Reply(my_uuid, staff_id, pushIntecomName_);
            }
        }
        /// <summary>
        /// 担当者の終了ボタン処理
        /// </summary>
        /// <param name="user_uuid"></param>
        public void SendDone(string user_uuid)
        {
            // 対象配信
            string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

            if (!string.IsNullOrEmpty(my_uuid))
            {
                // The done message names the staff member's own intercom, haveIntecomName, rather
                // than pushIntecomName_.
                boothStaffController_.PushDone();
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CallIntercom_Done(my_uuid, user_uuid, boothStaffController_.haveIntecomName);
            }
        }
        /// <summary>
        /// 呼び出し終了
        /// </summary>
        /// <param name="responseFlag"></param>
        public void SendReset(bool responseFlag)
        {
            // 全体配信
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CallIntercom_Reset(pushIntecomName_, responseFlag);
        }
        /// <summary>
        /// ブース担当者解除
        /// </summary>
        /// <param name="staffName">クエストによって解除されたブース担当員の名前</param>
        public void SendExitStaff(string staffName)
        {
            // 対象配信
            string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            if (!string.IsNullOrEmpty(my_uuid))
            {
                // staffName goes out as given, alongside this user's uuid and the current intercom
                // name.
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CallIntercom_ExitStaff(my_uuid, staffName, pushIntecomName_);
            }
        }
        /// <summary>
        /// 途中参加者が発生したら、今通信中のユーザーに再度呼出を行う
        /// </summary>
        /// <param name="user_uuid"></param>
        public void SendReJoin(string user_uuid, string staff_uuid)
        {
            // 対象配信
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CallIntercom_ReJoin(user_uuid, staff_uuid);
        }
        /// <summary>
        /// ブース担当者途中参加処理
        /// </summary>
        public void SendReStart()
        {
            // 対象配信
            string my_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            if (!string.IsNullOrEmpty(my_uuid))
            {
                // Requires a staff controller whose startData is set. The message names the user
                // in that start data and the staff member's own intercom.
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CallIntercom_ReStart(my_uuid, boothStaffController_.startData.user_uuid, boothStaffController_.haveIntecomName);
            }
        }
        /// <summary>
        /// トーストメッセージ表示
        /// </summary>
        /// <param name="msg"></param>
        public void ShowToastMessage(string msg)
        {

            if (SingletonMonoBehaviour<ToastMessageManager>.HasInstance)
            {
                // Nothing is shown when no toast manager exists. Each toast gets the fixed
                // duration value 10.
                SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(msg, 10f);
            }
        }
        /// <summary>
        /// ワールド入場後一定時間経過したらtrue
        /// </summary>
        /// <param name="limit"></param>
        /// <returns></returns>
        public bool TimeCountFlag(float limit)
        {
            // pushIntecomName_ must name an entry of intercomData, because the returned index is
            // used directly.
            int no = IntercomGetNumber(pushIntecomName_);
            // Meant to be called once per frame. Each call adds the frame time to the entry's own
            // counter, and the first call that finds it above limit resets it and returns true.
            // With limit 20 and 0.5-second frames, the count reaches exactly 20 after 40 calls,
            // which is not above the limit, so the 42nd call sees 20.5 and returns true.
            if (intercomData[no].timeCount > limit)
            {
                // The counter restarts from zero, so the next timeout needs a full limit again.
                ResetTimeCount(no);
                return true;
            }
            intercomData[no].timeCount += Time.deltaTime;
            return false;
        }
        public void ResetTimeCount(int no)
        {
            intercomData[no].timeCount = 0.0f;
        }
        /// <summary>
        /// 時間表記統一
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private string ConvertTime(ref int time)
        {
            string time_string = "";
            // Pads single-digit values with a leading zero: 5 gives "05" and 12 gives "12". The
            // value is passed by ref but is not changed.
            if (time < 10)
            {
                time_string = string.Format("0{0}", time);
            }
            else
            {
                time_string = time.ToString();
            }
            return time_string;
        }
        /// <summary>
        /// 時間外対応の時
        /// </summary>
        public void NotStaffPopup(int no)
        {
            // Builds the notice from the closed span, which runs from the end time to the start
            // time, followed by the open span.
            string msg = "";
            //対応時間　開始/時間＜終了/時間
            if (intercomData[no].startTimeHour_ < intercomData[no].endTimeHour_)
            {
                msg =
                    string.Format
                    ("{0} 時 {1} 分～翌 {2} 時 {3} 分\n" +
                    "までは担当者が不在です。\n" +
                    "御用の方は {2} 時 {3} 分～ {0} 時 {1} 分\n" +
                    "にお越しください。",
                    ConvertTime(ref intercomData[no].endTimeHour_)
                    , ConvertTime(ref intercomData[no].endTimeMinute_)
                    , ConvertTime(ref intercomData[no].startTimeHour_)
                    , ConvertTime(ref intercomData[no].startTimeMinute_));
            }
            //対応時間　 開始/時間＞終了/時間
            else if (intercomData[no].startTimeHour_ > intercomData[no].endTimeHour_)
            {
                msg =
                                string.Format
                                ("" +
                    "{0} 時 {1} 分～{2} 時 {3} 分\n" +
                    "までは担当者が不在です。\n" +
                    "御用の方は {2} 時 {3} 分～翌 {0} 時 {1} 分\n" +
                    "にお越しください。",
                    ConvertTime(ref intercomData[no].endTimeHour_)
                    , ConvertTime(ref intercomData[no].endTimeMinute_)
                    , ConvertTime(ref intercomData[no].startTimeHour_)
                    , ConvertTime(ref intercomData[no].startTimeMinute_));
            }
            //対応時間　開始/時間＝終了/時間　　同じなら
            else
            {
                // When the hours are equal, the minutes pick one of the same two layouts. A
                // smaller start minute is treated as same-day service, and a larger one as service
                // across midnight.
                if (intercomData[no].startTimeMinute_ < intercomData[no].endTimeMinute_)
                {
                    msg =
                                        string.Format
                                           ("{0} 時 {1} 分～翌 {2} 時 {3} 分\n" +
                    "までは担当者が不在です。\n" +
                    "御用の方は {2} 時 {3} 分～ {0} 時 {1} 分\n" +
                    "にお越しください。",
                            ConvertTime(ref intercomData[no].endTimeHour_)
                            , ConvertTime(ref intercomData[no].endTimeMinute_)
                            , ConvertTime(ref intercomData[no].startTimeHour_)
                            , ConvertTime(ref intercomData[no].startTimeMinute_));
                }
                //対応時間 開始/分＞終了/分
                else if (intercomData[no].startTimeMinute_ > intercomData[no].endTimeMinute_)
                {
                    msg =
                                                                string.Format
                                                   ("{0} 時 {1} 分～{2} 時 {3} 分\n" +
                    "までは担当者が不在です。\n" +
                    "御用の方は {2} 時 {3} 分～翌 {0} 時 {1} 分\n" +
                    "にお越しください。",
                                    ConvertTime(ref intercomData[no].endTimeHour_)
                                    , ConvertTime(ref intercomData[no].endTimeMinute_)
                                    , ConvertTime(ref intercomData[no].startTimeHour_)
                                    , ConvertTime(ref intercomData[no].startTimeMinute_));

                }
            }
            
            // Start and end times that are fully identical leave msg empty. ResponseTime treats
            // that case as always open, so this call is not reached for it.
            intercomPopup.CreatePopup(POPUP_TYPE.Notice, POPUP_POS.Center, "インターフォン機能", msg, "閉じる", new UnityAction(() => { notStaffPopupFlag_ = false; }), 0, false);
        }

        /// <summary>
        /// 対応時間かどうか判定
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public bool ResponseTime(int no)
        {
            // Reads the device's local time. Hours 0 to 23 and minutes 0 to 59 are compared
            // against the entry's parsed start and end.
            int nowHour = DateTime.Now.Hour;
            // Same-day window: open from the start time inclusive to the end time exclusive. For
            // 9:30 to 18:15, 9:29 is closed, 9:30 open, 18:14 open and 18:15 closed.
            int nowMinute = DateTime.Now.Minute;
            //対応時間　開始/時間＜終了/時間
            if (intercomData[no].startTimeHour_ < intercomData[no].endTimeHour_)
            {
                //現在の時間が、対応開始時間より大きく、終了時間よりは小さい場合は対応
                if (nowHour > intercomData[no].startTimeHour_
                    && nowHour < intercomData[no].endTimeHour_)
                {
                    return true;
                }
                //対応開始時間と同じなら、対応開始分と今の分を確認
                if (nowHour == intercomData[no].startTimeHour_)
                {
                    if (nowMinute >= intercomData[no].startTimeMinute_)
                    {
                        return true;
                    }
                }
                else
                //現在の時間が終了時間と同じなら、終了分より前の場合は対応
                if (nowHour == intercomData[no].endTimeHour_)
                {
                    // Within the end hour, only minutes before the end minute count, so the end
                    // time itself is closed.
                    if (nowMinute < intercomData[no].endTimeMinute_)
                    {
                        return true;
                    }
                }
            }
            //対応時間　開始/時間＞終了/時間
            else if (intercomData[no].startTimeHour_ > intercomData[no].endTimeHour_)
            {
                //現在の時間が、対応開始時間より大きいか、終了時間よりは小さい場合は対応
                if (nowHour > intercomData[no].startTimeHour_
                    || nowHour < intercomData[no].endTimeHour_)
                {
                    // Overnight window, for example 22:00 to 06:00. Here 23:10 and 05:59 are open,
                    // while 06:00 and 21:59 are closed.
                    return true;
                }
                //対応開始時間と同じなら、対応開始分と今の分を確認
                if (nowHour == intercomData[no].startTimeHour_)
                {
                    if (nowMinute >= intercomData[no].startTimeMinute_)
                    {
                        return true;
                    }
                }
                else
                //現在の時間が終了時間と同じなら、終了分より前の場合は対応
                if (nowHour == intercomData[no].endTimeHour_)
                {
                    if (nowMinute < intercomData[no].endTimeMinute_)
                    {
                        return true;
                    }
                }
            }
            //対応時間　開始/時間＝終了/時間
            else
            {
                //開始時間と終了時間が同じで分が異なる判定
                if (nowHour == intercomData[no].startTimeHour_)
                {//対応開始/分＜終了/分
                    // Same hour with the minutes in order, for example 10:10 to 10:50. Only 10:10
                    // through 10:49 are open.
                    if (intercomData[no].startTimeMinute_ < intercomData[no].endTimeMinute_)
                    {
                        if (nowMinute >= intercomData[no].startTimeMinute_
                            && nowMinute < intercomData[no].endTimeMinute_)
                        {
                            return true;
                        }
                    }
                    //対応開始/分＞終了/分
                    else if (intercomData[no].startTimeMinute_ > intercomData[no].endTimeMinute_)
                    {
                        // Minutes reversed, for example 10:50 to 10:10. The window wraps the whole
                        // day, so within hour 10 everything except 10:10 to 10:49 is open.
                        if (nowMinute >= intercomData[no].startTimeMinute_
                            || nowMinute < intercomData[no].endTimeMinute_)
                        {
                            return true;
                        }
                    }
                    else//対応開始/分＝終了/分
                    {
                        // Identical start and end times count as always open, here for the shared
                        // hour.
                        return true;
                    }
                }
                else //開始時間と終了時間が同じで分が異なる判定から除くと
                if (intercomData[no].startTimeMinute_ >= intercomData[no].endTimeMinute_)
                {
                    // Any other hour is open when the window wraps the day or the times are
                    // identical, and closed for a short same-hour window.
                    return true;
                }
            }
            // Every case not matched above is outside service hours.
            return false;
        }
        /// <summary>
        /// マスターの時間から数字を引っ張る
        /// </summary>
        /// <param name="strTime"></param>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        public void StringTimeConvert(string strTime, ref int hour, ref int minute)
        {
            // Splits the text at the first ':' into hour and minute digits. "18:05" gives 18 and
            // 5, "18" gives 18 and 0, and ":30" gives hour 0 and minute 30. The numbers are not
            // range-checked, so "25:70" yields 25 and 70.
            string strHour = "";
            string strMinute = "";
            bool changeFlag = false;
            // Every ':' only switches to minutes, so any later digits are appended to the minute
            // string. "1:2:3" gives minute 23.
            for (int i = 0; i < strTime.Length; i++)
            {
                //始めは時間、「:」になると分
                if (strTime[i] == ':')
                {
                    changeFlag = true;
                }
                else
                {
                    if (!changeFlag)
                    {
                        strHour += strTime[i];
                    }
                    else
                    {
                        strMinute += strTime[i];
                    }
                }
            }
            //時間を切り取ったら、空白だった、文字があった場合
            if (strHour == "")
            {
                // An empty input gives hour -1. PushCallIntercom treats a negative hour as "no
                // service hours set".
                if (!String.IsNullOrEmpty(strTime)) { hour = 0; } else { hour = -1; }
            }
            else
            {
                // int.Parse throws on any non-digit character, such as spaces or a trailing
                // letter.
                hour = int.Parse(strHour);
            }
            //分を切り取ったら、空白だった、文字があった場合
            if (strMinute == "") { minute = 0; }
            else { minute = int.Parse(strMinute); }
        }
        /// <summary>
        /// ギミック名に対応した、リストの添え字を取得
        /// OK：　リストの添え字
        /// NG：　マイナス値
        /// </summary>
        /// <param name="gimmickName"></param>
        /// <returns></returns>
        public int IntercomGetNumber(string gimmickName)
        {
            // Returns the first entry whose name matches, or -1 when there is none or the list has
            // not been loaded. Callers that index with the result must check it first.
            if (intercomData != null)
            {
                for (int i = 0; i < intercomData.Count; i++)
                {
                    if (intercomData[i].intecomName == gimmickName)
                    {
                        return i;
                    }
                }
                Debug.LogWarning("同じ名前のボタンが見つからない");
                return -1;
            }
            else
            {
                Debug.LogWarning("ボタンの情報がない");
                return -1;
            }
        }
        /// <summary>
        /// CharacterUuidからJoinNumberに変換する
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public int JoinNumberConvert(string uuid)
        {
            // Returns the first position of uuid in the join list, or -1 if it is not there.
            for (int i = 0; i < RoomInfoManager.Instance.joinUserList.Count; i++)
            {
                if ((RoomInfoManager.Instance.joinUserList[i].characterUuid == uuid))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// JoinNumberの見直しと、二人存在していないかの見直し
        /// </summary>
        /// <param name="no"></param>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public bool CheckJoinUser(ref int no,string uuid)
        {
            // no is a remembered list position. It is looked up again by uuid when it is past the
            // end or points at another user, and the new value is written back through ref. With
            // list [A, B, C], no 1 and uuid C, no becomes 2 and the result is true. False means
            // the uuid is not in the list at all.
            if (RoomInfoManager.Instance.joinUserList.Count <= no)
            { no = JoinNumberConvert(uuid); if (no < 0) { return false; } }
            // After a re-lookup this test passes, because the found index holds the uuid.
            if (RoomInfoManager.Instance.joinUserList[no].characterUuid != uuid)
            { no = JoinNumberConvert(uuid);if (no < 0) { return false; } }
            return true;
        }
        /// <summary>
        /// ブース担当員へワープ移動
        /// 2023.8.21 ワープポイントが無い場合に足りない処理追加のため変更
        /// </summary>
        public void MoveBoothStaff()
        {
            // Staff arrive at the booth only when they are more than 6 units away horizontally.
            // Height is ignored.
            if (intercomTransform_ != null)
            {
                //ユーザーの場所
                Vector3 userPos = MoveManager.Instance.AvatarPosObject.transform.position;
                userPos.y = 0;
                //ブース担当者の場所
                Vector3 boothPos = intercomTransform_.position;
                // Example: an avatar at (0, 0, 0) and a marker at (10, 0, 0) facing +x give a
                // target of (15, 0, 0). That is 15 units away, more than 6, so the warp happens.
                if(warpObjCheck_)
                { boothPos = boothPos + intercomTransform_.forward * WARP_POINT; }

                // The warp target keeps this zero height, so SetWarpMove always receives y 0.
                boothPos.y = 0;
                //WARP_LENGTH以上離れていたらブース付近へ移動
                if ((userPos - boothPos).magnitude > WARP_LENGTH)
                {
                    // The rotation is copied from the marker or booth. With a marker, it is turned
                    // 180 degrees around y.
                    Vector3 rota = intercomTransform_.eulerAngles;
                    if (warpObjCheck_)
                    {rota.y = rota.y + -180f;
                    }
                    // Up to ±1 unit of random offset on x and z spreads out where arrivals land.
                    boothPos.x = boothPos.x + UnityEngine.Random.Range(-RANDAM_RANGE, RANDAM_RANGE);
                    boothPos.z = boothPos.z + UnityEngine.Random.Range(-RANDAM_RANGE, RANDAM_RANGE);
                    MoveManager.Instance.SetWarpMove(boothPos, rota);
                }
            }
        }
        public void IntercomSound()
        {
            // The sound plays only when the intercom sound setting is on.
            if (AppConfig.Instance.intercomSound)
            {
                IWAudioManager.Instance.PlaySound("se_intercom", null, null, audioTypeIsSE: false);
            }
        }
        public void LogPopup(string msg)
        {

            string msg_time = "";
            int hour = DateTime.Now.Hour;
            int minute = DateTime.Now.Minute;
            // Prefixes the current time, for example "【09:05】message".
            msg_time = string.Format("【{0}:{1}】{2}", ConvertTime(ref hour), ConvertTime(ref minute), msg);
            intercomPopup.CreatePopup(POPUP_TYPE.Log, POPUP_POS.Center, "", msg_time, "OK", new UnityAction(() => { }), 0, false);
        }
    }
}
