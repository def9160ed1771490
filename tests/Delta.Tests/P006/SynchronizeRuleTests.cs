/*
 * Checks the rules that let two clients agree on synchronized state. A gimmick's sync data is laid
 * out in byte blocks per action kind, so an offset sent by one client decodes to the same kind on
 * another. Other tests cover an encrypt and decrypt round trip, the threaded file loader answering
 * through engine ticks, and a flag store's temporary values carried as bytes into a second store.
 * BuildClientScene makes identical scenes for sender and receiver, which is what makes their
 * offsets comparable.
 */
using System;
using System.IO;
using System.Text;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P006
{
    [Collection("Engine")]
    public class SynchronizeRuleTests : GimmickScene
    {
        // One client's copy of the scene: a holdable gimmick whose trigger colours and labels it.
        static IW_GimmickSynchronize BuildClientScene()
        {
            var gimmick = NewGimmick();
            gimmick.gameObject.AddComponent<IW_HolderSynchronize>();
            var trigger = Child(gimmick, "trigger").AddComponent<IW_GimmickTriggerCluster>();
            Child(trigger, "text").AddComponent<IW_GimmickAction_SetText>();
            Child(trigger, "color").AddComponent<IW_GimmickAction_SetColor>();
            // Runs after the trigger and its actions are added, and the tests expect blocks for
            // exactly these kinds, so the scene must be complete before this call.
            IW_GimmickBase.BuildSynchronize(gimmick.gameObject);
            return gimmick.GetComponent<IW_GimmickSynchronize>();
        }

        [Fact]
        public void OffsetSentUnderTheSendersName_DecodesAsTheReceiversBlock()
        {
            var sender = BuildClientScene();
            var receiver = BuildClientScene();

            // The sender names a block with one enum member and the receiver answers with another
            // for the same offset. CommonColor pairs with COLOR_LERP, eSetText with SET_TEXT, and
            // HOLDER_INFO with SYNC_HOLDER.
            Assert.Equal(IW_GimmickActionType.GIMMICK_ACTION_TYPE_COLOR_LERP, receiver.GetTypeByOffset(sender.GetOffset(IW_GimmickActionType.CommonColor)));
            Assert.Equal(IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_TEXT, receiver.GetTypeByOffset(sender.GetOffset(IW_GimmickActionType.eSetText)));
            Assert.Equal(IW_GimmickActionType.GIMMICK_ACTION_TYPE_SYNC_HOLDER, receiver.GetTypeByOffset(sender.GetOffset(IW_GimmickActionType.HOLDER_INFO)));
            // the holder transform blocks are the ones the client's receive switch names by value
            Assert.Equal((IW_GimmickActionType)24, receiver.GetTypeByOffset(sender.GetOffset(IW_GimmickActionType.HOLDER_TRANSFORM)));
            Assert.Equal((IW_GimmickActionType)25, receiver.GetTypeByOffset(sender.GetOffset(IW_GimmickActionType.HOLDER_TRANSFORM2)));
        }

        [Fact]
        public void Blocks_FollowEachOtherInKindOrder_AndUnknownOffsetsAreNotSpecified()
        {
            var sync = BuildClientScene();

            // colour (13), holder info (1), holder transform (28), velocity (28), text (205)
            Assert.Equal(0, sync.GetOffset(IW_GimmickActionType.GIMMICK_ACTION_TYPE_COLOR_LERP));
            Assert.Equal(13, sync.GetOffset(IW_GimmickActionType.GIMMICK_ACTION_TYPE_SYNC_HOLDER));
            Assert.Equal(14, sync.GetOffset(IW_GimmickActionType.HOLDER_TRANSFORM));
            Assert.Equal(42, sync.GetOffset(IW_GimmickActionType.HOLDER_TRANSFORM2));
            Assert.Equal(70, sync.GetOffset(IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_TEXT));
            Assert.Equal(275, sync.TotalByte);
            Assert.Equal(205, sync.GetEachSize(IW_GimmickActionType.eSetText));
            // A kind with no block has size 0.
            Assert.Equal(0, sync.GetEachSize(IW_GimmickActionType.VALUE_STORE));
            // Offset 1 lies inside the colour block rather than at the start of a block, so it
            // names no kind.
            Assert.Equal(IW_GimmickActionType.GIMMICK_ACTION_TYPE_NOT_SPECIFIED, sync.GetTypeByOffset(1));
        }

        [Fact]
        public void EncryptedCache_DecryptsWithTheSameKeyAndIv()
        {
            var key = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");
            var iv = new byte[16];
            var plain = Encoding.UTF8.GetBytes("{\"id\":1}");

            // The argument order is data, IV, key. The test checks only that the output differs
            // from the input and decrypts back to it.
            var cipher = IW_CryptManager.Encrypt(plain, iv, key);

            Assert.NotEqual(plain, cipher);
            Assert.Equal(plain, IW_CryptManager.Decrypt(cipher, iv, key));
        }

        [Fact]
        public void FileLoader_AnswersOnTheMainThread_NotFoundThenSavedBytes()
        {
            // A new folder per run keeps a file from an earlier run from making the first load
            // succeed.
            var folder = Path.Combine(Path.GetTempPath(), "p006-loader-" + Guid.NewGuid().ToString("N"));
            var manager = ThreadFileLoaderManager.CreateThreadFileLoaderManager().GetComponent<ThreadFileLoaderManager>();
            ThreadFileLoader.Reason? reason = null;
            byte[] result = null;
            // The callback writes to captured locals, and a non-null reason is the signal
            // TickUntil waits on.
            ThreadFileLoader.DoneDelegate done = (name, path, data, r, seq, ctx) => { reason = r; result = data; };
            try
            {
                manager.StartLoad("a.bin", folder, done);
                // The answer arrives through engine frames ticked on this thread, so the test
                // steps the loop instead of blocking.
                Assert.True(EngineLoop.TickUntil(() => reason != null));
                Assert.Equal(ThreadFileLoader.Reason.NOT_EXIST_IN_PERSISTENT_DATA_PATH, reason);

                // Cleared so that the second wait cannot pass on the first answer.
                reason = null;
                // The save and the load start back to back with no wait, and the test expects the
                // load to see the saved bytes.
                manager.StartSave("a.bin", folder, new byte[] { 1, 2, 3 });
                manager.StartLoad("a.bin", folder, done);
                Assert.True(EngineLoop.TickUntil(() => reason != null));
                Assert.Equal(ThreadFileLoader.Reason.NONE, reason);
                Assert.Equal(new byte[] { 1, 2, 3 }, result);
            }
            finally
            {
                ThreadFileLoaderManager.DeleteCacheFolder(folder);
            }
        }

        [Fact]
        public void FlagStoreChange_SentAsBytes_IsStoredOnTheOtherClient_AndFiresItsExecute()
        {
            // Both stores get the same layout: slot 0 holds an int, slot 1 holds a string, and one
            // execute for target 7 has a single condition on 5.
            const string scene = "{\"elements_\":[{\"type_\":1,\"int_\":3},{\"type_\":3,\"string_\":\"a\"}]," +
                "\"executes_\":[{\"assign_\":0,\"targetId_\":7,\"conditions_\":[{\"compareInt_\":5,\"operate_\":2}]}]}";
            var sender = Serialized(new GameObject("a").AddComponent<IW_ValueCheckFlagStore>(), scene);
            var receiver = Serialized(new GameObject("b").AddComponent<IW_ValueCheckFlagStore>(), scene);

            // The temporary values start from the stored ones, and then slots 0 and 1 are
            // overwritten.
            sender.LoadValueToTemporary();
            sender.SetTemporaryInt(5, 0);
            sender.SetTemporaryString("page-2", 1);
            // Nothing has reached the receiver yet, so there is no change to report.
            Assert.False(receiver.PollingCheck());
            // The sender's temporary array is the byte payload another client would receive.
            receiver.StoreValue(sender.TemporaryArray);

            int i = 0;
            Assert.True(receiver.GetInt(ref i, 0));
            Assert.Equal(5, i);
            Assert.True(receiver.GetString(out var s, 1));
            Assert.Equal("page-2", s);
            Assert.False(receiver.GetString(out _, 0));     // slot 0 holds an int
            Assert.True(receiver.PollingCheck());
            var exec = new System.Collections.Generic.List<int>();
            // The stored 5 meets the condition, so target 7 is added.
            Assert.True(receiver.SearchExecute(ref exec));
            Assert.Equal(new[] { 7 }, exec);
            // A poll after the search reports no change again.
            Assert.False(receiver.PollingCheck());
        }
    }
}
