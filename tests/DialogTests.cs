/*
 * Drives the extension's modal dialogs from xUnit by a WinForms timer that finds and clicks
 * controls by Text or Name while ShowDialog blocks, then checks the dialog results and the static
 * CA selection they leave behind. Answer must be started before the dialog opens, because
 * ShowDialog does not return until the dialog closes, and the using block disposes the timer
 * afterwards. WithKey points an environment variable at a fresh temporary path for the length of
 * one call only. The "Sln" collection makes these tests run one after another with the other
 * classes sharing that solution state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor;
using DALMELIO.Extension.MidaDor.Command;
using Xunit;
using CA = DALMELIO.Extension.MidaDor.SelectCA.CA方式类型;

namespace DALMELIO.Tests
{
    [Collection("Sln")]
    public class DialogTests
    {
        /// <summary>
        /// Yields every descendant depth-first, each control before its own children, so a button
        /// nested inside a panel is still found.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>Clicks, in order, the controls of the open dialogs whose Text or Name is given; gives up (closing them) after 10 s.</summary>
        static Timer Answer(params string[] targets)
        {
            // Targets are consumed in order: a later one is only searched for after the earlier
            // one was clicked, so a second dialog opened by the first click, such as a vendor
            // choice after a method choice, is answered in turn.
            var queue = new Queue<string>(targets);
            var timer = new Timer { Interval = 50 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                var forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
                // At 50 ms a tick, 200 ticks is the 10 s limit; if targets are still left then,
                // every visible form is closed so the blocked ShowDialog returns and the test
                // fails on its assert instead of hanging.
                if (queue.Count == 0 || ++ticks > 200)
                {
                    timer.Stop();
                    if (queue.Count > 0) forms.ForEach(f => f.Close());
                    return;
                }
                // Peek, not Dequeue, keeps the target queued until a visible match exists; ticks
                // that run before the dialog has appeared simply return.
                var c = forms.SelectMany(All).FirstOrDefault(x => x.Visible && (x.Text == queue.Peek() || x.Name == queue.Peek()));
                if (c == null) return;
                queue.Dequeue();
                // Buttons are clicked through PerformClick; other controls, such as the picture
                // box named pic_close, have no public click method, so the protected
                // Control.OnClick is invoked by reflection to raise their Click event.
                if (c is IButtonControl b) b.PerformClick();
                else typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void AreaSelect_Close_Cancels()
        {
            using (Answer("pic_close"))
            using (var f = new frmAreaSelect())
                Assert.Equal(DialogResult.Cancel, f.ShowDialog());
        }

        [Theory]
        [InlineData("true", true)]
        [InlineData("false", false)]
        public void SelectBid_CanExecute_FollowsMultiBidSetting(string multi, bool expected)
        {
            TestSln.Open();
            // The setting is stored as the strings "true" or "false", and the command's CanExecute
            // is expected to follow whichever was written last.
            new DataModel("设置").SetValue("是否多标段", multi);
            Assert.Equal(expected, new Commands().GetCommand("选择标段").CanExecute(null));
        }

        static string WithKey(string variable, Func<string> run)
        {
            // A new Guid per call gives each run its own key path; the finally block clears the
            // variable even when run throws, and File.Delete does nothing when no file was written
            // at that path.
            string key = Path.Combine(Path.GetTempPath(), "dlgkey" + Guid.NewGuid().ToString("N") + ".json");
            Environment.SetEnvironmentVariable(variable, key);
            try { return run(); }
            finally { Environment.SetEnvironmentVariable(variable, null); File.Delete(key); }
        }

        [Fact]
        public void GetCAName_FJCA_GivesHolderWithoutParenthesis()
        {
            using (Answer("瑞证通"))
                Assert.Equal("某某建设有限公司", WithKey("DALMELIO_CERTSAFE_KEY", () => new SecurityHandler().GetCAName(null, "CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE")));
            // The chosen method is read after the dialog has closed, so it must persist in the
            // static CATypeClass field rather than in the dialog.
            Assert.Equal(CA.瑞证通, CATypeClass.选择的CA方式);
        }

        [Fact]
        public void GetCAName_BianLiQian_SetsVendor()
        {
            // The first click picks the method and the second picks the vendor in the dialog that
            // follows; the vendor choice is expected to set both the vendor name and
            // SelectCA.CA_Code.
            using (Answer("便利签", "西部CA"))
                Assert.Equal("某某建设有限公司", WithKey("DALMELIO_RH_KEY", () => new SecurityHandler().GetCAName(null, null)));
            Assert.Equal(CA.便利签, CATypeClass.选择的CA方式);
            Assert.Equal("西部CA", CATypeClass.RHCA_Name);
            Assert.Equal("KINSEC", SelectCA.CA_Code);
        }

        [Fact]
        public void GetCAName_Cancel_GivesEmpty()
        {
            using (Answer("取消"))
                Assert.Equal("", new SecurityHandler().GetCAName(null, null));
            Assert.Equal(CA.空, CATypeClass.选择的CA方式);
        }

        [Fact]
        public void GetCAName_VendorCancel_GivesEmpty()
        {
            // Cancelling at the second dialog must undo the method picked in the first, leaving
            // CA.空 as a plain cancel does.
            using (Answer("便利签", "取消"))
                Assert.Equal("", new SecurityHandler().GetCAName(null, null));
            Assert.Equal(CA.空, CATypeClass.选择的CA方式);
        }
    }
}
