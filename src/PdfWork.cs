using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PdfMnS
{
    /// <summary>
    /// The PDF work of the window: opening files (repairing broken ones through PdfRepair),
    /// reading page ranges, splitting a file and choosing where results go.
    /// </summary>
    internal static class PdfWork
    {
        private static readonly Regex ItemRx = new Regex(@"^(\d{1,6})(?:-(\d{1,6}))?$", RegexOptions.Compiled);

        /// <summary>
        /// Opens a PDF for import; a file PDFsharp can't read is retried once with a rebuilt xref
        /// table, and when that can't be made the first error stands.
        /// </summary>
        public static PdfDocument Open(string path)
        {
            try { return PdfReader.Open(path, PdfDocumentOpenMode.Import); }
            catch
            {
                byte[] fixedPdf = PdfRepair.RebuildXref(File.ReadAllBytes(path));
                if (fixedPdf == null) throw;
                return PdfReader.Open(new MemoryStream(fixedPdf), PdfDocumentOpenMode.Import);
            }
        }

        /// <summary>
        /// The items of a range such as "1-3, 5, 8-10" (1-based, both ends included), each with its
        /// text without spaces; null when the range is empty or an item is malformed, has a 0 or
        /// runs backwards.
        /// </summary>
        public static List<(string name, int from, int to)> ParseRange(string range)
        {
            List<(string name, int from, int to)> items = new List<(string, int, int)>();
            foreach (string item in range.Replace(" ", "").Split(','))
            {
                Match m = ItemRx.Match(item);
                if (!m.Success) return null;
                int from = int.Parse(m.Groups[1].Value);
                int to = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : from;
                if (from == 0 || from > to) return null;
                items.Add((item, from, to));
            }
            return items;
        }

        /// <summary>
        /// The folder for the results of a source file by the save place of the settings' mode;
        /// it is made when missing.
        /// </summary>
        public static string OutDir(string source, Settings s)
        {
            string here = Path.GetDirectoryName(Path.GetFullPath(source));
            SaveMode save = s.SaveOf(s.Mode);
            string dir = save == SaveMode.Same ? here
                       : save == SaveMode.Fixed ? s.DirOf(s.Mode)
                       : Path.Combine(here, Path.GetFileNameWithoutExtension(source));
            return Directory.CreateDirectory(dir).FullName;
        }

        /// <summary>
        /// Splits one file by s.How into the files s.EffectiveOut asks for and returns their paths;
        /// a range past the last page throws before anything is written.
        /// </summary>
        public static List<string> Split(string path, Settings s)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            List<string> written = new List<string>();
            using (PdfDocument src = Open(path))
            {
                int n = src.PageCount;
                List<(string name, int from, int to)> items = new List<(string, int, int)>();
                if (s.How == SplitHow.Range) items = ParseRange(s.Range);
                else
                    for (int p = s.How == SplitHow.Even ? 2 : 1; p <= n; p += s.How == SplitHow.Each ? 1 : 2)
                        items.Add((p.ToString(), p, p));

                // 저장할 파일마다 (이름 끝, 쪽 번호들)
                List<(string key, List<int> pages)> files = new List<(string, List<int>)>();
                foreach ((string item, int from, int to) in items)
                {
                    if (to > n) throw new ArgumentException("범위 " + item + ": 이 파일은 " + n + "쪽까지입니다.");
                    for (int p = from; p <= to; p++)
                    {
                        string key = s.EffectiveOut == SplitOut.PerPage ? p.ToString()
                                   : s.EffectiveOut == SplitOut.PerRange ? item
                                   : s.How.ToString().ToLowerInvariant();
                        if (files.Count == 0 || files[files.Count - 1].key != key) files.Add((key, new List<int>()));
                        files[files.Count - 1].pages.Add(p);
                    }
                }
                string dir = OutDir(path, s);
                foreach ((string key, List<int> pages) in files)
                {
                    string file = Path.Combine(dir, name + "_" + key + ".pdf");
                    using (PdfDocument doc = new PdfDocument())
                    {
                        foreach (int p in pages) doc.AddPage(src.Pages[p - 1]);
                        doc.Save(file);
                    }
                    written.Add(file);
                }
            }
            return written;
        }
    }
}
