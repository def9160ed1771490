// Stand-in for the game's web API, media area: the event of a guest's link with its camera settings (ticket/guest) and the
// camera shares on the room's gimmicks (gimmick_content/share_camera/play, status, stop), kept per room
// and gimmick name.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        // The event's camera settings: chat cameras on, and the bitrates of the camera and panel encoders.
        readonly bool EventUsesCamera = true;
        readonly int EventCameraBitrate = 256000, EventPanelBitrate = 1024000;

        sealed class CameraShare
        {
            public string Uuid;
            public int Width, Height, Flip;
        }

        readonly Dictionary<string, CameraShare> cameraShares = new Dictionary<string, CameraShare>();

        partial void AddMediaAnswers()
        {
            // The event of the guest's link (GuestTicket); an event this stand-in does not hold has no areas.
            json["ticket/guest"] = f =>
            {
                var ticket = GuestTicket(f) ?? new JObject { ["eventAreaInfos"] = new JArray() };
                ticket["isUseCamera"] = EventUsesCamera;
                ticket["cameraBitrate"] = EventCameraBitrate;
                ticket["panelBitrate"] = EventPanelBitrate;
                return new JObject { ["eventTicketInfo"] = ticket };
            };
            json["gimmick_content/share_camera/play"] = f => WithAccount(f, a =>
            {
                lock (cameraShares)
                {
                    // A gimmick shared by someone else is taken over by the new sharer.
                    cameraShares[ShareKey(f)] = new CameraShare
                    {
                        Uuid = a.Uuid,
                        Width = MediaInt(f, "resolution_width"),
                        Height = MediaInt(f, "resolution_height"),
                        Flip = MediaInt(f, "camera_flip"),
                    };
                }
                return new JObject();
            });
            json["gimmick_content/share_camera/status"] = f =>
            {
                lock (cameraShares)
                {
                    cameraShares.TryGetValue(ShareKey(f), out var s);
                    log("share camera " + ShareKey(f) + (s == null ? ": not shared" : ": shared by " + s.Uuid + ", " + s.Width + "x" + s.Height));
                    if (s == null) return new JObject { ["status"] = 0 };
                    return new JObject
                    {
                        ["status"] = 1, ["shareCharacterUuid"] = s.Uuid,
                        ["resolutionWidth"] = s.Width, ["resolutionHeight"] = s.Height, ["cameraFlip"] = s.Flip,
                    };
                }
            };
            json["gimmick_content/share_camera/stop"] = f =>
            {
                lock (cameraShares) cameraShares.Remove(ShareKey(f));
                return new JObject();
            };
        }

        static string ShareKey(Dictionary<string, string> f) { return Get(f, "room_id") + "/" + Get(f, "gimmick_name"); }

        static int MediaInt(Dictionary<string, string> f, string key) { return int.TryParse(Get(f, key), out var v) ? v : 0; }
    }
}
