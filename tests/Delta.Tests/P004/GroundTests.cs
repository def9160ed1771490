using System.Linq;
using Delta.Avatar;
using Delta.Network.RealTime;
using Delta.VtClient;
using iw;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>Two users in the served world (WorldTests' users A and B, with its helpers).</summary>
    public partial class WorldTests
    {
        /// <summary>A enters the room and loads its world, as the main scene does; its realtime room is joined.</summary>
        void EnterWorld(Newtonsoft.Json.Linq.JObject a)
        {
            var frontier = new GameObject("FrontierNetworkManager");
            frontier.SetActive(false);
            JsonUtility.FromJsonOverwrite("{\"networkJoin\":true}", frontier.AddComponent<FrontierNetworkManager>());
            frontier.SetActive(true);
            var room = JsonUtility.FromJson<Delta.Network.Container.RoomInfo>(a["defaultRoom"].ToString());
            var allow = Post("room/allow", "character_uuid", (string)a["characterUuid"], "room_uuid", room.roomUuid);
            var login = UserInfoManager.Instance.UserInfo.LoginInfo;
            login.accessHost = (string)allow["host"];
            login.accessPort = (string)allow["port"];
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(room, "");
            RoomInfoManager.Instance.Initialize();
            Assert.True(EngineLoop.TickUntil(() => RoomInfoManager.Instance.IsEnteredRoom, 600));
            GameObject[] loaded = null;
            _ = IW_Bridge.Instance.RequestWorldAsync(room.binaryCode, room.binaryVersion, roots => loaded = roots);
            Assert.True(EngineLoop.TickUntil(() => loaded != null && IWClient.Instance.inRoom, 600), string.Join("\n", ServerLog));
            // the world's bundle loads whole: no error popup sends the user back to the title
            Assert.Null(Object.FindObjectOfType<Delta.Ui.Common.ErrorPopup>());
            if (NetworkPlayerManager.Instance.SelfAvatar == null) NetworkPlayerManager.Instance.CreateVcObj();
        }

        /// <summary>
        /// The fault: the engine stand-in's casts hit nothing, so A's ground cast under B's avatar missed and its gravity
        /// pulled the avatar down for ever; then its profile collider, not on the players' layer, was ground to that cast.
        /// On the world's ground it stands where B's nearcast puts it.
        /// </summary>
        [Fact]
        public void OthersAvatar_StaysOnTheGroundWhereItsNearcastPutsIt()
        {
            var (a, b, world, _) = JoinBoth(connect: false);
            EnterWorld(a);
            var peer = JoinB(world, b);
            // B announces its avatar and its height (1.5) and stands at (3, 0, 4), on the ground: its position is its head's
            StandInLayers.SetLayerName(8, "Delta_Player");   // as the Player sets the project's layers
            var avatar = new byte[124];
            MrsGen.set_i32(avatar, 0, (int)b["originalAvatar"]["binaryVersion"]);
            MrsGen.set_str(avatar, 4, (string)b["originalAvatar"]["binaryCode"], 50);
            Client.send_entity_nearcast(peer.Conn, peer.EntityId, (ushort)MunObjSync.NearcastType.AVATAR_BINCODE, 0, 0, avatar);
            Client.send_entity_nearcast(peer.Conn, peer.EntityId, (ushort)MunObjSync.NearcastType.AVATAR_HEIGHT, 0, 0, System.BitConverter.GetBytes(1.5f));
            MunObjSync other = null;
            bool Stands()
            {
                Client.send_entity_nearcast_pos(peer.Conn, peer.EntityId, 30, 15, 40, (ushort)MunObjSync.NearcastType.MIC, 0, 0, new byte[1]);
                other = NetworkPlayerManager.Instance.GetSyncObject(peer.EntityId);
                return other != null && other.avatarObj != null;
            }
            Assert.True(EngineLoop.TickUntil(Stands, 600), string.Join("\n", ServerLog));
            for (int i = 0; i < 60; i++) { Stands(); EngineLoop.Tick(); }
            // its feet on the ground (within a skin width), not on its own profile collider
            Assert.True(Vector3.Distance(new Vector3(3, 0, 4), other.AvatarObjTransform.position) < 0.1f, other.AvatarObjTransform.position.ToString());
        }

        /// <summary>The fault: the engine stand-in's moves raised no trigger messages, so walking into lift A did nothing.</summary>
        [Fact]
        public void WalkingIntoLiftA_RaisesIt()
        {
            EnterWorld(JoinBoth(connect: false).Item1);
            var lift = GameObject.Find("Lift A");
            Assert.True(EngineLoop.TickUntil(() => lift.GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>().EntityID != 0, 600));
            // the own avatar's mover (MoveManager's AvatarPos, on the players' layer) walks from 3 m before it into it
            StandInLayers.SetLayerName(8, "Delta_Player");
            var mover = new GameObject("AvatarPos") { layer = 8 };
            mover.transform.position = new Vector3(0, 0, -3);
            mover.AddComponent<CharacterController>().Move(new Vector3(0, 0, 3));
            Assert.Equal(new Vector3(0, 1, 0), lift.transform.position);
        }

        /// <summary>The fault: the main menu's private-status bars had no views, so walking into the no-speaking area threw.</summary>
        [Fact]
        public void WalkingIntoTheQuietArea_ShowsItsBar_UntilTheUserWalksOut()
        {
            EnterWorld(JoinBoth(connect: false).Item1);
            StandInLayers.SetLayerName(8, "Delta_Player");
            var mover = new GameObject("AvatarPos") { layer = 8 };
            mover.transform.position = new Vector3(0, 0, 5);
            var walker = mover.AddComponent<CharacterController>();
            walker.Move(new Vector3(0, 0, 5));
            var bars = Delta.Ui.GameMenu.PrivateInfomationManager.Instance;
            Assert.True(bars.HasInfo(Delta.Ui.GameMenu.PrivateInfomationManager.InfoType.InNotSpeakerArea));
            Assert.True(Object.FindObjectOfType<Delta.Ui.GameMenu.PrivateInfoMenuBase>().gameObject.activeInHierarchy);
            walker.Move(new Vector3(0, 0, 5));
            Assert.False(bars.HasInfo(Delta.Ui.GameMenu.PrivateInfomationManager.InfoType.InNotSpeakerArea));
        }
    }
}
