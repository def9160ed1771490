using System;
using mmvv;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The voice engine joined through MMVVEngineManager as MMVVServiceManager drives it (server
    /// address from DELTA_VOICE_SERVER, Login, then Connect with the properties of a connection
    /// type), against the GameServer stand-in's voice port on 127.0.0.1.
    /// </summary>
    [Collection("Engine")]
    public class VoiceEngineTests : IDisposable
    {
        readonly GameServer.Server server;
        /// <summary>
        /// Read when the instance is built, before the constructor overwrites it, so Dispose can
        /// put back the caller's value; a null puts the variable back to unset.
        /// </summary>
        readonly string savedVoiceServer = Environment.GetEnvironmentVariable("DELTA_VOICE_SERVER");

        public VoiceEngineTests()
        {
            EngineLoop.Reset();
            server = new GameServer.Server(0, 0, new[] { 0 });
            // Discards the server's log lines so a test prints nothing from it.
            server.Log = line => { };
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", "127.0.0.1");
        }

        public void Dispose()
        {
            MMVVEngineManager.Instance.Destroy();
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", savedVoiceServer);
            server.Stop();
            EngineLoop.Reset();
        }

        [Fact]
        public void ConnectEcho_JoinsWithServerUserId()
        {
            bool joined = false;
            // Ticked before Initialize so the loop's context is in place when the engine posts its
            // join callback.
            EngineLoop.Tick(); // the engine posts its join callback to the main thread's context
            var manager = MMVVEngineManager.Instance;
            manager.Initialize(Environment.GetEnvironmentVariable("DELTA_VOICE_SERVER"));
            Assert.True(manager.Login("character-1", "room-1"));

            var prop = new MMVVEngineManager.ConnectProperties
            {
                serverInfos = new[,] { { new ServerInfo("null", (ushort)server.VoicePorts[0], Mrs3.MrsConnectionType.TCP) } },
                castMode = MMVVEngine.CastMode.ECHOBACK,
            };
            manager.Connect("Echo", null, "Delta-room-1", true, prop, () => joined = true, null, null);
            Assert.True(EngineLoop.TickUntil(() => joined, 600));

            var engine = manager.GetMMVVEngine("Echo", null);
            Assert.True(engine.CompareState(MMVVEngine.State.JOIN_SUCCESS));
            // The member key is the same character name's hash cast to uint, computed in this
            // process as Login's argument was.
            var self = manager.GetRoomMember("Echo", null, (uint)"character-1".GetHashCode());
            Assert.NotNull(self);
            // A nonzero userId shows the server, not the client, gave the member its id.
            Assert.NotEqual(0u, self.userId);
        }

        [Fact]
        public void MicHolderList_WithFewerThanFourSlots_IsTakenIn()
        {
            int updates = 0;
            EngineLoop.Tick();
            var manager = MMVVEngineManager.Instance;
            manager.Initialize(Environment.GetEnvironmentVariable("DELTA_VOICE_SERVER"));
            Assert.True(manager.Login("character-1", "room-1"));
            var prop = new MMVVEngineManager.ConnectProperties
            {
                serverInfos = new[,] { { new ServerInfo("null", (ushort)server.VoicePorts[0], Mrs3.MrsConnectionType.TCP) } },
                castMode = MMVVEngine.CastMode.ECHOBACK,
            };
            manager.Connect("Echo", null, "Delta-room-1", true, prop, null, () => updates++, null);
            Assert.True(EngineLoop.TickUntil(() => updates > 0, 600));   // the stand-in's own list after the join

            // a room with two mics: the first held by user 7
            var engine = manager.GetMMVVEngine("Echo", null);
            // Two slots, the second empty (user 0, no app id), fewer than four.
            mmvv.ClientReceiver.recv_mic_holder_list(engine.sendConnectionInfo.id, new[]
            {
                new MicHolder { user_id = 7, app_user_id = System.Text.Encoding.UTF8.GetBytes("character-7") },
                new MicHolder { user_id = 0, app_user_id = new byte[0] },
            });

            // Index 0: user 7 holds the first slot, found both by server id and by app user id.
            Assert.Equal(0, engine.FindMicHolder(7u));
            Assert.Equal(0, engine.FindMicHolder("character-7"));
        }
    }
}
