// The plug-in's start: does the host's part and no more. Opens a solution folder, runs LaunchCmd,
// performs one host action, prints what came back and runs CloseCmd.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DALMELIO.Core;
using DALMELIO.Core.GEB7ServiceManager;
using DALMELIO.Core.Security;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor;
using DALMELIO.Extension.MidaDor.Plugin.Controls;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: DALMELIO.Example.exe <solution folder> <sync|security|decrypt|verify|caname|checkbq|pdf> [args]");
            return 2;
        }
        string dir = Path.GetFullPath(args[0]);
        Environment.CurrentDirectory = dir;
        SlnService.CurrentSln = new Sln(dir);
        SlnService.SlnType = SlnEnum.投标文件制作;
        new LaunchCmd().Run();
        bool ok = Run(args[1], args.Skip(2).Select(a => Path.IsPathRooted(a) ? a : Path.GetFullPath(a)).ToArray(), dir);
        new CloseCmd().Run();
        return ok ? 0 : 1;
    }

    static bool Run(string action, string[] a, string dir)
    {
        string msg = "";
        ISecurityHandler handler = SecurityHelper.Provider.CreateHandler();
        switch (action)
        {
            case "sync":
                SlnService.SaveSln();
                Console.WriteLine("synced: " + SlnService.CurrentSln.GetDataPath());
                return true;
            case "security":
                return Security(a[0], dir);
            case "decrypt":
                bool decrypted = handler.Decrypt(a[0], a[1], a[2], ref msg);
                Console.WriteLine("decrypt: " + decrypted + " " + msg);
                return decrypted;
            case "verify":
                bool verified = handler.VerifySign(a[0], a[1], ref msg);
                Console.WriteLine("verify: " + verified + " " + msg);
                return verified;
            case "caname":
                string name = handler.GetCAName(null, "CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE");
                if (name != "")
                {
                    SlnService.SaveSln(); // the bid is saved: SyncDataXmlHandler stores the chosen method
                }
                Console.WriteLine("caname: " + name + " (" + SelectCA.CAType + ")");
                return name != "";
            case "checkbq":
                bool checkedBq = new CheckBQItem().Excute(a.Cast<object>().ToArray());
                Console.WriteLine("checkbq: " + checkedBq + ", 清单是否被篡改=" + new DataModel("标书生成/接口信息").GetValue("清单是否被篡改"));
                return checkedBq;
            case "pdf":
                return Pdf(a[0], a.Length > 1);
        }
        Console.WriteLine("unknown action " + action);
        return false;
    }

    /// <summary>Runs each step of the list with the model the list names, stops at the first failure, then packs CAInfo.xml.</summary>
    static bool Security(string stepsFile, string dir)
    {
        XmlDocument steps = new XmlDocument();
        steps.Load(stepsFile);
        DataModel model = new DataModel(steps.DocumentElement.GetAttribute("Model"));
        foreach (XmlElement step in steps.DocumentElement.ChildNodes.OfType<XmlElement>())
        {
            string msg = "";
            bool ok = SecurityHelper.Provider.CreateHandler(step, model, dir).Execute(ref msg);
            Console.WriteLine(step.GetAttribute("Type") + ": " + ok + " " + msg + (step.HasAttribute("Dest") ? " -> " + model.GetValue(step.GetAttribute("Dest")) : ""));
            if (!ok)
            {
                return false;
            }
        }
        SlnService.CurrentSln.SaveData();
        string caInfo = Path.Combine(dir, steps.DocumentElement.GetAttribute("CAInfo"));
        new XmlDocument { InnerXml = $"<CAInfo><CA厂商>{model.GetValue("CA厂商")}</CA厂商><MD5>{model.GetValue("MD5")}</MD5>"
            + $"<签名证书内容>{model.GetValue("签名证书内容")}</签名证书内容><文件数字信息><数字签名>{model.GetValue("数字签名")}</数字签名>"
            + $"<数字信封>{model.GetValue("数字信封")}</数字信封></文件数字信息></CAInfo>" }.Save(caInfo);
        Console.WriteLine("CAInfo: " + caInfo);
        return true;
    }

    /// <summary>Shows the viewer of the solution's CA method in a plain window.</summary>
    static bool Pdf(string file, bool readOnly)
    {
        PdfModel model = new PdfModel(SelectCA.CAType);
        Control viewer = (Control)model.View ?? (Control)model.ViewUnify ?? (Control)model.ViewWebPDF ?? model.WebPDF2018;
        if (viewer == null)
        {
            Console.WriteLine("pdf: no viewer for " + SelectCA.CAType);
            return false;
        }
        Form form = new Form { Text = file, Width = 1000, Height = 750 };
        viewer.Dock = DockStyle.Fill;
        form.Controls.Add(viewer);
        form.Shown += (s, e) =>
        {
            if (viewer is CamViewer cam) cam.OpenFile(file, readOnly); else ((iWebPDF2018)viewer).OpenFile(file, readOnly);
        };
        form.FormClosing += (s, e) =>
            Console.WriteLine("pdf: seals " + (viewer is CamViewer cam ? cam.GetSealCount() : ((iWebPDF2018)viewer).GetSealCount()));
        Application.Run(form);
        return true;
    }
}
