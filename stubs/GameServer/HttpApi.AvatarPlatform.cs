// Stand-in for the game's web API, avatar-platform area: the avatar platform's own services (AvatarPlatform.cs)
// run beside the game's API on its port, under /avatar-platform/; the game's API itself has no path of this area.
namespace GameServer
{
    public sealed partial class HttpApi
    {
        AvatarPlatform avatarPlatform;

        partial void AddAvatarPlatformAnswers()
        {
            avatarPlatform = new AvatarPlatform(Port, log);
            avatarPlatform.Start();
        }

        partial void StopAvatarPlatform()
        {
            avatarPlatform?.Stop();
        }
    }
}
