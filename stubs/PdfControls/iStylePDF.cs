// Stand-in for the PDF reader control AxiStylePDF.AxSPApplication (type library iStylePDF): opens
// PDF documents, shows a toolbar (built-in save/close/print plus the tools add-ins append, whose
// clicks raise OnToolsClick with the tool's id), and hosts its COM add-ins by ProgID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PdfControls;

namespace iStylePDF
{
    public enum SPDocumentLayout { spSinglePage, spContinuous }

    public interface ISPDocument
    {
        void Save(string path);
    }

    public class SPDocument : ISPDocument
    {
        internal readonly PdfFile File;
        readonly Control view;
        internal SPDocument(PdfFile file, Control view) { File = file; this.view = view; }

        public void Save(string path)
        {
            File.Save(path);
            view.Invalidate();
        }
    }

    public class SPDocuments
    {
        readonly AxiStylePDF.AxSPApplication app;
        internal readonly List<SPDocument> Items = new List<SPDocument>();
        internal SPDocuments(AxiStylePDF.AxSPApplication app) { this.app = app; }

        public ISPDocument ActiveDocument => Items.LastOrDefault();

        public ISPDocument Open(string path)
        {
            var doc = new SPDocument(new PdfFile(path), app);
            Items.Add(doc);
            app.Activate(doc);
            return doc;
        }

        /// <summary>Closes every document; with noSave = false changed documents are saved first.</summary>
        public void CloseAll(bool noSave)
        {
            foreach (var d in Items.Where(d => !noSave && d.File.Modified)) d.Save(d.File.FilePath);
            Items.Clear();
            app.Activate(null);
        }
    }

    public class SPOptions
    {
        readonly Control navBar;
        internal SPOptions(Control navBar) { this.navBar = navBar; }
        public bool NavBarVisible { get { return navBar.Visible; } set { navBar.Visible = value; } }
        // One document view, no tab bar or history here: the settings are kept.
        public bool TabBarVisible { get; set; }
        public bool HistoryEnabled { get; set; }
        public SPDocumentLayout DocumentsLayout { get; set; }
    }

    public class SPCOMAddin
    {
        public object Object { get; internal set; }
    }

    public class SPCOMAddins
    {
        readonly Dictionary<string, SPCOMAddin> addins = new Dictionary<string, SPCOMAddin>(StringComparer.OrdinalIgnoreCase);

        internal void Add(object addin)
        {
            foreach (System.Runtime.InteropServices.ProgIdAttribute a in addin.GetType().GetCustomAttributes(typeof(System.Runtime.InteropServices.ProgIdAttribute), false))
                addins[a.Value] = new SPCOMAddin { Object = addin };
        }

        public SPCOMAddin this[string progId] =>
            addins.TryGetValue(progId, out var a) ? a : throw new ArgumentException("未安装的插件: " + progId);
    }
}

namespace AxiStylePDF
{
    public class _ISPApplicationEvents_OnToolsClickEvent
    {
        public int nIndex;
        public _ISPApplicationEvents_OnToolsClickEvent(int nIndex) { this.nIndex = nIndex; }
    }

    public delegate void _ISPApplicationEvents_OnToolsClickEventHandler(object sender, _ISPApplicationEvents_OnToolsClickEvent e);

    public class AxSPApplication : PdfView
    {
        internal readonly ToolStrip Toolbar = new ToolStrip();
        readonly StatusStrip navBar = new StatusStrip();

        public iStylePDF.SPDocuments Documents { get; }
        public iStylePDF.SPOptions Options { get; }
        public iStylePDF.SPCOMAddins COMAddins { get; } = new iStylePDF.SPCOMAddins();
        public event _ISPApplicationEvents_OnToolsClickEventHandler OnToolsClick;

        public AxSPApplication()
        {
            Documents = new iStylePDF.SPDocuments(this);
            Options = new iStylePDF.SPOptions(navBar);
            Toolbar.Items.Add("保存文档", null, (s, e) => Documents.ActiveDocument?.Save(Document.FilePath));
            Toolbar.Items.Add("关闭文档", null, (s, e) => Documents.CloseAll(true));
            Toolbar.Items.Add("打印", null, (s, e) =>
            {
                try { Document?.Print(null, null, true); }
                catch (Exception ex) { MessageBox.Show(ex.Message, "打印"); }
            });
            navBar.Items.Add("上一页", null, (s, e) => Step(-1));
            navBar.Items.Add("下一页", null, (s, e) => Step(1));
            Controls.Add(navBar);
            Controls.Add(Toolbar);
            COMAddins.Add(new DigitalSignatureAddinLib.SPDigitalSignature(this));
        }

        internal void Activate(iStylePDF.SPDocument doc)
        {
            Document = doc?.File;
            Invalidate();
        }

        internal void RaiseToolsClick(int id) => OnToolsClick?.Invoke(this, new _ISPApplicationEvents_OnToolsClickEvent(id));
    }
}
