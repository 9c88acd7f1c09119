/*
 * Drives the two PDF viewer controls, CamViewer and iWebPDF2018, hosted in a shown Form over the
 * sample solution's two-page PDF: opening with and without the read-only flag, paging, saving,
 * printing, closing and counting seals. Modal dialogs the viewers raise are answered from
 * Application.Idle by Answering, which also records their titles so a test can assert which prompt
 * appeared. Whether a signing key counts as inserted is set by pointing an environment variable at
 * a key file in the solution's Word directory, or by clearing it. Seal tests check both the
 * viewer's own count and the bytes written back to the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DALMELIO.Core;
using DALMELIO.Core.GEB7ServiceManager;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor.Plugin.Controls;
using Xunit;

namespace DALMELIO.Tests
{
    /// <summary>The two PDF viewers on the stand-in reader controls, driven as DocumentHandle drives them.</summary>
    [Collection("Sln")]
    public class PdfViewerTests
    {
        /// <summary>The sample solution's two-page PDF.</summary>
        static string Pdf() => Path.Combine(TestSln.Open(), "标书", "投标文件.pdf");

        static Form Host(Control viewer)
        {
            // The form is shown modeless so the test keeps running while the viewer is live;
            // disposing it in the caller's using also disposes the viewer it contains.
            var form = new Form { Width = 900, Height = 600 };
            form.Controls.Add(viewer);
            form.Show();
            return form;
        }

        /// <summary>
        /// Single throws when the label is missing or repeated, so a renamed or duplicated tool
        /// fails the test at once rather than clicking the wrong item.
        /// </summary>
        static ToolStripItem Tool(Control viewer, string text) =>
            viewer.Controls.Find("axSPApplication1", true)[0].Controls.OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Text == text);

        /// <summary>Runs act, answering every modal window it opens with result; gives their titles.</summary>
        static List<string> Answering(Action act, DialogResult result = DialogResult.OK)
        {
            var titles = new List<string>();
            // Idle also fires inside the nested message loop of a modal ShowDialog, so this runs
            // while act is still blocked; the last modal form is taken as the one on top, and
            // setting its DialogResult closes it and becomes the value ShowDialog returns.
            EventHandler idle = (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (form == null) return;
                titles.Add(form.Text);
                form.DialogResult = result;
            };
            Application.Idle += idle;
            // The handler is removed in finally, so a later test is never answered by a leftover
            // handler, even when act throws.
            try { act(); }
            finally { Application.Idle -= idle; }
            return titles;
        }

        static void InsertKey(bool inserted) => Environment.SetEnvironmentVariable("DALMELIO_CERTSAFE_KEY",
            inserted ? Path.Combine(SlnService.CurrentSln.WordDir, "certsafe.key") : null);

        [Fact]
        public void CamViewerOpensGoesToPagesAndCloses()
        {
            var file = Pdf();
            var viewer = new CamViewer();
            using (Host(viewer))
            {
                // With the flag set the sign button stays hidden; reopening the same file without
                // it makes the button visible.
                Assert.True(viewer.OpenFile(file, true));
                Assert.False(viewer.Controls.Find("buttonSign", true)[0].Visible);
                Assert.True(viewer.OpenFile(file, false));
                Assert.True(viewer.Controls.Find("buttonSign", true)[0].Visible);
                // On the two-page file CamViewer accepts page 1 but refuses page 2, while an
                // outline entry for page 2 succeeds; the iWebPDF2018 test below accepts 2 and
                // throws for 3, so the two viewers number and reject pages differently.
                Assert.True(viewer.GoToPage(1));
                Assert.False(viewer.GoToPage(2));
                Assert.True(viewer.GoTo(new Outline { page = 2 }));
                Assert.True(viewer.Save());
                Assert.True(viewer.ReLoad());
                var printed = true;
                // printed starts true so the assert proves Print really returned false once its
                // printer dialog was answered with Cancel.
                Assert.Equal(new[] { "选择打印机" }, Answering(() => printed = viewer.Print(), DialogResult.Cancel));
                Assert.False(printed);
                Assert.Equal(0, viewer.GetSealCount());
                Assert.True(viewer.Close());
                // After Close paging fails, and the solution's data path, which is not a PDF,
                // cannot be opened.
                Assert.False(viewer.GoToPage(0));
                Assert.False(viewer.OpenFile(SlnService.CurrentSln.GetDataPath(), false));
            }
        }

        [Fact]
        public void IWebPdfOpensReadOnlyWithoutSealToolsAndSavesBack()
        {
            var file = Pdf();
            var viewer = new iWebPDF2018(true);
            using (Host(viewer))
            {
                Assert.True(viewer.OpenFile(file, true));
                Assert.False(Tool(viewer, "介质盖章").Enabled);
                Assert.True(viewer.OpenFile(file, false));
                Assert.True(Tool(viewer, "介质盖章").Enabled);
                Assert.True(viewer.GoToPage(2));
                // Out-of-range paging throws here, where CamViewer returns false instead.
                Assert.Throws<ArgumentOutOfRangeException>(() => viewer.GoToPage(3));
                var before = File.ReadAllBytes(file);
                Assert.True(viewer.Save());
                // Saving a document that was not changed must leave the file byte for byte as it
                // was.
                Assert.Equal(before, File.ReadAllBytes(file));
                Assert.Equal(0, viewer.GetSealCount());
                Assert.True(viewer.Close());
                Assert.False(viewer.OpenFile(SlnService.CurrentSln.GetDataPath(), false));
            }
        }

        [Fact]
        public void KeySealNeedsTheKeyAndIsSavedIntoThePdf()
        {
            var file = Pdf();
            var viewer = new iWebPDF2018(true);
            using (Host(viewer))
            {
                viewer.OpenFile(file, false);
                viewer.GoToPage(2);
                // Without a key the tool only shows a "提示" message and adds nothing; with the key
                // its "盖章" dialog is answered OK and exactly one seal is added.
                InsertKey(false);
                Assert.Equal(new[] { "提示" }, Answering(() => Tool(viewer, "介质盖章").PerformClick()));
                Assert.Equal(0, viewer.GetSealCount());

                InsertKey(true);
                Assert.Equal(new[] { "盖章" }, Answering(() => Tool(viewer, "介质盖章").PerformClick()));
                Assert.Equal(1, viewer.GetSealCount());
                viewer.Save();
                viewer.Close();
            }
            // A fresh viewer that opens the file read-only still counts the seal, so the seal must
            // have been written into the file and not only held in the view; the raw bytes must
            // also contain that exact Annots entry.
            var reopened = new iWebPDF2018(true);
            Assert.True(reopened.OpenFile(file, true));
            Assert.Equal(1, reopened.GetSealCount());
            Assert.Contains("/Annots [6 0 R]", Encoding.ASCII.GetString(File.ReadAllBytes(file)));
        }

        [Fact]
        public void PhoneSealRefusesWhileAKeyIsInserted()
        {
            var viewer = new iWebPDF2018(false);
            using (Host(viewer))
            {
                viewer.OpenFile(Pdf(), false);
                // The phone seal is refused while a key is present, with the same "提示" prompt the
                // key seal shows when one is absent.
                InsertKey(true);
                Assert.Equal(new[] { "提示" }, Answering(() => Tool(viewer, "手机扫码盖章").PerformClick()));
                InsertKey(false);
                // Without the key the phone seal dialog opens; no phone service answers here, so nothing is sealed.
                Assert.Equal(new[] { "电子签章系统" }, Answering(() => Tool(viewer, "手机扫码盖章").PerformClick()));
                Assert.Equal(0, viewer.GetSealCount());
            }
        }

        [Fact]
        public void CamViewerSealsThroughTheUnifiedClientOnlyWhenConfirmed()
        {
            var file = Pdf();
            // The TEMP\DALMELIO folder is created first, and the vendor and unified-client key
            // variable are set before the viewer exists, so the sign button uses them.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO"));
            new DataModel("标书生成/接口信息").SetValue("统一CA客户端CA厂商", "szonejjm");
            Environment.SetEnvironmentVariable("DALMELIO_UCA_KEY", Path.Combine(SlnService.CurrentSln.WordDir, "key.json"));
            var viewer = new CamViewer();
            using (Host(viewer))
            {
                viewer.OpenFile(file, false);
                var button = (Button)viewer.Controls.Find("buttonSign", true)[0];
                var before = File.ReadAllBytes(file);
                // Console.In supplies the confirmation answer: an empty reader gives no
                // confirmation, so the click must leave the file bytes and seal count unchanged.
                Console.SetIn(new StringReader(""));
                button.PerformClick();
                Assert.Equal(before, File.ReadAllBytes(file));
                Assert.Equal(0, viewer.GetSealCount());

                // "y" confirms, and the stamp must then appear both in the count and as a Stamp
                // annotation in the saved file.
                Console.SetIn(new StringReader("y\n"));
                button.PerformClick();
                Assert.Equal(1, viewer.GetSealCount());
                Assert.Contains("/Subtype /Stamp", Encoding.ASCII.GetString(File.ReadAllBytes(file)));
            }
        }
    }
}
