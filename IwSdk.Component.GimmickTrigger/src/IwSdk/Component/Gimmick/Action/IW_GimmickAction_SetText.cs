/*
 * Holds text for a gimmick action and reports SET_TEXT. Its static helper shortens a string so
 * that its UTF-8 form fits a byte limit, without ever splitting a surrogate pair.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets the receivers' text.
    /// </summary>
    public class IW_GimmickAction_SetText : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public string text_ = "";

        //--------------------------------------------------------------
        // UTF-8でmaxByteバイトに収まるよう文字単位で切る
        public static string StringCutAsUTF8(string str, int maxByte)
        {
            // Null, empty and already-fitting strings are returned unchanged, so null in gives
            // null out. A maxByte of 0 or less gives "" for any other input.
            if (string.IsNullOrEmpty(str) || System.Text.Encoding.UTF8.GetByteCount(str) <= maxByte)
            {
                return str;
            }
            int bytes = 0;
            int i = 0;
            while (i < str.Length)
            {
                // A surrogate pair counts as one step, so a 2-char, 4-byte emoji is kept or
                // dropped whole.
                int len = char.IsSurrogatePair(str, i) ? 2 : 1;
                int add = System.Text.Encoding.UTF8.GetByteCount(str.Substring(i, len));
                // "aあ" (1+3 bytes) with maxByte 3: i stops at 1, giving "a".
                if (maxByte < bytes + add)
                {
                    break;
                }
                bytes += add;
                i += len;
            }
            return str.Substring(0, i);
        }

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_TEXT;
        }
    }
}
