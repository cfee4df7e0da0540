/*
 * xUnit tests that drive MainForm and PdfWork on small PDFs written into a fresh temp folder. Test
 * parallelization is turned off because the constructor sets the process-wide XDG_DATA_HOME
 * variable. Pages are given distinct widths, so reading the widths back shows which pages a result
 * holds and in what order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PdfMnS.Tests
{
    public class Tests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes with everything in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pdfmns-test-" + Guid.NewGuid().ToString("N"));

        public Tests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
        }

        public void Dispose() { Directory.Delete(dir, true); }

        // 쪽마다 폭이 다른 PDF를 만듭니다 (순서 확인용).
        string MakePdf(string name, params int[] widths)
        {
            string path = Path.Combine(dir, name);
            using (PdfDocument doc = new PdfDocument())
            {
                // Each width is in points, and Widths reads it back as an int, so a page made at
                // 100 reads back as 100.
                foreach (int w in widths) doc.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(w);
                doc.Save(path);
            }
            return path;
        }

        int[] Widths(string path)
        {
            using (PdfDocument doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
                return doc.Pages.Cast<PdfPage>().Select(p => (int)p.Width.Point).ToArray();
        }

        [Fact]
        public void WindowPlaceComesBackAfterClose()
        {
            // WinX is not -1, so the form places itself at exactly these bounds.
            MainForm form = new MainForm(new Settings { WinX = 40, WinY = 30, WinW = 700, WinH = 500 });
            form.Show();
            Assert.Equal(new Rectangle(40, 30, 700, 500), form.Bounds);
            // Closing runs OnFormClosing, which writes the bounds and saves them.
            form.Close();
            Settings back = Settings.Load();
            Assert.Equal(new[] { 40, 30, 700, 500 }, new[] { back.WinX, back.WinY, back.WinW, back.WinH });
            Assert.False(back.WinMax);
        }

        [Fact]
        public void EverySettingSurvivesSaveAndLoad()
        {
            Settings s = new Settings
            {
                Mode = WorkMode.Split, Order = MergeOrder.Name, MergeSave = SaveMode.Fixed, MergeDir = "/tmp/a=b",
                How = SplitHow.Range, Range = "1-3, 5", Out = SplitOut.PerRange, SplitSave = SaveMode.Same,
                SplitDir = "/tmp/c", OpenFolder = false, WinX = 1, WinY = 2, WinW = 3, WinH = 4, WinMax = true
            };
            s.Save();
            Settings back = Settings.Load();
            Assert.Equal(s.Describe(), back.Describe());
            Assert.Equal(new object[] { "/tmp/a=b", "/tmp/c", false, 1, 2, 3, 4, true },
                new object[] { back.MergeDir, back.SplitDir, back.OpenFolder, back.WinX, back.WinY, back.WinW, back.WinH, back.WinMax });
        }

        [Fact]
        public void AddedFilesShowPagesRepairedOrError()
        {
            byte[] pdf = File.ReadAllBytes(MakePdf("cut.pdf", 100, 200, 300));
            // The file is cut right after the newline before the last "xref", which removes the
            // xref table and trailer; PdfWork.Open then has to repair it, which gives 3 pages.
            int xref = Encoding.ASCII.GetString(pdf).LastIndexOf("\nxref", StringComparison.Ordinal);
            File.WriteAllBytes(Path.Combine(dir, "cut.pdf"), pdf.AsSpan(0, xref + 1).ToArray());
            File.WriteAllText(Path.Combine(dir, "text.pdf"), "not a pdf");

            MainForm form = new MainForm(new Settings());
            form.AddFiles(new[] { MakePdf("good.pdf", 100, 200), Path.Combine(dir, "cut.pdf"), Path.Combine(dir, "text.pdf") });
            // The text file cannot be opened at all, so its page count stays -1, its note holds
            // the error, and its page cell is empty.
            Assert.Equal(new[] { 2, 3, -1 }, form.Jobs.ConvertAll(j => j.Pages));
            Assert.NotEqual("", form.Jobs[2].Note);
            Assert.Equal("", form.Jobs[2].Item.SubItems[1].Text);
        }

        [Fact]
        public void MergeThroughWindowInEachOrder()
        {
            // Added order gives b_merge.pdf with widths 100, 110, 200; name order puts "A" before
            // "b" and gives A_merge.pdf with 200, 100, 110.
            foreach (MergeOrder order in new[] { MergeOrder.Added, MergeOrder.Name })
            {
                MainForm form = new MainForm(new Settings { Order = order, OpenFolder = false });
                form.AddFiles(new[] { MakePdf("b.pdf", 100, 110), MakePdf("A.pdf", 200) });
                // Run executes on the calling thread, so the work is finished when Start returns.
                form.Start();
                Assert.All(form.Jobs, j => Assert.Equal(JobState.Done, j.State));
                if (order == MergeOrder.Added) Assert.Equal(new[] { 100, 110, 200 }, Widths(Path.Combine(dir, "b_merge.pdf")));
                else Assert.Equal(new[] { 200, 100, 110 }, Widths(Path.Combine(dir, "A_merge.pdf")));
            }
        }

        [Fact]
        public void SplitWritesTheFilesOfEachHowAndPlace()
        {
            string src = MakePdf("x.pdf", 101, 102, 103, 104, 105);
            PdfWork.Split(src, new Settings { Mode = WorkMode.Split, How = SplitHow.Each, SplitSave = SaveMode.Same });
            for (int p = 1; p <= 5; p++) Assert.Equal(new[] { 100 + p }, Widths(Path.Combine(dir, "x_" + p + ".pdf")));

            // Collected odd pages go into one file whose name ends with the lowercased How value,
            // giving x_odd.pdf in a subfolder named after the source.
            Assert.Equal(new[] { Path.Combine(dir, "x", "x_odd.pdf") },
                PdfWork.Split(src, new Settings { Mode = WorkMode.Split, How = SplitHow.Odd, Out = SplitOut.Collect }));
            Assert.Equal(new[] { 101, 103, 105 }, Widths(Path.Combine(dir, "x", "x_odd.pdf")));

            string fixedDir = Path.Combine(dir, "fixed");
            var written = PdfWork.Split(src, new Settings
            {
                Mode = WorkMode.Split, How = SplitHow.Range, Range = "1-2, 4", Out = SplitOut.PerRange, SplitSave = SaveMode.Fixed, SplitDir = fixedDir
            });
            // Per-range output names each file after its range text, so "1-2, 4" gives x_1-2.pdf
            // and x_4.pdf.
            Assert.Equal(new[] { "x_1-2.pdf", "x_4.pdf" }, written.Select(Path.GetFileName));
            Assert.Equal(new[] { 101, 102 }, Widths(Path.Combine(fixedDir, "x_1-2.pdf")));
            Assert.Equal(new[] { 104 }, Widths(Path.Combine(fixedDir, "x_4.pdf")));
        }

        [Fact]
        public void MalformedRangesAreRejected()
        {
            // In turn: an empty item, a missing end, a zero, a backward range, a letter, an empty
            // middle item, and two dashes; each one makes ParseRange return null.
            foreach (string bad in new[] { "", "1-", "0", "3-1", "a", "1,,2", "1-2-3" })
                Assert.Null(PdfWork.ParseRange(bad));
            // Spaces are removed before matching, so " 1 - 3" becomes the item named "1-3".
            Assert.Equal(new[] { ("1-3", 1, 3), ("5", 5, 5) }, PdfWork.ParseRange(" 1 - 3, 5"));
        }

        [Fact]
        public void FailedFilesDoNotStopTheOthers()
        {
            File.WriteAllText(Path.Combine(dir, "text.pdf"), "not a pdf");
            // The text file fails to open; short.pdf has 2 pages, so the range 2-3 throws before
            // any output folder is made; long.pdf gives long/long_range.pdf with pages 2 and 3.
            MainForm form = new MainForm(new Settings { Mode = WorkMode.Split, How = SplitHow.Range, Range = "2-3", OpenFolder = false });
            form.AddFiles(new[] { Path.Combine(dir, "text.pdf"), MakePdf("short.pdf", 100, 200), MakePdf("long.pdf", 100, 200, 300) });
            form.Start();
            Assert.Equal(new[] { JobState.Failed, JobState.Failed, JobState.Done }, form.Jobs.Select(j => j.State).ToArray());
            Assert.All(form.Jobs.Take(2), j => Assert.NotEqual("", j.Note));
            Assert.Equal(new[] { 200, 300 }, Widths(Path.Combine(dir, "long", "long_range.pdf")));
            Assert.False(Directory.Exists(Path.Combine(dir, "short")));
        }
    }
}
