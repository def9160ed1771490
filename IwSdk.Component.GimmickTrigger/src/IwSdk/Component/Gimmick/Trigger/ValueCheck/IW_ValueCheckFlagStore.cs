/*
 * Values live in elements_: the list index is the assign number, and each slot has a fixed type.
 * Get* and SetTemporary* only touch a slot whose type matches. LoadValueToTemporary copies
 * elements_ into temporary_; each SetTemporary* call edits that copy and rebuilds TemporaryArray,
 * so the bytes always match the copy. StoreValue decodes bytes into elements_ in the same layout
 * and raises dirty_, which makes PollingCheck true. SearchExecute then clears dirty_ and tests
 * each FlagExecute against the value at its assign number. Before LoadValueToTemporary, temporary_
 * is empty and SetTemporary* yields an empty array.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
    /// <summary>
    /// A store of values (int, float or string, each at its assign number) that gimmicks share.
    /// A change is made on a temporary copy (LoadValueToTemporary, SetTemporary*), sent as
    /// TemporaryArray and taken in by every client with StoreValue; a stored change is checked
    /// against the executes at the next polling.
    /// The bytes hold the values in assign order: int and float 4 bytes, string a 4-byte length
    /// and its UTF-8 bytes; at most MAX_BYTE bytes (the flag store block less its flag byte).
    /// </summary>
    public class IW_ValueCheckFlagStore : IW_ValueCheckBase
    {
        //--------------------------------------------------------------
        public const int MAX_BYTE = 128;

        //--------------------------------------------------------------
        [System.Serializable]
        public class Element
        {
            /// <summary>
            /// Only the field matching type_ is read, written or encoded; the other fields keep
            /// whatever they hold.
            /// </summary>
            [SerializeField]
            public CheckTarget type_ = CheckTarget.Int;
            [SerializeField]
            public int int_;
            [SerializeField]
            public float float_;
            [SerializeField]
            public string string_ = "";
        }

        //--------------------------------------------------------------
        // 値ごとの実行内容
        [System.Serializable]
        public class FlagExecute : Execute
        {
            /// <summary>
            /// Index into elements_; an execute whose index is out of range is skipped by
            /// SearchExecute.
            /// </summary>
            [SerializeField]
            public int assign_;
            [SerializeField]
            public CompareData[] conditions_ = new CompareData[0];

            public override CompareData[] GetConditions()
            {
                return conditions_;
            }
        }

        //--------------------------------------------------------------
        [SerializeField]
        List<Element> elements_ = new List<Element>();
        [SerializeField]
        FlagExecute[] executes_ = new FlagExecute[0];

        /// <summary>
        /// Empty until LoadValueToTemporary fills it.
        /// </summary>
        List<Element> temporary_ = new List<Element>();
        /// <summary>
        /// Raised by StoreValue, FirstDirty and ExecuteSwitch, and cleared only by SearchExecute.
        /// </summary>
        bool dirty_ = false;

        //--------------------------------------------------------------
        public byte[] TemporaryArray { get; private set; } = new byte[0];

        //--------------------------------------------------------------
        public bool GetInt(ref int val, int assign = 0)
        {
            // Returns false and leaves val unchanged when assign is out of range or the slot has
            // another type; for example, assign 1 on a Float slot gives false.
            var e = Find(elements_, assign, CheckTarget.Int);
            if (e == null) return false;
            val = e.int_;
            return true;
        }

        //--------------------------------------------------------------
        public bool GetFloat(ref float val, int assign = 0)
        {
            var e = Find(elements_, assign, CheckTarget.Float);
            if (e == null) return false;
            val = e.float_;
            return true;
        }

        //--------------------------------------------------------------
        public bool GetString(out string val, int assign = 0)
        {
            // Unlike GetInt and GetFloat, val is always written, with "" on a miss.
            var e = Find(elements_, assign, CheckTarget.String);
            val = e != null ? e.string_ : "";
            return e != null;
        }

        //--------------------------------------------------------------
        // 今の値を一時領域へ写す
        public void LoadValueToTemporary()
        {
            // Copy makes new Element objects, so SetTemporary* edits never touch elements_ until
            // the bytes come back through StoreValue.
            temporary_ = Copy(elements_);
            TemporaryArray = ToBytes(temporary_);
        }

        //--------------------------------------------------------------
        public void SetTemporaryInt(int val, int assign = 0)
        {
            // A wrong assign or type is ignored, but TemporaryArray is still rebuilt from the
            // unchanged copy.
            var e = Find(temporary_, assign, CheckTarget.Int);
            if (e != null) e.int_ = val;
            TemporaryArray = ToBytes(temporary_);
        }

        //--------------------------------------------------------------
        public void SetTemporaryFloat(float val, int assign = 0)
        {
            var e = Find(temporary_, assign, CheckTarget.Float);
            if (e != null) e.float_ = val;
            TemporaryArray = ToBytes(temporary_);
        }

        //--------------------------------------------------------------
        public void SetTemporaryString(string val, int assign = 0)
        {
            var e = Find(temporary_, assign, CheckTarget.String);
            // Null is kept as "", so ToBytes encodes it as length 0.
            if (e != null) e.string_ = val ?? "";
            TemporaryArray = ToBytes(temporary_);
        }

        //--------------------------------------------------------------
        // 受信した値を取り込む
        public void StoreValue(byte[] data)
        {
            // Example layout for [Int 5, String "ab", Float]: bytes 0–3 hold the int, 4–7 the
            // length 2, 8–9 the text, 10–13 the float, 14 bytes in all. Decoding walks elements_
            // in order, so sender and receiver need the same slot types in the same order.
            int pos = 0;
            foreach (var e in elements_)
            {
                switch (e.type_)
                {
                    case CheckTarget.Int:
                        // Too few bytes stops decoding. Earlier slots keep their new values, this
                        // and later slots keep their old ones.
                        if (data.Length < pos + 4) return;
                        // BitConverter uses the machine byte order, the same one GetBytes uses in
                        // ToBytes.
                        e.int_ = System.BitConverter.ToInt32(data, pos);
                        pos += 4;
                        break;
                    case CheckTarget.Float:
                        if (data.Length < pos + 4) return;
                        e.float_ = System.BitConverter.ToSingle(data, pos);
                        pos += 4;
                        break;
                    case CheckTarget.String:
                        if (data.Length < pos + 4) return;
                        int len = System.BitConverter.ToInt32(data, pos);
                        pos += 4;
                        // A negative length, or a length running past the data, stops decoding
                        // here.
                        if (len < 0 || data.Length < pos + len) return;
                        e.string_ = Encoding.UTF8.GetString(data, pos, len);
                        pos += len;
                        break;
                }
                // Raised once per decoded slot, even when the value is unchanged. An empty
                // elements_ leaves dirty_ as it was.
                dirty_ = true;
            }
        }

        //--------------------------------------------------------------
        // 次のポーリングで判定する
        public void FirstDirty()
        {
            dirty_ = true;
        }

        //--------------------------------------------------------------
        // 今の値のまま判定させる
        public void ExecuteSwitch()
        {
            dirty_ = true;
        }

        //--------------------------------------------------------------
        public override bool PollingCheck()
        {
            // True when either the base's own check or a pending value change asks for a check.
            return base.PollingCheck() || dirty_;
        }

        //--------------------------------------------------------------
        public override bool SearchExecute(ref List<int> execId)
        {
            // Cleared before checking, so each change is checked once.
            dirty_ = false;
            bool ret = false;
            foreach (var exec in executes_)
            {
                var e = (0 <= exec.assign_ && exec.assign_ < elements_.Count) ? elements_[exec.assign_] : null;
                if (e == null) continue;
                // Wrapping exec alone makes CheckValue look only at this execute against its own
                // slot's value. ret becomes true if any call returns true.
                var one = new[] { exec };
                switch (e.type_)
                {
                    case CheckTarget.Int: ret |= CheckValue(e.int_, one, ref execId); break;
                    case CheckTarget.Float: ret |= CheckValue(e.float_, one, ref execId); break;
                    case CheckTarget.String: ret |= CheckValue(e.string_, one, ref execId); break;
                }
            }
            return ret;
        }

        //--------------------------------------------------------------
        static Element Find(List<Element> list, int assign, CheckTarget type)
        {
            // Null when assign is out of range or the slot's type differs from the one asked for.
            return (0 <= assign && assign < list.Count && list[assign].type_ == type) ? list[assign] : null;
        }

        //--------------------------------------------------------------
        static List<Element> Copy(List<Element> list)
        {
            // Copies field by field; the string references can be shared because strings are
            // immutable.
            return list.ConvertAll(e => new Element { type_ = e.type_, int_ = e.int_, float_ = e.float_, string_ = e.string_ });
        }

        //--------------------------------------------------------------
        static byte[] ToBytes(List<Element> list)
        {
            var ret = new List<byte>();
            foreach (var e in list)
            {
                switch (e.type_)
                {
                    case CheckTarget.Int: ret.AddRange(System.BitConverter.GetBytes(e.int_)); break;
                    case CheckTarget.Float: ret.AddRange(System.BitConverter.GetBytes(e.float_)); break;
                    case CheckTarget.String:
                        var bytes = Encoding.UTF8.GetBytes(e.string_ ?? "");
                        ret.AddRange(System.BitConverter.GetBytes(bytes.Length));
                        ret.AddRange(bytes);
                        break;
                }
            }
            // Bytes past MAX_BYTE are dropped. For example, a 130-byte encoding keeps its first
            // 128, and StoreValue on the receiver then stops at the first slot that no longer
            // fits, leaving later slots at their old values.
            if (MAX_BYTE < ret.Count)
            {
                ret.RemoveRange(MAX_BYTE, ret.Count - MAX_BYTE);
            }
            return ret.ToArray();
        }
    }
}
