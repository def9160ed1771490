// Stand-in for Paroxe.PdfRenderer's PDFDocument and PDFPage: the document reads the PDF's own structure
// (the objects, also those packed in compressed object streams, the catalog's page tree in order, and each
// page's MediaBox, inherited from its parents where the page has none) to give the page count and page sizes
// in points. Text, images and drawing are not read. A document that is not a PDF or has no pages is not valid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument : IDisposable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private static readonly Regex ObjectPattern = new Regex(@"(\d+)\s+(\d+)\s+obj\b(.*?)\bendobj", RegexOptions.Singleline);
        private static readonly Regex RefPattern = new Regex(@"(\d+)\s+\d+\s+R\b");
        private static readonly Regex MediaBoxPattern = new Regex(@"/MediaBox\s*\[\s*([-+.\d]+)\s+([-+.\d]+)\s+([-+.\d]+)\s+([-+.\d]+)\s*\]");

        private readonly List<PDFPage> pages = new List<PDFPage>();
        private readonly Dictionary<int, string> objects = new Dictionary<int, string>();

        public PDFDocument(byte[] buffer) : this(buffer, string.Empty)
        {
        }

        /// <summary>An encrypted document's page tree is still readable: the password is not needed for sizes.</summary>
        public PDFDocument(byte[] buffer, string password)
        {
            // The password argument is never used, so an encrypted file still gives its pages. The
            // library's PDFium-backed document does not open an encrypted file without the right
            // password.
            if (buffer == null || buffer.Length < 5 || Latin1.GetString(buffer, 0, 5) != "%PDF-") {
                return;
            }
            string text = Latin1.GetString(buffer);
            foreach (Match match in ObjectPattern.Matches(text)) {
                objects[int.Parse(match.Groups[1].Value)] = match.Groups[3].Value;
            }
            foreach (string body in new List<string>(objects.Values)) {
                if (Regex.IsMatch(body, @"/Type\s*/ObjStm\b")) {
                    ReadObjectStream(body);
                }
            }
            string root = FindRoot(text);
            if (root != null) {
                Match pagesRef = Regex.Match(root, @"/Pages\s+(\d+)\s+\d+\s+R");
                if (pagesRef.Success) {
                    AddPages(int.Parse(pagesRef.Groups[1].Value), new HashSet<int>());
                }
            }
            if (pages.Count == 0) {
                // No readable catalog: take the page objects in file order.
                var ids = new List<int>(objects.Keys);
                ids.Sort();
                foreach (int id in ids) {
                    if (IsPage(objects[id])) {
                        pages.Add(new PDFPage(this, pages.Count, PageSize(id)));
                    }
                }
            }
        }

        public bool IsValid { get { return pages.Count > 0; } }

        public int GetPageCount()
        {
            return pages.Count;
        }

        public Vector2 GetPageSize(int pageIndex)
        {
            return pages[pageIndex].Size;
        }

        public PDFPage GetPage(int pageIndex)
        {
            return pages[pageIndex];
        }

        public void Dispose()
        {
            objects.Clear();
        }

        private string FindRoot(string text)
        {
            Match trailerRoot = null;
            foreach (Match m in Regex.Matches(text, @"/Root\s+(\d+)\s+\d+\s+R")) {
                trailerRoot = m;
            }
            string root;
            if (trailerRoot != null && objects.TryGetValue(int.Parse(trailerRoot.Groups[1].Value), out root)) {
                return root;
            }
            foreach (string body in objects.Values) {
                if (Regex.IsMatch(body, @"/Type\s*/Catalog\b")) {
                    return body;
                }
            }
            return null;
        }

        private void AddPages(int id, HashSet<int> seen)
        {
            string body;
            if (!seen.Add(id) || !objects.TryGetValue(id, out body)) {
                return;
            }
            if (IsPage(body)) {
                pages.Add(new PDFPage(this, pages.Count, PageSize(id)));
                return;
            }
            Match kids = Regex.Match(body, @"/Kids\s*\[([^\]]*)\]", RegexOptions.Singleline);
            if (!kids.Success) {
                return;
            }
            foreach (Match kid in RefPattern.Matches(kids.Groups[1].Value)) {
                AddPages(int.Parse(kid.Groups[1].Value), seen);
            }
        }

        private static bool IsPage(string body)
        {
            return Regex.IsMatch(body, @"/Type\s*/Page(?![A-Za-z])");
        }

        /// <summary>The MediaBox of the page or its nearest parent; US Letter when none has one.</summary>
        private Vector2 PageSize(int id)
        {
            var seen = new HashSet<int>();
            string body;
            while (seen.Add(id) && objects.TryGetValue(id, out body)) {
                Match box = MediaBoxPattern.Match(body);
                if (box.Success) {
                    float x0 = ParseNumber(box.Groups[1].Value), y0 = ParseNumber(box.Groups[2].Value);
                    float x1 = ParseNumber(box.Groups[3].Value), y1 = ParseNumber(box.Groups[4].Value);
                    return new Vector2(Math.Abs(x1 - x0), Math.Abs(y1 - y0));
                }
                Match parent = Regex.Match(body, @"/Parent\s+(\d+)\s+\d+\s+R");
                if (!parent.Success) {
                    break;
                }
                id = int.Parse(parent.Groups[1].Value);
            }
            return new Vector2(612f, 792f);
        }

        private static float ParseNumber(string value)
        {
            return float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>Unpacks a compressed object stream (/Type /ObjStm, Flate) into the object table.</summary>
        private void ReadObjectStream(string body)
        {
            Match n = Regex.Match(body, @"/N\s+(\d+)");
            Match first = Regex.Match(body, @"/First\s+(\d+)");
            int start = body.IndexOf("stream", StringComparison.Ordinal);
            if (!n.Success || !first.Success || start < 0 || !Regex.IsMatch(body, @"/FlateDecode\b")) {
                return;
            }
            start += "stream".Length;
            if (start < body.Length && body[start] == '\r') start++;
            if (start < body.Length && body[start] == '\n') start++;
            int end = body.LastIndexOf("endstream", StringComparison.Ordinal);
            if (end <= start + 2) {
                return;
            }
            string content;
            try {
                // Skip the two-byte zlib header: DeflateStream reads the raw deflate data.
                byte[] compressed = Latin1.GetBytes(body.Substring(start + 2, end - start - 2));
                using (var input = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress))
                using (var output = new MemoryStream()) {
                    input.CopyTo(output);
                    content = Latin1.GetString(output.ToArray());
                }
            }
            catch (InvalidDataException) {
                return;
            }
            int count = int.Parse(n.Groups[1].Value);
            int offset = int.Parse(first.Groups[1].Value);
            if (offset > content.Length) {
                return;
            }
            string[] header = content.Substring(0, offset).Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < header.Length && i / 2 < count; i += 2) {
                int id = int.Parse(header[i]);
                int from = offset + int.Parse(header[i + 1]);
                int to = i + 3 < header.Length ? offset + int.Parse(header[i + 3]) : content.Length;
                if (from <= to && to <= content.Length && !objects.ContainsKey(id)) {
                    objects[id] = content.Substring(from, to - from);
                }
            }
        }
    }

    public class PDFPage
    {
        internal PDFPage(PDFDocument document, int pageIndex, Vector2 size)
        {
            Document = document;
            PageIndex = pageIndex;
            Size = size;
        }

        internal PDFDocument Document { get; private set; }
        internal int PageIndex { get; private set; }
        internal Vector2 Size { get; private set; }
    }
}

namespace Paroxe.PdfRenderer.Internal
{
    /// <summary>A coloured rectangle drawn behind a page (named by the project's IPDFColoredRectListProvider).</summary>
    public struct PDFColoredRect
    {
        public Rect pageRect;
        public Color color;
    }
}
