// Stand-in for the game's web API, the client's services: each account's inventory (inventory/list/all), seeded
// for a new account from ServiceSeed.json's "inventory" (each entry's count is the number of instances it gets),
// and the deep-link permission (direct_link/allow): the link's event code names one of ServiceSeed.json's
// "events", and a token, when the link has one, must be one the event gave out; a link without one joins as a
// guest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        static readonly string[] InventoryKinds = { "itemList", "avatarPartsList", "housingItemList" };
        readonly Dictionary<string, JObject> inventories = new Dictionary<string, JObject>();
        JObject serviceSeed;

        partial void AddServiceAnswers()
        {
            serviceSeed = ReadServiceSeed();
            json["inventory/list/all"] = f => WithAccount(f, InventoryOf);
            json["direct_link/allow"] = DirectLinkAllow;
        }

        /// <summary>ServiceSeed.json (stubs/GameServer), looked for from the program's folder upwards.</summary>
        static JObject ReadServiceSeed()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                foreach (var file in new[] { Path.Combine(dir.FullName, "ServiceSeed.json"), Path.Combine(dir.FullName, "stubs", "GameServer", "ServiceSeed.json") })
                    if (File.Exists(file)) return JObject.Parse(File.ReadAllText(file));
            return new JObject();
        }

        JObject InventoryOf(Account a)
        {
            lock (inventories)
            {
                if (!inventories.TryGetValue(a.Uuid, out var inventory))
                {
                    inventory = new JObject();
                    int instance = 0;
                    foreach (var kind in InventoryKinds)
                    {
                        var list = new JArray();
                        foreach (var entry in serviceSeed["inventory"]?[kind] ?? new JArray())
                            for (int i = 0; i < ((int?)entry["count"] ?? 1); i++)
                            {
                                var item = new JObject { ["instanceId"] = ++instance, ["mstId"] = entry["mstId"], ["useStatus"] = 0, ["getTime"] = 0 };
                                if (kind == "itemList") item["canUseNum"] = 1;
                                if (kind == "avatarPartsList") item["used"] = false;
                                list.Add(item);
                            }
                        inventory[kind] = list;
                    }
                    inventories[a.Uuid] = inventory;
                }
                return (JObject)inventory.DeepClone();
            }
        }

        JObject DirectLinkAllow(Dictionary<string, string> f)
        {
            string code = Get(f, "event_code"), token = Get(f, "token");
            var ev = (serviceSeed["events"] as JArray ?? new JArray()).FirstOrDefault(e => (string)e["eventCode"] == code);
            if (ev == null) return null;
            if (token.Length > 0 && !(ev["tokens"] ?? new JArray()).Any(t => (string)t == token)) return null;
            return new JObject
            {
                ["eventId"] = ev["eventId"], ["roomUuid"] = ev["roomUuid"], ["avatarBinaryCode"] = ev["avatarBinaryCode"] ?? "",
                ["ticketURL"] = ev["ticketURL"] ?? "", ["isJoinGuest"] = token.Length == 0,
                ["isProfileExchange"] = ev["isProfileExchange"] ?? false, ["isUseAllAbility"] = token.Length > 0 && (bool?)ev["isUseAllAbility"] == true,
            };
        }
    }
}
