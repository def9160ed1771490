using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using Delta.Avatar;
using Delta.Network.RealTime;
using Delta.VtClient;
using iw;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// Two users in one world against the GameServer stand-in. User A is this process's client: its realtime client,
    /// its network player manager and its bridge (which loads the bundles), made as the main scene has them. The realtime
    /// client is one per process, so user B is a second realtime connection that sends and reads the records the
    /// client's iw Client writes, with B's avatar as the client sends it.
    /// </summary>
    [Collection("Engine")]
    public partial class WorldTests : ClientTest
    {
        /// <summary>User B: a logged-in account on a realtime connection of its own.</summary>
        sealed class Peer
        {
            public IntPtr Conn;
            public ulong EntityId;
            public readonly List<KeyValuePair<ushort, byte[]>> Records = new List<KeyValuePair<ushort, byte[]>>();
            Mrs.MrsReadRecordCallback read;

            public void Open(int port)
            {
                Conn = Mrs.mrs_connect(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, "127.0.0.1", (ushort)port, 3000);
                read = (c, d, seq, options, type, payload, len) =>
                {
                    var bytes = new byte[len];
                    if (len > 0) Marshal.Copy(payload, bytes, 0, (int)len);
                    lock (Records) Records.Add(new KeyValuePair<ushort, byte[]>(type, bytes));
                };
                Mrs.mrs_set_read_record_callback(Conn, read);
            }

            public IEnumerable<GameServer.FieldReader> Of(ushort type)
            {
                lock (Records) return Records.Where(r => r.Key == type).Select(r => new GameServer.FieldReader(r.Value)).ToList();
            }
        }

        Peer peerB;

        public override void Dispose()
        {
            if (peerB != null) Mrs.mrs_close(peerB.Conn);
            // every object goes with its OnDestroy, which lets go of the client's static events and singletons
            foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                if (go != null && go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
            IWClient.OnJoinRoom = null;
            MunObjSync.OnNearcast = null;
            base.Dispose();
        }

        /// <summary>The user clicks a world gimmick, as the Player's press does: the bridge selects what the ray from the
        /// user's camera to its box hits first and runs its press triggers.</summary>
        static void Click(string name)
        {
            var go = GameObject.Find(name);
            var box = go.GetComponent<BoxCollider>();
            var at = box != null ? go.transform.position + box.center : go.transform.position;
            var eye = Delta.Device.DeviceTypeManager.Instance.Camera_.transform.position;
            var bridge = IW_Bridge.Instance.BridgeGimmick;
            bridge.UpdateGimmickSelect(new Ray(eye, at - eye), false, out _, Delta.Device.HandControllerBase.HandType.R);
            Assert.True(bridge.UpdateGimmickExecute(Delta.Device.HandControllerBase.HandType.R), "nothing happens on " + name);
        }

        JObject Post(string path, params string[] fields)
        {
            using (var web = new WebClient())
            {
                var form = new NameValueCollection();
                for (int i = 0; i + 1 < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
                var body = System.Text.Encoding.UTF8.GetString(web.UploadValues("http://127.0.0.1:" + Server.HttpPort + "/" + path, form));
                return (JObject)JObject.Parse(body)["__dat"];
            }
        }

        /// <summary>A logs in and is this process's user; B logs in; both join the default room's world.</summary>
        (JObject a, JObject b, ulong world, Peer peer) JoinBoth(bool connect = true)
        {
            var a = Post("login", "device_password", "user-a");
            var b = Post("login", "device_password", "user-b");
            var login = new Delta.Avatar.LoginInfomation
            {
                accountToken = (string)a["accountToken"], characterUuid = (string)a["characterUuid"],
                characterId = (int)a["characterId"], accessKey = (ulong)a["accessKey"],
            };
            // as AppStarter sets them up
            Delta.Network.WebRequest.WebRequestManager.SSLEnabled = false;
            Delta.SaveData.SaveDataManager.Initialize();
            Delta.Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            var users = UserInfoManager.Instance;
            EngineLoop.Tick();
            users.UserInfo.SetLoginData(login);
            ulong world = (ulong)(int)a["defaultRoom"]["roomId"];

            MakeMainScene();
            // the device initialises a second after it is made
            Assert.True(EngineLoop.TickUntil(() => Delta.Device.CameraModeManager.Instance.CurrentCameraModeInstance != null, 600));
            if (!connect) return (a, b, world, null);
            JoinRealtime(world, (ulong)login.characterId, login.accessKey);

            var peer = JoinB(world, b);
            return (a, b, world, peer);
        }

        /// <summary>B joins the world on its own realtime connection.</summary>
        Peer JoinB(ulong world, JObject b)
        {
            var peer = peerB = new Peer();
            peer.Open(Server.RealtimePort);
            Assert.True(EngineLoop.TickUntil(() => Mrs.mrs_connection_is_connected(peer.Conn), 600));
            Client.send_join(peer.Conn, world, (ulong)(int)b["characterId"], (ulong)b["accessKey"], (ushort)MunObjSync.NearcastType.FULL_SYNC_SIZE, (ushort)MunObjSync.NearcastType.MAX_);
            Assert.True(EngineLoop.TickUntil(() => peer.Of(2).Any(), 600));
            var result = peer.Of(2).First();
            Assert.Equal(0, result.I32());
            peer.EntityId = result.U64();
            return peer;
        }

        /// <summary>B announces itself (as "B") and its avatar as the client's own avatar object does, then stands at (3, 0, 4): A's object of B.</summary>
        MunObjSync ShowB(JObject b, Peer peer)
        {
            var info = new byte[258];
            MrsGen.set_str(info, 0, (string)b["characterUuid"], 64);
            MrsGen.set_str(info, 64, "B", 64);
            MrsGen.set_str(info, 128, "", 64);
            MrsGen.set_i64(info, 192, (int)b["characterId"]);
            var avatar = new byte[124];
            MrsGen.set_i32(avatar, 0, (int)b["originalAvatar"]["binaryVersion"]);
            MrsGen.set_str(avatar, 4, (string)b["originalAvatar"]["binaryCode"], 50);
            MrsGen.set_str(avatar, 54, "", 50);
            MrsGen.set_str(avatar, 108, "", 16);
            Client.send_entity_nearcast(peer.Conn, peer.EntityId, (ushort)MunObjSync.NearcastType.AVATAR_BINCODE, 0, 0, avatar);
            Client.send_entity_nearcast(peer.Conn, peer.EntityId, (ushort)MunObjSync.NearcastType.CHARACTER_INFO, 0, 0, info);

            // each frame B sends where it stands, (3, 0, 4) in the nearcast's tenths, as a client's pose does
            MunObjSync other = null;
            Assert.True(EngineLoop.TickUntil(() =>
            {
                Client.send_entity_nearcast_pos(peer.Conn, peer.EntityId, 30, 0, 40, (ushort)MunObjSync.NearcastType.MIC, 0, 0, new byte[1]);
                return (other = NetworkPlayerManager.Instance.GetSyncObject(peer.EntityId)) != null && other.transform.position == new Vector3(3, 0, 4);
            }, 600));
            return other;
        }

        [Fact]
        public void TwoClients_SeeEachOthersPositionAndAvatar()
        {
            var (a, b, world, peer) = JoinBoth();
            NetworkPlayerManager.Instance.CreateVcObj();
            var other = ShowB(b, peer);
            Assert.Equal((string)b["characterUuid"], other.CharacterID);
            // B's avatar: its bundle downloaded, decrypted with its key and made under B's object
            Assert.True(EngineLoop.TickUntil(() => other.avatarObj != null, 600), string.Join("\n", ServerLog));
            Assert.NotNull(other.avatarObj.GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter>());
            Assert.True(EngineLoop.TickUntil(() => other.avatarObj.GetComponent<Animator>().runtimeAnimatorController is AnimatorOverrideController, 60));   // the client's base motions

            // A's own avatar, the one its login names, loads under its avatar position and is announced
            var own = JsonUtility.FromJson<Delta.Network.Container.AvatarInfo>(a["originalAvatar"].ToString());
            UserInfoManager.Instance.UserInfo.SetOriginalAvatarInfo(own);
            _ = IW_Bridge.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, own.binaryCode, own.binaryVersion, IW_Bridge.CONFIG.PLAYER);
            Assert.True(EngineLoop.TickUntil(() => Delta.Device.MoveManager.Instance.Avatar != null, 600), string.Join("\n", ServerLog));
            Assert.Equal(Delta.Device.MoveManager.Instance.AvatarPosTransform, Delta.Device.MoveManager.Instance.Avatar.transform.parent);

            // B asks for A's entity and reads who it is and its avatar from its block, as a client's query result is read
            Client.send_entity_query(peer.Conn, IWClient.Instance.PlayerEntityID);
            Assert.True(EngineLoop.TickUntil(() => peer.Of(25).Any(), 600));
            var query = peer.Of(25).First();
            Assert.Equal(IWClient.Instance.PlayerEntityID, query.U64());
            query.U64();
            query.U64();
            Assert.Equal(1, query.I32());
            string uuid = "", code = "";
            var block = query.Bytes();
            MrsGen.get_str(block, (uint)MunObjSync.NearcastType.CHARACTER_INFO, ref uuid, 64);
            Assert.Equal((string)a["characterUuid"], uuid);
            MrsGen.get_str(block, (uint)MunObjSync.NearcastType.AVATAR_BINCODE + 4, ref code, 50);
            Assert.Equal(own.binaryCode, code);
        }

        [Fact]
        public void KeysMoveTheOwnAvatar_AndTheCameraModeAndViewChange()
        {
            var (a, b, world, peer) = JoinBoth();
            NetworkPlayerManager.Instance.CreateVcObj();
            var room = JsonUtility.FromJson<Delta.Network.Container.RoomInfo>(a["defaultRoom"].ToString());
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(room, "");
            RoomInfoManager.Instance.Initialize();   // as the room join does
            var own = JsonUtility.FromJson<Delta.Network.Container.AvatarInfo>(a["originalAvatar"].ToString());
            UserInfoManager.Instance.UserInfo.SetOriginalAvatarInfo(own);
            _ = IW_Bridge.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, own.binaryCode, own.binaryVersion, IW_Bridge.CONFIG.PLAYER);
            Assert.True(EngineLoop.TickUntil(() => RoomInfoManager.Instance.IsEnteredRoom && Delta.Device.MoveManager.Instance.Avatar != null, 600), string.Join("\n", ServerLog));

            var move = Delta.Device.MoveManager.Instance;
            var controller = (Delta.Device.MoveControllerPc)Delta.Device.MoveController.Instance;
            var cameras = Delta.Device.CameraModeManager.Instance;
            // the device starts in the normal mode's first-person view
            Assert.True(EngineLoop.TickUntil(() => !cameras.isCameraChanging, 600));
            Assert.Equal(Delta.Device.CameraMode.Normal, Delta.Device.CameraModeManager.CurrentCameraMode);
            Assert.Equal(Delta.Device.MoveControllerNonVR.ControllType.Fps, controller.GetControllType());

            // W held: the avatar walks forward, and B is told where A now stands
            var start = move.AvatarPosTransform.position;
            StandInInput.SetKey(KeyCode.W, true);
            Assert.True(EngineLoop.TickUntil(() => Vector3.Dot(move.AvatarPosTransform.position - start, controller.transform.forward) > 0.5f, 300));
            StandInInput.SetKey(KeyCode.W, false);
            var there = move.AvatarPosTransform.position;
            Assert.True(EngineLoop.TickUntil(() => peer.Of(4).Any(r =>
            {
                ulong id = r.U64();
                int x = r.I32(), y = r.I32(), z = r.I32();
                return id == IWClient.Instance.PlayerEntityID && x == Mathf.RoundToInt(there.x * 10f) && z == Mathf.RoundToInt(there.z * 10f);
            }), 300));

            // the third-person view and then the fixed-view mode
            cameras.ChangeCameraViewType(Delta.Device.CameraViewType.Tps);
            Assert.Equal(Delta.Device.MoveControllerNonVR.ControllType.Tps, controller.GetControllType());
            cameras.ChangeCameraMode(Delta.Device.CameraMode.NoMove);
            Assert.True(EngineLoop.TickUntil(() => !cameras.isCameraChanging, 60));
            Assert.Equal(Delta.Device.CameraMode.NoMove, Delta.Device.CameraModeManager.CurrentCameraMode);
            Assert.IsType<Delta.Device.NoMoveCameraMode>(cameras.CurrentCameraModeInstance);
        }

        [Fact]
        public void EmotePlayed_ReachesTheOtherAndStaysInTheAvatarsBlock()
        {
            var (a, b, world, peer) = JoinBoth();
            NetworkPlayerManager.Instance.CreateVcObj();
            ulong self = IWClient.Instance.PlayerEntityID;

            // A plays emote 3 as the emote menu does; B gets it under the emote offset
            NetworkPlayerManager.Instance.SetEmoteMotion(3);
            Assert.True(EngineLoop.TickUntil(() => peer.Of(3).Any(r => r.U64() == self && r.U16() == (ushort)MunObjSync.NearcastType.EMOTE_MOTION), 600));
            var emote = peer.Of(3).Select(r => { r.U64(); return new { offset = r.U16(), data = r.Bytes() }; })
                .Last(u => u.offset == (ushort)MunObjSync.NearcastType.EMOTE_MOTION);
            Assert.Equal(3, MrsGen.get_i32(emote.data, 0));

            // one who comes later reads it from A's block
            Client.send_entity_query(peer.Conn, self);
            Assert.True(EngineLoop.TickUntil(() => peer.Of(25).Any(), 600));
            var query = peer.Of(25).First();
            query.U64(); query.U64(); query.U64(); query.I32();
            Assert.Equal(3, MrsGen.get_i32(query.Bytes(), (uint)MunObjSync.NearcastType.EMOTE_MOTION));
        }

        [Fact]
        public void WorldLoads_AndItsLiftRaisedByOneMovesForBoth()
        {
            var (a, b, world, _) = JoinBoth(connect: false);
            // the main scene's realtime network object; the room join's answer names the realtime server, and the
            // loaded world has A join its realtime room
            EnterWorld(a);
            Assert.NotNull(IwSdk.Component.Gimmick.World.IW_World.GetWorld().GetSpawnPoint().Single());
            var peer = JoinB(world, b);

            // the world's lift A: A's network player manager finds its entity by its UUID
            var lift = GameObject.Find("Lift A").GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>();
            Assert.True(EngineLoop.TickUntil(() => lift.EntityID != 0, 600), string.Join("\n", ServerLog));

            // A walks into it: it rises to 1 for A, and its position goes out to the room; B gets it
            StandInLayers.SetLayerName(8, "Delta_Player");
            lift.SendMessage("OnTriggerEnter", new GameObject("player") { layer = 8 }.AddComponent<BoxCollider>());
            Assert.Equal(new Vector3(0, 1, 0), lift.transform.position);
            Assert.True(EngineLoop.TickUntil(() => peer.Of(3).Any(r => r.U64() == lift.EntityID), 600));
            var sent = peer.Of(3).Select(r => new { id = r.U64(), offset = r.U16(), data = r.Bytes() }).First(u => u.id == lift.EntityID).data;
            Assert.Equal(1f, MrsGen.get_f32(sent, 5));

            // B's client raises it to 3 the same way: A's lift follows
            var up = new byte[sent.Length];
            MrsGen.set_bool(up, 0, true);
            MrsGen.set_f32(up, 5, 3f);
            Client.send_entity_nearcast_pos(peer.Conn, lift.EntityID, 0, 30, 0, lift.GetOffset(IwSdk.Common.Constant.IW_GimmickActionType.SetPosition), 0, 0, up);
            Assert.True(EngineLoop.TickUntil(() => lift.transform.position == new Vector3(0, 3, 0), 600));

            // A presses lift B's key (E): the bridge's key check raises it to 2, and B gets its position
            var liftB = GameObject.Find("Lift B").GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>();
            StandInInput.SetKey(KeyCode.E, true);
            Assert.True(EngineLoop.TickUntil(() => liftB.EntityID != 0 && peer.Of(3).Any(r => r.U64() == liftB.EntityID), 600));
            StandInInput.SetKey(KeyCode.E, false);
            Assert.Equal(new Vector3(0, 2, 0), liftB.transform.position);
        }
    }
}
