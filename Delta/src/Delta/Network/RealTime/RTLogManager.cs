/*
 * Keeps the recent realtime chat log in four bounded lists, one each for the Usual, Room, Guild
 * and Private log types, dropping the oldest entry when a list is full. Add numbers each entry,
 * fills in sender and target account names from the local profile or from other avatars, stores it
 * and then invokes the matching delegate, so listeners see the updated list. Remove and Clear
 * change a list and fire their own delegates. The component is a lazily created singleton that
 * also parses staff chat commands and builds the name shown for broadcast messages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Ui.GameMenu;
using Delta.Network.Container;

namespace Delta.Network.RealTime {
    public class RTLogManager : MonoBehaviour {
        /// <summary>
        /// Used as the initial capacity of each list, which Add then treats as the limit: removing
        /// before adding keeps Count at 100 or less, so the capacity never grows.
        /// </summary>
        public const int LOG_SIZE_MAX = 100;

        private List<RTLogData> rtLogs = new List<RTLogData>(LOG_SIZE_MAX);
        private List<RTLogData> rtRoomLogs = new List<RTLogData>(LOG_SIZE_MAX);
        private List<RTLogData> rtGuildLogs = new List<RTLogData>(LOG_SIZE_MAX);
        private List<RTLogData> rtPrivateLogs = new List<RTLogData>(LOG_SIZE_MAX);

        /// <summary>
        /// Shared by all four lists; Add pre-increments it, so each added entry gets the next
        /// number, starting at 1.
        /// </summary>
        private uint lognum = 0;

        /// <summary>
        /// Invoked synchronously from Add, Remove and Clear after the list has changed. Guild has
        /// only an add delegate, so guild removals and clears log a warning instead of notifying.
        /// </summary>
        public Action<RTLogData> OnAddLogDeleg;
        public Action<RTLogData> OnAddRoomLogDeleg;
        public Action<RTLogData> OnAddGuildLogDeleg;
        public Action<RTLogData> OnAddPrivateLogDeleg;
        public Action OnRemoveLogDeleg;
        public Action OnRemoveRoomLogDeleg;
        public Action OnRemovePrivateLogDeleg;
        public Action OnClearLogDeleg;
        public Action OnClearRoomLogDeleg;
        public Action OnClearPrivateLogDeleg;

        ///////////////////////////////////////////////////////////////////////////////
        private static RTLogManager instance_;
        ///////////////////////////////////////////////////////////////////////////////
        void Start() {
            // Marks the object to survive scene loads; because this runs in Start, an instance
            // created through Instance is only kept from its first frame on.
            DontDestroyOnLoad(this);
        }
        ///////////////////////////////////////////////////////////////////////////////
        public void Add(RTLogType _typ, RTLogData _data) {
            if (_data == null) {
                return;
            }
            // The entry passed in is itself stored and changed, not a copy, so the caller's object
            // receives the id, type and names.
            _data.SetID(++lognum);
            _data.log_type = _typ;

            bool user_name_exists = false;     //ユーザ名取得済みか
            //ユーザ名
            if (_data.account_name != null && _data.account_name != "") {
                user_name_exists = true;
            }
            // A sender name already supplied is kept; otherwise it is looked up from the uuid, and
            // an unknown uuid leaves it empty. The target name, by contrast, is overwritten
            // whenever a target uuid is present.
            if ((!string.IsNullOrEmpty(_data.character_uuid)) && (!user_name_exists)) {
                _data.SetAccountName(GetUserName(_data.character_uuid));
            }
            //特定対象ユーザ名
            if (!string.IsNullOrEmpty(_data.target_character_uuid)) {
                _data.SetTargetAccountName(GetUserName(_data.target_character_uuid));
            }

            // GetRTLogToList never returns null. For any other type the entry goes into a fresh
            // list that is then discarded, and both GetRTLogToList and AddLogCallback log a
            // warning.
            List<RTLogData> logList = GetRTLogToList(_typ);
            if (logList != null) {
                // Example: with 100 entries stored, a new one first removes index 0, the oldest,
                // and is then appended at the end, leaving 100.
                if (logList.Count >= logList.Capacity) {
                    logList.RemoveAt(0);
                }
                logList.Add(_data);
                AddLogCallback(_typ, _data);
            }
        }
        ///////////////////////////////////////////////////////////////////////////////
        public void Remove(RTLogType _typ, uint _logId) {
            List<RTLogData> rtLog = GetRTLogToList(_typ);
            if (rtLog != null) {
                // Removes every entry with that id, and the remove delegate fires even if none
                // matched.
                rtLog.RemoveAll(delegate (RTLogData l) { return l.GetID() == _logId; });
                RemoveLogCallback(_typ);
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        public void Clear(RTLogType _typ) {
            List<RTLogData> rtLog = GetRTLogToList(_typ);
            if (rtLog != null) {
                rtLog.Clear();
                ClearLogCallback(_typ);
            }
        }
        ///////////////////////////////////////////////////////////////////////////////
        public int GetRTLogCount(RTLogType _typ) {
            List<RTLogData> rtLog = GetRTLogToList(_typ);
            if (rtLog == null) {
                return 0;
            }
            return rtLog.Count;
        }

        ///////////////////////////////////////////////////////////////////////////////
        public RTLogData GetRTLogData(RTLogType _typ, int _idx) {
            List<RTLogData> rtLog = GetRTLogToList(_typ);
            if (rtLog == null) {
                return null;
            }
            // Only the upper bound is checked, so _idx must be non-negative; a negative value
            // reaches the indexer and throws ArgumentOutOfRangeException.
            if (rtLog.Count <= _idx) {
                return null;
            }

            // Returns a copy made by the RTLogData copy constructor, so changing its fields does
            // not touch the stored entry, though its dat array is shared.
            return new RTLogData(rtLog[_idx]);
        }
        ///////////////////////////////////////////////////////////////////////////////
        public RTLogData[] GetRTLog(RTLogType _typ) {
            List<RTLogData> rtLog = GetRTLogToList(_typ);
            // The array is new, but its elements are the stored entries themselves, unlike
            // GetRTLogData, which copies.
            return rtLog?.ToArray();
        }

        ///////////////////////////////////////////////////////////////////////////////
        private List<RTLogData> GetRTLogToList(RTLogType _typ) {
            if (_typ == RTLogType.Usual) {
                return rtLogs;
            } else if (_typ == RTLogType.Room) {
                return rtRoomLogs;
            } else if (_typ == RTLogType.Guild) {
                return rtGuildLogs;
            } else if (_typ == RTLogType.Private) {
                return rtPrivateLogs;
            }
            Debug.LogWarning("RTLogManager.GetRTLogToList >> the specified type cannot be use. >> RTLogType=" + _typ.ToString());
            // Unknown types get an empty list that nothing keeps, so counts for them are 0 and
            // additions to them are lost.
            return new List<RTLogData>();
        }
        ///////////////////////////////////////////////////////////////////////////////
        void AddLogCallback(RTLogType _typ, RTLogData _data) {
            if (_typ == RTLogType.Usual) {
                if (OnAddLogDeleg != null) {
                    OnAddLogDeleg(_data);
                }
            } else if (_typ == RTLogType.Room) {
                if (OnAddRoomLogDeleg != null) {
                    OnAddRoomLogDeleg(_data);
                }
            } else if (_typ == RTLogType.Guild) {
                if (OnAddGuildLogDeleg != null) {
                    OnAddGuildLogDeleg(_data);
                }
            } else if (_typ == RTLogType.Private) {
                if (OnAddPrivateLogDeleg != null) {
                    OnAddPrivateLogDeleg(_data);
                }
            } else {
                Debug.LogWarning("RTLogManager.AddLogCallback >> the specified type cannot be use. >> RTLogType=" + _typ.ToString());
            }
        }
        ///////////////////////////////////////////////////////////////////////////////
        void RemoveLogCallback(RTLogType _typ) {
            if (_typ == RTLogType.Usual) {
                if (OnRemoveLogDeleg != null) {
                    OnRemoveLogDeleg();
                }
            } else if (_typ == RTLogType.Room) {
                if (OnRemoveRoomLogDeleg != null) {
                    OnRemoveRoomLogDeleg();
                }
            } else if (_typ == RTLogType.Private) {
                if (OnRemovePrivateLogDeleg != null) {
                    OnRemovePrivateLogDeleg();
                }
            } else {
                Debug.LogWarning("RTLogManager.RemoveLogCallback >> the specified type cannot be use. >> RTLogType=" + _typ.ToString());
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        void ClearLogCallback(RTLogType _typ) {
            if (_typ == RTLogType.Usual) {
                if (OnClearLogDeleg != null) {
                    OnClearLogDeleg();
                }
            } else if (_typ == RTLogType.Room) {
                if (OnClearRoomLogDeleg != null) {
                    OnClearRoomLogDeleg();
                }
            } else if (_typ == RTLogType.Private) {
                if (OnClearPrivateLogDeleg != null) {
                    OnClearPrivateLogDeleg();
                }
            } else {
                Debug.LogWarning("RTLogManager.ClearLogCallback >> the specified type cannot be use. >> RTLogType=" + _typ.ToString());
            }
        }

        /// <summary>
        /// プレイヤーのアカウント名を取得する
        /// </summary>
        /// <param name="character_uuid"></param>
        /// <returns></returns>
        string GetUserName(string character_uuid) {
            // Add only passes non-empty uuids. The local character is checked first and answered
            // from its own profile, then the other avatars are scanned; an empty string means no
            // match.
            if (character_uuid.Length > 0) {
                //自キャラ判定
                if (UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid == character_uuid) {
                    return UserInfoManager.Instance.myProfileData.accountName;
                }

                //他人のアバター描画情報からキャラクターIDの一致を見つける
                foreach (KeyValuePair<string, OtherPlayer> obj in OtherAvatarManager.Instance.OtherList.UserDic) {
                    if (obj.Value != null && obj.Value.SyncObj != null) {
                        if (obj.Value.SyncObj.CharacterID == character_uuid) {
                            return obj.Value.SyncObj.CharacterName;
                        }
                    }
                }
            }
            return "";
        }

        public static RTLogManager Instance {
            get {
                if (instance_ == null) {
                    // Reuses a component already in the scene before creating a new GameObject
                    // named __RTLogManager to host one.
                    instance_ = FindObjectOfType(typeof(RTLogManager)) as RTLogManager;
                    if (instance_ == null) {
                        GameObject go = new GameObject("__RTLogManager");
                        instance_ = go.AddComponent<RTLogManager>();
                    }
                }
                return instance_;
            }
        }

        public static bool isNull {
            // Reads the cached field without creating an instance, unlike Instance; Unity's
            // equality also reports a destroyed component as null.
            get { return (instance_ == null); }
        }

        #region コマンドパラメータ解析

        public RTLogCommandId GetRTLogCommandId(string character_uuid, string text, out string outText) {
            RTLogCommandId rTLogCommandId = RTLogCommandId.None;
            StaffInfo staffInfo = RoomInfoManager.Instance.GetStaffInfo(character_uuid);

            outText = text;
            // Only the Master, Owner and Staff grades can issue commands. For anyone else, or for
            // a uuid with no staff entry, the result is None and the text is returned unchanged.
            if (staffInfo != null) {
                if (staffInfo.gradeId == StaffInfo.GradeId.Master ||
                   staffInfo.gradeId == StaffInfo.GradeId.Owner ||
                   staffInfo.gradeId == StaffInfo.GradeId.Staff) {
                    //管理人、運営、スタッフのみ処理される
                    //コマンドパラメータ
                    //運営通常メッセージ[/all ] [/eventall ]

                    //検索対象
                    const string ALL_COMMAND = "/all ";         //全体
                    const string EVENT_ALL_COMMAND = "/eventall ";  //イベント全体

                    //入力テキスト
                    string tmpALL = "";
                    string tmpEVENTALL = "";

                    //検索対象が入力テキストよりも長い場合はスキップする
                    if (!string.IsNullOrEmpty(text) && ALL_COMMAND.Length <= text.Length) {
                        tmpALL = text.Substring(0, ALL_COMMAND.Length).ToLower();
                    }
                    if (!string.IsNullOrEmpty(text) && EVENT_ALL_COMMAND.Length <= text.Length) {
                        tmpEVENTALL = text.Substring(0, EVENT_ALL_COMMAND.Length).ToLower();
                    }

                    // Only the prefix is lowercased, so the match ignores case while the rest
                    // keeps its case: "/ALL Hello" yields All with outText "Hello". Both "/all "
                    // and "/eventall " map to the same All id.
                    if (tmpALL == ALL_COMMAND) {
                        rTLogCommandId = RTLogCommandId.All;
                        outText = text.Substring(ALL_COMMAND.Length);
                    } else if (tmpEVENTALL == EVENT_ALL_COMMAND) {
                        rTLogCommandId = RTLogCommandId.All;
                        outText = text.Substring(EVENT_ALL_COMMAND.Length);
                    }
                }
            }
            return rTLogCommandId;
        }
        #endregion

        #region ログ表示アカウント名
        /// <summary>
        /// 会話ログのアカウント名部製作
        /// </summary>
        /// <param name="logNodeData"></param>
        /// <returns></returns>
        public string GetLogCommentName(UiRTLogNode.UiRTLogNodeData logNodeData) {
            string logCommentName = "";
            // For broadcast entries the displayed name comes from the local login's room user info
            // rather than from the entry's sender. A missing room record yields "ToAll → " with
            // nothing after it.
            if (logNodeData.dat_.rtLogCommandId == RTLogCommandId.All) {
                RoomUserinfo roomUserinfo = RoomInfoManager.Instance.GetRoomUserinfo(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
                logCommentName = string.Format("ToAll → {0}", roomUserinfo?.name ?? "");
            } else {
                logCommentName = logNodeData.account_name;
            }
            return logCommentName;
        }

        /// <summary>
        /// コマンド判定からアカウント名出力
        /// </summary>
        /// <param name="rtLogCommandId"></param>
        /// <returns></returns>
        public string GetLogCommentName(RTLogCommandId rtLogCommandId) {
            string logCommentName = "";
            // Gives the same broadcast label as the node overload, but any other command id yields
            // an empty string instead of an account name.
            if (rtLogCommandId == RTLogCommandId.All) {
                RoomUserinfo roomUserinfo = RoomInfoManager.Instance.GetRoomUserinfo(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
                logCommentName = string.Format("ToAll → {0}", roomUserinfo?.name ?? "");
            }
            return logCommentName;
        }
        #endregion
    }
}
