/*
 * Defines the message identifiers and callback shapes used by MunObjSync for nearby-object sync,
 * plus a routine that looks up another character's profile. The low NearcastType values are built
 * as a chain, each adding a size to the one before; values from CHAIR_SYNC on count up by one, and
 * a separate group starts at 10000. setOtherCharacterInfo sends an HTTP request and does all its
 * work inside the completion callback, which reads the JSON held by the web request manager.
 */
using UnityEngine;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;

namespace Delta.Network.RealTime
{
  public partial class MunObjSync : MonoBehaviour
  {
    /// <summary>
    /// The ushort base type matches the ushort offset parameter of both delegates below. Up to
    /// CAM_RESOLUTION each member is the previous one plus a step, so changing one step shifts
    /// every later value in that chain. For example, AVATAR_HEIGHT = 124 + 28 = 152.
    /// </summary>
    public enum NearcastType : ushort
    {
      AVATAR_BINCODE = 0,
      AVATAR_TRANSFORM = AVATAR_BINCODE + 124,   // 124
      AVATAR_HEIGHT = AVATAR_TRANSFORM + 28,     // 152
      MOTION_PARAMS = AVATAR_HEIGHT + 4,         // 156
      /// <summary>
      /// 156 + 16 = 172, the end of the chain from AVATAR_BINCODE through MOTION_PARAMS.
      /// </summary>
      FULL_SYNC_SIZE = MOTION_PARAMS + 16,       // 172
      /// <summary>
      /// Shares 172 with FULL_SYNC_SIZE. Enum members may hold the same value, so converting 172
      /// back to a name cannot tell these two apart.
      /// </summary>
      EMOTE_MOTION = MOTION_PARAMS + 16,         // 新しく作成したMotionParamだからFULL_SYNC_SIZEと同じ
      /// <summary>
      /// Built from MOTION_PARAMS + 20, not from 172, so this is 176 and no member holds 173 to
      /// 175.
      /// </summary>
      CAMERA_POS = MOTION_PARAMS + 20,           // 176
      CAMERA_ROT = CAMERA_POS + 12,              // 188
      LEFT_HAND_POS = CAMERA_ROT + 12,           // 200
      LEFT_HAND_ROT = LEFT_HAND_POS + 12,        // 212
      RIGHT_HAND_POS = LEFT_HAND_ROT + 12,       // 224
      RIGHT_HAND_ROT = RIGHT_HAND_POS + 12,      // 236
      LEFT_FOOT_POS = RIGHT_HAND_ROT + 12,       // 248
      LEFT_FOOT_ROT = LEFT_FOOT_POS + 12,        // 260
      RIGHT_FOOT_POS = LEFT_FOOT_ROT + 12,       // 272
      RIGHT_FOOT_ROT = RIGHT_FOOT_POS + 12,      // 284
      /// <summary>
      /// From here on the steps vary (1, 1, 258, 222, ...), so the value of each member depends on
      /// every step above it.
      /// </summary>
      IK_SYNC = RIGHT_FOOT_ROT + 12,             // 296
      MIC = IK_SYNC + 1,                         // 297
      CHARACTER_INFO = MIC + 1,                  // 298
      VOICECHATSTATE = CHARACTER_INFO + 258,     // 556
      COMMUNICATION_HEART = VOICECHATSTATE + 222,// 778
      VELOCITY_INFO = COMMUNICATION_HEART + 4,   // 782
      PARENT_INFO = VELOCITY_INFO + 21,          // 803
      MOVE_SPEED_RATE = PARENT_INFO + 33,        // 836
      FACE_ICON_VERSION = MOVE_SPEED_RATE + 4,   // 840
      CAM = FACE_ICON_VERSION + 16,              // 856
      CAM_FLIP = CAM + 1,                        // 857
      CAM_RESOLUTION = CAM_FLIP + 2,             // 859
      /// <summary>
      /// Refers forward to CHAIR_SYNC, which C# allows because the references do not form a loop.
      /// This gives 867, which is not derived from CAM_RESOLUTION (859), so no member holds 860 to
      /// 866.
      /// </summary>
      MAX_ = CHAIR_SYNC - 1,                     // 867
      /// <summary>
      /// A fixed 868. Each member that follows adds a count to it, so these ids are plain
      /// consecutive numbers rather than a size chain.
      /// </summary>
      CHAIR_SYNC = 868,
      EMOTE_ACTION = CHAIR_SYNC + 1,                        // 869
      TIP_EFFECT = CHAIR_SYNC + 2,                          // 870
      JUMP_INFO = CHAIR_SYNC + 3,                           // 871
      VRM_BLINKER_ENABLE = CHAIR_SYNC + 4,                  // 872
      VRM_FACERIG = CHAIR_SYNC + 5,                         // 873
      VRM_FACERIG_MOUTH = CHAIR_SYNC + 6,                   // 874
      VRM_SYNC = CHAIR_SYNC + 7,                            // 875
      VRM_HEAD = CHAIR_SYNC + 8,                            // 876
      CHAT_TEXT = CHAIR_SYNC + 9,                           // 877
      DEFAULT_AVATAR_CHANGED = CHAIR_SYNC + 10,             // 878
      VIRTUAL_ROOM_PARAMETA = CHAIR_SYNC + 11,              // 879
      CIRCLE_CREATE = CHAIR_SYNC + 12,                      // 880
      JOIN_VOICE_CHAT = CHAIR_SYNC + 13,                    // 881
      UPDATE_ROOM_PARAM = CHAIR_SYNC + 14,                  // 882
      GUEST_CIRCLE_END = CHAIR_SYNC + 15,                   // 883
      WAITING_LINE_HOST_SYNC = CHAIR_SYNC + 16,             // 884
      WAITING_LINE_JOIN_GUEST = CHAIR_SYNC + 17,            // 885
      WAITING_LINE_EXIT = CHAIR_SYNC + 18,                  // 886
      WAITING_LINE_GUEST_REMOVE = CHAIR_SYNC + 19,          // 887
      PRIVATEVOICECHAT_SYSTEM = CHAIR_SYNC + 20,            // 888
      PRIVATEVOICECHAT_APPLY = CHAIR_SYNC + 21,             // 889
      PRIVATEVOICECHAT_LEAVE = CHAIR_SYNC + 22,             // 890
      PROFILE_TRADE_APP_SEND = CHAIR_SYNC + 23,             // 891
      PROFILE_TRADE_APP_RECV = CHAIR_SYNC + 24,             // 892
      PROFILE_TRADE_APP_SEND_COMP = CHAIR_SYNC + 25,        // 893
      LOUDSPEAKERVOICECHAT_GRANT = CHAIR_SYNC + 26,         // 894
      LOUDSPEAKERVOICECHAT_RELEASE = CHAIR_SYNC + 27,       // 895
      PRIVATE_SPEAK_AREA_STATE = CHAIR_SYNC + 28,           // 896
      SHAREPDFCONTENTS_START = CHAIR_SYNC + 29,             // 897
      SHAREPDFCONTENTS_START_BROADCAST = CHAIR_SYNC + 30,   // 898
      SHAREPDFCONTENTS_STOP = CHAIR_SYNC + 31,              // 899
      SHAREPDFCONTENTS_STOP_BROADCAST = CHAIR_SYNC + 32,    // 900
      PDFDOCUMENT_UPLOADED = CHAIR_SYNC + 33,               // 901
      CALLINTERCOM_APPLY = CHAIR_SYNC + 34,                 // 902
      CALLINTERCOM_START = CHAIR_SYNC + 35,                 // 903
      CALLINTERCOM_REPLY = CHAIR_SYNC + 36,                 // 904
      CALLINTERCOM_DONE = CHAIR_SYNC + 37,                  // 905
      CALLINTERCOM_RESET = CHAIR_SYNC + 38,                 // 906
      CALLINTERCOM_EXITSTAFF = CHAIR_SYNC + 39,             // 907
      CALLINTERCOM_REJOIN = CHAIR_SYNC + 40,                // 908
      CALLINTERCOM_RESTART = CHAIR_SYNC + 41,               // 909
      PRIVATETEXTCHAT_REQUEST = CHAIR_SYNC + 42,            // 910
      PRIVATETEXTCHAT_ACCEPT = CHAIR_SYNC + 43,             // 911
      PRIVATETEXTCHAT_REJECT = CHAIR_SYNC + 44,             // 912
      SPEECH_TO_TEXT_TRANS_TYPE_SEND = CHAIR_SYNC + 45,     // 913
      SPEECH_TO_TEXT_SEND = CHAIR_SYNC + 46,                // 914
      LOUDSPEAKERVOICECHAT_CHATMESSAGE = CHAIR_SYNC + 47,   // 915
      /// <summary>
      /// The uncommented members continue the sequence: 916, 917, 918, and 919 for
      /// SHARECAMERA_STOP.
      /// </summary>
      LOUDSPEAKERVOICECHAT_CHATCANCELMESSAGE = CHAIR_SYNC + 48,
      RAISEDHANDTEXT = CHAIR_SYNC + 49,
      SHARECAMERA_PLAY = CHAIR_SYNC + 50,
      SHARECAMERA_STOP = CHAIR_SYNC + 51,

      /// <summary>
      /// A separate block at 10000, far above the consecutive run that ends at 919.
      /// </summary>
      CAST_LEVEL_UP = 10000,
      CHANGE_AUTHORITY = 10001,
      CHANGE_STAFF = 10002,
    }
    /// <summary>
    /// Members take the default int values 0 to 3 in declaration order.
    /// </summary>
    public enum ENTITY_TYPE
    {
      MyPlayerCharacter,
      OtherPlayerCharacter,
      EmoteObject,
      Unknown,
    }
    public delegate void UserUnicastDelegate(ulong userID, ushort offset, byte[] data);
    /// <summary>
    /// Besides an offset and payload, the handler receives the sending MunObjSync, a float, and two
    /// flags.
    /// </summary>
    public delegate void NearcastDelegate(MunObjSync sync, ushort offset, float pf, byte[] data, bool update_pos, bool broadcast);
    public enum MoveType
    {
      Walk,
      Run
    }

    /// <summary>
    /// Copies CharacterID into a local before the request, so the callback uses the id from the
    /// time of the call. The callback takes its response from WebRequestManager.Instance.JsonText
    /// rather than from a parameter, so it depends on that text belonging to this request.
    /// </summary>
    void setOtherCharacterInfo()
    {
      var character_uuid = this.CharacterID;
      var request = $"{GlobalData.HttpsDomain}/api/rest/profile/{character_uuid}";
      BonBon.Instance.GenericRequest(request, () =>
      {
        ProfileDetailResponse other = ProfileDetailContainer.GetResponse
          (
            SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText
          );
        // If the result is anything other than "OK", nothing is added and nothing is reported.
        if (other.__bas.result == "OK")
        {
          CharacterData cd = other.__dat.character;

          // Registers the character as a Cast role with Guest grade, keyed by the uuid and
          // labelled with the profile name.
          SingletonMonoBehaviour<RoomInfoManager>.Instance.
             AddStaffInfos( new StaffInfo(StaffInfo.RoleId.Cast,
                                          StaffInfo.GradeId.Guest,
                                          character_uuid,
                                          cd.name
             ));
        }
      });
    }
  }
}
