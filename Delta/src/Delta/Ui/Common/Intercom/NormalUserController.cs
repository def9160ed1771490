/*
 * Runs the calling user's side of an intercom call each frame while the CallIntercomManager
 * singleton reports isWorld. After the call button is pressed, the class waits a limited time for
 * staff start data. Once that data arrives, it runs a USER_POPUP_STATE machine. None watches that
 * the answering staff member is still joined, WaitStaff and ChangeStaff show timed popups, and
 * NotStaff shows a closing notice. Most shared state lives in the manager singleton (callSetting,
 * joinReadFlag, limitTime, intercomData), which this class both reads and writes. StartCallSet,
 * ResponceCallStaff and DoneCallSet move the call forward from outside the per-frame loop.
 */
using UnityEngine;
using Delta.Core.Utility;

namespace Delta.Ui.Common.Intercom
{
    public class NormalUserController : MonoBehaviour
    {
        /// <summary>
        /// Details of the answering staff member; null means nobody has answered yet, which
        /// UserUpdate treats as waiting against the time limit.
        /// </summary>
        private IntercomStart_Data startData_;
        /// <summary>
        /// Current step of the state machine; it changes only in UserUpdate and in the NotStaff
        /// notice's close callback.
        /// </summary>
        private USER_POPUP_STATE popUpState_;
        /// <summary>
        /// Set once the user has pressed call; while false, UserUpdate only checks the manager's
        /// pushUserData.
        /// </summary>
        private bool isPushCallButton_;
        private bool startDataFlag_;

        /// <summary>
        /// One-shot guards so each state's popup is built on its first frame only; all three are
        /// cleared together when the staff member leaves and the state moves to WaitStaff.
        /// </summary>
        private bool waitPopupFlag_;
        private bool changePopupFlag_;
        private bool notStaffPopupFlag_;

        private GameObject popupObj_;
        /// <summary>
        /// Timer of the current WaitStaff or ChangeStaff popup, whose timeUpFlag moves the state
        /// on; NotStaffPopup does not set it.
        /// </summary>
        private PopupTimeCount popupTimeCount_;

        public USER_POPUP_STATE popupState
        {
            get { return popUpState_; }
        }

        public IntercomStart_Data startData
        {
            get { return startData_; }
            set { startData_ = value; }
        }

        public bool isPushCallButton
        {
            get { return isPushCallButton_; }
            set { isPushCallButton_ = value; }
        }

        public bool startDataFlag
        {
            get { return startDataFlag_; }
            set { startDataFlag_ = value; }
        }

        public GameObject popupObj
        {
            get { return popupObj_; }
            set { popupObj_ = value; }
        }

        void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Abandons a press that has no start data by clearing the press and callSetting and
            // removing the popup; in every other case nothing changes.
            if (startData_ == null && isPushCallButton_)
            {
                isPushCallButton_ = false;
                SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.callSetting = false;
                Destroy(popupObj_);
            }
        }

        void Update()
        {
            if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.isWorld)
            {
                UserUpdate();
            }

        }

        private void UserUpdate()
        {
            if (isPushCallButton_)
            {
                // No staff member has answered yet. Until TimeCountFlag reports that limitTime has
                // passed, this branch does nothing. After that, the user gets a busy toast, the
                // call is reset with false, and the popup and start data are dropped.
                if (startData_ == null)
                {
                    // 受付スタッフがいない
                    if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.TimeCountFlag(SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.limitTime))
                    {
                        // 時間切れ
                        SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.ShowToastMessage("現在、大変込み合っております。\nご質問等は質問ポストにお問い合わせください。");
                        isPushCallButton_ = false;
                        SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.SendReset(false);
                        Destroy(popupObj_);
                        startData_ = null;
                    }
                }
                else
                {
                    switch (popUpState_)
                    {
                        // 通常状態
                        case USER_POPUP_STATE.None:
                            {
                                //　応答スタッフの名前情報が無かったらProfile要求
                                if (string.IsNullOrEmpty(startData_.staff_name))
                                {
                                    // First frames with start data: the name comes from room info,
                                    // with an empty-string fallback, and the join number from
                                    // JoinNumberConvert. While the name stays empty, this branch
                                    // repeats every frame instead of checking the join.
                                    startData_.staff_name = SingletonMonoBehaviour<RoomInfoManager>.Instance?.GetRoomUserinfo(startData_.staff_uuid)?.name ?? "";
                                    startData_.staff_no = SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.JoinNumberConvert(startData_.staff_uuid);
                                }
                                else
                                {
                                    // 応答しているスタッフの確認
                                    if (!SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.CheckJoinUser(ref startData_.staff_no, startData_.staff_uuid))
                                    {
                                        //　相手がLEAVE
                                        popUpState_ = USER_POPUP_STATE.WaitStaff;
                                        // CheckJoinUser failed, so the staff member has left.
                                        // callSetting and the popup guards are cleared so later
                                        // states build fresh popups. joinReadFlag is cleared so
                                        // that WaitStaff sees it only once it is set anew.
                                        // SendExitStaff then reports the leave by staff name.
                                        SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.callSetting = false;
                                        waitPopupFlag_ = false;
                                        changePopupFlag_ = false;
                                        notStaffPopupFlag_ = false;
                                        SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.joinReadFlag = false;
                                        SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.SendExitStaff(startData_.staff_name);
                                    }
                                }
                            }
                            break;
                        // 離席確認(同じユーザー対応中)
                        case USER_POPUP_STATE.WaitStaff:
                            {
                                // Shows the wait popup once; later frames check, in this order,
                                // the popup timer, joinReadFlag and whether the staff uuid still
                                // has a join number.
                                if (!waitPopupFlag_)
                                {
                                    WaitStaffPopup();
                                    waitPopupFlag_ = true;
                                }
                                else
                                {
                                    if (popupTimeCount_.timeUpFlag)
                                    {
                                        popUpState_ = USER_POPUP_STATE.ChangeStaff;
                                    }
                                    else if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.joinReadFlag)
                                    {
                                        // インターフォンIN
                                        startData_.staff_no = SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.JoinNumberConvert(startData_.staff_uuid);
                                        // The staff member is back. After the join number is
                                        // refreshed, the state returns to None so CheckJoinUser
                                        // watches them again, a toast tells the user, and the wait
                                        // popup is removed.
                                        popUpState_ = USER_POPUP_STATE.None;
                                        SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.ShowToastMessage(string.Format("担当者{0}が戻りました。\n今しばらくお待ちください。", startData_.staff_name));
                                        Destroy(popupObj_);
                                        popUpState_ = USER_POPUP_STATE.None;
                                    }
                                    else if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.JoinNumberConvert(startData_.staff_uuid) >= 0)
                                    {
                                        //　おかしくなった(ラグ)
                                        SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.SendReJoin(startData_.user_uuid, startData_.staff_uuid);
                                    }
                                }
                            }
                            break;
                        // 別応対(同じユーザー複数)
                        case USER_POPUP_STATE.ChangeStaff:
                            {
                                // First ChangeStaff frame: shows the second popup, sets limitTime
                                // to 60 and calls SendApply(true); later frames wait on the timer
                                // or on callSetting.
                                if (!changePopupFlag_)
                                {
                                    ChangeStaffPopup();
                                    SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.limitTime = 60.0f;
                                    SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.SendApply(true);
                                    changePopupFlag_ = true;
                                }
                                else
                                {
                                    // A timeout gives up into NotStaff. callSetting, which
                                    // StartCallSet sets, closes the popup and returns to None
                                    // instead.
                                    if (popupTimeCount_.timeUpFlag)
                                    {
                                        popUpState_ = USER_POPUP_STATE.NotStaff;
                                    }
                                    else if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.callSetting)
                                    {
                                        Destroy(popupObj_);
                                        popUpState_ = USER_POPUP_STATE.None;
                                    }
                                }
                            }
                            break;
                        // スタッフ不在
                        case USER_POPUP_STATE.NotStaff:
                            {
                                if (!notStaffPopupFlag_)
                                {
                                    // Runs once. It releases the pressed intercom's button flag,
                                    // shows the notice and resets the call. The state stays
                                    // NotStaff until the user closes the notice.
                                    int pushNo = SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.IntercomGetNumber(SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.pushIntecomName);
                                    SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.intercomData[pushNo].useButtonFlag = false;
                                    NotStaffPopup();
                                    notStaffPopupFlag_ = true;
                                    SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.SendReset(false);
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // Not calling: if pushUserData has a join number of zero or more but fails
                // CheckJoinUser, that user has left. Their intercom button is then released and
                // pushUserData dropped. If the button flag is already false, pushUserData is kept
                // and checked again next frame.
                if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.pushUserData != null)
                {
                    if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.pushUserData.pushUserNo_ >= 0)
                    {
                        if (!SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.CheckJoinUser(ref SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.pushUserData.pushUserNo_, SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.pushUserData.pushUserUuid_))
                        {
                            int pushIntercomNo = SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.IntercomGetNumber(SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.pushUserData.pushIntercomName);
                            if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.intercomData[pushIntercomNo].useButtonFlag)
                            {
                                SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.intercomData[pushIntercomNo].useButtonFlag = false;
                                SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.pushUserData = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the time count of the pressed intercom, replies to the staff uuid, calls
        /// SendReset(true) and removes the popup; startData_ must be set.
        /// </summary>
        public void ResponceCallStaff()
        {
            SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.ResetTimeCount(SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.IntercomGetNumber(SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.pushIntecomName));
            SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.SendReply(startData_.staff_uuid);
            SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.SendReset(true);
            Destroy(popupObj_);
        }

        /// <summary>
        /// Announces the staff name, refreshes the join number that the None state checks, and sets
        /// callSetting, which also ends a ChangeStaff wait.
        /// </summary>
        public void StartCallSet()
        {
            SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.ShowToastMessage(string.Format("担当者 {0} がご対応いたします。", startData_.staff_name));
            startData_.staff_no = SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.JoinNumberConvert(startData_.staff_uuid);
            SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.callSetting = true;
        }

        /// <summary>
        /// With startData_ null and isPushCallButton_ false, UserUpdate falls through to the
        /// pushUserData check. When worldMessageFlag is set, the manager is cleared, then
        /// reinitialized, then the flag is dropped.
        /// </summary>
        public void DoneCallSet()
        {
            SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.callSetting = false;
            startData_ = null;
            isPushCallButton_ = false;

            if (SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.worldMessageFlag)
            {
                SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.Clear();
                SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.Initialize();
                SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.worldMessageFlag = false;
            }

        }

        /// <summary>
        /// Builds the top wait popup, passing 180 where ChangeStaffPopup passes 60. It then keeps
        /// the created object and its PopupTimeCount for UserUpdate's timeUpFlag checks, read from
        /// intercomPopup right after CreatePopup.
        /// </summary>
        public void WaitStaffPopup()
        {
            SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.intercomPopup.CreatePopup(POPUP_TYPE.Call, POPUP_POS.Top, "担当者離席", "ご迷惑をおかけして大変申し訳ございません。\n今しばらくお待ちください。", "", null, 180, false);
            popupObj_ = SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.intercomPopup.popupObj;
            popupTimeCount_ = popupObj_.GetComponent<PopupTimeCount>();
        }

        public void ChangeStaffPopup()
        {
            SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.intercomPopup.CreatePopup(POPUP_TYPE.Call, POPUP_POS.Top, "担当者離席", "別の担当者を呼出中です。\n今しばらくお待ちください。", "", null, 60, false);
            popupObj_ = SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.intercomPopup.popupObj;
            popupTimeCount_ = popupObj_.GetComponent<PopupTimeCount>();
        }

        /// <summary>
        /// A centered notice naming the staff member; it stores no object or timer. Its close
        /// callback sets the state to None before DoneCallSet and Initialize.
        /// </summary>
        public void NotStaffPopup()
        {
            SingletonMonoBehaviour<Delta.Ui.GameMenu.CallIntercomManager>.Instance.intercomPopup.CreatePopup(POPUP_TYPE.Notice, POPUP_POS.Center, "お知らせ",
                string.Format("現在大変込み合っております。\nお手数をおかけして申し訳ございません\n質問ポストより担当者 {0} の名前を記載の上\nお問い合わせください", startData_.staff_name), "閉じる", () =>
                {
                    popUpState_ = USER_POPUP_STATE.None;
                    DoneCallSet();
                    Initialize();
                }, 0, false);
        }
    }
}
