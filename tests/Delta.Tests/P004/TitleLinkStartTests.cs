using System.Linq;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Ui.Title;
using UnityEngine.StandIn;
using Xunit;
using SceneName = Delta.Core.Utility.SceneManager.SceneName;

namespace Delta.Tests.P004
{
    /// <summary>An event link's start: the link's own version check comes back while the title is up.</summary>
    public partial class TitleTests
    {
        /// <summary>The fault: the version check's "to the start screen" (SceneManager.NextScene) moved on from the title to the
        /// main scene, which the title's own link check then loaded again, losing a name typed into the first one.</summary>
        [Fact]
        public void VersionCheck_ComingBackOnTheTitle_AsAnEventLinksDoes_LeavesTheTitleUp()
        {
            OpenTitle();

            AppStarter.Instance.VersionCheck();   // as UniversalDeepLinkManager.LinkActivated does
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Count(l => l.StartsWith("http check_version -> OK")) == 2, 600), Seen);
            EngineLoop.Tick(30);

            Assert.Equal(SceneName.Normerel_Title, SceneManager.Instance.CurrentScene);
            Assert.DoesNotContain(SceneName.Normerel_Main.ToString(), loaded);
            Assert.True(MenuSingleton<TitleUi>.HasInstance);
        }
    }
}
