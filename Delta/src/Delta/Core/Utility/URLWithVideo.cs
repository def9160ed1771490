/*
 * Declares the fixed values that mark links as video content: two marker tags, a short list of
 * video-site address prefixes and a longer list of addresses. Per the summaries, the prefix list
 * applies to links whose description carries one of the tags, while the second list names links
 * treated as video even without a description. The class has no methods, so how an address is
 * compared against either list is not decided here. The second list mixes bare site roots, paths
 * ending in a slash and full addresses with query strings, so a single entry can be either a site
 * prefix or one exact page.
 */
using UnityEngine;
using UnityEngine.Networking;

using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Network;
using UniRx.Async;

namespace Delta.Core.Utility
{
    /// <summary>
    /// 動画配信関連のURLを管理
    /// </summary>
    public class URLWithVideo
    {
        /// <summary>
        /// A description that starts or ends with one of these tags marks its link to open as a
        /// video, in a browser or in a web view.
        /// </summary>
        public static readonly string TAG_BROWSER = "##browser##";
        /// <summary>
        /// Both tags are static readonly, so these references cannot be reassigned, while urls1 and
        /// urls2 below are plain public static arrays whose contents or references any code can
        /// change at run time. The two tags share the surrounding ## marks and differ only in the
        /// inner word, so matching just the marks cannot tell a browser link from a web view link.
        /// </summary>
        public static readonly string TAG_WEBVIEW = "##webview##";

        /// <summary>
        /// descriptionの前後に##browser##か##webview##がつくURLは動画扱い
        /// </summary>
        public static string[] urls1 = {
            "https://youtu.be/",
            "https://www.youtube.com/",
            "https://m.youtube.com/",
        };


        /// <summary>
        /// descriptionを持たないが動画扱いのURL
        /// </summary>
        public static string[] urls2 = {
            //協議会共通
            "https://www.exhibitor-a.example/",

            "https://www.exhibitor-b.example/solution-1/index.html",
            "https://www.exhibitor-b.example/solution-1/index.html",
            "https://www.exhibitor-b.example/solution-2/index.html",
            "https://www.youtube.com/watch?v=VIDEO_ID_01&feature=youtu.be",
            "https://www.youtube.com/watch?v=VIDEO_ID_02&feature=youtu.be",
            "https://www.youtube.com/watch?v=VIDEO_ID_03&feature=youtu.be",
            "https://www.youtube.com/watch?v=VIDEO_ID_04&feature=youtu.be",
            "https://www.youtube.com/watch?v=VIDEO_ID_05&feature=youtu.be",


            "https://www.youtube.com/watch?v=VIDEO_ID_06&feature=emb_title",
            "https://www.youtube.com/watch?v=VIDEO_ID_07&feature=emb_title",
            "https://www.youtube.com/watch?v=VIDEO_ID_08&feature=emb_title",
            "https://www.youtube.com/watch?v=VIDEO_ID_09&feature=emb_title",
            "https://www.youtube.com/watch?v=VIDEO_ID_10&feature=emb_title",
            "https://www.youtube.com/watch?v=VIDEO_ID_11&feature=emb_title",
            "https://www.youtube.com/watch?v=VIDEO_ID_12&feature=emb_title",
            "https://youtu.be/VIDEO_ID_13",
            "https://youtu.be/VIDEO_ID_14",
            "https://youtu.be/VIDEO_ID_15",
            "https://www.exhibitor-c.example/jp/jp/solutions/contact-tracing/",

            "https://www.exhibitor-d.example/page-1/",
            "https://www.exhibitor-d.example/page-2/",
            "https://www.exhibitor-d.example/page-3/",
            "https://www.youtube.com/user/CHANNEL_NAME",
            "https://www.youtube.com/watch?v=VIDEO_ID_16&t=7s",

            "https://www.exhibitor-e.example/jp/insight/scope/page-1/",
            "https://m.youtube.com/watch?v=VIDEO_ID_17&feature=youtu.be",
            "https://youtu.be/VIDEO_ID_18",
            "https://www.exhibitor-e.example/jp/company/history/page-2/",
            "https://www.exhibitor-e.example/jp/insight/scope/page-3/",

            "https://www.exhibitor-f.example/page-1/",

            "http://www.exhibitor-g.example/business1.html",

            "https://www.exhibitor-h.example",
            "https://exhibitor-i.example",

            "https://youtu.be/VIDEO_ID_19",

            "https://www.salesforce.com/jp/customer-success-stories/exhibitor-j/?bc=DB",

            "https://www.salesforce.com/jp/customer-success-stories/exhibitor-k/",

            "https://www.salesforce.com/jp/customer-success-stories/exhibitor-l/",

            "https://www.salesforce.com/jp/customer-success-stories/exhibitor-m/",

            "https://www.salesforce.com/jp/customer-success-stories/exhibitor-n/?bc=DB",

            "https://www.salesforce.com/jp/customer-success-stories/exhibitor-o/?bc=DB",

            "https://www.salesforce.com/jp/customer-success-stories/exhibitor-p/",

            "https://www.salesforce.com/jp/customer-success-stories/exhibitor-q/?bc=DB",

            "https://www.exhibitor-r.example/page-1/",

            "https://www.exhibitor-s.example/preschool/",

            "https://exhibitor-e.box.com/s/SHARED_LINK_ID",
            "http://exhibitor-t.example/download/tour/tour.html",
        };
    }
}
