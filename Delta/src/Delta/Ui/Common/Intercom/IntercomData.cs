/*
 * Runs the staff side of an intercom call as a per-frame check in BoothStaffController, plus two
 * plain data records. When applyData_ holds a pending application and the manager's callSetting is
 * false, a respond popup is shown once; pressing it sends start for that user. After PushStart
 * sets callSetting, startData_ may hold the call being handled, and a done popup is shown once
 * whose button sends done. Both flags keep each popup to a single showing, and Initialize resets
 * them only when their data is null. Data, flags and popupObj_ are shared between StaffUpdate,
 * UserExit, NotResponse and the Push methods.
 */
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.Events;
using VRM;

namespace Delta.Ui.Common.Intercom
{
    /// <summary>
    /// Intercom事前情報
    /// </summary>
    public class IntercomData
    {
        public int user_no;           //ユーザーのネットワークで使う番号
        public string user_uuid = "";//ユーザーのuuid
        public string staff_uuid = "";//スタッフのuuid
        public string user_name = "";  //user名前
    }

    /// <summary>
    /// 離席スタッフ情報
    /// </summary>
    public class ExitStaffData
    {
        public string staffName = ""; //離席したスタッフ名

        public string userName = ""; //離席したスタッフがインターコムしてきたユーザー名
    }

    /// <summary>
    /// ブース設置制御クラス
    /// </summary>
    public class BoothStaffController : MonoBehaviour
    {
        /// <summary>
        /// Holds the pending application. PushDone, NotResponse and UserExit set it to null.
        /// </summary>
        private IntercomData applyData_ = null;
        private IntercomData startData_ = null;
        private bool startPopupFlag_ = false;
        private bool donePopupFlag_ = false;
        private GameObject popupObj_;

        public string haveIntecomName
        {
            get { return haveIntecomName_; }
            set { haveIntecomName_ = value; }
        }
        private string haveIntecomName_ = "";

        /// <summary>
        /// インターコムを申請したかの情報
        /// </summary>
        public IntercomData applyData
        {
            get { return applyData_; }
            set { applyData_ = value; }
        }
        /// <summary>
        /// スタッフがインターコムを対応するかの情報
        /// </summary>
        public IntercomData startData
        {
            get { return startData_; }
            set { startData_ = value; }
        }
        /// <summary>
        /// スタッフがインターコムに反応してポップアップを起動しているかの情報
        /// </summary>
        public bool startPopupFlag
        {
            get { return startPopupFlag_; }
            set { startPopupFlag_ = value; }
        }
        /// <summary>
        /// スタッフがインターコム対応済みになっているかのポップアップかの情報
        /// </summary>
        public bool donePopupFlag
        {
            get { return donePopupFlag_; }
        }

        /// <summary>
        /// 起動しているポップアップの情報
        /// </summary>
        public GameObject popupObj
        {
            get { return popupObj_; }
        }

        void Start()
        {
            Initialize();
        }

        /// <summary>
        /// 最初用
        /// </summary>
        public void Initialize()
        {
            // Only clears flags whose data is gone, so an active call keeps its popup state.
            if (applyData_ == null)
            {
                startPopupFlag_ = false;
                // With no application pending, callSetting is also reset on the manager, so
                // StaffUpdate's respond branch can run for the next application.
                SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting = false;
            }
            if (startData_ == null)
            {
                donePopupFlag_ = false;
            }
        }

        void Update()
        {
            // The intercom runs only while isWorld.
            if (SingletonMonoBehaviour<CallIntercomManager>.Instance.isWorld)
            {
                StaffUpdate();
            }
        }

        /// <summary>
        /// スタッフ側のアップデータ
        /// </summary>
        private void StaffUpdate()
        {
            // The startData_ handling sits inside this check, so a startData_ with no applyData_
            // is ignored.
            if (applyData_ != null)
            {
                //申請対応状況確認
                if (!SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting)
                {
                    // Because startData_ is cleared whenever callSetting is false, the done branch
                    // below can only run in a frame where callSetting is true, after PushStart.
                    startData_ = null;
                    if (!startPopupFlag_)
                    {
                        // startPopupFlag_ makes sure this shows once per call.
                        CallStartPopup(() =>
                        {
                            // Runs when the staff presses the respond button, and reads applyData_
                            // at that moment.
                            SingletonMonoBehaviour<CallIntercomManager>.Instance.SendStart(applyData_.user_uuid);
                        });
                        startPopupFlag_ = true;
                    }
                    else
                    {
                        //ポップアップ出している状態で申請してきたユーザーが離席した
                        if (!SingletonMonoBehaviour<CallIntercomManager>.Instance.CheckJoinUser(ref applyData_.user_no, applyData_.user_uuid))
                        {
                            // The applicant left while the respond popup was open, so the popup is
                            // closed and the application dropped.
                            NotResponse();
                        }
                    }
                }
                //申請対応した
                if (startData_ != null)
                {
                    // After a rejoin, start is sent again once, then the flag is cleared.
                    if (SingletonMonoBehaviour<CallIntercomManager>.Instance.joinReadFlag)
                    {
                        SingletonMonoBehaviour<CallIntercomManager>.Instance.SendReStart();
                        SingletonMonoBehaviour<CallIntercomManager>.Instance.joinReadFlag = false;

                    }
                    if (!donePopupFlag_)
                    {
                        // The guard covers startData_ being cleared before the staff presses the
                        // button.
                        CallDonePopup(() =>
                        {
                            if(startData_ != null)
                                SingletonMonoBehaviour<CallIntercomManager>.Instance.SendDone(startData_.user_uuid);
                        });
                        donePopupFlag_ = true;
                    }

                    // Called every frame while a call is handled, so a departing user is noticed
                    // on the next frame.
                    UserExit();
                }
            }
        }

        /// <summary>
        /// 申請対応してるホストが離出したか確認してポップアップを削除
        /// </summary>
        private void UserExit()
        {
            //対応済みポップアップを開いている間にユーザー側が離出した
            if (!SingletonMonoBehaviour<CallIntercomManager>.Instance.CheckJoinUser(ref startData_.user_no, startData_.user_uuid))
            {
                // Both data are nulled before Initialize so that Initialize clears
                // startPopupFlag_, donePopupFlag_ and callSetting.
                startData_ = null;
                applyData_ = null;
                Initialize();
                // popupObj_ holds the most recently created popup, which here is the done popup.
                Destroy(popupObj_);
            }
        }
        /// <summary>
        /// インターコム対応したスタッフ側の情報をnetworkに送る
        /// </summary>
        public void PushStart()
        {
            // Once true, StaffUpdate stops clearing startData_ and skips the respond-popup branch.
            SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting = true;
        }
        /// <summary>
        /// インターコム対応完了した情報をnetworkに送る
        /// </summary>
        public void PushDone()
        {
            SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting = false;
            // Clearing donePopupFlag_ lets the next handled call show its own done popup.
            // startPopupFlag_ is not touched here.
            donePopupFlag_ = false;

            startData_ = null;
            applyData_ = null;
        }

        /// <summary>
        /// スタッフがインターコム対応を押すためのポップアップ
        /// </summary>
        /// <param name="callback"></param>
        public void CallStartPopup(UnityAction callback)
        {
            SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomPopup.CreatePopup(
                POPUP_TYPE.Call, POPUP_POS.Top,
                "呼び出しがあります。",
                string.Format("{0} 様\nから呼び出しが来ております。",
                applyData_.user_name),
                "対応する",
                callback, 0, SingletonMonoBehaviour<CallIntercomManager>.Instance.reconnectFlag);

            // Keeping the manager's latest popup lets UserExit and NotResponse destroy it later.
            popupObj_ = SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomPopup.popupObj;
        }
        /// <summary>
        /// スタッフが対応完了するためのポップアップ
        /// </summary>
        /// <param name="callback"></param>
        public void CallDonePopup(UnityAction callback)
        {
            // The last argument is false here, while the respond popup passes the manager's
            // reconnectFlag.
            SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomPopup.CreatePopup(POPUP_TYPE.Call, POPUP_POS.Top, "対応完了しますか？", "", "対応完了", callback, 0, false);

            popupObj_ = SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomPopup.popupObj;
        }
        /// <summary>
        /// 対応中にユーザーが返事をしないときにログに表示するように情報
        /// </summary>
        public void NotResponse()
        {
            // After the first call applyData_ is null, so later calls do nothing.
            if (applyData_ != null)
            {
                Destroy(popupObj_);
                // Clearing the flag lets a later application show the respond popup again.
                startPopupFlag_ = false;
                SingletonMonoBehaviour<CallIntercomManager>.Instance.LogPopup(string.Format("{0} 様\nの呼び出しに対して\n全員が対応できませんでした。", applyData_.user_name));

                applyData_ = null;
            }
        }
    }
}
