/*
 * Keeps the merge and split choices, the result-window option and the window geometry, and stores
 * them as key=value lines in settings.ini under AppInfo.DataDir. Load starts from the field
 * defaults and overrides each key that parses, and Save writes every field back under the same
 * keys. Merge and split each keep their own save mode and folder, which SaveOf, DirOf and SetSave
 * pick by mode. EffectiveOut and Describe work out the real split output and a one-line summary
 * from the stored choices. Read and write errors are swallowed, so a missing or damaged file only
 * leaves defaults in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PdfMnS
{
    /// <summary>한 창(합치기/나누기) 안에서 정할 수 있는 선택과 창 크기·위치. 다음 실행 때 그대로 복원됩니다.</summary>
    class Settings
    {
        // ── 작업 창에서 고릅니다 ──
        public WorkMode Mode = WorkMode.Merge;
        public MergeOrder Order = MergeOrder.Added;
        public SaveMode MergeSave;
        public string MergeDir = "";

        public SplitHow How;
        public string Range = "";
        public SplitOut Out;
        public SaveMode SplitSave = SaveMode.Sub;
        public string SplitDir = "";

        // ── 결과 창 ──
        public bool OpenFolder = true;

        // ── 창 크기·위치(-1이면 처음 실행 — 화면 중앙) ──
        public int WinX = -1, WinY = -1, WinW, WinH;
        public bool WinMax;

        /// <summary>
        /// The path is rebuilt from AppInfo.DataDir on every access.
        /// </summary>
        static string FilePath
        {
            get { return Path.Combine(AppInfo.DataDir, "settings.ini"); }
        }

        // ── 지금 창이 고르고 있는 모드에 맞는 저장 위치 값 ──
        // (합치기/나누기 각자 따로 기억 — 한 가지 값을 두 모드가 함께 쓰면
        //  나누기에서 바꾼 위치가 합치기로 넘어가 버립니다.)
        public SaveMode SaveOf(WorkMode m)
        {
            // Any mode other than Merge reads the split pair.
            return m == WorkMode.Merge ? MergeSave : SplitSave;
        }
        public string DirOf(WorkMode m)
        {
            return m == WorkMode.Merge ? MergeDir : SplitDir;
        }
        public void SetSave(WorkMode m, SaveMode save, string dir)
        {
            // As in SaveOf, any non-Merge mode writes the split pair.
            if (m == WorkMode.Merge) { MergeSave = save; MergeDir = dir; }
            else { SplitSave = save; SplitDir = dir; }
        }

        // 나누기의 실제 모양
        // ("쪽마다"면 저장·파일 모양이 둘 다 '쪽마다'로 돌아갑니다 — 쪽 수만큼 파일이 생기므로 강제합니다.)
        public SplitOut EffectiveOut
        {
            get
            {
                // Each ignores the stored Out, because there is one file per page.
                if (How == SplitHow.Each) return SplitOut.PerPage;
                // PerRange only makes sense for Range, so Even with PerRange becomes Collect,
                // while Range keeps Out as stored and other Out values pass through.
                return Out == SplitOut.PerRange && How != SplitHow.Range ? SplitOut.Collect : Out;
            }
        }

        // ── 보여 줄 말 (선택 창의 한 줄 요약·순서 표시에도 씁니다) ──
        public static string SaveText(SaveMode m)
        {
            switch (m)
            {
                case SaveMode.Sub:  return "원본 아래 PDF 이름 폴더";
                case SaveMode.Same: return "원본과 같은 위치";
                // This also covers any value that is neither Sub nor Same.
                default:            return "지정 폴더";
            }
        }

        public static string HowText(SplitHow h)
        {
            switch (h)
            {
                case SplitHow.Even: return "짝수 쪽";
                case SplitHow.Odd:  return "홀수 쪽";
                case SplitHow.Each: return "쪽마다";
                default:            return "범위";
            }
        }

        public static string OutText(SplitOut o)
        {
            switch (o)
            {
                case SplitOut.PerRange: return "범위마다 저장";
                case SplitOut.Collect:  return "한 파일로 모으기";
                default:                return "한 쪽씩 저장";
            }
        }

        /// <summary>지금 구성이 어떻게 작동할지 한 줄.</summary>
        public string Describe()
        {
            string merge = "합치기(" + (Order == MergeOrder.Added ? "추가한 순서" : "파일 이름 순서")
                         + ", " + SaveText(MergeSave) + ")";
            // The range text is added only in Range mode. Each drops the output part, because
            // EffectiveOut is always PerPage there.
            string split = "나누기(" + HowText(How) + (How == SplitHow.Range ? " " + Range : "") + ", "
                         + (How == SplitHow.Each ? "" : OutText(EffectiveOut) + ", ")
                         + SaveText(SplitSave) + ")";
            return "작업 " + (Mode == WorkMode.Merge ? "합치기" : "나누기") + " · " + merge + " · " + split;
        }

        // ── 저장/불러오기 ──
        public static Settings Load()
        {
            Settings s = new Settings();
            try
            {
                // With no file, the defaults are returned unchanged.
                if (!File.Exists(FilePath)) return s;
                var kv = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                {
                    int eq = line.IndexOf('=');
                    // Lines with no '=' or starting with '=' are skipped. Keys ignore case, a
                    // repeated key keeps its last value, and the value keeps everything after the
                    // first '='.
                    if (eq > 0) kv[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
                string v; WorkMode wm; MergeOrder od; SaveMode sv; SplitHow hw; SplitOut ot;
                // Enum.TryParse ignores case, and an unparseable value leaves the default in
                // place.
                if (kv.TryGetValue("mode", out v) && Enum.TryParse(v, true, out wm)) s.Mode = wm;
                if (kv.TryGetValue("order", out v) && Enum.TryParse(v, true, out od)) s.Order = od;
                if (kv.TryGetValue("merge_save", out v) && Enum.TryParse(v, true, out sv)) s.MergeSave = sv;
                if (kv.TryGetValue("merge_dir", out v)) s.MergeDir = v;
                if (kv.TryGetValue("split_how", out v) && Enum.TryParse(v, true, out hw)) s.How = hw;
                if (kv.TryGetValue("split_range", out v)) s.Range = v;
                if (kv.TryGetValue("split_out", out v) && Enum.TryParse(v, true, out ot)) s.Out = ot;
                if (kv.TryGetValue("split_save", out v) && Enum.TryParse(v, true, out sv)) s.SplitSave = sv;
                if (kv.TryGetValue("split_dir", out v)) s.SplitDir = v;
                // Any value other than exactly "0" turns the option on.
                if (kv.TryGetValue("openfolder", out v)) s.OpenFolder = v != "0";
                if (kv.TryGetValue("win", out v))
                {
                    string[] p = v.Split(',');
                    // With fewer than five parts, all the geometry defaults stay.
                    if (p.Length >= 5)
                    {
                        // A failed int.TryParse stores 0, not -1, so a bad X such as "x" gives 0
                        // instead of the first-run marker.
                        int.TryParse(p[0], out s.WinX); int.TryParse(p[1], out s.WinY);
                        int.TryParse(p[2], out s.WinW); int.TryParse(p[3], out s.WinH);
                        s.WinMax = p[4] == "1";
                    }
                }
            }
            catch { }
            // After an exception partway through, the fields read up to that point are kept.
            return s;
        }

        public void Save()
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("mode=" + Mode.ToString());
                sb.AppendLine("order=" + Order.ToString());
                sb.AppendLine("merge_save=" + MergeSave.ToString());
                sb.AppendLine("merge_dir=" + MergeDir);
                sb.AppendLine("split_how=" + How.ToString());
                sb.AppendLine("split_range=" + Range);
                sb.AppendLine("split_out=" + Out.ToString());
                sb.AppendLine("split_save=" + SplitSave.ToString());
                sb.AppendLine("split_dir=" + SplitDir);
                sb.AppendLine("openfolder=" + (OpenFolder ? "1" : "0"));
                // Gives five comma-separated parts, e.g. win=100,50,800,600,0, which matches the
                // five-part check in Load.
                sb.AppendLine(string.Format("win={0},{1},{2},{3},{4}", WinX, WinY, WinW, WinH, WinMax ? 1 : 0));
                // The file is written as UTF-8 without a byte-order mark.
                File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
            }
            catch { }
        }

        /// <summary>
        /// A shallow copy is enough, because every field is an enum, int, bool or string, so
        /// changing the copy's fields leaves the original alone.
        /// </summary>
        public Settings Clone() { return (Settings)MemberwiseClone(); }
    }
}
