/*
 * Checks SocialClient's friend and avatar-share calls against canned z/social/v2 replies. It
 * covers the request bodies, query strings and API key headers the client sends. It also covers
 * how the service's Status strings map to StatusCode. Only request shaping and reply parsing are
 * exercised, since every reply is fixed JSON.
 */
using Vrc.Platform.Data.Model;
using Vrc.Platform.Social;
using Xunit;

namespace Delta.Tests.P003
{
    [Collection("P003")]
    public class SocialClientTests
    {
        /// <summary>
        /// Social endpoints sit under this prefix on the same server, because PointAt sets both
        /// roots to it.
        /// </summary>
        private const string Z = "z/social/v2/";

        [Fact]
        public void FriendsAndAvatarShare_ReadTheServiceReplies()
        {
            using (var server = new Loopback())
            {
                // Every endpoint the first test calls needs a route here, or Loopback answers 404.
                server.Json(Z + "requestaddfriend", "{\"Status\":\"OK\"}")
                      .Json(Z + "responseaddfriend", "{\"Status\":\"OK\"}")
                      .Json(Z + "getfriendinforequestlist", "{\"Status\":\"OK\",\"Items\":[{\"FriendVrcId\":\"F1\",\"FriendName\":\"Ann\",\"RequestId\":\"RQ1\"}]}")
                      .Json(Z + "getfriendinfolist", "{\"Status\":\"OK\",\"Items\":[{\"VrcId\":\"F1\",\"Remark\":\"r\"},{\"VrcId\":\"F2\"}]}")
                      .Json(Z + "getfriendinfo", "{\"Status\":\"OK\",\"Item\":{\"VrcId\":\"F1\",\"Email\":\"a@b\"}}")
                      .Json(Z + "updatefriendinfo", "{\"Status\":\"OK\"}")
                      .Json(Z + "deletefriendinfo", "{\"Status\":\"OK\"}")
                      .Json(Z + "requestshareavatar", "{\"Status\":\"OK\"}")
                      .Json(Z + "responseshareavatar", "{\"Status\":\"OK\"}");
                P003Env.PointAt(server);
                var social = SocialClient.Instance;
                social.Initialize(P003Env.Config());

                Assert.Equal(StatusCode.OK, social.RequestAddFriend("SC-V1", "pw", "friend@x").Status);
                Assert.Equal(StatusCode.OK, social.ResponseAddFriend("RQ1", "0").Status);
                // ResponseAddFriend sends its arguments as a query string, and ActionType=0 is
                // added although the call has no such parameter.
                Assert.Equal("?RequestId=RQ1&ActionId=0&ActionType=0", server.HitsTo(Z + "responseaddfriend")[0].Query);
                ResponseFriend requests = social.GetFriendInfoRequestList("SC-V1", "pw");
                // The service's FriendName field is read into Name.
                Assert.Equal("Ann", requests.FriendList[0].Name);
                Assert.Equal("RQ1", requests.FriendList[0].RequestId);
                // Both items are counted, even F2, which carries only a VrcId.
                Assert.Equal(2, social.GetFriendInfoList("SC-V1", "pw").FriendList.Count);
                Assert.Equal("a@b", social.GetFriendInfo("SC-V1", "pw", "F1").FriendInfo.Email);
                Assert.Equal(StatusCode.OK, social.UpdateFriendInfo("SC-V1", "pw", "F1", "say hi").Status);
                // The remark passed to UpdateFriendInfo is sent in the body as FriendRemark.
                Assert.Contains("\"FriendRemark\":\"say hi\"", server.HitsTo(Z + "updatefriendinfo")[0].Text);
                Assert.Equal(StatusCode.OK, social.DeleteFriendInfo("SC-V1", "pw", "F1").Status);
                Assert.Equal(StatusCode.OK, social.RequestShareAvatar("SC-V1", "pw", "qr-1").Status);
                Assert.Equal(StatusCode.OK, social.ResponseShareAvatar("RQ2", "1").Status);
                // RequestShareAvatar carries the online key, while ResponseShareAvatar sends no
                // x-api-key header at all, which Loopback records as null.
                Assert.Equal("online-key", server.HitsTo(Z + "requestshareavatar")[0].ApiKey);
                Assert.Null(server.HitsTo(Z + "responseshareavatar")[0].ApiKey);
            }
        }

        /// <summary>
        /// NotFound has no StatusCode of its own here and maps to Failed.
        /// </summary>
        [Theory]
        [InlineData("OK", StatusCode.OK)]
        [InlineData("AlreadyExists", StatusCode.AlreadyExists)]
        [InlineData("NotFound", StatusCode.Failed)]
        public void RequestAddFriend_MapsServiceStatus(string serviceStatus, StatusCode expected)
        {
            using (var server = new Loopback())
            {
                server.Json(Z + "requestaddfriend", "{\"Status\":\"" + serviceStatus + "\"}");
                P003Env.PointAt(server);
                SocialClient.Instance.Initialize(P003Env.Config());

                Assert.Equal(expected, SocialClient.Instance.RequestAddFriend("SC-V2", "pw", "u").Status);
            }
        }
    }
}
