// Part of the stand-ins for the PDF reader controls (AxCamView.AxCamViewOCX, AxiStylePDF.AxSPApplication):
// what they share as plain WinForms controls (no ActiveX here): the saved OcxState, design-time
// init, and a page view that shows the open file, its page and its seals.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PdfControls
{
    public abstract class PdfView : Control, ISupportInitialize
    {
        internal PdfFile Document;
        internal bool ShowSeals = true;

        /// <summary>The persisted control state from the form's resources; null = defaults.</summary>
        public AxHost.State OcxState { get; set; }

        public void BeginInit() { }
        public void EndInit() { }

        protected PdfView()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            BackColor = Color.Gray;
        }

        protected virtual bool Showing => true;

        /// <summary>Goes to the 0-based page; out of range throws.</summary>
        internal void GoTo(int index)
        {
            (Document ?? throw new InvalidOperationException("没有打开的文件")).CurrentPage = index;
            Invalidate();
        }

        /// <summary>The previous/next page buttons: no move past the ends.</summary>
        internal void Step(int delta)
        {
            if (Document != null && Document.CurrentPage + delta >= 0 && Document.CurrentPage + delta < Document.PageCount)
                GoTo(Document.CurrentPage + delta);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!Showing || Document == null) return;
            var area = ClientRectangle;
            foreach (Control c in Controls)
            {
                if (!c.Visible) continue;
                if (c.Dock == DockStyle.Top) { area.Y += c.Height; area.Height -= c.Height; }
                else if (c.Dock == DockStyle.Bottom) area.Height -= c.Height;
                else if (c.Dock == DockStyle.Left) { area.X += c.Width; area.Width -= c.Width; }
            }
            var page = new Rectangle(area.X + area.Width / 2 - 150, area.Y + 10, 300, 420);
            e.Graphics.FillRectangle(Brushes.White, page);
            var text = Path.GetFileName(Document.FilePath) + "\n第 " + (Document.CurrentPage + 1) + " / " + Document.PageCount +
                       " 页" + (ShowSeals ? "\n印章: " + Document.SealCount : "") + (Document.Modified ? "\n(未保存)" : "");
            e.Graphics.DrawString(text, Font, Brushes.Black, page);
        }
    }
}
