// Stand-in for the PDF reader's signature add-in (DigitalSignatureAddinLib.SPDigitalSignature):
// appends tools to the reader's toolbar, enables/hides tools, counts the seals of the open document
// and seals a page through its seal dialog with the key the key library sees (see SealKey).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AxiStylePDF;
using PdfControls;

namespace DigitalSignatureAddinLib
{
    public interface ISPDigitalSignature
    {
        bool ShowMenus { get; set; }
        bool ShowSigns { get; set; }
        bool ShowPostil { get; set; }
        bool ShowMarks { get; set; }
        int isOpen { get; }
        int CurPage { get; set; }
        void AppendToolsEx(string id, string caption, string pngBase64);
        void EnableTools(string name, int level);
        void EnableUserTools(string ids, bool enable);
        int SignatureCount();
        bool HasHardKey();
        void KGLogoutByiWebAuth();
        void ClearFieldByName();
        void SetFieldByName(string name, string value);
        void SetSignatureParam(string name, string value, string extra);
        void ShowSignDlg(int mode);
    }

    [ProgId("KingGrid.iWebPDF2015")]
    public class SPDigitalSignature : ISPDigitalSignature
    {
        readonly AxSPApplication app;
        readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        readonly Dictionary<string, string> signParams = new Dictionary<string, string>();
        SealKey login;

        internal SPDigitalSignature(AxSPApplication app) { this.app = app; }

        PdfFile Doc => app.Document ?? throw new InvalidOperationException("没有打开的文档");

        // Menus, signature list and annotation panes the real add-in adds; this one has none of them.
        public bool ShowMenus { get; set; }
        public bool ShowSigns { get; set; }
        public bool ShowPostil { get; set; }
        /// <summary>Whether the view shows the seal count.</summary>
        public bool ShowMarks { get { return app.ShowSeals; } set { app.ShowSeals = value; app.Invalidate(); } }

        public int isOpen => app.Document == null ? 0 : 1;

        /// <summary>1-based page shown.</summary>
        public int CurPage
        {
            get { return Doc.CurrentPage + 1; }
            set { app.GoTo(value - 1); }
        }

        public void AppendToolsEx(string id, string caption, string pngBase64)
        {
            var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(pngBase64)));
            var n = int.Parse(id);
            app.Toolbar.Items.Add(new ToolStripButton(caption, image, (s, e) => app.RaiseToolsClick(n)) { Name = id });
        }

        /// <summary>Level of a built-in tool by its caption: 0 enabled, 1 disabled, 2 hidden.</summary>
        public void EnableTools(string name, int level)
        {
            foreach (var item in app.Toolbar.Items.Cast<ToolStripItem>().Where(i => i.Text == name))
            {
                item.Enabled = level == 0;
                item.Visible = level < 2;
            }
        }

        /// <summary>Enables the appended tools with the given ids, separated by ';'.</summary>
        public void EnableUserTools(string ids, bool enable)
        {
            foreach (var id in ids.Split(';'))
                foreach (var item in app.Toolbar.Items.Find(id, false)) item.Enabled = enable;
        }

        public int SignatureCount() => app.Document?.SealCount ?? 0;

        public bool HasHardKey() => SealKey.User(new RS_CertSafeLib.RS_CertSafeClass()) != null;

        public void KGLogoutByiWebAuth() => login = null;

        public void ClearFieldByName() => fields.Clear();

        public void SetFieldByName(string name, string value) => fields[name] = value;

        public void SetSignatureParam(string name, string value, string extra) => signParams[name] = value;

        /// <summary>
        /// The seal dialog: choose the page and confirm; the seal is signed by the key logged in
        /// (logging in with the inserted key when SignByCalibrary is "1"). Other signers (the phone
        /// service) are not reachable here, which the dialog reports instead of sealing.
        /// </summary>
        public void ShowSignDlg(int mode)
        {
            var doc = Doc;
            if (signParams.TryGetValue("SignByCalibrary", out var byKey) && byKey == "1")
                login = login ?? SealKey.Inserted() ?? throw new InvalidOperationException("未检测到签章介质");
            else
                login = null;
            var title = fields.TryGetValue("title", out var t) ? t : "盖章";
            using (var form = new Form { Text = title, Width = 320, Height = 160, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                var page = new NumericUpDown { Minimum = 1, Maximum = doc.PageCount, Value = doc.CurrentPage + 1, Left = 90, Top = 40 };
                var ok = new Button { Text = "盖章", DialogResult = DialogResult.OK, Left = 60, Top = 80, Enabled = login != null };
                var cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Left = 160, Top = 80 };
                form.Controls.Add(new Label { Text = login != null ? "签章人: " + login.Holder : "手机签章服务不可用，无法盖章", Left = 10, Top = 10, Width = 290 });
                form.Controls.Add(new Label { Text = "页码:", Left = 10, Top = 42, Width = 70 });
                form.Controls.AddRange(new Control[] { page, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK || login == null) return;
                doc.AddSeal((int)page.Value - 1, login.Holder, login.Serial, login.Sign(doc.Bytes));
            }
            app.Invalidate();
        }
    }
}
