// Stand-in for the game's web API, account area: account/delete deletes the requesting account (its session's)
// when the password sent is the account's own login password; the answer's result is "OK" then, else "NG" (a wrong
// password or an account with no password, such as a device's own). A deleted account is kept, marked deleted,
// with its token gone: every later login of it is refused as a wrong login (Accounts.Renew).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        partial void AddAccountAnswers()
        {
            json["account/delete"] = f => WithAccount(f, a => DeleteAccount(a, Get(f, "account_password")));
        }

        JObject DeleteAccount(Account a, string password)
        {
            if (a.Password == "" || a.Password != password) return new JObject { ["result"] = "NG" };
            a.Deleted = true;
            a.Token = "";
            log("account " + a.Uuid + " (" + (a.Mail == "" ? a.Name : a.Mail) + ") deleted");
            return new JObject { ["result"] = "OK" };
        }
    }
}
