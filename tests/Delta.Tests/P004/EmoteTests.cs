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
    /// Emotes between two users: A is this process's client as the main scene joins it, B a second realtime connection
    /// that sends what a client sends and keeps the emotes it is told of.
    /// </summary>
    [Collection("Engine")]
    public class EmoteTests : ClientTest
    {
        IntPtr peer;
        Mrs.MrsReadRecordCallback read;
        readonly List<int> emotes = new List<int>();
        readonly float near = IWClient.NearDistance, far = IWClient.FarDistance;

        public override void Dispose()
        {
            if (peer != IntPtr.Zero) Mrs.mrs_close(peer);
            foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                if (go != null && go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
            IWClient.OnJoinRoom = null;
            MunObjSync.OnNearcast = null;
            IWClient.NearDistance = near;
            IWClient.FarDistance = far;
            base.Dispose();
        }

        JObject Login(string password)
        {
            using (var web = new WebClient())
                return (JObject)JObject.Parse(System.Text.Encoding.UTF8.GetString(web.UploadValues("http://127.0.0.1:" + Server.HttpPort + "/login",
                    new NameValueCollection { { "device_password", password } })))["__dat"];
        }

        /// <summary>A and B log in and join the default room's world: B's entity.</summary>
        ulong JoinBoth(out JObject a, out JObject b)
        {
            a = Login("user-a");
            b = Login("user-b");
            Delta.Network.WebRequest.WebRequestManager.SSLEnabled = false;
            Delta.SaveData.SaveDataManager.Initialize();
            Delta.Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            var users = UserInfoManager.Instance;
            EngineLoop.Tick();
            users.UserInfo.SetLoginData(new LoginInfomation { accountToken = (string)a["accountToken"], characterUuid = (string)a["characterUuid"],
                characterId = (int)a["characterId"], accessKey = (ulong)a["accessKey"] });
            ulong world = (ulong)(int)a["defaultRoom"]["roomId"];
            // the nearcast ranges, in tenths, the main scene takes from the login
            IWClient.NearDistance = (int)a["nearDistance"] / 10f;
            IWClient.FarDistance = (int)a["farDistance"] / 10f;
            // the masters and bundle manager the main scene starts, the device, menus and other players' list the main scene makes
            DownloadMasters();
            Delta.Avatar.Emote.EmoteMasterData.Initialize();
            StartAssetBundles();
            MakeMainScene();
            // the device initialises a second after it is made
            Assert.True(EngineLoop.TickUntil(() => Delta.Device.CameraModeManager.Instance.CurrentCameraModeInstance != null, 600));
            JoinRealtime(world, (ulong)(int)a["characterId"], (ulong)a["accessKey"]);
            NetworkPlayerManager.Instance.CreateVcObj();

            // B joins and announces itself and its avatar as a client's own avatar object does
            ulong eid = 0;
            read = (c, d, seq, options, type, payload, len) =>
            {
                var bytes = new byte[len];
                Marshal.Copy(payload, bytes, 0, (int)len);
                var r = new GameServer.FieldReader(bytes);
                if (type == 2) { r.I32(); eid = r.U64(); }
                if (type == 3) { r.U64(); if (r.U16() == (ushort)MunObjSync.NearcastType.EMOTE_MOTION) emotes.Add(MrsGen.get_i32(r.Bytes(), 0)); }
            };
            peer = Mrs.mrs_connect(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, "127.0.0.1", (ushort)Server.RealtimePort, 3000);
            Mrs.mrs_set_read_record_callback(peer, read);
            Assert.True(EngineLoop.TickUntil(() => Mrs.mrs_connection_is_connected(peer), 600));
            Client.send_join(peer, world, (ulong)(int)b["characterId"], (ulong)b["accessKey"], (ushort)MunObjSync.NearcastType.FULL_SYNC_SIZE, (ushort)MunObjSync.NearcastType.MAX_);
            Assert.True(EngineLoop.TickUntil(() => eid != 0, 600));
            return eid;
        }

        [Fact]
        public void OthersEmote_PlaysOnItsAvatar()
        {
            ulong eid = JoinBoth(out var a, out var b);
            var info = new byte[258];
            MrsGen.set_str(info, 0, (string)b["characterUuid"], 64);
            MrsGen.set_i64(info, 192, (int)b["characterId"]);
            var avatar = new byte[124];
            MrsGen.set_i32(avatar, 0, (int)b["originalAvatar"]["binaryVersion"]);
            MrsGen.set_str(avatar, 4, (string)b["originalAvatar"]["binaryCode"], 50);
            Client.send_entity_nearcast(peer, eid, (ushort)MunObjSync.NearcastType.AVATAR_BINCODE, 0, 0, avatar);
            Client.send_entity_nearcast(peer, eid, (ushort)MunObjSync.NearcastType.CHARACTER_INFO, 0, 0, info);
            MunObjSync other = null;
            Assert.True(EngineLoop.TickUntil(() =>
            {
                Client.send_entity_nearcast_pos(peer, eid, 0, 0, 30, (ushort)MunObjSync.NearcastType.MIC, 0, 0, new byte[1]);
                return (other = NetworkPlayerManager.Instance.GetSyncObject(eid)) != null && other.avatarObj != null;
            }, 900), string.Join("\n", ServerLog));

            // B bows (emote_09); A plays its motion, loaded from the emote's bundle, on B's avatar
            var emote = new byte[5];
            MrsGen.set_i32(emote, 0, 1900009);
            Client.send_entity_nearcast(peer, eid, (ushort)MunObjSync.NearcastType.EMOTE_MOTION, 0, 0, emote);
            Assert.True(EngineLoop.TickUntil(() => other.avatarObj.GetComponent<AnimationManager>().currentEmoteClipName == "emote_09", 600), string.Join("\n", ServerLog));
        }

        [Fact]
        public void OwnEmote_EndsAndTheOtherIsTold()
        {
            JoinBoth(out var a, out _);
            var own = JsonUtility.FromJson<Delta.Network.Container.AvatarInfo>(a["originalAvatar"].ToString());
            UserInfoManager.Instance.UserInfo.SetOriginalAvatarInfo(own);
            _ = IW_Bridge.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, own.binaryCode, own.binaryVersion, IW_Bridge.CONFIG.PLAYER);
            Assert.True(EngineLoop.TickUntil(() => Delta.Device.MoveManager.Instance.Avatar != null, 600), Seen);
            EngineLoop.Tick();   // its animation manager starts

            // A bows as the HUD's bow button does: B is told of the bow, and of its end (-1) once its motion has played
            UserInfoManager.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(1900009, 2f);
            Assert.True(EngineLoop.TickUntil(() => emotes.SkipWhile(e => e != 1900009).Contains(-1), 900), Seen);
            Assert.False(Delta.Device.MoveManager.Instance.IsEmote);
        }

        [Fact]
        public void OwnEmote_EndsAfterTheAvatarPassedAStateNoAnimationTypeNames()
        {
            JoinBoth(out var a, out _);
            var own = JsonUtility.FromJson<Delta.Network.Container.AvatarInfo>(a["originalAvatar"].ToString());
            UserInfoManager.Instance.UserInfo.SetOriginalAvatarInfo(own);
            _ = IW_Bridge.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, own.binaryCode, own.binaryVersion, IW_Bridge.CONFIG.PLAYER);
            Assert.True(EngineLoop.TickUntil(() => Delta.Device.MoveManager.Instance.Avatar != null, 600), Seen);
            EngineLoop.Tick();   // its animation manager starts

            // the avatar's animator goes through a state of its own, then back to idle
            var animator = UserInfoManager.Instance.AvatarInfo.AvatarParameter.AnimationManager.AvatarAnimator;
            animator.Play("custom_pose");
            EngineLoop.Tick();
            animator.Play(AnimationManager.AnimationType._idle_breath.ToString());
            EngineLoop.Tick();

            UserInfoManager.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(1900009, 2f);
            Assert.True(EngineLoop.TickUntil(() => emotes.SkipWhile(e => e != 1900009).Contains(-1), 900), Seen);
            Assert.False(Delta.Device.MoveManager.Instance.IsEmote);
        }
    }
}
