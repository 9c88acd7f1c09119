/*
 * Wraps an ActiveX PDF viewer in a user control that opens, reloads, navigates and prints the
 * document whose path is kept in _CurrentFile. OpenFile closes the viewer before loading and
 * records the path that ReLoad, GetSealCount and the sign button later use. The sign button copies
 * the current file to a temp path and builds a JSON request. It Base64-encodes that request into a
 * URL whose scheme comes from the stored CA vendor setting, and launches the program registered
 * for that scheme. It then waits for a result text file and, once the user confirms, replaces the
 * live file with the temp copy. Finally it writes a per-file "signed" flag under the "统一签章" data
 * node, which GetSealCount reads back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DALMELIO.Core;
using DALMELIO.Core.Controls.MessageBox;
using DALMELIO.Core.Util;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor.Util;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

namespace DALMELIO.Extension.MidaDor.Plugin.Controls
{
    public partial class CamViewer : UserControl
    {
        /// <summary>
        /// Empty until an OpenFile call gets past the viewer's open; a failed open leaves the
        /// previous path in place.
        /// </summary>
        public string _CurrentFile = string.Empty;
        public CamViewer()
        {
            InitializeComponent();
            InitCamViewer();
        }

        private void InitCamViewer()
        {
            axCamViewOCX1.bShowToolbar = false;
            axCamViewOCX1.bShowMenu = false;
            axCamViewOCX1.clearInnerCertIsseurName = true;
            axCamViewOCX1.bShowSignInfo = false;
            axCamViewOCX1.bShowSignInAllPageToolBar = false;
            axCamViewOCX1.bShowSignToolbar = false;
            axCamViewOCX1.bShowSignWindow = false;
            //加显示载,否则不显示控件内容.
            axCamViewOCX1.show();
        }

        /// <summary>
        /// Any exception from closeFile becomes false; OpenFile and ReLoad ignore this result, so a
        /// failed close never stops their following open.
        /// </summary>
        public bool Close()
        {
            var b = false;

            try
            {
                axCamViewOCX1.closeFile();
                b = true;
            }
            catch
            {
                b = false;
            }

            return b;
        }

        /// <summary>
        /// Only an exception from reopening _CurrentFile yields false; the Close result is not
        /// checked.
        /// </summary>
        public bool ReLoad()
        {
            var b = false;

            try
            {
                Close();
                axCamViewOCX1.open(_CurrentFile);
                b = true;
            }
            catch
            {
                b = false;
            }

            return b;
        }

        public bool Save()
        {
            return true;
        }

        public bool OpenFile(string filePath, bool readOnly)
        {
            var b = false;
            try
            {
                // Shown first so that a previous read-only open does not leave the sign button
                // hidden for a later editable one.
                panel1.Visible = true;
                if (readOnly)
                {
                    panel1.Visible = false;
                }

                Close();

                axCamViewOCX1.open(filePath);
                // Set only after open returns, so the path always names the last file the viewer
                // accepted.
                _CurrentFile = filePath;
                // Toggles the bookmark pane and then sets its flag to true.
                axCamViewOCX1.showOrHideBookMark();
                axCamViewOCX1.bShowBookMark = true;

                b = true;
            }

            catch
            {
                b = false;
            }

            return b;
        }

        /// <summary>
        /// The page value is passed to gotoPage unchanged, unlike GoTo, which converts from a
        /// 1-based number.
        /// </summary>
        public bool GoToPage(int page)
        {
            var b = false;
            try
            {
                axCamViewOCX1.gotoPage(page);

                b = true;
            }
            catch
            {
                b = false;
            }

            return b;
        }
        public bool GoTo(object dest)
        {
            // Outline pages are 1-based; an outline entry for page 3 sends index 2 to gotoPage.
            // The cast runs outside the try, so a dest that is not an Outline throws instead of
            // returning false.
            var page = (dest as DALMELIO.Core.Outline).page - 1;

            bool b = false;
            try
            {
                axCamViewOCX1.gotoPage(page);
                b = true;
            }
            catch
            {
                b = false;
            }

            return b;
        }

        /// <summary>
        /// True only when the dialog returns OK with a non-empty printer name; cancelling or an
        /// empty name returns false without printing.
        /// </summary>
        public bool Print()
        {
            var b = false;
            try
            {
                var printerName = "";
                var pForm = new SelectPrintForm();
                if (pForm.ShowDialog() == DialogResult.OK)
                {
                    printerName = pForm.printerName;
                    if (!string.IsNullOrEmpty(printerName))
                    {
                        axCamViewOCX1.printPDFFile(printerName, "", true);
                        b = true;
                    }
                }
            }
            catch
            {
                b = false;
            }

            return b;
        }

        private bool SignFile(bool IsSignAllPages)
        {
            return true;
        }

        /// <summary>
        /// Acts as a 0/1 flag. The key is the file name without extension plus "是否签章", prefixed
        /// with "控制价" when the full path contains it. For example, D:\控制价\A.pdf gives the key
        /// 控制价A是否签章. It must match the key built in buttonSign_Click.
        /// </summary>
        public int GetSealCount()
        {
            var model = new DataModel("统一签章");
            if (model.Node == null) return 0;

            var fileName = Path.GetFileNameWithoutExtension(_CurrentFile);
            fileName += "是否签章";
            if (_CurrentFile.Contains("控制价"))
            {
                fileName = "控制价" + fileName;
            }

            var node = model.Node.SelectSingleNode(fileName);
            // Counts as sealed only when the node exists and its Value attribute converts to true.
            if (node != null && node.Attributes["Value"] != null && node.Attributes["Value"].Value.ToSafeBoolean())
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Exact, case-sensitive matches on five vendor values pick their own URL scheme; any other
        /// value, including an empty one, falls back to the last scheme.
        /// </summary>
        private string EncMapSignAgreement(string sEncagreement)
        {
            GEB7Logger.Info(sEncagreement);
            if (sEncagreement.Equals("fjreachjjm"))
            {
                return "fjreach";
            }
            else if (sEncagreement.Equals("KtWebTriggerSigna"))
            {
                return "KtWebTriggerSigna";
            }
            else if (sEncagreement.Equals("EncryptDecryptClientFjsggzy"))
            {
                return "HRTSEAL";
            }
            else if (sEncagreement.Equals("szonejjm"))
            {
                return "szonessp";
            }
            else if (sEncagreement.Equals("SZFileEncFJ"))
            {
                return "SZPdfSealFJ";
            }
            else
            {
                return "FJGGFWCAUU";
            }
        }

        /**
         * 提交CAM
         */
        private void buttonSign_Click(object sender, EventArgs e)
        {
            var url = string.Empty;
            var guid = Guid.NewGuid().ToString();
            // The copy sits under %TEMP%\DALMELIO with a fresh GUID name, so the signing client never
            // writes into the live file and each attempt has its own result files; the finally
            // block deletes them by the same GUID.
            var sNewSrcPDF = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", guid + ".pdf");
            // Sent as upload_url, this folder is where the code then waits for the GUID-named .txt
            // result file.
            var tempFolder = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO");
            var sOutTxtFile = Path.Combine(tempFolder, guid + ".txt");
            try
            {
                // File.Copy needs the DALMELIO temp folder to exist already.
                if (File.Exists(sNewSrcPDF)) File.Delete(sNewSrcPDF);
                File.Copy(_CurrentFile, sNewSrcPDF);
                var jsonObj = new JObject();
                jsonObj.Add("url", sNewSrcPDF);
                jsonObj.Add("upload_url", tempFolder);
                jsonObj.Add("params", "BraleTor");
                jsonObj.Add("is_view", "0");
                jsonObj.Add("is_upload_pdf", "1");
                jsonObj.Add("is_auto_close", "1");
                jsonObj.Add("is_edit", "1");
                jsonObj.Add("is_edit_old", "0");
                jsonObj.Add("is_show_seal", "1");
                var jsKey = jsonObj.ToString();
                GEB7Logger.Info(jsKey);
                // The JSON is turned into Encoding.Default bytes and then into Base64, so the
                // whole request travels as one URL-safe argument after the scheme.
                var byArry = Encoding.Default.GetBytes(jsKey);
                DataModel model = new DataModel("标书生成/接口信息");
                var protocol = TypeExtension.ToSafeString(model.GetValue("统一CA客户端CA厂商"));
                // When no vendor is stored, CryptoHelper is asked, and a non-empty answer saves
                // the vendor, certificate serial and credit code into the model.
                if (protocol.IsNullOrEmpty())
                {
                    protocol = CryptoHelper.GetCAName(String.Empty, String.Empty);
                    if (!protocol.IsNullOrEmpty())
                    {
                        protocol = CryptoHelper.统一CA客户端CA厂商;

                        model.SetValue("统一CA客户端CA厂商", CryptoHelper.统一CA客户端CA厂商);
                        model.SetValue("统一CA客户端证书序列号", CryptoHelper.统一CA客户端证书序列号);
                        model.SetValue("统一CA客户端社会信用代码", CryptoHelper.统一CA客户端社会信用代码);
                    }
                }

                // Re-reads the vendor from the model, so a value saved just above takes effect and
                // the earlier protocol assignment is replaced.
                protocol = EncMapSignAgreement(TypeExtension.ToSafeString(model.GetValue("统一CA客户端CA厂商")));
                url = protocol + "://" + Convert.ToBase64String(byArry);
                GEB7Logger.Info(url);

                // The scheme is looked up under HKEY_CLASSES_ROOT in the 32-bit view; if it is not
                // registered, nothing is launched, but the wait and prompt below still run.
                RegistryKey registryRoot = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Registry32);
                RegistryKey subKey = registryRoot.OpenSubKey(protocol, false);
                if (subKey != null)
                {
                    // Uses the "URL Protocol" value as the executable. When it is empty, the code
                    // takes the shell\open\command default instead, strips the quotes and cuts at
                    // the last space. For example, "C:\app\s.exe" "%1" becomes C:\app\s.exe.
                    var fileName = TypeExtension.ToSafeString(subKey.GetValue("URL Protocol"));

                    if (fileName.Equals(""))
                    {
                        fileName = TypeExtension.ToSafeString(subKey.OpenSubKey("shell").OpenSubKey("open").OpenSubKey("command").GetValue(""));
                        fileName = fileName.Replace("\"", "");
                        fileName = fileName.Substring(0, fileName.LastIndexOf(" "));
                    }


                    DALMELIO.Core.WinAPI.Shell32.ShellExecute(IntPtr.Zero, "open", fileName, url, null, DALMELIO.Core.WinAPI.Shell32.ShowWindowCommands.Normal);
                }

                // Polls once a second for up to ten tries, about ten seconds on the UI thread,
                // then goes on to the prompt whether or not the result file appeared.
                int step = 0;
                while (step < 10 && !File.Exists(sOutTxtFile))
                {
                    Thread.Sleep(1000);
                    step++;
                }

                var isSigned = false;
                // On Yes, the live file is swapped only if the result file exists. It is closed in
                // DocumentHelper, deleted, replaced by the temp copy and reopened both there and
                // in this viewer.
                MessageInfo.Question("请检查是否已完成签章，如已完成请点击【是】！", () =>
                {
                    if (File.Exists(sOutTxtFile))
                    {
                        DocumentHelper.CloseFile(_CurrentFile);
                        File.Delete(_CurrentFile);
                        File.Copy(sNewSrcPDF, _CurrentFile);
                        DocumentHelper.OpenFile(_CurrentFile, null);
                        OpenFile(_CurrentFile, false);
                        isSigned = true;
                    }
                    else
                    {
                        MessageInfo.Fail("未检测的签章文件，请重新签章");
                    }
                }, () =>
                {
                    MessageInfo.Fail("未检测的签章文件，请重新签章");
                });
                // Reads the flag set in the Yes callback; without a completed swap, no seal entry
                // is written.
                if (!isSigned) return;
                if (File.Exists(sOutTxtFile))
                {
                    // Creates the "统一签章" element under the document root when it is missing, so
                    // the DataModel built below has a node to search and append to.
                    var seal = new DataModel((string)null).GNode().SelectSingleNode("统一签章");
                    if (seal == null)
                    {
                        var element = new DataModel((string)null).GDoc().CreateElement("统一签章");
                        new DataModel((string)null).GDoc().DocumentElement.AppendChild(element);
                    }

                    model = new DataModel("统一签章");
                    // Builds the same key that GetSealCount reads, including the "控制价" prefix
                    // rule.
                    var fileName = Path.GetFileNameWithoutExtension(_CurrentFile);
                    fileName += "是否签章";
                    if (_CurrentFile.Contains("控制价"))
                    {
                        fileName = "控制价" + fileName;
                    }

                    seal = model.Node.SelectSingleNode(fileName);
                    // A new entry is created with Value "true"; an existing one is set to "true".
                    if (seal == null)
                    {
                        var element = new DataModel((string)null).GDoc().CreateElement(fileName);
                        element.SetAttribute("Value", "true");
                        seal = model.Node.AppendChild(element);
                    }
                    else
                    {
                        seal.Attributes["Value"].Value = "true";
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early return and exceptions. It deletes the
                // temp copy and the GUID-named .pdf.pdf, .txt and .edc outputs.
                if (File.Exists(sNewSrcPDF)) File.Delete(sNewSrcPDF);
                var sOutFile = sNewSrcPDF + ".pdf";
                if (File.Exists(sOutFile)) File.Delete(sOutFile);
                if (File.Exists(sOutTxtFile)) File.Delete(sOutTxtFile);
                sOutFile = Path.Combine(tempFolder, guid + ".edc");
                if (File.Exists(sOutFile)) File.Delete(sOutFile);
            }
        }
    }
}
