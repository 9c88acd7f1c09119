// Part of the stand-ins for the PDF reader controls (AxCamView, AxiStylePDF): the PDF file they
// show. Pages are read from the page tree's /Type /Page objects; a seal is a stamp annotation
// appended to its page as an incremental update, so the file stays a valid PDF.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CAClient")]

namespace PdfControls
{
    /// <summary>
    /// Holds the file as Latin-1 text and maps each object number to the last body found for it;
    /// pages come from walking /Kids under the last trailer's /Root, at most 32 levels deep, or
    /// else from every page object in object-number order. AddSeal needs a trailer /Root and a
    /// startxref. It takes the next free object number and places a 120-by-120 rectangle 30 units
    /// in from the right and bottom of the page's MediaBox, or of 595 by 842 when there is none,
    /// giving 445 30 565 150. It writes the annotation, the rewritten page and a cross-reference
    /// section whose /Prev is the old startxref, then parses the joined bytes again, so Bytes,
    /// SealCount and the page list follow the update. Only a Save to the same full path clears
    /// Modified, and Print hands the path to lp.
    /// </summary>
    internal class PdfFile
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        static readonly Regex ObjRx = new Regex(@"(\d+)\s+0\s+obj\b(.*?)\bendobj", RegexOptions.Singleline);
        static readonly Regex PageRx = new Regex(@"/Type\s*/Page(?![a-zA-Z])");
        static readonly Regex StampRx = new Regex(@"/Subtype\s*/Stamp\b");

        readonly Dictionary<int, string> objects = new Dictionary<int, string>();
        readonly List<int> pages = new List<int>();
        int current;

        public string FilePath { get; }
        public byte[] Bytes { get; private set; }
        public bool Modified { get; private set; }
        public int PageCount => pages.Count;

        public PdfFile(string path)
        {
            FilePath = Path.GetFullPath(path);
            Parse(File.ReadAllBytes(FilePath));
        }

        /// <summary>0-based index of the page shown.</summary>
        public int CurrentPage
        {
            get { return current; }
            set
            {
                if (value < 0 || value >= pages.Count)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "页码超出范围 0-" + (pages.Count - 1));
                current = value;
            }
        }

        /// <summary>Stamp annotations in the latest version of the file.</summary>
        public int SealCount => objects.Values.Count(o => StampRx.IsMatch(o));

        void Parse(byte[] bytes)
        {
            var text = Latin1.GetString(bytes);
            if (!text.Substring(0, Math.Min(1024, text.Length)).Contains("%PDF-"))
                throw new InvalidDataException("不是PDF文件: " + FilePath);
            objects.Clear();
            foreach (Match m in ObjRx.Matches(text))
                objects[int.Parse(m.Groups[1].Value)] = m.Groups[2].Value.Trim(); // later updates win
            pages.Clear();
            var root = Ref(Last(text, @"/Root\s+(\d+)\s+0\s+R"));
            if (root > 0 && objects.ContainsKey(root))
                AddPages(Ref(Value(objects[root], @"/Pages\s+(\d+)\s+0\s+R")), 0);
            if (pages.Count == 0)
                pages.AddRange(objects.Where(o => PageRx.IsMatch(o.Value)).Select(o => o.Key).OrderBy(k => k));
            if (pages.Count == 0)
                throw new InvalidDataException("PDF文件中没有页面: " + FilePath);
            Bytes = bytes;
            current = Math.Min(current, pages.Count - 1);
        }

        void AddPages(int node, int depth)
        {
            if (depth > 32 || !objects.TryGetValue(node, out var dict)) return;
            if (PageRx.IsMatch(dict)) { pages.Add(node); return; }
            var kids = Value(dict, @"/Kids\s*\[([^\]]*)\]");
            foreach (Match k in Regex.Matches(kids ?? "", @"(\d+)\s+0\s+R"))
                AddPages(int.Parse(k.Groups[1].Value), depth + 1);
        }

        /// <summary>Appends a stamp annotation on the page: signer, certificate serial and signature.</summary>
        public void AddSeal(int page, string signer, string serial, string signature)
        {
            var text = Latin1.GetString(Bytes);
            var pageObj = pages[page];
            var prevXref = Last(text, @"startxref\s+(\d+)");
            var root = Last(text, @"/Root\s+(\d+\s+0\s+R)");
            if (prevXref == null || root == null) throw new InvalidDataException("PDF文件缺少交叉引用表: " + FilePath);
            var annot = Math.Max(Ref(Last(text, @"/Size\s+(\d+)")), objects.Keys.Max() + 1);
            var box = (Value(objects[pageObj], @"/MediaBox\s*\[([^\]]*)\]") ?? "0 0 595 842")
                .Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            var rect = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", box[2] - 150, box[1] + 30, box[2] - 30, box[1] + 150);

            var update = new StringBuilder("\n");
            var offsets = new SortedDictionary<int, int>();
            void Obj(int n, string body)
            {
                offsets[n] = Bytes.Length + Latin1.GetByteCount(update.ToString());
                update.Append(n).Append(" 0 obj\n").Append(body).Append("\nendobj\n");
            }
            Obj(annot, "<< /Type /Annot /Subtype /Stamp /Name /Approved /F 4 /Rect [" + rect + "] /P " + pageObj + " 0 R /T " +
                Hex(signer) + " /NM " + Hex(serial) + " /M (D:" + DateTime.Now.ToString("yyyyMMddHHmmss") + ") /Contents " + Hex(signature) + " >>");
            Obj(pageObj, WithAnnot(objects[pageObj], annot));
            var xref = Bytes.Length + Latin1.GetByteCount(update.ToString());
            update.Append("xref\n");
            foreach (var o in offsets)
                update.Append(o.Key).Append(" 1\n").Append(o.Value.ToString("D10")).Append(" 00000 n \n");
            update.Append("trailer\n<< /Size ").Append(annot + 1).Append(" /Root ").Append(root).Append(" /Prev ").Append(prevXref)
                  .Append(" >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            Parse(Bytes.Concat(Latin1.GetBytes(update.ToString())).ToArray());
            Modified = true;
        }

        string WithAnnot(string dict, int annot)
        {
            var r = " " + annot + " 0 R";
            var indirect = Regex.Match(dict, @"/Annots\s+(\d+)\s+0\s+R");
            if (indirect.Success) // the array object is taken into the page as a direct array
            {
                var arr = Value(objects[Ref(indirect.Groups[1].Value)], @"\[([^\]]*)\]") ?? "";
                return dict.Remove(indirect.Index, indirect.Length).Insert(indirect.Index, "/Annots [" + arr + r + "]");
            }
            var direct = Regex.Match(dict, @"/Annots\s*\[[^\]]*");
            if (direct.Success) return dict.Insert(direct.Index + direct.Length, r);
            return dict.Insert(dict.IndexOf("<<", StringComparison.Ordinal) + 2, " /Annots [" + r.Trim() + "]");
        }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Bytes);
            if (string.Equals(Path.GetFullPath(path), FilePath, StringComparison.Ordinal)) Modified = false;
        }

        /// <summary>Sends the file to the system's print spooler; pages like "1-3", empty for all.</summary>
        public void Print(string printer, string pages, bool wait)
        {
            var args = (string.IsNullOrEmpty(printer) ? "" : "-d \"" + printer + "\" ") +
                       (string.IsNullOrEmpty(pages) ? "" : "-P " + pages + " ") + "\"" + FilePath + "\"";
            using (var p = Process.Start(new ProcessStartInfo("lp", args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                if (!wait) return;
                var err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new IOException("打印失败: " + err.Trim());
            }
        }

        static string Hex(string s) =>
            "<FEFF" + string.Concat(Encoding.BigEndianUnicode.GetBytes(s ?? "").Select(b => b.ToString("X2"))) + ">";

        static string Value(string s, string pattern)
        {
            var m = Regex.Match(s, pattern, RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Value : null;
        }

        static string Last(string s, string pattern)
        {
            var m = Regex.Match(s, pattern, RegexOptions.RightToLeft);
            return m.Success ? m.Groups[1].Value : null;
        }

        static int Ref(string s) => int.TryParse(s, out var n) ? n : 0;
    }
}
