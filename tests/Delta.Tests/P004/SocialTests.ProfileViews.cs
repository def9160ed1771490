/*
 * Tests of the screens a profile page leads to: the profile picture, the business card, another
 * user's room, the avatar detail and the host functions. Each test builds the main scene and
 * common menu with the helpers in SocialTests.cs, then calls the popups' handlers and ticks the
 * engine loop until the server's answer shows in the UI or in the server's state. OpenOwnProfile
 * waits for the menu's profile page to have its detail. RoomJoinAsked makes a room/allow request
 * and returns the room number that later realtime joins use.
 */
using System.IO;
using System.Linq;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The screens a profile opens: its image, the business card, another user's room, the avatar detail and the host functions.</summary>
    public partial class SocialTests
    {
        // the event of ServiceSeed.json: its room and the token it gave its staff
        const string EventRoom = "6f1c2a4e-0b1d-5e7a-9c3f-2d8e4b6a1c01", StaffToken = "staff-0001-5e2b";

        /// <summary>The menu's own profile page, once its detail is in.</summary>
        ProfilePopup OpenOwnProfile()
        {
            // Opening the Profile page starts its profile/detail request, and the Report button
            // becomes interactable only once that detail has arrived. Waiting on it for up to 600
            // ticks therefore gives a page whose other buttons can be used.
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var own = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(EngineLoop.TickUntil(() => Find<Button>(own, "Buttons/ReportButton").interactable, 600));
            return own;
        }

        /// <summary>The account asks to join the room (room/allow) and its world's realtime room; the room's number.</summary>
        static ulong RoomJoinAsked(string characterUuid, string room)
        {
            // The answer's roomId is cast to ulong. A failed request leaves dat null, so this line
            // throws instead of returning a number.
            return (ulong)Ask("room/allow", "character_uuid", characterUuid, "room_uuid", room).dat["roomId"];
        }

        [Fact]
        public void ProfileImage_APictureChosenOnTheOwnProfileIsCroppedAndUploaded_WithANewFaceVersion()
        {
            // A's uuid names the thumbnail that is downloaded at the end.
            var a = EnterMainScene("device-a");
            OpenCommonMenu();
            var own = OpenOwnProfile();
            string picture = Path.Combine(Data, "face.png");
            // An 8 by 8 PNG is written under Data as the file the picker will return, so the width
            // of 100 asserted at the end comes from the crop step and not from this source.
            File.WriteAllBytes(picture, new Texture2D(8, 8).EncodeToPNG());
            own.ProfileImageEdit();
            var popup = PopupManager.Instance.GetPopup<ProfileImage>();
            // The path is queued before OnButtonSelectImage so that the file browser it opens
            // takes this choice.
            SFB.StandaloneFileBrowser.StandInChoices.Enqueue(picture);
            popup.OnButtonSelectImage();
            // Reading the file is asynchronous, and the preview's texture being set is the sign
            // that it has been read.
            Assert.True(EngineLoop.TickUntil(() => Find<RawImage>(popup, "ImagePreview").texture != null, 600));
            popup.OnButtonToSetProfileImageParameterStep();
            // faceIconVersion becomes "1" after this account's first upload. Seen is passed as the
            // assertion's message.
            Assert.True(EngineLoop.TickUntil(() => UserInfoManager.Instance.myProfileData.faceIconVersion == "1", 600), Seen);
            Assert.NotNull(PopupManager.Instance.GetPopup<PopupCommonOk>());
            // the crop of the mask's hole is the user's thumbnail, the face picture others load
            var face = new Texture2D(2, 2);
            // LoadImage resizes the 2 by 2 texture to the downloaded image, so the width checked
            // next is the uploaded thumbnail's width.
            face.LoadImage(new System.Net.WebClient().DownloadData("http://127.0.0.1:" + Server.HttpPort + "/thumbnail/user/" + a.characterUuid));
            Assert.Equal(100, face.width);
        }

        [Fact]
        public void OwnProfile_OfAUserWithNoAvatar_OpensWithTheDefaultAvatarOff()
        {
            EnterMainScene("device-a");
            OpenCommonMenu();
            // no uploaded, VRoid or VRChat avatar: the preview falls back to slot 1, whose data is not there
            UserInfoManager.Instance.UserInfo.SetOriginalAvatarInfo(null);
            var own = OpenOwnProfile();
            // Slot 1 together with a null saveData shows that the fallback was chosen and that
            // nothing was loaded into it.
            Assert.Equal(1, own.previewAvatarControl.slotIndex);
            Assert.Null(own.previewAvatarControl.saveData);
        }

        [Fact]
        public void BusinessCard_IsSavedOnlyWithItsMandatoryFields_AndShownWhenOpenedAgain()
        {
            EnterMainScene("device-a");
            OpenCommonMenu();
            var own = OpenOwnProfile();
            // The profile/detail lines are counted first so that the wait below sees the card's
            // own request and not the one the page made when it opened.
            int asked = ServerLog.Count(l => l.Contains("profile/detail"));
            own.ProfileRegistrationEdit();
            var card = PopupManager.Instance.GetPopup<PopupEditRegistration>();
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Count(l => l.Contains("profile/detail")) > asked, 600));
            // Two more ticks after the answer let the popup finish with it before the fields are
            // typed in.
            EngineLoop.Tick(2);
            Find<InputField>(card, "FirstName").text = "Bea";
            Find<InputField>(card, "LastName").text = "Ito";
            Find<InputField>(card, "Mail").text = "bea@kite.example";
            // the company is mandatory: the user is told, nothing is sent
            Find<UiColliderCallbacker>(card, "OkButton").ButtonAction_play();
            // Dismissing the notice leaves the edit popup open for the second try.
            PopupManager.Instance.GetPopup<PopupCommonOk>().Decision();
            Assert.False(ServerSaw("business_info/edit"));
            Find<InputField>(card, "Company").text = "Kite Works";
            Find<UiColliderCallbacker>(card, "OkButton").ButtonAction_play();
            // Both the request and the success notice are waited on, because dismissing the notice
            // is followed by the card closing.
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("business_info/edit") && PopupManager.Instance.GetPopup<PopupCommonOk>() != null, 600));
            PopupManager.Instance.GetPopup<PopupCommonOk>().Decision();
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup<PopupEditRegistration>() == null, 600));

            // Reopening fetches the card again, so the Company text arriving proves that the save
            // reached the server.
            own.ProfileRegistrationEdit();
            card = PopupManager.Instance.GetPopup<PopupEditRegistration>();
            Assert.True(EngineLoop.TickUntil(() => Find<InputField>(card, "Company").text == "Kite Works", 600));
            Assert.Equal("Bea", Find<InputField>(card, "FirstName").text);
        }

        [Fact]
        public void AnotherUsersRoom_ShownFromTheirProfile_IsJoined()
        {
            // B enters first, which builds the scene and logs B in. LogIn then switches the client
            // to A while B's uuid is kept.
            var b = EnterMainScene("device-b");
            LogIn("device-a");
            OpenCommonMenu();
            MakeMainScene(mainMenu: false);
            // B is in the event's room, A is not
            peer = new Peer(Server.RealtimePort, RoomJoinAsked(b.characterUuid, EventRoom), b);
            var ofB = OpenProfile(b.characterUuid, animated: true);
            ofB.RoomConfluence();
            var room = PopupManager.Instance.GetPopup<WorldDetail>();
            // The expected name is read from the server's room/info answer rather than from a
            // fixed value.
            Assert.Equal((string)Ask("room/info", "room_uuid", EventRoom).dat["room"]["roomName"], Find<Text>(room, "RoomName").text);
            room.Join();
            // JoinRoomInfo is null until a room is joined, hence the null-conditional in the wait.
            Assert.True(EngineLoop.TickUntil(() => UserInfoManager.Instance.UserInfo.JoinRoomInfo?.roomUuid == EventRoom, 600), Seen);
        }

        [Fact]
        public void AvatarDetail_ListsTheProfilesAvatar_AndGivesItsPreviewBackWhenClosed()
        {
            var b = EnterMainScene("device-b");
            LogIn("device-a");
            OpenCommonMenu();
            var ofB = OpenProfile(b.characterUuid);
            // The preview's avatar info loads after the profile detail, so it is waited on before
            // the detail popup reads it.
            Assert.True(EngineLoop.TickUntil(() => ofB.previewAvatarControl.OriginalAvatarInfo != null, 600), Seen);
            ofB.AvatarDetail();
            var detail = PopupManager.Instance.GetPopup<PopupDetailAvatar>();
            Assert.Contains("binaryCode:original-" + b.characterId, Find<Text>(detail, "Body").text);
            // The profile's render image is off while the detail is open, and CloseDetail turns it
            // back on with no ticks in between.
            Assert.False(Find<RawImage>(ofB, "AvatarRenderTexture").enabled);
            detail.CloseDetail();
            Assert.True(Find<RawImage>(ofB, "AvatarRenderTexture").enabled);
        }

        [Fact]
        public void HostFunctions_TheRoomsStaffAppointsAndDismissesACast_ListedAmongTheRoomsStaff()
        {
            var b = EnterMainScene("device-b");
            // A came from the event's staff link: staff of its room
            Post(LoginWebTokenContainer.URL, LoginWebTokenContainer.GetRequestData("device-a", "", StaffToken));
            var a = LogIn("device-a");
            OpenCommonMenu();
            MakeMainScene(mainMenu: false);
            // A's room/allow answer gives the world number that both realtime joins use. B's call
            // only admits B to the room, and its number is dropped.
            ulong world = RoomJoinAsked(a.characterUuid, EventRoom);
            RoomJoinAsked(b.characterUuid, EventRoom);
            // A joins on the client's realtime connection and B on a Peer of its own.
            JoinRealtime(world, (ulong)a.characterId, a.accessKey);
            peer = new Peer(Server.RealtimePort, world, b);
            // Only the room's uuid is set before Initialize, and the wait on IsEnteredRoom covers
            // whatever Initialize then loads.
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(new RoomInfo { roomUuid = EventRoom }, "");
            RoomInfoManager.Instance.Initialize();
            Assert.True(EngineLoop.TickUntil(() => RoomInfoManager.Instance.IsEnteredRoom, 600), Seen);

            var ofB = OpenProfile(b.characterUuid);
            // The host-function button shows because A is staff of the room in which B's profile
            // is seen.
            Assert.True(Find<Transform>(ofB, "Buttons/HostFunctionButton").gameObject.activeSelf);
            ofB.OnClickHostFunction();
            Find<UiColliderCallbacker>(PopupManager.Instance.GetPopup<HostFunctionPopup>(), "CastAppointment").ButtonAction_play();
            // The popup closing marks the appointment's answer, and the role and the StaffCast
            // badge are then read with no further ticks.
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup<HostFunctionPopup>() == null, 600), Seen);
            Assert.Equal(StaffInfo.RoleId.Cast, RoomInfoManager.Instance.GetStaffInfo(b.characterUuid).roleId);
            Assert.True(Find<Transform>(ofB, "UserBaseInfo/StaffCast").gameObject.activeSelf);
            // Listed is a local function, so each call asks room/info afresh. FirstOrDefault makes
            // it return null once B is no longer among staffCharacters.
            JToken Listed() => ((JArray)Ask("room/info", "room_uuid", EventRoom).dat["room"]["staffCharacters"]).FirstOrDefault(s => (string)s["uuid"] == b.characterUuid);
            Assert.Equal(2, (int)Listed()["role"]);
            // a cast cannot appoint others
            Assert.NotEqual(0, Ask("room_cast/appointment", "character_uuid", b.characterUuid, "target_character_uuid", a.characterUuid).error);

            ofB.OnClickHostFunction();
            Find<UiColliderCallbacker>(PopupManager.Instance.GetPopup<HostFunctionPopup>(), "CastDismissal").ButtonAction_play();
            // Dismissal removes B's staff entry, so the wait is on GetStaffInfo returning null.
            Assert.True(EngineLoop.TickUntil(() => RoomInfoManager.Instance.GetStaffInfo(b.characterUuid) == null, 600), Seen);
            Assert.False(Find<Transform>(ofB, "UserBaseInfo/StaffCast").gameObject.activeSelf);
            Assert.Null(Listed());
        }
    }
}
