/*
 * Drives the avatar list popup the way a user does, ticking the test engine loop: a VRoid
 * favourite that sits behind its author's terms of use, and the default avatar's cell. Each test
 * boots the client for a project and opens the popup from its prefab path. It waits on the server
 * log or on the built cells before acting. It then reads the result either through the popup's
 * decision callback or from the images of the cell it built.
 */
using System.Linq;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The avatar list's VRoid favourites behind their terms of use, and its default avatar's cell.</summary>
    public partial class AvatarPlatformTests
    {
        [Fact]
        public void VRoid_AFavouriteIsTakenOnlyOnceItsTermsOfUseAreAccepted()
        {
            Boot(vrc: false, vroid: true, apiKey: null, project: AppConfig.ProjectId.Pike);
            // Pike's avatar list as the area opens it, once the platform's models are listed
            var popup = (PopupAvatarListView)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AvatarListViewPopup");
            NodeAvatarGridScrollData decided = null;
            // The callback is the only way the chosen cell comes back to the test; decided stays
            // null until Decision runs.
            popup.Initialize2(new EventAreaInfo(), data => decided = data);
            // The favourites can be listed only once the batch call has answered 200; the two
            // extra ticks let the list build from that answer before it is switched to favourites.
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Any(l => l.Contains("optimized_properties/batch -> 200")), 3000));
            EngineLoop.Tick(2);
            popup.FavoriteVroidList();
            EngineLoop.Tick(2);
            popup.GetComponentsInChildren<NodeAvatar>().Single(c => c.name == "avatar of another creator").OnSelectCell();

            // the author's terms: use as an avatar allowed, violent expression not
            var terms = PopupManager.Instance.GetPopup<AvatarTermsOfService>();
            Assert.True(terms.transform.Find("Avatar/OK").gameObject.activeSelf);
            Assert.True(terms.transform.Find("Violence/NG").gameObject.activeSelf);
            var agree = terms.transform.Find("Button1").GetComponent<UiColliderCallbacker>();
            agree.ButtonAction_play();   // the box not ticked: the button does nothing
            EngineLoop.Tick(2);
            // Assert.Same rather than a null check: the unticked press must have left this very
            // popup open, not closed it and opened another.
            Assert.Same(terms, PopupManager.Instance.GetPopup<AvatarTermsOfService>());
            terms.OnClickCheckBox();
            agree.ButtonAction_play();
            // With the box ticked, the press closes the popup within 300 ticks; the cell counts as
            // taken only after that, so Decision has to come last.
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup<AvatarTermsOfService>() == null, 300));
            popup.Decision();

            Assert.Equal(PopupAvatarListView.AvatarType.VRoidFavorite, decided.avatarType);
            Assert.Equal("avatar of another creator", decided.characterModel.character.name);
        }

        [Fact]
        public void DefaultAvatar_ItsCellShowsItsThumbnail()
        {
            Boot(vrc: false, vroid: false, apiKey: null, project: AppConfig.ProjectId.Life);
            // A process-wide setting: the finally turns it off again, so later tests find the
            // default avatar off as a new process would.
            AppConfig.DefaultAvatarEnabled = true;
            try
            {
                var popup = (PopupAvatarListView)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AvatarListViewPopup");
                popup.Initialize2(new EventAreaInfo { eventAvatarInfos = new EventAvatarInfo[0] });
                Assert.True(EngineLoop.TickUntil(() => popup.GetComponentsInChildren<NodeAvatar>().Any(), 300));
                var cell = popup.GetComponentsInChildren<NodeAvatar>().Single(c => c.name == "カスタムアバター");
                Assert.NotNull(cell.transform.GetComponentsInChildren<UnityEngine.UI.Image>().Single(i => i.sprite?.name == "DefaultAvatarThumbnail"));
            }
            finally
            {
                AppConfig.DefaultAvatarEnabled = false;
            }
        }
    }
}
