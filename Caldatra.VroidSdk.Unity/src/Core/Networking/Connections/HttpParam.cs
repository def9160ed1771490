/*
 * Collects request parameters in two maps, text and binary, each keyed by field name, so adding a
 * name again overwrites its value. The getters return copies. ToQuery uses only the text fields:
 * it escapes each name and value with Uri.EscapeDataString and joins the pairs with "&" after a
 * "?". A null value becomes empty, so {"q": "a b"} gives "?q=a%20b" and {"n": null} gives "?n=".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caldatra.VroidSdk.Networking.Connections
{
    public class HttpParam : IHttpParam
    {
        private readonly Dictionary<string, string> _textFields = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> _binaryFields = new Dictionary<string, byte[]>();

        public bool HasBinaryFile => _binaryFields.Count > 0;

        /// <summary>
        /// A field of the same name is replaced.
        /// </summary>
        public void AddField(string key, string value)
        {
            _textFields[key] = value;
        }

        public void AddField(string key, byte[] value)
        {
            _binaryFields[key] = value;
        }

        public Dictionary<string, string> GetTextFields()
        {
            return new Dictionary<string, string>(_textFields);
        }

        public Dictionary<string, byte[]> GetBinaryFields()
        {
            return new Dictionary<string, byte[]>(_binaryFields);
        }

        public string ToQuery()
        {
            if (_textFields.Count == 0)
            {
                return "";
            }

            return "?" + string.Join("&", _textFields.Select(pair =>
                Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")));
        }
    }
}
