/*
 * Checks that DataFactory keeps its avatar cache in a JSON file named after its category letter,
 * and that a factory of another category reads the same content back. A second test checks that
 * ClearAvatar removes both the cached entry and the .vrc file it names. Each test uses fresh
 * folders from P003Env.NewDir, so no stored state is shared with other runs.
 */
using System.IO;
using Vrc.Platform.Management;
using Xunit;

namespace Delta.Tests.P003
{
    [Collection("P003")]
    public class DataFactoryTests
    {
        [Fact]
        public void Cache_IsKeptInItsJsonFile_AndReadBack()
        {
            string dirF = P003Env.NewDir();
            string dirA = P003Env.NewDir();
            DataFactory f = DataFactory.GetInstance("F");
            f.Initialize(dirF);

            // PutVrcId records the user's password and a first relation DF-R0 with its offline QR
            // code. The next two calls add the ONLINE avatar DF-R1 and then update it.
            f.PutVrcId("df-user", "pw", "DF-V1", "DF-R0", "oq-0");
            f.PutAvatarInfo("DF-V1", "F", "C1", "M", "DF-R1", "ONLINE");
            f.UpdateAvatarInfo("DF-V1", "DF-R1", "ONLINE", "df1.vrc", "F", "C1", "M", "20260102");

            // The same file read by a factory of another category.
            File.Copy(Path.Combine(dirF, "F-datafactorystorage.json"), Path.Combine(dirA, "A-datafactorystorage.json"));
            DataFactory a = DataFactory.GetInstance("A");
            a.Initialize(dirA);

            Assert.Equal("pw", a.GetAvatarUser("df-user").Password);
            Assert.Equal("oq-0", a.GetAvatarByRelationId("DF-V1", "DF-R0").OfflineQrCode);
            Assert.Equal("df1.vrc", a.GetLatestAvatar("DF-V1", "ONLINE").VrcFileName);
            Assert.Equal("20260102", a.GetLatestAvatar("DF-V1", "ONLINE").UpdateDt);
            // An OFFLINE latest avatar is expected even though only ONLINE avatar data was put, so
            // the entry made by PutVrcId is the one found under OFFLINE.
            Assert.Equal("OFFLINE", a.GetLatestAvatar("DF-V1", "OFFLINE").ServiceId);
        }

        [Fact]
        public void ClearAvatar_DeletesItsFileAndEntry()
        {
            string dir = P003Env.NewDir();
            DataFactory c = DataFactory.GetInstance("C");
            c.Initialize(dir);
            c.UpdateAvatarInfo("DF-V2", "DF-R2", "ONLINE", "df2.vrc", "F", "C1", "M", "t");
            File.WriteAllBytes(Path.Combine(dir, "df2.vrc"), new byte[] { 1 });

            c.ClearAvatar("DF-V2", "DF-R2");

            Assert.False(File.Exists(Path.Combine(dir, "df2.vrc")));
            Assert.Null(c.GetAvatarByRelationId("DF-V2", "DF-R2"));
            // The JSON file on disk is checked too, so the removal must be written back to
            // storage, not only dropped from memory.
            Assert.DoesNotContain("DF-R2", File.ReadAllText(Path.Combine(dir, "C-datafactorystorage.json")));
        }
    }
}
