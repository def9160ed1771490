/*
 * Checks the tutorial for a new user with an event ticket. Invoking the bridge's private fade-in
 * handler by reflection opens the tutorial popup, and its page methods switch which page image is
 * shown. Cancelling it writes a read mark to the user's save data, so a second fade-in opens
 * nothing.
 */
using Delta.Avatar;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The tutorial a new Delta user gets once the world's load screen has faded in, from its shipped prefab.</summary>
    [Collection("Engine")]
    public class TutorialTests : ClientTest
    {
        [Fact]
        public void FirstEntry_ShowsTheTutorial_AndClosingItKeepsItFromShowingAgain()
        {
            SaveDataManager.Initialize();
            // Waits at most 5 ticks and does not assert the result; a still-null UserInfo would
            // make the next line throw.
            EngineLoop.TickUntil(() => UserInfoManager.Instance.UserInfo != null, 5);
            UserInfoManager.Instance.UserInfo.SetLoginData(new LoginInfomation { characterUuid = "tutorial-user" });
            UserInfoManager.Instance.eventTicketInfo = new Delta.Network.Container.EventTicketInfo { periodSetting = 1 };   // the event link's ticket
            // the bridge's listener of the world's fade-in, as the world load adds it
            var entered = typeof(Delta.VtClient.IW_Bridge).GetMethod("FinishedEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            entered.Invoke(Delta.VtClient.IW_Bridge.Instance, null);
            EngineLoop.Tick();
            var popup = PopupManager.Instance.GetPopup<PopupTutrial>();
            Assert.True(popup.transform.Find("Images/1_1page_image").gameObject.activeSelf);
            // Expects 13 pages, leaving one child of PageButtons out of the count.
            Assert.Equal(13, popup.transform.Find("PageButtons").childCount - 1);
            popup.NextPage();
            popup.NextPage();
            // Next, next, then previous lands on the second page, with the first page's image
            // hidden.
            popup.PreviousPage();
            Assert.True(popup.transform.Find("Images/1_2page_image").gameObject.activeSelf);
            Assert.False(popup.transform.Find("Images/1_1page_image").gameObject.activeSelf);
            popup.Cancel();
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup<PopupTutrial>() == null, 100));
            // The mark is stored under the user's uuid, as set by SetLoginData.
            Assert.Equal(PopupTutrial.READ_CHECK_TEXT, SaveDataManager.GetString_UserData("tutorial-user", SaveDataManager.DELTA_TUTORIAL_READING_CHECK));

            entered.Invoke(Delta.VtClient.IW_Bridge.Instance, null);
            EngineLoop.Tick();
            // After the mark is saved, the second fade-in opens no popup within one tick.
            Assert.Null(PopupManager.Instance.GetPopup<PopupTutrial>());
        }
    }
}
