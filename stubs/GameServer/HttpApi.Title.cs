// Stand-in for the game's web API, title area: mail accounts. Sign-up and the mail link of a device's
// account send a verification link (here its URL comes back in the answer; opening it verifies the
// mail), login_pc logs a mail account in with its password, and the client's error codes come back
// as it checks them: -32003 mail or password wrong, -32006 mail not verified yet, -15013 mail taken.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>An answer refused with the client's error code.</summary>
    public sealed class ApiError : Exception
    {
        public readonly int Code;
        public ApiError(int code, string message) : base(message) { Code = code; }
    }

    public sealed partial class HttpApi
    {
        const int WrongLogin = -32003, NotVerified = -32006, MailTaken = -15013;
        const string ValidatePath = "account/validate/";

        partial void AddTitleAnswers()
        {
            json["login_pc"] = LoginPc;
            json["account/create_link"] = f => Get(f, "is_new_account") == "1" ? SignUp(f) : MailLink(f);
            json["account/create_link_retry"] = LinkRetry;
            json["account/mail_link"] = MailLink;
            json["account/mail_link_retry"] = LinkRetry;
            json["account/mail_link_check"] = MailLinkCheck;
            // The verification link a mail carries: opening it verifies the account's mail.
            files[ValidatePath] = (key, f) => accounts.Validate(key) == null ? null : Encoding.UTF8.GetBytes("mail address verified");
        }

        JObject LoginPc(Dictionary<string, string> f)
        {
            var a = accounts.ByMail(Get(f, "account_name"));
            if (a == null || a.Password != Get(f, "account_password")) throw new ApiError(WrongLogin, "mail address or password is wrong");
            if (!a.Verified) throw new ApiError(NotVerified, "mail address not verified yet");
            return Login(accounts.Renew(a));
        }

        /// <summary>The verification mail: its link goes to the log (the stand-in's outbox) and back in the answer.</summary>
        JObject Validation(Account a)
        {
            string url = "http://127.0.0.1:" + Port + "/" + ValidatePath + a.ValidateKey;
            log("mail to " + a.Mail + ": " + url);
            return new JObject { ["validateUrl"] = url };
        }

        JObject SignUp(Dictionary<string, string> f)
        {
            string mail = Get(f, "mail_address");
            if (accounts.ByMail(mail) != null) throw new ApiError(MailTaken, "mail address already registered");
            return Validation(accounts.SignUp(mail, Get(f, "password")));
        }

        /// <summary>The mail address and password go to the account of the requesting device.</summary>
        JObject MailLink(Dictionary<string, string> f)
        {
            var a = accounts.ByDevice(Get(f, "device_password")) ?? accounts.Of(f);
            if (a == null) throw new ApiError(WrongLogin, "no account to link");
            var owner = accounts.ByMail(Get(f, "mail_address"));
            if (owner != null && owner != a) throw new ApiError(MailTaken, "mail address already registered");
            accounts.LinkMail(a, Get(f, "mail_address"), Get(f, "password"));
            return Validation(a);
        }

        /// <summary>A new verification link for a mail address not verified yet.</summary>
        JObject LinkRetry(Dictionary<string, string> f)
        {
            var a = accounts.ByMail(Get(f, "mail_address"));
            if (a == null || a.Password != Get(f, "password")) throw new ApiError(WrongLogin, "mail address or password is wrong");
            if (a.Verified) throw new ApiError(MailTaken, "mail address already verified");
            accounts.LinkMail(a, a.Mail, a.Password);
            return Validation(a);
        }

        /// <summary>mailStatus: 0 no mail linked, 1 not verified yet, 2 verified.</summary>
        JObject MailLinkCheck(Dictionary<string, string> f)
        {
            var a = accounts.Of(f);
            if (a == null) throw new ApiError(WrongLogin, "no account");
            return new JObject { ["mail"] = a.Mail, ["mailStatus"] = a.Mail == "" ? 0 : a.Verified ? 2 : 1 };
        }
    }
}
