/*
 * A singleton that holds the state of the room currently joined. It covers room info from
 * "room/info", a user list from "room/user_list" that is refetched at most every 30 seconds unless
 * forced, staff roles and grades, and authority lookups. Initialize tears down chat and per-room
 * managers, clears roomInfo, and then refetches it, rebuilding the staff list and the gimmick-edit
 * button in the response callback. Each frame, Update also adjusts how often the player's own
 * avatar sends sync data, based on how many avatars are near it in large areas.
 */
using System;
using System.Collections.Generic;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using IwSdk.Common.Constant;
using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Core;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.PrivateSpeakArea;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.World;
using UnityEngine.Events;

public class RoomInfoManager : SingletonMonoBehaviour <RoomInfoManager>
{
    #region エリア分け AND ワールド分け
    public enum AuthorityType
    {
        Host,
        Guest,
        Public,
        None
    };
    #endregion

    #region 接続済みユーザーリストを返却
    /// <summary>
    /// Set to the current game time whenever the joined-user list actually changes.
    /// </summary>
    private long joinUserListUpdateTime_ = 0;
    List<RoomUserinfo> joinUserList_ = new List<RoomUserinfo>();

    public List<RoomUserinfo> joinUserList
    {
        get { return joinUserList_; }
        private set { joinUserList_ = value; }
    }

    public long joinUserListUpdateTime
    {
        get { return joinUserListUpdateTime_; }
        private set { joinUserListUpdateTime_ = value; }
    }

    private RoomInfo roomInfo_ = null;

    public RoomInfo roomInfo
    {
        get { return roomInfo_; }
        set { roomInfo_ = value; }
    }

    [Header("現在のワールドのイベントエリア情報")]
    public EventAreaInfo _nowEventAreaInfo = null;

    [Header("パラレルエリア移動設定遷移時のフラグ")]
    public bool parallelAreaMoveFlag = false;

    [Header("パラレルエリア移動設定時のパラレルID")]
    public int nextParallelID = 0;

    private bool ageLimitRoomFlag_ = false;

    public bool ageLimitRoomFlag
    {
        get { return ageLimitRoomFlag_; }
        set { ageLimitRoomFlag_ = value; }
    }

    /// <summary>
    /// Initialize clears roomInfo before requesting it again. Until the response arrives, the room
    /// therefore counts as not entered, and the send-threshold update stays idle.
    /// </summary>
    public bool IsEnteredRoom
    {
        get
        {
            return roomInfo != null;
        }
    }

    public void Initialize()
    {
        // MMVVチャット・送信者情報を全消去
        MMVVServiceManager.Instance.Logout();
        PrivateVoiceChatManager.Instance.Clear();
        PrivateInfomationManager.Instance.Clear();

        // ボイスチャット設定の標準化
        AppConfig.Instance.SetVoiceChatBroadcast(AppConfig.VoiceChatBroadcast.Normal3D);

        // バッジマネージャーのクリア
        MainMenu.Instance.badgeManager.Clear();

        // 送信頻度段階遅延のクリア
        ResetSendTimeThreshold();

        // An existing DistantSymbolManager is destroyed and then initialized through Instance.
        // PrivateSpeakArea and ShareContent managers are only destroyed here.
        if (DistantSymbolManager.HasInstance)
        {
            DistantSymbolManager.Instance.Destroy();
        }
        DistantSymbolManager.Instance.Initialize();

        if (PrivateSpeakAreaManager.HasInstance)
        {
            PrivateSpeakAreaManager.Instance.Destroy();
        }

        if (ShareContentManager.HasInstance)
        {
            ShareContentManager.Instance.Destroy();
        }

        roomInfo = null;

        GetRoomInfoFromAPI(() =>
        {
            // The staff list is rebuilt from scratch out of the freshly fetched room.
            // AddStaffInfos skips duplicate uuids and recomputes authority when it reaches the
            // local player's own entry.
            ClearStaffInfos();
            foreach (var x in roomInfo.staffCharacters)
            {
                AddStaffInfos(new StaffInfo((StaffInfo.RoleId)x.role, (StaffInfo.GradeId)x.grade, x.uuid, x.name));
            }

            // The gimmick-edit button is shown only for the Exhibitor, Staff, Owner and Master
            // grades, and hidden for every other grade.
            switch ((StaffInfo.GradeId)ShareContentManager.Instance.GetMyGradeIdByMySelf())
            {
                case StaffInfo.GradeId.Exhibitor:
                case StaffInfo.GradeId.Staff:
                case StaffInfo.GradeId.Owner:
                case StaffInfo.GradeId.Master:
                    MenuSingleton<HUDBottom>.Instance.SetDispGimmickEdit(true);
                    break;
                default:
                    MenuSingleton<HUDBottom>.Instance.SetDispGimmickEdit(false);
                    break;
            }
        });

        // Resetting this to 0 lets the next GetUserInfoFromAPI call reach the server regardless of
        // the 30-second window.
        canNextWebQueryTime = 0;
    }

    private void Update()
    {
        UpdateSendTimeThreshold();
    }

    public const long INTERVAL_QUERY_TIME_SEC = 30; // 30秒間隔

    /// <summary>
    /// Holds the game unix time before which user-list queries are served from the cached list. For
    /// example, a query at 1000 sets it to 1030, and an unforced call at 1015 uses the cache.
    /// </summary>
    public long canNextWebQueryTime = 0;

    /// <summary>
    /// If no room uuid is set, this returns without invoking either callback.
    /// </summary>
    public void GetUserInfoFromAPI(Action success = null, Action failed = null, bool forceflag = false)
    {
        string roomuuid = UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomUuid;
        if (string.IsNullOrEmpty(roomuuid))
        {
            return;
        }

        // 30秒間取得しないようにしてみる
        if (forceflag || GameTimeManager.Instance.GetGameUnixTime() >= canNextWebQueryTime)
        {
            BaseRequestData data = RoomUserListContainer.GetRequestData(roomuuid);
            WebRequestManager.Instance.StartRequest("room/user_list", WebRequestManager.ReceiveType.Json, data, () =>
            {
                var res = RoomUserListContainer.GetResponse(WebRequestManager.Instance.JsonText);
                if (res.__bas.result == "OK")
                {
                   
                    // The response list is copied so that entries matching the fixed avatar code
                    // can be removed while the original is enumerated.
                    var tmp_user_list = new List<RoomUserinfo>(res.__dat.characterList);

                    foreach (var user in res.__dat.characterList)
                    {
                        if (user.avatarBinaryCode == "avt_99999999-9999-9999-9999-999999999999")
                            tmp_user_list.Remove(user);
                    }

                    joinUserList = new List<RoomUserinfo>(tmp_user_list);
                    joinUserListUpdateTime = GameTimeManager.Instance.GetGameUnixTime();
                    RoomManager.UpdateNearCastRange();
                    // Pending sender names are dropped after a fresh fetch. They are only applied
                    // in the cached branch below.
                    stackUserList.Clear();
                    success?.Invoke();
                }
                else
                {
                    Debug.Log("ルームプレイヤー情報取得に失敗:" + UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomName);
                    failed?.Invoke();
                }
            });

            // The next-query time is set when the request is sent, not when it answers. A failed
            // request still blocks unforced queries for the full interval.
            canNextWebQueryTime = GameTimeManager.Instance.GetGameUnixTime() + INTERVAL_QUERY_TIME_SEC;
        }
        else
        {
            // The cached branch applies the same avatar-code filter to the stored list. It then
            // copies names from stackUserList onto users whose characterUuid matches, and the last
            // matching entry wins.
            var tmp_user_list = new List<RoomUserinfo>(joinUserList);

            foreach (var user in joinUserList)
            {
                if (user.avatarBinaryCode == "avt_99999999-9999-9999-9999-999999999999")
                    tmp_user_list.Remove(user);
            }

            joinUserList = tmp_user_list;

            // 前回データでも届いたメールが名なしならここで名前わたす
            for (int i = 0; i < joinUserList.Count; i++)
            {
                foreach (var j in stackUserList)
                {
                    if (joinUserList[i].characterUuid == j.useruuid)
                    {
                        joinUserList[i].name = j.username;
                    }
                }
            }

            success?.Invoke();
        }
    }

    /// <summary>
    /// If no room uuid is set, this returns without invoking either callback. On an OK result it
    /// stores the room and takes the 3D-voice setting from MoveManager's roomAllowData when that
    /// data exists.
    /// </summary>
    public void GetRoomInfoFromAPI(Action success = null, Action failed = null)
    {
        string roomuuid = UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomUuid;
        if (string.IsNullOrEmpty(roomuuid))
        {
            return;
        }

        BaseRequestData data = RoomInfoContainer.GetRequestData(roomuuid, "");
        WebRequestManager.Instance.StartRequest("room/info", WebRequestManager.ReceiveType.Json, data, () =>
        {
            var res = RoomInfoContainer.GetResponse(WebRequestManager.Instance.JsonText);
            if (res.__bas.result == "OK")
            {
                roomInfo = res.__dat.room;

                RoomAllowData roomAllowData = MoveManager.Instance.roomAllowData;
                if (roomAllowData != null)
                {
                    MMVVServiceManager.Instance.is3dVoiceDisabled = roomAllowData.is3dVoiceDisabled;
                }

                success?.Invoke();
            }
            else
            {
                Debug.Log("ルーム情報取得に失敗:" + UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomName);
                failed?.Invoke();
            }
        });
    }

    public List<StaffInfo> staffInfos = new List<StaffInfo>();

    /// <summary>
    /// The name is updated in both the staff entry and the joined-user entry. Whichever of the two
    /// is missing is skipped.
    /// </summary>
    public void UpdateName(string character_uuid, string character_name)
    {
        StaffInfo staff = GetStaffInfo(character_uuid);
        if (staff != null)
        {
            staff.name = character_name;
        }

        RoomUserinfo room_user = GetRoomUserinfo(character_uuid);
        if (room_user != null)
        {
            room_user.name = character_name;
        }
    }

    public bool IsExistJoinUser(string uuid)
    {
        if (joinUserList.Find(s => s.characterUuid == uuid) != null)
        {
            return true;
        }
        return false;
    }

    public RoomUserinfo GetRoomUserinfo(string uuid)
    {
        RoomUserinfo roomUserinfo = joinUserList.Find(s => s.characterUuid == uuid);
        if (roomUserinfo != null)
        {
            return roomUserinfo;
        }
        return null;
    }

    /// <summary>
    /// A user matches when the hash code of its characterUuid equals appUserIntId cast to int. The
    /// first match wins, and null is returned when nothing matches.
    /// </summary>
    public RoomUserinfo GetRoomUserinfo(uint appUserIntId)
    {
        RoomUserinfo roomUserinfo = joinUserList.Find(s => s.characterUuid.GetHashCode() == (int)appUserIntId);
        if (roomUserinfo != null)
        {
            return roomUserinfo;
        }
        return null;
    }

    /// <summary>
    /// The update time changes only when a user is actually removed. Likewise, AddJoinUser ignores
    /// duplicate uuids without touching the time.
    /// </summary>
    public void DeleteJoinUser(string uuid)
    {
        RoomUserinfo roomUserinfo = joinUserList.Find(s => s.characterUuid == uuid);
        if (roomUserinfo != null)
        {
            joinUserList.Remove(roomUserinfo);
            joinUserListUpdateTime = GameTimeManager.Instance.GetGameUnixTime();
        }
    }

    public void AddJoinUser(RoomUserinfo roomUserinfo)
    {
        if (!IsExistJoinUser(roomUserinfo.characterUuid))
        {
            joinUserList.Add(roomUserinfo);
            joinUserListUpdateTime = GameTimeManager.Instance.GetGameUnixTime();
        }
    }

    /// <summary>
    /// A uuid with no staff entry is reported as Guest.
    /// </summary>
    public StaffInfo.GradeId GetStaffGradeId(string uuid)
    {
        StaffInfo staff = staffInfos.Find(s => s.uuid == uuid);
        if (staff == null)
        {
            return StaffInfo.GradeId.Guest;
        }
        return staff.gradeId;
    }

    public StaffInfo GetStaffInfo(string uuid)
    {
        return staffInfos.Find(s => s.uuid == uuid);
    }

    public bool IsExistStaffInfos(string uuid)
    {
        if (staffInfos.Find(s => s.uuid == uuid) != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A uuid already in the list is ignored completely, so no authority update or debug panel is
    /// triggered. When the player's own entry is added as Developer, or the account is a
    /// maintenance account, one DebugInformation2 prefab is loaded from Resources if none exists
    /// yet.
    /// </summary>
    public void AddStaffInfos(StaffInfo staffInfo)
    {
        if (!IsExistStaffInfos(staffInfo.uuid))
        {
            staffInfos.Add(staffInfo);

            if (staffInfo.uuid == UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid)
            {
                // 自分が権限を付与された時に再計算する
                UserInfoManager.getInstance.UserAuthorityUpdate();

                // 自分が開発者の場合DebugInformation表示
                if (staffInfo.gradeId == StaffInfo.GradeId.Developer || UserInfoManager.Instance.UserInfo.LoginInfo.isMaintenanceAccount)
                {
                    if (!DebugInformation2.HasInstance)
                    {
                        GameObject o = Resources.Load<GameObject>("DebugObject/DebugInformation2");
                        GameObject.Instantiate(o);
                    }
                }
            }
        }
    }

    public void DeleteStaffInfos(string uuid)
    {
        StaffInfo staffInfo = staffInfos.Find(s => s.uuid == uuid);
        if (staffInfo != null)
        {
            staffInfos.Remove(staffInfo);

            if (staffInfo.uuid == UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid)
            {
                // 自分の権限が外された時に再計算する
                UserInfoManager.getInstance.UserAuthorityUpdate();
            }
        }
    }

    public void ClearStaffInfos()
    {
        staffInfos?.Clear();
    }

    /// <summary>
    /// An empty uuid yields INVALID. For any other uuid, roomInfo must be set, because its staff
    /// list is read without a null check. Flags are merged from roomInfo and staffInfos, and the
    /// priority is HOST, then CASTER, then EXHIBITOR, then COMMON. EXHIBITOR comes only from
    /// roomInfo's grade. For example, a Cast entry in staffInfos combined with the exhibitor grade
    /// in roomInfo gives CASTER.
    /// </summary>
    public IW_AuthorityType GetSearchAuthority(string uuid)
    {
        IW_AuthorityType authority = IW_AuthorityType.INVALID;
        if (uuid != "")
        {
            bool host = false;
            bool cast = false;
            bool exhibitor = false;
            foreach (var s in roomInfo.staffCharacters)
            {
                if (uuid == s.uuid)
                {
                    if (s.role == 1)	// host
                    {
                        host = true;
                    }
                    if (s.role == 2)	// cast
                    {
                        cast = true;
                    }
                    if (s.grade == 10)	// exhibitor
                    {
                        exhibitor = true;
                    }
                    break;
                }
            }

            // Only a role found here can add host or cast; an exhibitor grade is never read from
            // this list.
            foreach (var s in staffInfos)
            {
                if (uuid == s.uuid)
                {
                    if (s.roleId == StaffInfo.RoleId.Host)    // host
                    {
                        host = true;
                    }
                    if (s.roleId == StaffInfo.RoleId.Cast)    // cast
                    {
                        cast = true;
                    }
                    break;
                }
            }

            if (host)
            {
                authority = IW_AuthorityType.HOST;
            }
            else if (cast)
            {
                authority = IW_AuthorityType.CASTER;
            }
            else if (exhibitor)
            {
                authority = IW_AuthorityType.EXHIBITOR;
            }
            else
            {
                authority = IW_AuthorityType.COMMON;
            }
        }
        return authority;
    }



    #endregion

    #region 送信頻度段階遅延

    /// <summary>
    /// Send-rate tuning runs only in areas whose joinMax is at least 200, and it counts only
    /// avatars closer than 10 m. The count is redone every 5 seconds.
    /// </summary>
    const int SendTimeThresholdUpdate_JoinMax = 200;    // 200人以上の制限
    const float SendTimeThresholdUpdate_Distance = 10.0f;  // 10m以内のアバター調査
    const float SendTimeThresholdUpdateTime = 5.0f;    // 5秒間隔

    float sendTimeThresholdUpdateTimer_ = 0.0f;
    int numberInRadius10m_;

    public int numberInRadius10m { get { return numberInRadius10m_; } }

    /// <summary>
    /// 送信頻度段階遅延のリセット
    /// </summary>
    void ResetSendTimeThreshold()
    {
        sendTimeThresholdUpdateTimer_ = 0.0f;
        numberInRadius10m_ = 0;
    }

    /// <summary>
    /// 送信頻度段階遅延の更新
    /// </summary>
    void UpdateSendTimeThreshold()
    {
        if (!IsEnteredRoom || _nowEventAreaInfo == null)
        {
            return;
        }

        if (_nowEventAreaInfo.joinMax < SendTimeThresholdUpdate_JoinMax)
        {
            return;
        }

        if (NetworkPlayerManager.HasInstance)
        {
            MunObjSync sync = NetworkPlayerManager.Instance.SelfAvatar;
            if (sync != null)
            {
                sendTimeThresholdUpdateTimer_ -= Time.deltaTime;
                // The timer counts down by frame time and starts at 0 after a reset, so the first
                // count happens on the first qualifying frame.
                if (0.0f >= sendTimeThresholdUpdateTimer_)
                {
                    sendTimeThresholdUpdateTimer_ = SendTimeThresholdUpdateTime;

                    int numberInRadius = 0;
                    foreach (var user in OtherAvatarManager.Instance.OtherList.UserDic)
                    {
                        OtherPlayer o = user.Value;
                        // Other players without a sync object are not counted.
                        if (o != null && o.SyncObj != null)
                        {
                            if (o.distance < SendTimeThresholdUpdate_Distance)
                            {
                                ++numberInRadius;
                            }
                        }
                    }

                    // Five or more nearby avatars set the threshold to 1.5, one to four set it to
                    // 1, and none set it to 0.5. For example, 3 nearby avatars give 1.
                    if (5 <= numberInRadius)
                    {
                        sync.SetSendTimeThreshold(1.5d);
                    }
                    else if (1 <= numberInRadius)
                    {
                        sync.SetSendTimeThreshold(1d);
                    }
                    else
                    {
                        sync.SetSendTimeThreshold(0.5d);
                    }

                    // The last count is kept and exposed through numberInRadius10m until the next
                    // count or a reset.
                    numberInRadius10m_ = numberInRadius;
                }
            }
        }
    }

    #endregion 送信頻度段階遅延



    #region リンクシェア機能

    /// <summary>
    /// 指定タグ（入室）を持つメール送信者の一時保存リスト
    /// </summary>
    public List<StackUserElement> stackUserList = new List<StackUserElement>();
    #endregion リンクシェア機能

    /// <summary>
    /// 指定されたキャラクターが、パラレルスタッフかどうか
    /// </summary>
    /// <param name="character_uuid"></param>
    /// <returns></returns>
    public bool IsParallelStaff(string character_uuid)
    {
        // This returns false when roomInfo or its parallel list is null. Otherwise it checks for
        // an exact uuid match.
        bool ret = false;
        if (roomInfo != null && roomInfo.parallelCharacters != null)
        {
            foreach (var i in roomInfo.parallelCharacters)
            {
                if (i == character_uuid)
                {
                    ret = true;
                    break;
                }
            }
        }
        return ret;
    }
}
