// Stand-in for AxCamView.AxCamViewOCX, the PDF viewer control of the unified CA client: opens a
// PDF file, pages through it with a bookmark list and prints it. Signing is not done here.
using System;
using System.Linq;
using System.Windows.Forms;
using PdfControls;

namespace AxCamView
{
    public class AxCamViewOCX : PdfView
    {
        readonly ListBox bookmarks = new ListBox { Dock = DockStyle.Left, Width = 100, Visible = false };
        readonly ToolStrip toolbar = new ToolStrip();
        bool shown;

        public AxCamViewOCX()
        {
            bookmarks.SelectedIndexChanged += (s, e) => { if (bookmarks.SelectedIndex >= 0) gotoPage(bookmarks.SelectedIndex); };
            toolbar.Items.Add("上一页", null, (s, e) => Step(-1));
            toolbar.Items.Add("下一页", null, (s, e) => Step(1));
            Controls.Add(bookmarks);
            Controls.Add(toolbar);
        }

        public bool bShowToolbar { get { return toolbar.Visible; } set { toolbar.Visible = value; } }
        public bool bShowBookMark { get { return bookmarks.Visible; } set { bookmarks.Visible = value; } }
        // Signing UI switches: this stand-in has no signing UI, it keeps the settings.
        public bool bShowMenu { get; set; }
        public bool clearInnerCertIsseurName { get; set; }
        public bool bShowSignInfo { get; set; }
        public bool bShowSignInAllPageToolBar { get; set; }
        public bool bShowSignToolbar { get; set; }
        public bool bShowSignWindow { get; set; }

        protected override bool Showing => shown;

        /// <summary>Starts drawing the document; nothing is shown before.</summary>
        public void show()
        {
            shown = true;
            Invalidate();
        }

        public void open(string path)
        {
            Document = new PdfFile(path);
            bookmarks.Items.Clear();
            bookmarks.Items.AddRange(Enumerable.Range(1, Document.PageCount).Select(i => (object)("第" + i + "页")).ToArray());
            Invalidate();
        }

        public void closeFile()
        {
            Document = null;
            bookmarks.Items.Clear();
            Invalidate();
        }

        public void showOrHideBookMark() => bShowBookMark = !bShowBookMark;

        public void gotoPage(int page) => GoTo(page);

        public void printPDFFile(string printerName, string pages, bool wait)
        {
            if (Document == null) throw new InvalidOperationException("没有打开的文件");
            Document.Print(printerName, pages, wait);
        }
    }
}
