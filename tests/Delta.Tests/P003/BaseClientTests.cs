/*
 * Checks how OnlineClient and OfflineClient turn the service's JSON replies and HTTP errors into
 * Response fields and StatusCode values. Each test registers replies per path on a Loopback
 * server, points the platform at it with P003Env.PointAt, and then initializes the client
 * singleton with P003Env.Config() before calling it. The clients are shared instances configured
 * through the process environment, so the tests sit in one collection that runs them one at a
 * time, and each test uses its own user and VrcId values.
 */
using Vrc.Platform.Data.Model;
using Vrc.Platform.Entertainment;
using Xunit;

namespace Delta.Tests.P003
{
    [Collection("P003")]
    public class BaseClientTests
    {
        /// <summary>
        /// Path prefix of the online calls; the offline call below uses e/offline/v2/ instead.
        /// </summary>
        private const string On = "e/online/v2/";

        [Fact]
        public void SharingAndLists_ReadTheServiceReplies()
        {
            using (var server = new Loopback())
            {
                // Each Json call pairs a path with a reply body, and the calls chain on the
                // server.
                server.Json(On + "createvrcid", "{\"VrcId\":\"BC-V1\",\"RelationId\":\"BC-R0\",\"OfflineQrCode\":\"\"}")
                      .Json(On + "getvrcfilestatus", "{\"Status\":\"Completed\",\"RelationId\":\"BC-R1\",\"Detail\":\"done\"}")
                      .Json(On + "getvrcfilesharelist", "{\"Status\":\"OK\",\"Items\":[{\"ShareVrcId\":\"V9\",\"ShareRelationId\":\"R9\",\"CreateDateTime\":\"t1\",\"VrcId\":\"BC-V1\",\"RequestId\":\"Q1\"}]}")
                      .Json(On + "shareavatar", "{\"Status\":\"OK\"}")
                      .Json(On + "createshareqrcode", "{\"Status\":\"OK\",\"QrCode\":\"qr-1\"}")
                      .Json(On + "getavatartimeline", "{\"Items\":[{\"RelationId\":\"BC-R1\",\"PStatus\":\"Completed\",\"CreateDateTime\":\"t2\"}]}")
                      .Json(On + "getclotheslist", "{\"Status\":\"OK\",\"BaseUrl\":\"base/\",\"Items\":[{\"ClothesId\":\"c1\",\"ClothesName\":\"Coat\"}]}")
                      .Json(On + "deleteavatar", "{\"Status\":\"OK\"}")
                      .Json("e/offline/v2/createqrcode", "{\"RelationId\":\"BC-R5\",\"OfflineQrCode\":\"oq-5\"}");
                P003Env.PointAt(server);
                var client = OnlineClient.Instance;
                client.Initialize(P003Env.Config());

                Assert.Equal("BC-V1", client.CreateVrcId("bc-user", "pw").VrcId);
                Response status = client.GetVrcFileStatus("BC-V1", "pw");
                Assert.Equal(StatusCode.OK, status.Status);
                Assert.Equal("BC-R1", status.RelationId);
                // The service's Detail field is read into StatusDetail, and its Completed status
                // becomes StatusCode.OK.
                Assert.Equal("done", status.StatusDetail);
                Response shares = client.GetVrcFileShareList("BC-V1", "pw");
                Assert.Equal("V9", shares.VrcFileList[0].VrcId);
                // RequestId in a share item is read into ShareRequestId.
                Assert.Equal("Q1", shares.VrcFileList[0].ShareRequestId);
                Assert.Equal(StatusCode.OK, client.ShareAvatar("BC-V1", "pw", "BC-R1", "V9").Status);
                // The last ShareAvatar argument is sent as ShareToVrcId in the JSON body.
                Assert.Contains("\"ShareToVrcId\":\"V9\"", server.HitsTo(On + "shareavatar")[0].Text);
                Assert.Equal("qr-1", client.CreateShareQrcode("BC-V1", "pw", "BC-R1").ShareQrCode);
                // Timeline items keep the service's PStatus text as Status rather than mapping it
                // to a StatusCode.
                Assert.Equal("Completed", client.GetAvatarTimeline("BC-V1", "pw").VrcFileList[0].Status);
                ResponseClothes clothes = client.GetClothesList();
                // BaseUrl is read into ResourceBaseUrl.
                Assert.Equal("base/", clothes.ResourceBaseUrl);
                Assert.Equal("Coat", clothes.ClothesList[0].ClothesName);
                Assert.Equal(StatusCode.OK, client.DeleteAvatar("BC-V1", "pw", "BC-R1").Status);

                OfflineClient.Instance.Initialize(P003Env.Config());
                Response qr = OfflineClient.Instance.CreateQrCode("BC-V1", "pw");
                Assert.Equal("oq-5", qr.OfflineQrCode);
                // The offline QR code from the reply is also stored and can be read back through
                // DataFactory by the VrcId and the RelationId from the reply.
                Assert.Equal("oq-5", global::Vrc.Platform.Management.DataFactory.GetInstance("E").GetAvatarByRelationId("BC-V1", "BC-R5").OfflineQrCode);
            }
        }

        [Fact]
        public void CreateVrcId_KnownUser_AnswersFromCacheAndChecksPassword()
        {
            using (var server = new Loopback())
            {
                server.Json(On + "createvrcid", "{\"VrcId\":\"BC-V2\",\"RelationId\":\"\",\"OfflineQrCode\":\"\"}");
                P003Env.PointAt(server);
                var client = OnlineClient.Instance;
                client.Initialize(P003Env.Config());
                client.CreateVrcId("bc-user2", "pw");

                // A repeat call with the right password and one with a wrong password are both
                // answered without a request: the server sees a single createvrcid hit, and the
                // wrong password gives VRCID_AUTH_FAILED.
                Response again = client.CreateVrcId("bc-user2", "pw");
                Response wrong = client.CreateVrcId("bc-user2", "other");

                Assert.Equal("BC-V2", again.VrcId);
                Assert.Single(server.HitsTo(On + "createvrcid"));
                Assert.Equal("VRCID_AUTH_FAILED", wrong.Error);
            }
        }

        /// <summary>
        /// Completed maps to OK; each other service status maps to the StatusCode of the same name.
        /// </summary>
        [Theory]
        [InlineData("Completed", StatusCode.OK)]
        [InlineData("Pending", StatusCode.Pending)]
        [InlineData("Ready", StatusCode.Ready)]
        [InlineData("Failed", StatusCode.Failed)]
        [InlineData("NotFound", StatusCode.NotFound)]
        public void GetVrcFileStatus_MapsServiceStatus(string serviceStatus, StatusCode expected)
        {
            using (var server = new Loopback())
            {
                server.Json(On + "getvrcfilestatus", "{\"Status\":\"" + serviceStatus + "\",\"Detail\":\"d\"}");
                P003Env.PointAt(server);
                OnlineClient.Instance.Initialize(P003Env.Config());

                Response r = OnlineClient.Instance.GetVrcFileStatus("BC-V3", "pw");

                Assert.Equal(expected, r.Status);
                Assert.Equal("d", r.StatusDetail);
            }
        }

        [Fact]
        public void ListCalls_StatusOtherThanOk_IsFailed()
        {
            using (var server = new Loopback())
            {
                server.Json(On + "getvrcfilesharelist", "{\"Status\":\"Error\"}");
                P003Env.PointAt(server);
                OnlineClient.Instance.Initialize(P003Env.Config());

                Response r = OnlineClient.Instance.GetVrcFileShareList("BC-V4", "pw");

                // Any status other than OK fails the list call and leaves VrcFileList null.
                Assert.Equal(StatusCode.Failed, r.Status);
                Assert.Null(r.VrcFileList);
            }
        }

        /// <summary>
        /// A 500 with an Error field keeps that error text; a 400 with an empty object is
        /// BadRequest; a 404 with no body counts as WebException rather than getting a status of
        /// its own.
        /// </summary>
        [Theory]
        [InlineData(500, "{\"Error\":\"SERVER_DOWN\"}", StatusCode.InternalServerError, "SERVER_DOWN")]
        [InlineData(400, "{}", StatusCode.BadRequest, null)]
        [InlineData(404, "", StatusCode.WebException, null)]
        public void HttpErrors_BecomeStatusCodes(int httpStatus, string body, StatusCode expected, string error)
        {
            using (var server = new Loopback())
            {
                server.Json(On + "shareavatar", body, httpStatus);
                P003Env.PointAt(server);
                OnlineClient.Instance.Initialize(P003Env.Config());

                Response r = OnlineClient.Instance.ShareAvatar("BC-V5", "pw", "R", "V");

                Assert.Equal(expected, r.Status);
                if (error != null) Assert.Equal(error, r.Error);
            }
        }

        [Fact]
        public void UnreachableService_IsWebException()
        {
            string root;
            // Only the root of a server that is already disposed is kept, so nothing answers at
            // that address.
            using (var server = new Loopback()) root = server.Root;
            System.Environment.SetEnvironmentVariable("VRC_PLATFORM_URL_ROOT", root + "{1}/{2}/{3}/");
            OnlineClient.Instance.Initialize(P003Env.Config());

            Response r = OnlineClient.Instance.DeleteAvatar("BC-V6", "pw", "R");

            // A failed connection maps to WebException with a non-empty error text.
            Assert.Equal(StatusCode.WebException, r.Status);
            Assert.False(string.IsNullOrEmpty(r.Error));
        }
    }
}
