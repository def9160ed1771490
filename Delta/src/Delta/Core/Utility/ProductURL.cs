/*
 * Holds two fixed sets of link constants and a singleton, ProductURL, whose mutable fields Reset
 * fills from one of those sets according to AppConfig.projectId. Projects Delta, Pike and
 * Chemistry take ProductURL_Delta. Every other project takes ProductURL_Life and also gets a
 * Signin link chosen by WebRequestManager.URLtype. Until Reset runs, the fields keep their initial
 * values.
 */
namespace Delta.Core.Utility
{
    /// <summary>
    /// デルタ本番環境URL
    /// </summary>
    public class ProductURL_Delta
    {
        /// <summary>
        /// Reset copies this set for the Delta, Pike and Chemistry projects; every field here has a
        /// non-empty value.
        /// </summary>
        public const string Ticket = "https://ticket.service.example/";

        public const string TermsOfService     = "https://ticket.service.example/terms-of-service?view=simple";
        public const string PrivacyPolicy      = "https://ticket.service.example/privacy-policy?view=simple";
        public const string Tokutei            = "https://ticket.service.example/tokutei?view=simple";
        public const string License_windows    = "https://ticket.service.example/license/windows?view=simple";
        public const string License_mac        = "https://ticket.service.example/license/mac?view=simple";
        public const string License_android    = "https://ticket.service.example/license/android?view=simple";
        public const string License_ios        = "https://ticket.service.example/license/ios?view=simple";
        public const string PasswordReset      = "https://ticket.service.example/password/reset?view=simple";
        public const string DownloadApp        = "https://service.example/";
    }

    /// <summary>
    /// 本番環境URL
    /// </summary>
    public class ProductURL_Life
    {
        /// <summary>
        /// Empty, as are PrivacyPolicy and Tokutei below.
        /// </summary>
        public const string Ticket = "";
        
        public const string TermsOfService          = "https://www.partner-terms.example/consent/event/event-terms.html";
        /// <summary>
        /// Holds the same value as TermsOfService; Reset does not copy this constant into
        /// ProductURL.
        /// </summary>
        public const string TermsOfService_Review   = "https://www.partner-terms.example/consent/event/event-terms.html";

        public const string PrivacyPolicy      = "";
        public const string Tokutei            = "";
        public const string License_windows    = "https://ticket.service.example/license/windows?view=simple";
        public const string License_mac        = "https://ticket.service.example/license/mac?view=simple";
        public const string License_android    = "https://ticket.service.example/license/android?view=simple";
        public const string License_ios        = "https://ticket.service.example/license/ios?view=simple";
        public const string PasswordReset      = "https://event.ticket.service.example/password/reset";
        public const string DownloadApp        = "https://service.example/";

        //サインイン先
        public const string Signin_Debug       = "http://www.event.dev.vendor.example/terms-of-service";
        public const string Signin_ODev10      = "http://web.container10.odev.vendor.example";
        public const string Signin_Release     = "https://event.ticket.service.example/terms-of-service";

        //サインイン後ネットワークエラー時に遷移するURL
        public const string NetworkErrorPDF = "https://evcont.service.example/event/network/network.pdf";
    }

    /// <summary>
    /// プロダクト依存URL
    /// </summary>
    public class ProductURL : Singleton<ProductURL>
    {
        //---

        public string Ticket = "";

        public string TermsOfService = "";
        public string PrivacyPolicy = "";
        /// <summary>
        /// Has no initializer, so it stays null rather than empty until Reset assigns it.
        /// </summary>
        public string Tokutei;
        public string License_windows = "";
        public string License_mac = "";
        public string License_android = "";
        public string License_ios = "";
        public string PasswordReset = "";
        public string DownloadApp = "";
        /// <summary>
        /// Only the non-Delta branch of Reset assigns Signin, so for Delta, Pike and Chemistry it
        /// keeps whatever it held before, an empty string at first.
        /// </summary>
        public string Signin = "";

        //#### リセット ####//
        public void Reset()
        {
            // Any other ProjectId value falls into the ProductURL_Life branch.
            if (AppConfig.projectId == AppConfig.ProjectId.Delta   ||
                AppConfig.projectId == AppConfig.ProjectId.Pike    ||
                AppConfig.projectId == AppConfig.ProjectId.Chemistry )
            {
                Ticket = ProductURL_Delta.Ticket;

                TermsOfService = ProductURL_Delta.TermsOfService;
                PrivacyPolicy = ProductURL_Delta.PrivacyPolicy;
                Tokutei = ProductURL_Delta.Tokutei;
                License_windows = ProductURL_Delta.License_windows;
                License_mac = ProductURL_Delta.License_mac;
                License_android = ProductURL_Delta.License_android;
                License_ios = ProductURL_Delta.License_ios;
                PasswordReset = ProductURL_Delta.PasswordReset;
                DownloadApp = ProductURL_Delta.DownloadApp;
            }
            else
            {
                // Ticket, PrivacyPolicy and Tokutei become empty strings in this branch because
                // the matching ProductURL_Life constants are empty.
                Ticket = ProductURL_Life.Ticket;

                TermsOfService = ProductURL_Life.TermsOfService;
                PrivacyPolicy = ProductURL_Life.PrivacyPolicy;
                Tokutei = ProductURL_Life.Tokutei;
                License_windows = ProductURL_Life.License_windows;
                License_mac = ProductURL_Life.License_mac;
                License_android = ProductURL_Life.License_android;
                License_ios = ProductURL_Life.License_ios;
                PasswordReset = ProductURL_Life.PasswordReset;
                DownloadApp = ProductURL_Life.DownloadApp;

                // Checked in order Release, then ODev10; any other URLtype falls through to
                // Signin_Debug.
                if (Delta.Network.WebRequest.WebRequestManager.URLtype == Delta.Network.WebRequest.WebRequestManager.ConnectURLtype.Release)
                {
                    Signin = ProductURL_Life.Signin_Release;
                }
                else if (Delta.Network.WebRequest.WebRequestManager.URLtype == Delta.Network.WebRequest.WebRequestManager.ConnectURLtype.ODev10)
                {
                    Signin = ProductURL_Life.Signin_ODev10;
                }
                else
                {
                    Signin = ProductURL_Life.Signin_Debug;
                }
            }
        }
        //---
    }

}
