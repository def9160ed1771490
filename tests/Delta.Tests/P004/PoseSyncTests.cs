/*
 * Builds the player's avatar from a prefab, moves it a step per engine tick and captures what
 * MunObjSync hands to its static OnNearcast hook, then unpacks the captured bytes to check that
 * the pose matches the transform. The constructor resets the engine loop and adds the repository's
 * resource folder, so Resources.Load can find the prefab. Dispose clears the static hook and
 * resets the loop, so later tests in the Engine collection start clean.
 */
using System;
using System.IO;
using Delta.Network.RealTime;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The player's own avatar, made from the "Mun/munobj vc" prefab as NetworkPlayerManager makes it, sends
    /// its moving pose through MunObjSync.OnNearcast under the avatar-transform offset.
    /// </summary>
    [Collection("Engine")]
    public class PoseSyncTests : IDisposable
    {
        public PoseSyncTests()
        {
            EngineLoop.Reset();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Delta.sln"))) root = Path.GetDirectoryName(root);
            string resources = Path.Combine(root, "Delta", "Resources");
            // The check keeps the same folder from being listed twice when several tests run in
            // one process.
            if (!EngineLoop.ResourceRoots.Contains(resources)) EngineLoop.ResourceRoots.Add(resources);
        }

        public void Dispose()
        {
            MunObjSync.OnNearcast = null;
            EngineLoop.Reset();
        }

        [Fact]
        public void OwnAvatarMoving_SendsItsPoseUnderTheAvatarTransformOffset()
        {
            ushort sentOffset = 0;
            byte[] sent = null;
            MunObjSync.OnNearcast += (obj, offset, pf, data, isTransform, isCaster) =>
            {
                // Height messages are skipped, so sent holds the first message under any other
                // offset; the later assert expects that to be the transform offset.
                if (offset != (ushort)MunObjSync.NearcastType.AVATAR_HEIGHT) { sentOffset = offset; sent = data; }
            };
            var go = UnityEngine.Object.Instantiate(Resources.Load("Mun/munobj vc"), Vector3.zero, Quaternion.identity) as GameObject;
            var avatar = go.GetComponent<MunObjSync>();
            avatar.EntityID = 5;
            avatar.EntityType = MunObjSync.ENTITY_TYPE.MyPlayerCharacter;

            // Each frame the avatar walks a step and sends its pose, as MoveManager's Update does through SetStandardPos.
            Assert.True(EngineLoop.TickUntil(() =>
            {
                if (sent != null) return true;
                go.transform.position += new Vector3(0.5f, 0f, 0f);
                avatar.RpcSend_TransformSync(go.transform, 0f, MunObjSync.MoveType.Walk, null);
                // Returning right after the send leaves the transform where it was when the pose
                // was packed, so the position compared below is the one that was sent.
                return sent != null;
            }, 600));

            Assert.Equal((ushort)MunObjSync.NearcastType.AVATAR_TRANSFORM, sentOffset);
            var pose = new IWPriorityFactor.Transform();
            IWPriorityFactor.Unpack(ref pose, sent);
            Assert.Equal(go.transform.position, pose.Pos);
        }
    }
}
