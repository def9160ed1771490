/*
 * Exercises CommonClient against a Loopback server. GetVrcFile asks the offline getvrcfile
 * endpoint first and falls back to the online one when the offline reply is not usable. It saves
 * the downloaded .vrc under the configured storage folder. GetContents then reads that saved file
 * and decrypts its parts with the seed key the service returns. Each test registers its routes,
 * points the platform roots at the server and then initializes the singleton client.
 */
using System.IO;
using System.Text;
using Vrc.Platform.Common;
using Vrc.Platform.Data.Model;
using Vrc.Platform.Entertainment;
using Xunit;

namespace Delta.Tests.P003
{
    [Collection("P003")]
    public class CommonClientTests
    {
        [Fact]
        public void GetVrcFile_FallsBackOnline_SavesFile_AndGetContentsDecryptsParts()
        {
            byte[] vrm = Encoding.ASCII.GetBytes("vrm model bytes");
            byte[] hair = { 1, 2, 3, 4, 5 };
            byte[] face = { 9, 8, 7 };
            // The parts are encrypted with seed-1, the same seed the getseedkey route returns, so
            // GetContents can decrypt them. Slot 0 holds the model, slot 1 the hair texture and
            // slot 3 the face image; slot 2 stays empty.
            byte[] vrc = P003Env.BuildVrc("seed-1",
                (0, "model", "vrm", vrm), (1, "hair", "png", hair), (3, "FaceImage", "jpg", face));
            using (var server = new Loopback())
            {
                // The offline reply NotFound is what drives the fallback to the online endpoint.
                // The online reply's Url points back at this server, so the download is served
                // here as well.
                server.Json("e/offline/v2/getvrcfile", "{\"Status\":\"NotFound\"}")
                      .Json("e/online/v2/getvrcfile", "{\"Status\":\"OK\",\"Url\":\"" + server.Root + "files/c1.vrc\",\"RelationId\":\"CC-R1\",\"FileMd5\":\"\","
                          + "\"Cond\":{\"Gender\":\"F\",\"Clothes\":\"C1\",\"Body\":\"M\"},\"UpdateDt\":\"20260101\"}")
                      .Bytes("files/c1.vrc", vrc)
                      .Json("e/online/v2/getseedkey", "{\"SeedKey\":\"seed-1\"}");
                P003Env.PointAt(server);
                CommonClient.Instance.Initialize(P003Env.Config());

                Response file = CommonClient.Instance.GetVrcFile("CC-V1", "pw");

                Assert.Equal(StatusCode.OK, file.Status);
                Assert.Equal("ONLINE", file.ServiceId);
                // The storage-file check below reads the file under this same name, so a change in
                // naming fails both asserts.
                Assert.Equal(Utils.GetMD5("CC-R1") + "M.vrc", file.VrcFileName);
                Assert.Equal("F", file.AvatarCond.Gender);
                Assert.Equal(vrc, File.ReadAllBytes(Path.Combine(P003Env.Storage, file.VrcFileName)));
                // The offline request must carry OfflineApiKey from P003Env.Config in the
                // x-api-key header that Loopback records.
                Assert.Equal("offline-key", server.HitsTo("e/offline/v2/getvrcfile")[0].ApiKey);

                // GetContents gets the service id, file name and relation id from the first reply,
                // so it works on the file the previous call saved.
                Response contents = CommonClient.Instance.GetContents(file.ServiceId, "CC-V1", "pw", file.VrcFileName, file.RelationId);

                Assert.Equal(StatusCode.OK, contents.Status);
                Assert.Equal(vrm, contents.DataInfo.VrmData);
                Assert.Equal("png", contents.DataInfo.HairTexture.Ext);
                Assert.Equal(hair, contents.DataInfo.HairTexture.Data);
                Assert.Equal(face, contents.DataInfo.FaceImage.Data);
                // The seed-key request body must hold the MD5 of exactly the .vrc bytes that were
                // downloaded and saved.
                Assert.Contains("\"FileMd5\":\"" + Utils.GetMD5(vrc) + "\"", server.HitsTo("e/online/v2/getseedkey")[0].Text);
            }
        }

        [Fact]
        public void GetVrcFile_OfflineOk_DoesNotAskOnline()
        {
            using (var server = new Loopback())
            {
                // Completed counts as a usable offline status. The online route is left
                // unregistered and must see no hit. The file is one byte because only naming and
                // routing are checked.
                server.Json("e/offline/v2/getvrcfile", "{\"Status\":\"Completed\",\"Url\":\"" + server.Root + "files/c2.vrc\",\"RelationId\":\"CC-R2\",\"FileMd5\":\"\"}")
                      .Bytes("files/c2.vrc", new byte[] { 1 });
                P003Env.PointAt(server);
                CommonClient.Instance.Initialize(P003Env.Config());

                Response file = CommonClient.Instance.GetVrcFile("CC-V2", "pw");

                Assert.Equal("OFFLINE", file.ServiceId);
                Assert.Equal(Utils.GetMD5("CC-R2") + "L.vrc", file.VrcFileName);
                Assert.Empty(server.HitsTo("e/online/v2/getvrcfile"));
            }
        }

        [Fact]
        public void GetContents_UnknownService_IsParameterError()
        {
            // No Loopback is set up here, so rejecting the unknown service id SHARE must come from
            // the client's own argument check.
            Response r = CommonClient.Instance.GetContents("SHARE", "v", "pw", "f.vrc", "r");

            Assert.Equal(StatusCode.ParameterError, r.Status);
            Assert.Equal("SERVICEID_NOT_EXISTS", r.Error);
        }
    }
}
