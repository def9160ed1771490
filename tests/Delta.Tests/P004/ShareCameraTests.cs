using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.VtClient.Gimmick;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>A world's share camera panel run by the bridge of the world's gimmicks.</summary>
    [Collection("Engine")]
    public class ShareCameraTests : ClientTest
    {
        readonly bool savedSsl = WebRequestManager.SSLEnabled;

        public override void Dispose()
        {
            WebRequestManager.SSLEnabled = savedSsl;
            base.Dispose();
        }

        [Fact]
        public void ShareCamera_TheBridgeAsksWhetherAPanelInRangeIsShared()
        {
            WebRequestManager.SSLEnabled = false;   // as AppStarter sets it for the plain-HTTP stand-in
            // The world's panel: a wild-card notify under its trigger, made a share camera seen within 10 m.
            var panel = new GameObject("ShareMonitor");
            var trigger = new GameObject("trigger").AddComponent<IW_GimmickTriggerCluster>();
            trigger.transform.SetParent(panel.transform, false);
            var notify = new GameObject("notify").AddComponent<IW_GimmickAction_LocalNotify>();
            notify.transform.SetParent(trigger.transform, false);
            notify.NotifyType = IwSdk.Common.Constant.IW_LocalNotifyType.Advocacy_WildCard;
            JsonUtility.FromJsonOverwrite("{\"gimmickName_\":\"ShareMonitor\"}", panel.AddComponent<IW_Thumbnail>());
            Object.Instantiate(Resources.Load("Prefab/ImageDistribution/ImageDistributionServiceManager"));
            Delta.Device.MoveManager.Instance.MoveSimulateObjInstance();
            UserInfoManager.Instance.enabled = true;
            EngineLoop.TickUntil(() => UserInfoManager.Instance.UserInfo != null, 5);
            Delta.VtClient.IW_Bridge.Instance.Initialize();
            var bridge = new GameObject("IW_Bridge").AddComponent<IW_BridgeGimmick>();
            EngineLoop.Tick();
            bridge.OnSetupExec(panel);
            bridge.SetThumbnailShareCameraAction("ShareMonitor", 10, 0, true);
            RoomInfoManager.Instance.roomInfo = new RoomInfo { roomId = 7 };
            Delta.VtClient.IW_Bridge.Instance.isEndFirstTimeThumbnailOnOffCheck = true;

            // The user stands at the panel: the bridge's frames ask the server whether it is shared.
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("share_camera/status"), 300), string.Join("\n", ServerLog));
        }
    }
}
