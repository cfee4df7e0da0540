using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PdfMnS
{
    /// <summary>
    /// Last-resort repair for structurally broken PDFs (for example a missing or
    /// truncated xref table while the object bodies remain intact): rebuild a
    /// classic cross reference table directly in the PDF bytes by scanning every
    /// object and synthesizing a trailer from the catalog.
    /// </summary>
    internal static class PdfRepair
    {
        /// <summary>
        /// Latin-1 maps each byte to exactly one char, so string indices from the regex matches
        /// equal byte offsets in the file.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private static readonly Regex ObjRx = new Regex(
            @"(?<=^|[\r\n])\s*(\d{1,7})\s+(\d{1,5})\s+obj\b",
            RegexOptions.Compiled);
        private static readonly Regex RootRx = new Regex(
            @"/Root\s+(\d+)\s+(\d+)\s+R", RegexOptions.Compiled);
        private static readonly Regex InfoRx = new Regex(
            @"/Info\s+(\d+)\s+(\d+)\s+R", RegexOptions.Compiled);
        private static readonly Regex CatalogRx = new Regex(
            @"/Type\s*/Catalog\b", RegexOptions.Compiled);

        /// <summary>
        /// Returns a copy of the PDF with a rebuilt xref section and trailer
        /// appended, or null when the file cannot be repaired (encrypted, no
        /// objects found, or no catalog detectable).
        /// </summary>
        public static byte[] RebuildXref(byte[] pdf)
        {
            try
            {
                string text = Latin1.GetString(pdf);
                // Encrypted files are refused because the synthesized trailer carries no /Encrypt
                // entry.
                if (!text.StartsWith("%PDF-", StringComparison.Ordinal) ||
                    text.Contains("/Encrypt")) return null;

                SortedDictionary<int, (long offset, int gen)> objs =
                    new SortedDictionary<int, (long, int)>();
                foreach (Match m in ObjRx.Matches(text))
                {
                    int num = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                    int gen = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    // The offset is where the object number's digits start, after any leading
                    // whitespace. With duplicate numbers the last occurrence wins.
                    objs[num] = (m.Groups[1].Index, gen); // later occurrence wins
                }
                if (objs.Count == 0) return null;

                // Synthesized trailer: prefer the declared /Root reference.
                string root = null, info = null;
                // The last /Root in the file is used.
                MatchCollection roots = RootRx.Matches(text);
                if (roots.Count > 0)
                    root = roots[roots.Count - 1].Groups[1].Value + " " + roots[roots.Count - 1].Groups[2].Value;
                else
                {
                    Match catalog = CatalogRx.Match(text);
                    if (!catalog.Success) return null;
                    foreach (KeyValuePair<int, (long offset, int gen)> kv in objs)
                        if (kv.Value.offset < catalog.Index)
                            root = kv.Key.ToString() + " " + kv.Value.gen.ToString();
                }
                // The root must name an object that the scan found.
                if (root == null || !objs.ContainsKey(int.Parse(root.Split(' ')[0]))) return null;
                MatchCollection infos = InfoRx.Matches(text);
                if (infos.Count > 0)
                {
                    GroupCollection gc = infos[infos.Count - 1].Groups;
                    if (objs.ContainsKey(int.Parse(gc[1].Value)))
                        info = gc[1].Value + " " + gc[2].Value;
                }

                int size = 0;
                // Size is the highest object number plus one. For example, objects 1, 2 and 5 give
                // /Size 6, and entries 3 and 4 are written as free.
                foreach (int num in objs.Keys) size = Math.Max(size, num + 1);

                StringBuilder sb = new StringBuilder();
                sb.Append("\nxref\n0 ").Append(size).Append('\n');
                for (int i = 0; i < size; i++)
                {
                    (long offset, int gen) e;
                    // Entry 0 is always the free-list head. Each entry is padded to exactly 20
                    // bytes (10+1+5+1+1+2).
                    if (i > 0 && objs.TryGetValue(i, out e))
                        sb.Append(e.offset.ToString("D10")).Append(' ')
                          .Append(e.gen.ToString("D5")).Append(" n\r\n");
                    else
                        sb.Append("0000000000 65535 f\r\n");
                }
                // The tail starts with "\n", so the xref keyword begins one byte past the original
                // data.
                long xrefOffset = pdf.Length + 1; // "\n" appended before "xref"
                sb.Append("trailer\n<< /Size ").Append(size).Append(" /Root ").Append(root).Append(" R");
                if (info != null) sb.Append(" /Info ").Append(info).Append(" R");
                sb.Append(" >>\nstartxref\n").Append(xrefOffset).Append("\n%%EOF\n");

                byte[] tail = Latin1.GetBytes(sb.ToString());
                MemoryStream ms = new MemoryStream(pdf.Length + tail.Length);
                ms.Write(pdf, 0, pdf.Length);
                ms.Write(tail, 0, tail.Length);
                return ms.ToArray();
            }
            catch { return null; }
        }
    }
}
