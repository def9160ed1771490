// Stand-in for the game's web API, social part: profiles seen by others (profile/detail), friends and friend requests
// (user_friend/*), blocks (user_block/*), favourites (user_favorite/*), name cards and their trades (profile/business_info/edit,
// profile/exchange, profile/exchange/detail), reports (kick_report/*) and room invitations (room/invite), kept in memory per
// character UUID. The asking account is the one accounts.Of(form) names; the other is the form's target_character_uuid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>friendStatus in profile/detail, as ProfilePopup reads it.</summary>
        const int NoFriend = 0, RequestSent = 1, RequestReceived = 2, Friends = 3;
        /// <summary>The error profile/exchange/detail answers for an account with no name card (NameCardTradeManager).</summary>
        const int NoNameCard = -20013;
        static readonly string[] NameCardFields = { "first_name", "last_name", "mail", "company", "department", "position" };

        readonly object social = new object();
        readonly HashSet<string> friendRequests = new HashSet<string>();   // "from to"
        readonly HashSet<string> friendPairs = new HashSet<string>();      // "a b", both orders
        readonly Dictionary<string, HashSet<string>> blocks = new Dictionary<string, HashSet<string>>();
        readonly Dictionary<string, HashSet<string>> favourites = new Dictionary<string, HashSet<string>>();
        readonly Dictionary<string, Dictionary<string, string>> nameCards = new Dictionary<string, Dictionary<string, string>>();
        readonly HashSet<string> trades = new HashSet<string>();           // "a b", both orders
        readonly List<Dictionary<string, string>> reports = new List<Dictionary<string, string>>();
        readonly List<Dictionary<string, string>> roomInvites = new List<Dictionary<string, string>>();

        partial void AddSocialAnswers()
        {
            json["profile/detail"] = f => Social(f, ProfileDetail);
            json["user_friend/request"] = f => Social(f, (me, t) => IsFriend(me, t) || me == t ? null : Requested(me, t));
            json["user_friend/accept"] = f => Social(f, (me, t) => !friendRequests.Remove(t.Uuid + " " + me.Uuid) ? null : Befriend(me, t, true));
            json["user_friend/reject"] = f => Social(f, (me, t) =>
                friendRequests.Remove(t.Uuid + " " + me.Uuid) | friendRequests.Remove(me.Uuid + " " + t.Uuid) ? new JObject() : null);
            json["user_friend/delete"] = f => Social(f, (me, t) => IsFriend(me, t) ? Befriend(me, t, false) : null);
            json["user_friend/list"] = f => Listed(f, "characterList", (me, t) => AllAccounts().Where(x => IsFriend(t, x)));
            json["user_friend/requested_list"] = f => Listed(f, "characterList", (me, t) => AllAccounts().Where(x => friendRequests.Contains(x.Uuid + " " + t.Uuid)));
            json["user_block/add"] = f => Social(f, (me, t) => Set(blocks, me).Add(t.Uuid) ? new JObject() : null);
            json["user_block/delete"] = f => Social(f, (me, t) => Set(blocks, me).Remove(t.Uuid) ? new JObject() : null);
            json["user_block/list"] = f => Listed(f, "characterList", (me, t) => AllAccounts().Where(x => Set(blocks, me).Contains(x.Uuid)));
            json["user_favorite/add"] = f => Social(f, (me, t) => Set(favourites, me).Add(t.Uuid) ? new JObject() : null);
            json["user_favorite/delete"] = f => Social(f, (me, t) => Set(favourites, me).Remove(t.Uuid) ? new JObject() : null);
            json["user_favorite/list"] = f => Listed(f, "favoriteCharacterList", (me, t) => AllAccounts().Where(x => Set(favourites, t).Contains(x.Uuid)));
            json["profile/business_info/edit"] = f => WithAccount(f, me =>
            {
                lock (social)
                {
                    if (!nameCards.TryGetValue(me.Uuid, out var card)) nameCards[me.Uuid] = card = new Dictionary<string, string>();
                    foreach (var key in NameCardFields) if (f.TryGetValue(key, out var v)) card[key] = v;
                }
                return new JObject();
            });
            // a trade needs the asker's own name card; both then see each other's
            json["profile/exchange"] = f => Social(f, (me, t) =>
            {
                if (!nameCards.ContainsKey(me.Uuid)) return null;
                trades.Add(me.Uuid + " " + t.Uuid);
                trades.Add(t.Uuid + " " + me.Uuid);
                return new JObject();
            });
            // answered whole here, as its "no name card" error carries a code of its own
            files["profile/exchange/detail"] = (rest, f) => rest.Length > 0 ? null : System.Text.Encoding.UTF8.GetBytes(ExchangeDetail(f));
            json["kick_report/send"] = f => WithAccount(f, me => Keep(reports, f));
            json["kick_report/exec"] = f => WithAccount(f, me => Keep(reports, f));
            json["room/invite"] = f => Social(f, (me, t) => Keep(roomInvites, f));
        }

        /// <summary>The asking account and the target account (target_character_uuid) under the social lock; null when either is unknown.</summary>
        JObject Social(Dictionary<string, string> f, Func<Account, Account, JObject> answer)
        {
            var me = accounts.Of(f);
            var target = accounts.ByUuid(Get(f, "target_character_uuid"));
            if (me == null || target == null) return null;
            lock (social) return answer(me, target);
        }

        /// <summary>A list of characters of the target (the asker when none is named), under the name the client reads.</summary>
        JObject Listed(Dictionary<string, string> f, string name, Func<Account, Account, IEnumerable<Account>> of)
        {
            var me = accounts.Of(f);
            if (me == null) return null;
            var target = accounts.ByUuid(Get(f, "target_character_uuid")) ?? me;
            lock (social) return new JObject { [name] = new JArray(of(me, target).Select(x => Character(me, x)).ToArray()) };
        }

        /// <summary>A request to one who asked the asker already makes them friends.</summary>
        JObject Requested(Account me, Account t)
        {
            if (friendRequests.Remove(t.Uuid + " " + me.Uuid)) return Befriend(me, t, true);
            friendRequests.Add(me.Uuid + " " + t.Uuid);
            return new JObject();
        }

        bool IsFriend(Account a, Account b) { return friendPairs.Contains(a.Uuid + " " + b.Uuid); }

        JObject Befriend(Account a, Account b, bool on)
        {
            if (on) { friendPairs.Add(a.Uuid + " " + b.Uuid); friendPairs.Add(b.Uuid + " " + a.Uuid); }
            else { friendPairs.Remove(a.Uuid + " " + b.Uuid); friendPairs.Remove(b.Uuid + " " + a.Uuid); }
            return new JObject();
        }

        static HashSet<string> Set(Dictionary<string, HashSet<string>> sets, Account a)
        {
            if (!sets.TryGetValue(a.Uuid, out var set)) sets[a.Uuid] = set = new HashSet<string>();
            return set;
        }

        static JObject Keep(List<Dictionary<string, string>> list, Dictionary<string, string> f)
        {
            lock (list) list.Add(new Dictionary<string, string>(f));
            return new JObject();
        }

        /// <summary>A character as the asker sees it (CharacterData).</summary>
        JObject Character(Account me, Account a)
        {
            int status = IsFriend(me, a) ? Friends : friendRequests.Contains(me.Uuid + " " + a.Uuid) ? RequestSent
                : friendRequests.Contains(a.Uuid + " " + me.Uuid) ? RequestReceived : NoFriend;
            return new JObject
            {
                ["characterId"] = a.CharacterId, ["characterUuid"] = a.Uuid, ["name"] = a.Name, ["profile"] = a.Profile,
                ["comment"] = a.Comment, ["avatarBinaryCode"] = "original-" + a.CharacterId, ["avatarDetail"] = "",
                ["isBlocked"] = Set(blocks, me).Contains(a.Uuid), ["isMuted"] = false,
                ["friendStatus"] = status, ["friendPublicStatus"] = 1,
            };
        }

        /// <summary>The target's profile; its name card only to itself and to those it traded cards with.</summary>
        JObject ProfileDetail(Account me, Account target)
        {
            var dat = new JObject { ["character"] = Character(me, target) };
            bool shown = me == target || trades.Contains(me.Uuid + " " + target.Uuid);
            nameCards.TryGetValue(target.Uuid, out var card);
            string Card(string key) { return shown && card != null && card.TryGetValue(key, out var v) ? v : ""; }
            dat["firstName"] = Card("first_name");
            dat["lastName"] = Card("last_name");
            dat["email"] = Card("mail");
            dat["company"] = Card("company");
            dat["department"] = Card("department");
            dat["position"] = Card("position");
            return dat;
        }

        /// <summary>The asker's own name card as the text a trade shows; an error when it has none.</summary>
        string ExchangeDetail(Dictionary<string, string> f)
        {
            var me = accounts.Of(f);
            if (me == null) return Error(-1, "not allowed");
            lock (social)
            {
                if (!nameCards.TryGetValue(me.Uuid, out var card)) return Error(NoNameCard, "no name card");
                var dat = new JObject { ["exchangeInfo"] = string.Join("\n", NameCardFields.Select(k => card.TryGetValue(k, out var v) ? v : "").Where(v => v != "")) };
                return new JObject { ["__bas"] = Bas(), ["__dat"] = dat }.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

        /// <summary>The accounts logged in so far (character ids are given out in order from 1).</summary>
        IEnumerable<Account> AllAccounts()
        {
            for (ulong id = 1; ; id++)
            {
                var a = accounts.ByCharacterId(id);
                if (a == null) yield break;
                yield return a;
            }
        }
    }
}
