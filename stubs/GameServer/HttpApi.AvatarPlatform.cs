// Stand-in for the game's web API, avatar-platform area: each character's VRC avatar (vrc/*: the platform
// account and the avatar made there, as the client reports them), kept per account; and the avatar platform's
// own services (AvatarPlatform.cs), run beside the game's API on its port under /avatar-platform/.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        AvatarPlatform avatarPlatform;
        // character uuid -> vrcId, relationId, fileName
        readonly Dictionary<string, string[]> vrcAvatars = new Dictionary<string, string[]>();

        partial void AddAvatarPlatformAnswers()
        {
            JObject Vrc(string[] v) { return new JObject { ["vrcId"] = v[0], ["relationId"] = v[1], ["fileName"] = v[2] }; }
            json["vrc/get_by_character_id"] = f => WithAccount(f, a =>
            {
                lock (vrcAvatars) return Vrc(vrcAvatars.TryGetValue(a.Uuid, out var v) ? v : new[] { "", "", "" });
            });
            json["vrc/get_by_relation_id"] = f =>
            {
                lock (vrcAvatars)
                {
                    var v = vrcAvatars.Values.FirstOrDefault(x => x[1] != "" && x[1] == Get(f, "relation_id"));
                    return v == null ? null : Vrc(v);
                }
            };
            json["vrc/update"] = f => WithAccount(f, a =>
            {
                lock (vrcAvatars) vrcAvatars[a.Uuid] = new[] { Get(f, "vrc_id"), Get(f, "relation_id"), Get(f, "file_name") };
                return new JObject();
            });
            avatarPlatform = new AvatarPlatform(Port, log);
            avatarPlatform.Start();
        }

        partial void StopAvatarPlatform()
        {
            avatarPlatform?.Stop();
        }
    }
}
