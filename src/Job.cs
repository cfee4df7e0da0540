/*
 * Mutable per-file record with no behavior, where Note starts as an empty string.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PdfMnS
{
    // 結合リストの1件ぶん。ファイル名と順番と状態を持つ。
    class Job
    {
        public string Path;
        public int AddIndex;
        public JobState State;
        public int Pages = -1;          // 総ページ数。数えるまで -1
        public string Note = "";
        public Bitmap Thumb;
        public ListViewItem Item;
    }
}
