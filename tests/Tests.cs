using System;
using System.Drawing;
using System.IO;
using System.Text;
using PdfSharp.Pdf;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PdfMnS.Tests
{
    public class Tests
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "pdfmns-test-" + Guid.NewGuid().ToString("N"));

        public Tests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
        }

        // 쪽마다 폭이 다른 PDF를 만듭니다 (순서 확인용).
        string MakePdf(string name, params int[] widths)
        {
            string path = Path.Combine(dir, name);
            using (PdfDocument doc = new PdfDocument())
            {
                foreach (int w in widths) doc.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(w);
                doc.Save(path);
            }
            return path;
        }

        [Fact]
        public void WindowPlaceComesBackAfterClose()
        {
            MainForm form = new MainForm(new Settings { WinX = 40, WinY = 30, WinW = 700, WinH = 500 });
            form.Show();
            Assert.Equal(new Rectangle(40, 30, 700, 500), form.Bounds);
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
            int xref = Encoding.ASCII.GetString(pdf).LastIndexOf("\nxref", StringComparison.Ordinal);
            File.WriteAllBytes(Path.Combine(dir, "cut.pdf"), pdf.AsSpan(0, xref + 1).ToArray());
            File.WriteAllText(Path.Combine(dir, "text.pdf"), "not a pdf");

            MainForm form = new MainForm(new Settings());
            form.AddFiles(new[] { MakePdf("good.pdf", 100, 200), Path.Combine(dir, "cut.pdf"), Path.Combine(dir, "text.pdf") });
            Assert.Equal(new[] { 2, 3, -1 }, form.Jobs.ConvertAll(j => j.Pages));
            Assert.NotEqual("", form.Jobs[2].Note);
            Assert.Equal("", form.Jobs[2].Item.SubItems[1].Text);
        }
    }
}
