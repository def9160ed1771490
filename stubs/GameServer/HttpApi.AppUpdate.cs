// Stand-in for the game's web API and its download site, the app update: with the setting GAMESERVER_LATEST_APP_VERSION
// (a version, e.g. 2.0.0; unset or empty: the client's own version is the latest) check_version names that version as
// the app's and its installer, app/Delta-<version>.exe on this stand-in, as the app's download; the installer is the
// installer stand-in (stubs/Installer), which installs nothing.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        const string LatestAppVersionSetting = "GAMESERVER_LATEST_APP_VERSION";

        static string LatestAppVersion => Environment.GetEnvironmentVariable(LatestAppVersionSetting) ?? "";

        partial void AddAppUpdateAnswers()
        {
            var check = json["check_version"];
            json["check_version"] = f =>
            {
                var dat = check(f);
                if (LatestAppVersion.Length == 0) return dat;
                dat["appVersion"] = LatestAppVersion;
                dat["appStoreUrl"] = "http://127.0.0.1:" + Port + "/app/Delta-" + LatestAppVersion + ".exe";
                return dat;
            };
            files["app/"] = (name, f) => LatestAppVersion.Length > 0 && name == "Delta-" + LatestAppVersion + ".exe"
                ? File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.exe")) : null;
        }
    }
}
