// Stand-in for the game's servers: the accounts the web API's logins make, kept in memory (and in a file between
// runs, when one is named). The
// character UUID is derived from the login's device password and account name, so a device that
// logs in again is the same character; token and access key are new random values per login.
// An account may carry a mail address and password (a sign-up, or a device account's mail link):
// its mail counts as verified once the key of the link sent to it comes back. An account its user deleted is kept,
// marked deleted, and every later login of it is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace GameServer
{
    public sealed class Account
    {
        public string Uuid, Token, Name = "", Mail = "", Comment = "", Profile = "";
        /// <summary>The mail login's password, and the key of the verification link last sent to Mail ("" once used).</summary>
        public string Password = "", ValidateKey = "";
        public bool Verified;
        /// <summary>Deleted by its user (account/delete): it logs in no more.</summary>
        public bool Deleted;
        public int CharacterId;
        /// <summary>The character's VRC avatar as the client reported it: vrcId, relationId, fileName.</summary>
        public string[] Vrc = { "", "", "" };
        public ulong AccessKey;
    }

    public sealed class Accounts
    {
        readonly object gate = new object();
        readonly Dictionary<string, Account> byUuid = new Dictionary<string, Account>();
        readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        /// <summary>The file the accounts are kept in between runs (null: memory only).</summary>
        public readonly string storeFile;

        public Accounts(string storeFile = null)
        {
            this.storeFile = storeFile;
            if (storeFile != null && File.Exists(storeFile))
                foreach (var a in JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(storeFile))) byUuid[a.Uuid] = a;
        }

        /// <summary>Writes the accounts to their file, when one is named.</summary>
        public void Save()
        {
            if (storeFile != null) lock (gate) File.WriteAllText(storeFile, JsonConvert.SerializeObject(byUuid.Values));
        }

        /// <summary>The account of the latest login, for requests that name none.</summary>
        public Account Last { get; private set; }

        byte[] Random(int n)
        {
            var b = new byte[n];
            rng.GetBytes(b);
            return b;
        }

        static string UuidOf(string secret)
        {
            using (var sha = SHA1.Create())
            {
                var h = sha.ComputeHash(Encoding.UTF8.GetBytes(secret));
                h[6] = (byte)((h[6] & 0x0F) | 0x50);
                h[8] = (byte)((h[8] & 0x3F) | 0x80);
                var hex = BitConverter.ToString(h, 0, 16).Replace("-", "").ToLowerInvariant();
                return hex.Substring(0, 8) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4) + "-" + hex.Substring(16, 4) + "-" + hex.Substring(20, 12);
            }
        }

        /// <summary>Logs in the character of this device secret (and account name): a new token and access key.</summary>
        public Account Login(string deviceSecret, string accountName)
        {
            lock (gate)
            {
                string uuid = UuidOf((deviceSecret ?? "") + "\n" + (accountName ?? ""));
                if (!byUuid.TryGetValue(uuid, out var a))
                {
                    a = new Account { Uuid = uuid, CharacterId = byUuid.Count + 1 };
                    // The mail address's local part is the first name shown, where one was given.
                    if (!string.IsNullOrEmpty(accountName)) a.Name = accountName.Split('@')[0];
                    if (accountName != null && accountName.Contains("@")) a.Mail = accountName;
                    byUuid[uuid] = a;
                }
                return Renew(a);
            }
        }

        /// <summary>Logs in an account again: a new token and access key.</summary>
        public Account Renew(Account a)
        {
            lock (gate)
            {
                // A deleted account is refused as a wrong login, as the client reads it.
                if (a.Deleted) throw new ApiError(-32003, "account deleted");
                a.Token = BitConverter.ToString(Random(16)).Replace("-", "").ToLowerInvariant();
                a.AccessKey = BitConverter.ToUInt64(Random(8), 0) | 1;
                Last = a;
                return a;
            }
        }

        /// <summary>The account of a device's own login (no account name), or null.</summary>
        public Account ByDevice(string deviceSecret)
        {
            return ByUuid(UuidOf((deviceSecret ?? "") + "\n"));
        }

        public Account ByToken(string token)
        {
            lock (gate) return string.IsNullOrEmpty(token) ? null : byUuid.Values.FirstOrDefault(x => x.Token == token);
        }

        public Account ByMail(string mail)
        {
            lock (gate) return string.IsNullOrEmpty(mail) ? null : byUuid.Values.FirstOrDefault(x => string.Equals(x.Mail, mail, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new account of a mail address and password; its mail is not verified yet.</summary>
        public Account SignUp(string mail, string password)
        {
            lock (gate)
            {
                var a = new Account { Uuid = UuidOf("mail\n" + mail), CharacterId = byUuid.Count + 1, Name = mail.Split('@')[0] };
                byUuid[a.Uuid] = a;
                LinkMail(a, mail, password);
                return a;
            }
        }

        /// <summary>Gives the account this mail address and password, unverified, and a new verification key.</summary>
        public void LinkMail(Account a, string mail, string password)
        {
            lock (gate)
            {
                a.Mail = mail;
                a.Password = password;
                a.Verified = false;
                a.ValidateKey = BitConverter.ToString(Random(16)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>The account whose verification link has this key, now verified; null for an unknown or used key.</summary>
        public Account Validate(string key)
        {
            lock (gate)
            {
                var a = string.IsNullOrEmpty(key) ? null : byUuid.Values.FirstOrDefault(x => x.ValidateKey == key);
                if (a != null)
                {
                    a.Verified = true;
                    a.ValidateKey = "";
                }
                return a;
            }
        }

        public Account ByUuid(string uuid)
        {
            lock (gate) return uuid != null && byUuid.TryGetValue(uuid, out var a) ? a : null;
        }

        public Account Find(Func<Account, bool> match)
        {
            lock (gate) return byUuid.Values.FirstOrDefault(match);
        }

        public Account ByCharacterId(ulong id)
        {
            lock (gate) return byUuid.Values.FirstOrDefault(x => (ulong)x.CharacterId == id);
        }

        /// <summary>The account named by character_uuid in the form, else the session cookie's, else the latest login's.</summary>
        public Account Of(IDictionary<string, string> form)
        {
            form.TryGetValue("character_uuid", out var uuid);
            form.TryGetValue(HttpApi.SessionKey, out var session);
            return ByUuid(uuid) ?? ByToken(session) ?? Last;
        }

        /// <summary>A user id this stand-in gave out must come with the access key of its last login.</summary>
        public bool AccessKeyFits(ulong userId, ulong key)
        {
            lock (gate)
            {
                var a = ByCharacterId(userId);
                return a == null || a.AccessKey == key;
            }
        }
    }
}
