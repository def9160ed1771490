using System;
using System.IO;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The title's update prompt: the server names a newer app version (the stand-in's GAMESERVER_LATEST_APP_VERSION).</summary>
    public partial class TitleTests
    {
        [Fact]
        public void ANewerAppVersion_IsOfferedAtTheTitle_AndItsInstallerDownloadedAndStarted()
        {
            bool osChecked = OSVersionChecker.versionChecked;
            Environment.SetEnvironmentVariable("GAMESERVER_LATEST_APP_VERSION", "2.0.0");
            try
            {
                OSVersionChecker.versionChecked = true;     // the OS warning answered earlier in the process
                StartApp(AppConfig.FlowType.Ticket);

                // the title's version check offers the update; OK downloads the installer under the progress popup
                Assert.True(EngineLoop.TickUntil(() => Popup<PopupCommonOk>() != null, 3000), string.Join("\n", ServerLog));
                Popup<PopupCommonOk>().Decision();
                Assert.True(EngineLoop.TickUntil(() => Popup<PopupCommonProgress>() != null, 600), string.Join("\n", ServerLog));
                // the installer is written, started, and the app quits for it
                Assert.True(EngineLoop.TickUntil(() => EngineLoop.QuitRequested, 600), string.Join("\n", ServerLog));
                Assert.True(ServerSaw("app/Delta-2.0.0.exe -> "));
                Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "setup.exe")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAMESERVER_LATEST_APP_VERSION", null);
                OSVersionChecker.versionChecked = osChecked;
            }
        }
    }
}
