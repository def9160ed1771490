// Stand-in for the game's web API, avatar-platform area: each character's VRC avatar (vrc/*: the platform
// account and the avatar made there, as the client reports them), kept with the account; and the avatar platform's
// own services (AvatarPlatform.cs), run beside the game's API on its port under /avatar-platform/.
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        AvatarPlatform avatarPlatform;

        partial void AddAvatarPlatformAnswers()
        {
            JObject Vrc(string[] v) { return new JObject { ["vrcId"] = v[0], ["relationId"] = v[1], ["fileName"] = v[2] }; }
            json["vrc/get_by_character_id"] = f => WithAccount(f, a => Vrc(a.Vrc));
            json["vrc/get_by_relation_id"] = f =>
            {
                var a = accounts.Find(x => x.Vrc[1] != "" && x.Vrc[1] == Get(f, "relation_id"));
                return a == null ? null : Vrc(a.Vrc);
            };
            json["vrc/update"] = f => WithAccount(f, a =>
            {
                a.Vrc = new[] { Get(f, "vrc_id"), Get(f, "relation_id"), Get(f, "file_name") };
                return new JObject();
            });
            // The platform keeps its accounts and avatars beside the game's accounts, when those are kept.
            avatarPlatform = new AvatarPlatform(Port, log, accounts.storeFile == null ? null : accounts.storeFile + ".avatar-platform.json");
            avatarPlatform.Start();
        }

        partial void StopAvatarPlatform()
        {
            avatarPlatform?.Stop();
        }
    }
}
