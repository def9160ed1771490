// Stand-in for the game's web view server (check_version names this stand-in's own web root as it) and for the shop
// the world's pay gimmicks open: each page the client opens there, web_view/<page> (terms, privacy policy, help, news,
// contact, licences) and shop/<product>, is a plain HTML page naming it. The shop takes no payment: buying is
// billing, which this stand-in answers as unpaid.
using System.Net;
using System.Text;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The download prefixes whose answers are HTML pages.</summary>
        static readonly string[] PagePrefixes = { "web_view/", "shop/" };

        /// <summary>The web view server's address: this stand-in's own web root.</summary>
        string WebViewServerUrl => "http://127.0.0.1:" + Port + "/";

        string ShopPageUrl(string product) => WebViewServerUrl + "shop/" + product;

        partial void AddWebViewAnswers()
        {
            files["web_view/"] = (page, f) => Page("web_view/" + page, "A page of the web view server (stand-in).");
            files["shop/"] = (product, f) => product == ShopProductId
                ? Page("shop: " + ShopProductText, ShopProductPrice + " yen. Not paid: this stand-in takes no payment.") : null;
        }

        static byte[] Page(string title, string text)
        {
            title = WebUtility.HtmlEncode(title);
            return Encoding.UTF8.GetBytes("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head>"
                + "<body><h1>" + title + "</h1><p>" + WebUtility.HtmlEncode(text) + "</p></body></html>\n");
        }
    }
}
