/*
 * Keeps a list of PDF jobs and a set of controls tied both ways to one Settings object. Control
 * changes go through Changed into Settings, and ShowSettings writes Settings back into the
 * controls with loading set so those writes are ignored. AddFiles opens each file to count its
 * pages and adds one row per Job. Start checks the input and passes a clone of the settings to
 * Run, which handles the jobs one at a time on the window's thread. Each file is either split
 * through PdfWork.Split or has its pages collected into one merged document, which is saved after
 * the loop. Closing the window stores its bounds in Settings and saves them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PdfSharp.Pdf;

namespace PdfMnS
{
    /// <summary>작업 창: 파일 목록과 합치기/나누기 선택. 고른 값은 Settings에 바로 들어갑니다.</summary>
    class MainForm : Form
    {
        /// <summary>
        /// Both arrays are indexed by (int)JobState, so each JobState value needs an entry at its
        /// own position, in the same order in both arrays; ShowJob reads them.
        /// </summary>
        static readonly string[] StateText = { "대기", "작업 중", "완료", "실패", "중지" };
        static readonly Color[] StateColor = { AppInfo.Dim, AppInfo.Accent, AppInfo.Ok, AppInfo.Bad, AppInfo.Dim };

        /// <summary>
        /// The live settings that the controls edit; Run works on a clone, so changes made during a
        /// run do not affect that run.
        /// </summary>
        internal readonly Settings Set;
        internal readonly List<Job> Jobs = new List<Job>();
        /// <summary>
        /// Grows with every added file and is not reset by removing or clearing rows, so AddIndex
        /// keeps the order in which files were added; the added-order merge sorts by it.
        /// </summary>
        int nextIndex;
        /// <summary>
        /// While loading is true, Changed ignores events raised by ShowSettings; running and stop
        /// let the start button act as a stop button during Run.
        /// </summary>
        bool loading, running, stop;

        readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        readonly ComboBox modeBox, orderBox, howBox, outBox, saveBox;
        readonly TextBox rangeBox = new TextBox { Width = 120 }, dirBox = new TextBox { Width = 260 };
        readonly CheckBox openBox = new CheckBox { Text = "끝나면 폴더 열기", AutoSize = true };
        readonly Label describe = new Label { AutoSize = true, BackColor = AppInfo.AccentLight, Padding = new Padding(6) };
        readonly Button startBtn = new Button
        {
            Text = "시작", Size = new Size(120, 36), BackColor = AppInfo.Accent, ForeColor = Color.White, FlatStyle = FlatStyle.Flat
        };

        public MainForm(Settings set)
        {
            Set = set;
            Text = AppInfo.Name + " " + AppInfo.VersionText;
            Icon = AppInfo.AppIcon;
            Size = new Size(780, 640);
            // The selected index is cast straight to an enum, so these literal items must follow
            // the order of WorkMode and MergeOrder.
            modeBox = Pick("합치기", "나누기");
            orderBox = Pick("추가한 순서", "파일 이름 순서");
            howBox = Pick(Texts<SplitHow>(Settings.HowText));
            outBox = Pick(Texts<SplitOut>(Settings.OutText));
            saveBox = Pick(Texts<SaveMode>(Settings.SaveText));
            // Text and check changes go through Changed as well, so Settings always follows what
            // is on screen.
            rangeBox.TextChanged += Changed;
            dirBox.TextChanged += Changed;
            openBox.CheckedChanged += Changed;

            list.Columns.Add("파일", 300);
            list.Columns.Add("쪽", 50);
            list.Columns.Add("상태", 70);
            list.Columns.Add("메모", 300);
            LinkLabel help = new LinkLabel { Text = "도움말", AutoSize = true, Margin = new Padding(12, 10, 3, 0) };
            // A failure to open the help link is ignored.
            help.LinkClicked += (s, e) => { try { Process.Start(AppInfo.HelpUrl); } catch { } };
            Button browse = Btn("찾아보기", (s, e) =>
            {
                using (FolderBrowserDialog d = new FolderBrowserDialog())
                    if (d.ShowDialog(this) == DialogResult.OK) dirBox.Text = d.SelectedPath;
            });

            Controls.Add(list);
            Controls.Add(Flow(FlowDirection.LeftToRight, DockStyle.Top,
                new PictureBox { Image = AppInfo.Logo, SizeMode = PictureBoxSizeMode.AutoSize }, help, Caption("작업"), modeBox));
            Controls.Add(Flow(FlowDirection.TopDown, DockStyle.Bottom,
                Flow(FlowDirection.LeftToRight, DockStyle.None, Btn("추가", AddClick), Btn("빼기", RemoveClick),
                    Btn("모두 지우기", (s, e) => { Jobs.Clear(); list.Items.Clear(); })),
                Flow(FlowDirection.LeftToRight, DockStyle.None, Caption("합치기 순서"), orderBox),
                Flow(FlowDirection.LeftToRight, DockStyle.None, Caption("나누기"), howBox, rangeBox, outBox),
                Flow(FlowDirection.LeftToRight, DockStyle.None, Caption("저장 위치"), saveBox, dirBox, browse),
                openBox, describe, startBtn));

            // A stored WinX of -1 means no saved place, so the window is centred.
            if (set.WinX == -1) StartPosition = FormStartPosition.CenterScreen;
            else
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = new Rectangle(set.WinX, set.WinY, set.WinW, set.WinH);
                // Bounds is set before maximizing, so restoring the window returns it to the saved
                // size.
                if (set.WinMax) WindowState = FormWindowState.Maximized;
            }
            startBtn.Click += (s, e) => Start();
            // Fills the controls from the settings; the SelectedIndexChanged events this raises
            // reach Changed while loading is true and are ignored.
            ShowSettings();
        }

        static string[] Texts<T>(Func<T, string> text)
        {
            // Enum.GetValues returns values in ascending numeric order, so text i belongs to combo
            // index i only while the enum values run 0, 1, 2 and so on.
            return Enum.GetValues(typeof(T)).Cast<T>().Select(text).ToArray();
        }

        ComboBox Pick(params string[] items)
        {
            ComboBox c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 170 };
            c.Items.AddRange(items);
            c.SelectedIndexChanged += Changed;
            return c;
        }

        static Button Btn(string text, EventHandler click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += click;
            return b;
        }

        static Label Caption(string text)
        {
            return new Label { Text = text, AutoSize = true, Margin = new Padding(3, 8, 3, 0) };
        }

        static FlowLayoutPanel Flow(FlowDirection dir, DockStyle dock, params Control[] controls)
        {
            FlowLayoutPanel p = new FlowLayoutPanel { FlowDirection = dir, Dock = dock, AutoSize = true, WrapContents = false };
            p.Controls.AddRange(controls);
            return p;
        }

        // 창에서 바뀐 값을 Settings에 넣고 다시 보여 줍니다. 모드를 바꾸면 그 모드의 저장 위치가 보입니다.
        void Changed(object sender, EventArgs e)
        {
            if (loading) return;
            // A mode change sets only Mode, so the save controls then show the stored place of the
            // new mode and the old mode's folder is not copied into it.
            if (sender == modeBox) Set.Mode = (WorkMode)modeBox.SelectedIndex;
            else
            {
                Set.Order = (MergeOrder)orderBox.SelectedIndex;
                Set.How = (SplitHow)howBox.SelectedIndex;
                Set.Range = rangeBox.Text;
                Set.Out = (SplitOut)outBox.SelectedIndex;
                Set.OpenFolder = openBox.Checked;
                // Every other change reads all the controls back and stores the save place under
                // the current mode.
                Set.SetSave(Set.Mode, (SaveMode)saveBox.SelectedIndex, dirBox.Text);
            }
            // Redraws from Settings, for example disabling the output box after How becomes Each
            // and refreshing the description.
            ShowSettings();
        }

        void ShowSettings()
        {
            loading = true;
            modeBox.SelectedIndex = (int)Set.Mode;
            orderBox.SelectedIndex = (int)Set.Order;
            howBox.SelectedIndex = (int)Set.How;
            outBox.SelectedIndex = (int)Set.Out;
            outBox.Enabled = Set.How != SplitHow.Each;
            saveBox.SelectedIndex = (int)Set.SaveOf(Set.Mode);
            // The text is compared before it is assigned, so a box is not rewritten while the user
            // is typing in it.
            if (rangeBox.Text != Set.Range) rangeBox.Text = Set.Range;
            if (dirBox.Text != Set.DirOf(Set.Mode)) dirBox.Text = Set.DirOf(Set.Mode);
            openBox.Checked = Set.OpenFolder;
            describe.Text = Set.Describe();
            loading = false;
        }

        void AddClick(object sender, EventArgs e)
        {
            using (OpenFileDialog d = new OpenFileDialog { Filter = "PDF 파일 (*.pdf)|*.pdf", Multiselect = true })
                if (d.ShowDialog(this) == DialogResult.OK) AddFiles(d.FileNames);
        }

        internal void AddFiles(string[] paths)
        {
            foreach (string path in paths)
            {
                // A file that cannot be opened still gets a row; its page count stays unset and
                // the error message goes into Note.
                Job j = new Job { Path = path, AddIndex = nextIndex++ };
                try { using (PdfDocument doc = PdfWork.Open(path)) j.Pages = doc.PageCount; }
                catch (Exception ex) { j.Note = ex.Message; }
                // Tag links the row back to its Job for removal; turning off item style lets the
                // state cell have its own colour.
                j.Item = new ListViewItem(new[] { Path.GetFileName(path), "", "", "" }) { Tag = j, UseItemStyleForSubItems = false };
                Jobs.Add(j);
                list.Items.Add(j.Item);
                ShowJob(j);
            }
        }

        void RemoveClick(object sender, EventArgs e)
        {
            // The selection is copied into a list first, because removing items changes
            // SelectedItems during the loop.
            foreach (ListViewItem item in list.SelectedItems.Cast<ListViewItem>().ToList())
            {
                Jobs.Remove((Job)item.Tag);
                list.Items.Remove(item);
            }
        }

        void ShowJob(Job j)
        {
            j.Item.SubItems[1].Text = j.Pages < 0 ? "" : j.Pages.ToString();
            j.Item.SubItems[2].Text = StateText[(int)j.State];
            j.Item.SubItems[2].ForeColor = StateColor[(int)j.State];
            j.Item.SubItems[3].Text = j.Note;
        }

        // 시작: 실수면 알려 주고 멈춥니다. 작업 중에 누르면(중지) 지금 파일 다음에서 멈춥니다.
        internal void Start()
        {
            // During a run, a click only sets stop; Run sees it before its next file and marks
            // each remaining job Stopped.
            if (running) { stop = true; return; }
            // The checks run in this order: no files, then a range that ParseRange rejects in
            // range-split mode (for example "3-1"), then a fixed save place with an empty folder.
            string refusal = Jobs.Count == 0 ? "PDF 파일을 추가하세요."
                : Set.Mode == WorkMode.Split && Set.How == SplitHow.Range && PdfWork.ParseRange(Set.Range) == null
                    ? "범위를 확인하세요: " + Set.Range
                : Set.SaveOf(Set.Mode) == SaveMode.Fixed && Set.DirOf(Set.Mode) == "" ? "저장할 폴더를 고르세요."
                : null;
            if (refusal != null) MessageBox.Show(this, refusal, AppInfo.Name);
            else Run(Set.Clone());
        }

        // 창의 스레드에서 한 파일씩 하고, 사이사이 창이 응답하게 합니다.
        void Run(Settings s)
        {
            running = true; stop = false;
            startBtn.Text = "중지";
            // Name order compares file names ordinally and ignores case, so "A.pdf" comes before
            // "b.pdf"; every other case, split included, uses added order.
            List<Job> order = s.Mode == WorkMode.Merge && s.Order == MergeOrder.Name
                ? Jobs.OrderBy(j => Path.GetFileName(j.Path), StringComparer.OrdinalIgnoreCase).ToList()
                : Jobs.OrderBy(j => j.AddIndex).ToList();
            // Every row is reset to waiting first, so states left over from an earlier run are
            // cleared.
            foreach (Job j in order) { j.State = JobState.Wait; ShowJob(j); }
            List<string> written = new List<string>();
            int failed = 0;
            PdfDocument merged = new PdfDocument();
            foreach (Job j in order)
            {
                // Lets pending clicks through, including the stop click that sets stop.
                Application.DoEvents();
                if (stop) { j.State = JobState.Stopped; ShowJob(j); continue; }
                j.State = JobState.Running; j.Note = ""; ShowJob(j);
                Application.DoEvents();
                try
                {
                    if (s.Mode == WorkMode.Split) written.AddRange(PdfWork.Split(j.Path, s));
                    else using (PdfDocument doc = PdfWork.Open(j.Path)) foreach (PdfPage page in doc.Pages) merged.AddPage(page);
                    j.State = JobState.Done;
                }
                catch (Exception ex) { j.State = JobState.Failed; j.Note = ex.Message; failed++; }
                ShowJob(j);
            }
            // The merged file is written only if the run was not stopped and some pages were
            // collected. It is named after the first file in processing order, so merging b.pdf
            // and then A.pdf in added order gives b_merge.pdf.
            if (s.Mode == WorkMode.Merge && !stop && merged.PageCount > 0)
                try
                {
                    string file = Path.Combine(PdfWork.OutDir(order[0].Path, s), Path.GetFileNameWithoutExtension(order[0].Path) + "_merge.pdf");
                    merged.Save(file);
                    written.Add(file);
                }
                catch (Exception ex) { MessageBox.Show(this, ex.Message, AppInfo.Name); }
            running = false;
            startBtn.Text = "시작";
            // This run summary replaces the settings description until the next ShowSettings.
            describe.Text = "저장 " + written.Count + "개 · 실패 " + failed + "개";
            // Opens the folder of the first written file only.
            if (s.OpenFolder && written.Count > 0)
                try { Process.Start(Path.GetDirectoryName(written[0])); } catch { }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // RestoreBounds gives the normal-size rectangle while the window is maximized or
            // minimized, so the next start uses that size.
            Rectangle b = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            Set.WinX = b.X; Set.WinY = b.Y; Set.WinW = b.Width; Set.WinH = b.Height;
            Set.WinMax = WindowState == FormWindowState.Maximized;
            Set.Save();
            base.OnFormClosing(e);
        }
    }
}
