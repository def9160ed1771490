/*
 * Drives the IWClient singleton through connect, join and leave against a local game server, and
 * through a connect attempt that no port answers. Every step is asynchronous, so each test waits
 * with EngineLoop.TickUntil, for up to 600 ticks, on flags set by IWClient's static events.
 * Dispose destroys the singleton's object, clears those events and stops the server, so each test
 * starts from a fresh client with no handlers left over.
 */
using System;
using Delta.Network.RealTime;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The realtime connection through IWClient, called as FrontierNetworkManager calls it,
    /// against the GameServer stand-in on 127.0.0.1.
    /// </summary>
    [Collection("Engine")]
    public class RealtimeTests : IDisposable
    {
        readonly GameServer.Server server;

        public RealtimeTests()
        {
            EngineLoop.Reset();
            server = new GameServer.Server(0, 0, new[] { 0 });
            // Server output is dropped so it does not flood the test log.
            server.Log = line => { };
        }

        public void Dispose()
        {
            if (IWClient.InstanceExist) UnityEngine.Object.DestroyImmediate(IWClient.Instance.gameObject);
            IWClient.OnJoinRoom = null;
            IWClient.OnLeftRoom = null;
            IWClient.OnConnectionNotFound = null;
            server.Stop();
            EngineLoop.Reset();
        }

        [Fact]
        public void ConnectJoinLeave_GivesEntityIdThenLeftRoom()
        {
            bool joined = false, left = false;
            IWClient.OnJoinRoom += () => joined = true;
            IWClient.OnLeftRoom += () => left = true;
            var client = IWClient.Instance;

            var port = new PortData { port = (ushort)server.RealtimePort, type = Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP };
            client.ConnectServer(new[] { port }, "127.0.0.1", 3000);
            Assert.True(EngineLoop.TickUntil(() => client.isConnect, 600));
            client.Join(7, 42, 0);
            Assert.True(EngineLoop.TickUntil(() => joined, 600));
            Assert.True(client.inRoom);
            // A nonzero entity ID shows the join assigned the player an entity.
            Assert.NotEqual(0UL, client.PlayerEntityID);

            client.Leave(false);
            Assert.True(EngineLoop.TickUntil(() => left, 600));
            Assert.False(client.inRoom);
        }

        [Fact]
        public void EveryPortRefused_ReportsConnectionNotFound()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            // Binding to port 0 lets the system pick a free port. Stopping the listener right
            // after leaves a port number on which nothing accepts connections, so the single TCP
            // attempt is refused.
            ushort closed = (ushort)((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            bool notFound = false;
            IWClient.OnConnectionNotFound += () => notFound = true;
            var client = IWClient.Instance;

            client.ConnectServer(new[] { new PortData { port = closed, type = Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP } }, "127.0.0.1", 3000);
            Assert.True(EngineLoop.TickUntil(() => notFound, 600));
            // Besides raising the event, the refusal must leave isConnect false.
            Assert.False(client.isConnect);
        }
    }
}
