/*
 * Drives OnlineClient's avatar calls against Loopback. Each create call posts to an e/online/v2
 * endpoint, receives an upload Url and RelationId, then PUTs the file bytes to that Url. The
 * resulting avatars are checked in the category-E DataFactory. Further tests cover the height
 * format under a comma culture, argument checks that fail before any request, a failed upload, and
 * a VrcId missing from the cache.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Vrc.Platform.Data.Model;
using Vrc.Platform.Entertainment;
using Vrc.Platform.Management;
using Xunit;

namespace Delta.Tests.P003
{
    [Collection("P003")]
    public class OnlineClientTests
    {
        /// <summary>
        /// Prefix of every online endpoint route key used below.
        /// </summary>
        private const string On = "e/online/v2/";

        /// <summary>
        /// Writes the bytes under dir and returns the full path, since the client calls take file
        /// paths.
        /// </summary>
        private static string Write(string dir, string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void AvatarCreation_PostsThenPutsUploads_AndRecordsAvatars()
        {
            string dir = P003Env.NewDir();
            string head = Write(dir, "head.png", new byte[] { 1, 1, 1 });
            string face = Write(dir, "face.JPEG", new byte[] { 2, 2 });
            string video = Write(dir, "body.mp4", new byte[] { 3, 3, 3, 3 });
            var bodies = new string[8];
            // Eight body images; the first is named .jpeg so its name in the zip can be checked.
            for (int i = 0; i < 8; i++) bodies[i] = Write(dir, "b" + i + (i == 0 ? ".jpeg" : ".png"), new byte[] { (byte)i });
            using (var server = new Loopback())
            {
                // createvrcid must answer OC-V1, the id the later calls use. Upload Urls point
                // back at this server so the PUT bodies get recorded.
                server.Json(On + "createvrcid", "{\"VrcId\":\"OC-V1\"}")
                      .Json(On + "createavatarhead", "{\"Url\":\"" + server.Root + "up/head\",\"RelationId\":\"OC-H1\"}")
                      .Json(On + "createavatarbody", "{\"Url\":\"" + server.Root + "up/body\",\"RelationId\":\"OC-B1\"}")
                      .Json(On + "createavatarfullbody", "{\"FaceUrl\":\"" + server.Root + "up/face\",\"BodyUrl\":\"" + server.Root + "up/video\",\"RelationId\":\"OC-F1\"}")
                      .Json(On + "changeavatarclothes", "{\"Url\":\"\",\"RelationId\":\"OC-C1\"}")
                      .Json("up/head", "").Json("up/body", "").Json("up/face", "").Json("up/video", "");
                P003Env.PointAt(server);
                var client = OnlineClient.Instance;
                client.Initialize(P003Env.Config());
                // Puts OC-V1 into the cache; without it the later calls fail as in the
                // VrcIdNotInCache test.
                client.CreateVrcId("oc-user", "pw");

                Response h = client.CreateAvatarHead(head, "OC-V1", "F", "C1", "M");
                Response b = client.CreateAvatarBody(bodies, "OC-V1", "OC-H1", "F", "C1", 160);
                Response f = client.CreateAvatarFullBodyFromVideo(face, video, "OC-V1", "M", "C2", 170);
                Response c = client.ChangeAvatarClothes("OC-V1", "OC-H1", "F", "C9", "S");

                Assert.Equal(new[] { StatusCode.OK, StatusCode.OK, StatusCode.OK, StatusCode.OK }, new[] { h.Status, b.Status, f.Status, c.Status });
                Assert.Equal(new[] { "OC-H1", "OC-B1", "OC-F1", "OC-C1" }, new[] { h.RelationId, b.RelationId, f.RelationId, c.RelationId });
                // The extension sent for head.png is png, taken from the file name.
                Assert.Contains("\"ImgExt\":\"png\"", server.HitsTo(On + "createavatarhead")[0].Text);
                Assert.Equal(new byte[] { 1, 1, 1 }, server.HitsTo("up/head")[0].Body);
                Assert.Equal("PUT", server.HitsTo("up/head")[0].Method);
                Assert.Equal(new byte[] { 3, 3, 3, 3 }, server.HitsTo("up/video")[0].Body);
                Assert.Equal(new byte[] { 2, 2 }, server.HitsTo("up/face")[0].Body);

                var names = new List<string>();
                // The body upload is one zip holding all eight images, read back here to list its
                // entry names.
                using (var zip = new ZipInputStream(new MemoryStream(server.HitsTo("up/body")[0].Body)))
                    for (ZipEntry e = zip.GetNextEntry(); e != null; e = zip.GetNextEntry()) names.Add(e.Name);
                Assert.Equal(8, names.Count);
                // b0.jpeg appears as b0.jpg, the same renaming UtilsTests checks for
                // CreateZipBuffer.
                Assert.Equal("b0.jpg", names[0]);

                var factory = DataFactory.GetInstance("E");
                // The head was created with body M, and the cache entry under OC-H1 keeps that
                // value.
                Assert.Equal("M", factory.GetAvatarByRelationId("OC-V1", "OC-H1").Body);
                // ChangeAvatarClothes was the last ONLINE call, so its relation id is the latest
                // ONLINE avatar.
                Assert.Equal("OC-C1", factory.GetLatestAvatar("OC-V1", "ONLINE").RelationId);
            }
        }

        [Fact]
        public void CreateAvatarBody_SendsHeightWithADecimalPoint_UnderACommaCulture()
        {
            string dir = P003Env.NewDir();
            var bodies = new string[8];
            for (int i = 0; i < 8; i++) bodies[i] = Write(dir, "b" + i + ".png", new byte[] { (byte)i });
            CultureInfo culture = CultureInfo.CurrentCulture;
            using (var server = new Loopback())
            {
                server.Json(On + "createavatarbody", "{\"Url\":\"" + server.Root + "up/body\",\"RelationId\":\"OC-B2\"}").Json("up/body", "");
                P003Env.PointAt(server);
                OnlineClient.Instance.Initialize(P003Env.Config());
                // Under de-DE, 1.75 would format as 1,75. The culture is restored in finally so
                // later tests keep the process's culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    OnlineClient.Instance.CreateAvatarBody(bodies, "OC-V1", "OC-H1", "F", "C1", 175);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }

                // 175 is sent as 1.75, height divided by 100, written with a dot whatever the
                // current culture.
                Assert.Contains("\"Height\":\"1.75\"", server.HitsTo(On + "createavatarbody")[0].Text);
            }
        }

        [Fact]
        public void CreateAvatarHead_ChecksInputBeforeAnyRequest()
        {
            using (var server = new Loopback())
            {
                P003Env.PointAt(server);
                OnlineClient.Instance.Initialize(P003Env.Config());

                // SM is not an accepted body value and gif not an accepted extension. Both are
                // rejected before any request, so server.Hits stays empty.
                Response body = OnlineClient.Instance.CreateAvatarHead(new byte[] { 1 }, "v", "F", "C", "SM");
                Response ext = OnlineClient.Instance.CreateAvatarHead(new byte[] { 1 }, "v", "F", "C", "S", "gif");

                Assert.Equal("BODY_NOT_VALID", body.Error);
                Assert.Equal("IMAGE_EXT_NOT_VALID", ext.Error);
                Assert.Equal(StatusCode.ParameterError, ext.Status);
                Assert.Empty(server.Hits);
            }
        }

        [Fact]
        public void CreateAvatarHead_FailedUpload_IsWebException()
        {
            using (var server = new Loopback())
            {
                // up/missing has no route, so Loopback answers the PUT with 404.
                server.Json(On + "createavatarhead", "{\"Url\":\"" + server.Root + "up/missing\",\"RelationId\":\"OC-H2\"}");
                P003Env.PointAt(server);
                OnlineClient.Instance.Initialize(P003Env.Config());

                Response r = OnlineClient.Instance.CreateAvatarHead(new byte[] { 1 }, "OC-V1", "F", "C", "S", "jpg");

                Assert.Equal(StatusCode.WebException, r.Status);
                // The RelationId from the create reply is still returned even though the upload
                // failed.
                Assert.Equal("OC-H2", r.RelationId);
            }
        }

        [Fact]
        public void CreateAvatarHead_VrcIdNotInCache_IsSystemException()
        {
            using (var server = new Loopback())
            {
                server.Json(On + "createavatarhead", "{\"Url\":\"" + server.Root + "up/head\",\"RelationId\":\"OC-H3\"}").Json("up/head", "");
                P003Env.PointAt(server);
                OnlineClient.Instance.Initialize(P003Env.Config());

                // OC-UNKNOWN is never created by CreateVrcId in any test, so it cannot be in the
                // cache.
                Response r = OnlineClient.Instance.CreateAvatarHead(new byte[] { 1 }, "OC-UNKNOWN", "F", "C", "S", "png");

                Assert.Equal(StatusCode.SystemException, r.Status);
                Assert.Equal("VRCID_NOT_EXISTS", r.Error);
            }
        }
    }
}
