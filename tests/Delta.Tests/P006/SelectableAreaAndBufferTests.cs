/*
 * Checks two things. A gimmick with no selectable areas is always selectable, while one with areas
 * is selectable only while it is registered in one of them. The world buffer maps a file name to a
 * local copy kept under the persistent data path for a user, or to null.
 */
using System.IO;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick;
using UnityEngine;
using Xunit;

namespace Delta.Tests.P006
{
    [Collection("Engine")]
    public class SelectableAreaAndBufferTests : GimmickScene
    {
        [Fact]
        public void GimmickWithAreas_IsSelectableOnlyWhileThePlayerIsInOne()
        {
            var free = NewGimmick();
            Assert.True(free.IsEnableSelectableArea());

            var gimmick = NewGimmick();
            var area = new GameObject("area").AddComponent<IW_GimmickSelectableArea>();
            gimmick.GetSelectableAreaList().Add(area);
            Assert.False(gimmick.IsEnableSelectableArea());

            // It is registered twice, yet one unregister makes it unselectable again, so
            // registrations do not add up.
            gimmick.RegistInSelectableArea(area);
            gimmick.RegistInSelectableArea(area);
            Assert.True(gimmick.IsEnableSelectableArea());

            gimmick.UnregistInSelectableArea(area);
            Assert.False(gimmick.IsEnableSelectableArea());
        }

        [Fact]
        public void WorldBuffer_GivesTheLocalCopyWithScheme_OrNullWhenMissing()
        {
            string dir = Path.Combine(Path.Combine(Application.persistentDataPath, "WorldBuffer"), "user-1");
            Directory.CreateDirectory(dir);
            string copy = Path.Combine(dir, "clip.mp4");
            File.WriteAllBytes(copy, new byte[] { 1 });
            try
            {
                // Runs before the lookups so that the file written above is known.
                IW_WorldBuffer.SearchWorldUploadData("user-1");
                Assert.Equal("file://" + copy, IW_WorldBuffer.GetLocalBufferPath("https://cdn/x/clip.mp4", "user-1", true));
                Assert.Equal(copy, IW_WorldBuffer.GetLocalBufferPath("clip.mp4", "user-1", false));
                Assert.Null(IW_WorldBuffer.GetLocalBufferPath("other.mp4", "user-1", true));
                Assert.Null(IW_WorldBuffer.GetLocalBufferPath("", "user-1", true));
            }
            finally
            {
                // The recursive delete also removes the file, even after a failed assert.
                Directory.Delete(dir, true);
            }
        }
    }
}
