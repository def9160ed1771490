// Stand-in for the game's web API, the gimmick settings of a room (the staff's settings popup, GimmickSettingPopup):
// gimmick_content/upload sets what a gimmick of the room shows, a PDF (type 1) or an image (type 6) with its thumbnail,
// in place of what it showed (the world's own content too); a file left out keeps the one the gimmick showed.
// gimmick_content/reset clears the gimmick. The room's gimmick list (gimmick_content/list) answers each gimmick's
// current content, and the room's members are told each change as a world message (type 6, the popup's ActionInfo).
// Files are kept as uploads are (HttpApi.Room.cs): a PDF under pdf/<path>, an image at <path>, a thumbnail under
// thumbnail/1/<path> (unescaped, as downloads are looked up), each path ending in its own file name and "?v=" with
// the time it was set, from which the client names its cached copy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        const ushort WorldMessageGimmickContent = 6;
        const int GimmickTypePdf = 1, GimmickTypeImage = 6;
        // room id + "/" + gimmick name -> the gimmick's setting: its type and its entry in the list (null type: reset)
        readonly Dictionary<string, (int type, JObject info)> gimmickSettings = new Dictionary<string, (int, JObject)>();
        int gimmickContentVersion;

        partial void AddGimmickContentAnswers()
        {
            json["gimmick_content/upload"] = f => WithAccount(f, a => SetGimmickContent(f));
            json["gimmick_content/reset"] = f => WithAccount(f, a =>
            {
                lock (roomGate) gimmickSettings[Get(f, "room_id") + "/" + Get(f, "gimmick_name")] = (0, null);
                TellGimmickContent(Int(f, "room_id"), new JObject { ["roomId"] = Int(f, "room_id"), ["gimmickName"] = Get(f, "gimmick_name"), ["isReset"] = true });
                return new JObject();
            });
            var list = json["gimmick_content/list"];
            json["gimmick_content/list"] = f =>
            {
                var dat = list(f);
                if (dat == null) return null;
                lock (roomGate)
                    foreach (var kv in gimmickSettings.Where(s => s.Key.StartsWith(Get(f, "room_id") + "/")))
                    {
                        string gimmick = kv.Key.Substring(kv.Key.IndexOf('/') + 1);
                        // the gimmick's earlier content, of whatever kind, gives way to its setting
                        foreach (var kind in dat.Properties().Where(p => p.Name != "gimmickVoiceChatArea" && p.Value is JArray).Select(p => (JArray)p.Value))
                            foreach (var old in kind.Children<JObject>().Where(g => (string)g["gimmickName"] == gimmick).ToList()) old.Remove();
                        if (kv.Value.info == null) continue;
                        string name = kv.Value.type == GimmickTypePdf ? "Pdf" : "Image";
                        ((JArray)dat["gimmick" + name]).Add(new JObject { ["gimmickName"] = gimmick, ["gimmick" + name + "ContentList"] = new JArray(kv.Value.info.DeepClone()) });
                    }
                return dat;
            };
        }

        /// <summary>A gimmick's new PDF or image setting: its files kept, the list's entry set, the room told; any other type refused.</summary>
        JObject SetGimmickContent(Dictionary<string, string> f)
        {
            int type = Int(f, "gimmick_type"), room = Int(f, "room_id");
            if (type != GimmickTypePdf && type != GimmickTypeImage) return null;
            bool pdf = type == GimmickTypePdf;
            string gimmick = Get(f, "gimmick_name"), file = pdf ? "pdf_byte_file" : "image_byte_file", kind = pdf ? "Pdf" : "Image";
            // what the gimmick shows now, if of this kind (the room's list: the world's content or the last setting)
            var shown = json["gimmick_content/list"](new Dictionary<string, string> { ["room_id"] = room.ToString() });
            var earlier = (shown?["gimmick" + kind] as JArray)?.Children<JObject>().Where(g => (string)g["gimmickName"] == gimmick)
                .SelectMany(g => g["gimmick" + kind + "ContentList"].Children<JObject>()).FirstOrDefault();
            // a file left out: the gimmick's earlier one stays (none: refused)
            if (!f.ContainsKey(file) && earlier == null) return null;
            JObject info;
            lock (roomGate)
            {
                int version = ++gimmickContentVersion;
                string folder = room + "/" + Uri.EscapeDataString(gimmick) + "/" + version + "/", stamp = "?v=" + Now();
                string path = (string)earlier?["path"], fileName = (string)earlier?["fileName"];
                if (f.ContainsKey(file))
                {
                    fileName = Get(f, file + ".name");
                    path = folder + room + "-" + Uri.EscapeDataString(gimmick) + "-" + version + (pdf ? ".pdf" : Path.GetExtension(Uri.UnescapeDataString(fileName)).ToLowerInvariant()) + stamp;
                    uploads[(pdf ? "pdf/" : "") + Uri.UnescapeDataString(path.Substring(0, path.IndexOf('?')))] = Latin1(Get(f, file + ".file"));
                }
                string thumbnailPath = (string)earlier?["thumbnailPath"] ?? "", thumbnailName = (string)earlier?["thumbnailFileName"] ?? "";
                if (f.ContainsKey("thumbnail_byte_file"))
                {
                    thumbnailName = Get(f, "thumbnail_byte_file.name");
                    thumbnailPath = folder + room + "-" + Uri.EscapeDataString(gimmick) + "-" + version + ".png" + stamp;
                    uploads["thumbnail/1/" + Uri.UnescapeDataString(thumbnailPath.Substring(0, thumbnailPath.IndexOf('?')))] = Latin1(Get(f, "thumbnail_byte_file.file"));
                }
                // the gimmick's one content is its first (content number 0); the client keeps file names escaped in the list
                info = new JObject
                {
                    ["contentNumber"] = 0, ["path"] = path, ["fileName"] = fileName, ["thumbnailNumber"] = 1,
                    ["thumbnailPath"] = thumbnailPath, ["thumbnailFileName"] = thumbnailName,
                };
                if (pdf) { info["isPdfDownload"] = Int(f, "is_pdf_download") == 1; info["isPdfSync"] = true; info["isPdfSyncAvailableToAllUsers"] = false; }
                else { info["isImageFullScreen"] = Int(f, "is_image_full_screen") == 1; info["dispImageRange"] = float.TryParse(Get(f, "disp_image_range"), out var r) ? r : 0f; }
                gimmickSettings[room + "/" + gimmick] = (type, info);
            }
            var told = (JObject)info.DeepClone();
            told["roomId"] = room; told["gimmickType"] = type; told["gimmickName"] = gimmick;
            TellGimmickContent(room, told);
            return new JObject { ["roomId"] = room, ["contentNumber"] = 0, ["gimmickName"] = gimmick, ["path"] = info["path"], ["thumbnailPath"] = info["thumbnailPath"] };
        }

        /// <summary>The room's members are told a gimmick's change (GimmickSettingPopup.ActionInfo's form).</summary>
        void TellGimmickContent(int room, JObject action)
        {
            WorldMessage?.Invoke((ulong)room, WorldMessageGimmickContent, Encoding.UTF8.GetBytes(action.ToString(Newtonsoft.Json.Formatting.None)));
        }
    }
}
