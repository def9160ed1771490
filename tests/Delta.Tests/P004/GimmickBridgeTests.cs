using System;
using Delta.VtClient.Gimmick;
using IwSdk.Common.Constant;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// A world gimmick run through the bridge: the player walks into its collider, the bridge (set up
    /// on its Start as the program's IW_Bridge adds it) runs the trigger's actions on this client.
    /// </summary>
    [Collection("Engine")]
    public class GimmickBridgeTests : IDisposable
    {
        readonly IW_WorldBuffer.FileSystemSchemeDelegate scheme = IW_WorldBuffer.localFileSystemScheme;

        public GimmickBridgeTests()
        {
            EngineLoop.Reset();
        }

        // the bridge's Start hooks the gimmick statics; give the other tests them back unhooked
        public void Dispose()
        {
            EngineLoop.Reset();
            ClientTest.PutBackWorldStatics(scheme);
        }

        [Fact]
        public void PlayerEntersGimmick_BridgeRunsItsColourActionLocally()
        {
            StandInLayers.SetLayerName(8, "Delta_Player");
            new GameObject("IW_Bridge").AddComponent<IW_BridgeGimmick>();
            EngineLoop.Tick();

            var gimmick = new GameObject("lamp gimmick").AddComponent<IW_GimmickBase>();
            gimmick.SetCastType(IW_CastType.Broadcast);                // out of a room nothing is sent
            var trigger = new GameObject("enter").AddComponent<IW_GimmickTriggerCluster>();
            trigger.transform.SetParent(gimmick.transform, false);
            trigger.trigger_ = IW_GimmickTriggerType.COLLISION_ENTER;
            var action = new GameObject("colour").AddComponent<IW_GimmickAction_SetColor>();
            action.transform.SetParent(trigger.transform, false);
            action.color = Color.red;
            var lamp = gimmick.gameObject.AddComponent<MeshRenderer>();
            var shared = new Material(Shader.Find("Standard")) { color = Color.white };
            lamp.sharedMaterial = shared;

            var player = new GameObject("player") { layer = 8 }.AddComponent<BoxCollider>();
            var stranger = new GameObject("ball").AddComponent<BoxCollider>();
            gimmick.SendMessage("OnTriggerEnter", stranger);
            Assert.Equal(Color.white, lamp.sharedMaterial.color);
            gimmick.SendMessage("OnTriggerEnter", player);
            Assert.Equal(Color.red, lamp.sharedMaterial.color);
            Assert.Equal(Color.white, shared.color);              // the renderer got its own material
        }

        /// <summary>A push from the room reaches a body resting kinematic, as a gimmick's body waits before it fires.</summary>
        [Fact]
        public void ForceFromTheRoom_PushesABodyAtRest()
        {
            var bridge = new GameObject("IW_Bridge").AddComponent<IW_BridgeGimmick>();
            EngineLoop.Tick();
            var sync = new GameObject("ball").AddComponent<IW_GimmickSynchronize>();
            sync.AddActionType(IW_GimmickActionType.GIMMICK_ACTION_TYPE_RIGIDBODY_FORCE);
            sync.SetupSynchronize();
            var body = sync.gameObject.AddComponent<Rigidbody>();
            body.isKinematic = true;
            var data = new byte[sync.TotalByte];
            MrsGen.set_f32(data, 12, 3f);                         // player id, then force x, y, z

            bridge.RecieveSynchronizeInitData(sync, data);
            Assert.Equal(new Vector3(0, 3, 0), body.velocity);
        }
    }
}
