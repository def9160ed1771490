/*
 * Holds one participant's voice chat state. The user lists read its base connection type, room
 * member data and receive-buffer flag to choose and order rows, and its uuid to compare lists and
 * register web camera views.
 */
namespace Delta.Ui.GameMenu.VoiceChat
{
    public class VoiceChatInfo
    {
        /// <summary>
        /// The value is the uuid string's hash cast to uint, so it is 0 when there is no controller
        /// or uuid. It is the key that CreateUserListBegin collects for removal.
        /// </summary>
        public uint appUserIntId
        {
            get
            {
                if(userBaseInfoDisplayController != null && userBaseInfoDisplayController.uuid != null)
                {
                    return (uint)userBaseInfoDisplayController.uuid.GetHashCode();
                }
                return 0;
            }
        }

        public UserBaseInfoDisplayController userBaseInfoDisplayController = new UserBaseInfoDisplayController();
        public bool isDirty = false;
        public bool isSelfPlayer = false;
        public bool isParallelStaff = false;

        public bool isExistChannelParticipant = false;
        public bool isExistRecvBuffer = false;

        public bool isMicMuted = false;
        public bool isCamMuted = false;

        public bool isCamFlipH = false;
        public bool isCamFlipV = false;

        public int camResolutionWidth = 0;
        public int camResolutionHeight = 0;

        public Delta.Avatar.UserInfoManager.VoiceChatMode voiceChatMode;

        public Delta.Core.Utility.MMVVServiceManager.ConnectionType primary_connectionType;
        public Delta.Core.Utility.MMVVServiceManager.ConnectionType secondary_connectionType;
        /// <summary>
        /// The user lists match base_connectionType against their own ConnectionType; they do not
        /// read the primary and secondary types.
        /// </summary>
        public Delta.Core.Utility.MMVVServiceManager.ConnectionType base_connectionType;

        public long recvBufferStartTime = 0;

        public mmvv.RoomMember roomMember = null;

        public bool isAddedWipeVoiceChatUser = false;
    }
}
