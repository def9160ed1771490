/*
 * Shared string codes for response statuses, service categories, service identifiers, the API
 * version and approval actions, plus a video size cap and a hair style enum, all referenced by
 * name across the platform clients.
 */
using System;
using System.Security.Cryptography;

namespace Vrc.Platform.Common
{
    public class Constants
    {
        public const string RES_STATUS_OK = "OK";
        public const string RES_STATUS_NOTFOUND = "NotFound";
        public const string RES_STATUS_READY = "Ready";
        public const string RES_STATUS_PENDING = "Pending";
        public const string RES_STATUS_COMPLETE = "Completed";
        public const string RES_STATUS_FAILED = "Failed";
        public const string RES_STATUS_ALREADY_EXISTS = "AlreadyExists";

        // カテゴリ
        public const string CATEGORY_COMMON = "Z";
        public const string CATEGORY_FITNESS = "F";
        public const string CATEGORY_APPAREL = "A";
        public const string CATEGORY_COMMUNICATION = "C";
        public const string CATEGORY_ENTERTAINMENT = "E";

        // サービス種別
        public const string SERVICEID_ONLINE = "ONLINE";
        public const string SERVICEID_OFFLINE = "OFFLINE";
        public const string SERVICEID_SOCIAL = "SOCIAL";
        public const string SERVICEID_SHARE = "SHARE";

        // API Version
        public const string API_VER = "v2";

        // ボディタイプ
        public const string BODY_TYPE = "SMLR";

        // Action
        public const string ACTION_APPROVAL = "0";
        /// <summary>
        /// ACTION_DENIAL and ACTION_TYPE_WEB share the value "1", as the approval and app codes
        /// share "0", so a raw code only has meaning alongside the field it came from.
        /// </summary>
        public const string ACTION_DENIAL = "1";
        public const string ACTION_TYPE_APP = "0";
        public const string ACTION_TYPE_WEB = "1";

        // 動画サイズ制限
        public const int MAX_VIDEO_SIZE = 50 * 1024 * 1024;

        // 髪型
        public enum HAIR_STYLE
        {
            /// <summary>
            /// Members after H0 are numbered implicitly (H21 = 1, H27 = 2, …), so inserting or
            /// reordering members shifts every later numeric value.
            /// </summary>
            H0 = 0,
            H21,
            H27,
            H40,
            H52
        };
    }

}
