/*
 * Record of the staff member answering a user's intercom request: their network number, uuid and
 * name, with the user's uuid.
 */
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.Serialization;

namespace Delta.Ui.Common.Intercom
{
    /// <summary>
    /// 対応要求申請100%の際のスタッフ対応情報
    /// </summary>
    public class IntercomStart_Data
    {
        public int staff_no;          //スタッフのネットワークで使う番号
        public string user_uuid = "";//ユーザーのuuid
        public string staff_uuid = "";//スタッフのuuid
        public string staff_name = "";  //対応するスタッフ名前
    }
}
