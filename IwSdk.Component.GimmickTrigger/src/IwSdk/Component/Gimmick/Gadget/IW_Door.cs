using System.Collections.Generic;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A door to another room: the lobby WarpRoomCode, or a player's own room (chosen by
    /// DoorWarpUserType). CheckUserList with DoorCheckType says which players it lets through.
    /// The client calls apiSuccess_ / apiFailed_ when it has asked the server for the room.
    /// </summary>
    public class IW_Door : IW_GimmickBase
    {
        //--------------------------------------------------------------
        // 行き先の種類
        public enum eRoomType
        {
            /// <summary>
            /// Stored by int value in the scene, so keep the member order. The same holds for the
            /// other two enums.
            /// </summary>
            ROOM_TYPE_LOBBY,        //ロビー（WarpRoomCode）
            ROOM_TYPE_MYROOM,       //マイルーム
        }

        // どのユーザのマイルームへ行くか
        public enum eMyRoomUserType
        {
            WARP_MYROOM_USER_ASSIGN_ONLY,   //指定のユーザ（DoorAnyUserId）
            WARP_MYROOM_USER_LOGIN_ONLY,    //ログイン中の自分
            WARP_MYROOM_USER_INROOM_ONLY,   //今いる部屋の主
        }

        // CheckUserListの扱い
        public enum eCheckType
        {
            eGoodUser,
            eBadUser,
        }

        //--------------------------------------------------------------
        public delegate void ApiSuccessDelegate(IW_Door door, string roomUuid);
        public delegate void ApiFailedDelegate(IW_Door door, int errCode, string errMsg);

        /// <summary>
        /// Both stay null until the client assigns them. This class never calls them itself.
        /// </summary>
        public ApiSuccessDelegate apiSuccess_ = null;   //部屋の取得に成功
        public ApiFailedDelegate apiFailed_ = null;     //部屋の取得に失敗

        //--------------------------------------------------------------
        [SerializeField] eRoomType warpRoomType_ = eRoomType.ROOM_TYPE_LOBBY;
        [SerializeField] string warpRoomCode_ = "";
        [SerializeField] eMyRoomUserType doorWarpUserType_ = eMyRoomUserType.WARP_MYROOM_USER_ASSIGN_ONLY;
        /// <summary>
        /// Used with WARP_MYROOM_USER_ASSIGN_ONLY, per that member's comment.
        /// </summary>
        [SerializeField] string doorAnyUserId_ = "";
        [SerializeField] eCheckType doorCheckType_ = eCheckType.eGoodUser;
        /// <summary>
        /// doorCheckType_ decides whether these ids are let in or kept out.
        /// </summary>
        [SerializeField] List<string> checkUserList_ = new List<string>();
        [SerializeField] IW_GimmickAction_WorldChange actionWorldChange_ = null;  //移動のアクション

        //--------------------------------------------------------------
        public eRoomType WarpRoomType => warpRoomType_;
        public string WarpRoomCode => warpRoomCode_;
        public eMyRoomUserType DoorWarpUserType => doorWarpUserType_;
        public string DoorAnyUserId => doorAnyUserId_;
        public eCheckType DoorCheckType => doorCheckType_;
        /// <summary>
        /// Returns the serialized list itself, so changes made through it alter the door's own
        /// list.
        /// </summary>
        public List<string> CheckUserList => checkUserList_;
        public IW_GimmickAction_WorldChange ActionWorldChange => actionWorldChange_;
    }
}
