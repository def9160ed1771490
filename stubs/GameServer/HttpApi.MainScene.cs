// Stand-in for the game's web API, main-scene area: check_version names this stand-in as the asset-bundle server,
// which serves the bundles held in Bundles (other areas add theirs) and their manifest under
// asset_bundle/download/<platform>/; check_download lists the master tables and those bundles.
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The bundles this stand-in serves; each area adds its content here.</summary>
        public readonly AssetBundles Bundles = new AssetBundles();

        partial void AddMainSceneAnswers()
        {
            json["check_version"] = f =>
            {
                var v = CheckVersion(f);
                v["assetBundleServerUrl"] = "http://127.0.0.1:" + Port + "/";
                return v;
            };
            json["check_download"] = f =>
            {
                var d = CheckDownload();
                var list = new JArray();
                foreach (var b in Bundles.List()) list.Add(new JObject { ["name"] = b.Key, ["version"] = 1, ["size"] = b.Value });
                d["assetBundleVersionList"] = list;
                return d;
            };
            files["asset_bundle/download/" + AssetBundles.Platform + "/"] = (name, f) => Bundles.Get(name);
        }
    }
}
