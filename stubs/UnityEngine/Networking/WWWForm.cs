// Part of the plain engine stand-in: WWWForm (form fields as application/x-www-form-urlencoded, or
// multipart/form-data once binary data is added).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<byte[]> m_formData = new List<byte[]>();
        readonly List<string> m_fieldNames = new List<string>();
        readonly List<string> m_fileNames = new List<string>();
        readonly List<string> m_types = new List<string>();
        readonly byte[] m_boundary;
        bool m_containsFiles;

        public WWWForm()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var rng = new System.Random();
            m_boundary = new byte[40];
            for (int i = 0; i < m_boundary.Length; i++) m_boundary[i] = (byte)chars[rng.Next(chars.Length)];
        }

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }

        public void AddField(string fieldName, string value, Encoding e)
        {
            m_fieldNames.Add(fieldName);
            m_fileNames.Add(null);
            m_formData.Add(e.GetBytes(value ?? ""));
            m_types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_containsFiles = true;
            bool isText = contents.Length > 8 && contents[0] == 0x3c && contents[1] == 0x3f && contents[2] == 0x78 && contents[3] == 0x6d && contents[4] == 0x6c;
            if (fileName == null) fileName = fieldName + (isText ? ".txt" : ".dat");
            if (mimeType == null) mimeType = isText ? "text/plain" : "application/octet-stream";
            m_fieldNames.Add(fieldName);
            m_fileNames.Add(fileName);
            m_formData.Add(contents);
            m_types.Add(mimeType);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var h = new Dictionary<string, string>();
                h["Content-Type"] = m_containsFiles
                    ? "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(m_boundary) + "\""
                    : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (m_containsFiles)
                {
                    byte[] dDash = Encoding.ASCII.GetBytes("--"), crlf = Encoding.ASCII.GetBytes("\r\n");
                    for (int i = 0; i < m_formData.Count; i++)
                    {
                        Write(ms, crlf); Write(ms, dDash); Write(ms, m_boundary); Write(ms, crlf);
                        Write(ms, Encoding.UTF8.GetBytes("Content-Type: " + m_types[i] + "\r\n"));
                        string disposition = "Content-disposition: form-data; name=\"" + m_fieldNames[i] + "\"";
                        if (m_fileNames[i] != null) disposition += "; filename=\"" + m_fileNames[i] + "\"";
                        Write(ms, Encoding.UTF8.GetBytes(disposition + "\r\n"));
                        Write(ms, crlf);
                        Write(ms, m_formData[i]);
                    }
                    Write(ms, crlf); Write(ms, dDash); Write(ms, m_boundary); Write(ms, dDash); Write(ms, crlf);
                }
                else
                {
                    for (int i = 0; i < m_formData.Count; i++)
                    {
                        if (i > 0) ms.WriteByte((byte)'&');
                        Write(ms, Encoding.ASCII.GetBytes(UrlEncode(m_fieldNames[i], false)));
                        ms.WriteByte((byte)'=');
                        Write(ms, Encoding.ASCII.GetBytes(UrlEncode(m_formData[i])));
                    }
                }
                return ms.ToArray();
            }
        }

        static void Write(Stream s, byte[] b) { s.Write(b, 0, b.Length); }

        internal static string UrlEncode(string s, bool spaceAsPlus) { return UrlEncode(s, Encoding.UTF8, spaceAsPlus); }

        internal static string UrlEncode(string s, Encoding e, bool spaceAsPlus = true) { return UrlEncode(e.GetBytes(s ?? ""), spaceAsPlus); }

        // letters, digits and "-_.*" pass; a space becomes '+'; every other byte is %XX
        internal static string UrlEncode(byte[] bytes, bool spaceAsPlus = true)
        {
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
                else if (c == ' ' && spaceAsPlus) sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
