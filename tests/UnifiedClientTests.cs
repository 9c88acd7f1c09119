using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using DALMELIO.Core.GEB7ServiceManager;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor.Command;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DALMELIO.Tests
{
    /// <summary>The 多CA客户端 steps through the client registered by stubs/setup-registry.sh.</summary>
    [Collection("Sln")]
    public class UnifiedClientTests
    {
        static readonly string Temp = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO");

        static DataModel Open(bool keyInserted, string answers)
        {
            TestSln.Open();
            Directory.CreateDirectory(Temp);
            new DataModel("投标基本信息/投标人基本信息").SetValue("CA类型", "多CA客户端");
            Environment.SetEnvironmentVariable("DALMELIO_UCA_KEY", keyInserted ? Path.Combine(SlnService.CurrentSln.WordDir, "key.json") : null);
            Console.SetIn(new StringReader(answers));
            return new DataModel("标书生成/接口信息");
        }

        static bool Run(DataModel model, string step, ref string msg)
        {
            var config = new XmlDocument().CreateElement("Item");
            foreach (var (name, value) in new[] { ("Type", step), ("Source", "加密密钥"), ("Dest", step + "结果") })
                config.SetAttribute(name, value);
            return new SecurityHandler(config, model, SlnService.CurrentSln.WordDir).Execute(ref msg);
        }

        [Fact]
        public void VendorThenEnvelopeOfTheKeyThroughTheClient()
        {
            var model = Open(true, "y\ny\n");
            string msg = "";
            Assert.True(Run(model, "CA厂商", ref msg), msg);
            Assert.Equal("szonejjm", model.GetValue("CA厂商结果"));
            Assert.Matches("^[0-9A-F]{16}$", model.GetValue("统一CA客户端证书序列号"));
            Assert.Matches("^91350100[0-9A-Z]{10}$", model.GetValue("统一CA客户端社会信用代码"));

            model.SetValue("加密密钥", "RC4-密钥-0123");
            Assert.True(Run(model, "公钥加密", ref msg), msg);
            Assert.Equal("EncryptData.txt", model.GetValue("公钥加密结果"));
            string envelope = Path.Combine(SlnService.CurrentSln.WordDir, "标书", "EncryptData.txt");
            Assert.DoesNotContain("RC4", File.ReadAllText(envelope));
            var info = JObject.Parse(File.ReadAllText(Path.Combine(SlnService.CurrentSln.WordDir, "out_param_file.txt")));
            Assert.Equal(model.GetValue("统一CA客户端证书序列号"), (string)info["no"]);

            // What Decrypt asks of the client (it is not run here: it waits on WPF's MessageBox).
            Assert.Equal("RC4-密钥-0123", Unenvelope(envelope));
        }

        [Fact]
        public void DecliningTheEncryptionQuestionCancels()
        {
            var model = Open(true, "n\n");
            model.SetValue("加密密钥", "abc");
            string msg = "";
            Assert.False(Run(model, "公钥加密", ref msg));
            Assert.Equal("用户已取消文件加密", msg);
        }

        [Fact]
        public void WithoutAKeyTheClientAnswersNothingAndTheVendorStepFails()
        {
            var model = Open(false, "y\n");
            string msg = "";
            Assert.False(Run(model, "CA厂商", ref msg));
            Assert.Equal("", model.GetValue("统一CA客户端证书序列号"));
        }

        static string Unenvelope(string file)
        {
            File.WriteAllText(Path.Combine(Temp, "in_param_file.txt"), "{\"operation\":\"unenvelope_file\"}");
            var request = new JObject { ["in_param_file"] = Path.Combine(Temp, "in_param_file.txt"), ["in_file"] = file, ["out_file"] = Path.Combine(Temp, "out_file.txt"), ["out_param_file"] = Path.Combine(Temp, "out_param_file.txt") };
            string command = (string)Registry.ClassesRoot.OpenSubKey(@"FJGGFWSIGNUU\shell\open\command").GetValue("");
            using (var client = Process.Start(new ProcessStartInfo(command.Split('"')[1], "FJGGFWSIGNUU://" + Convert.ToBase64String(Encoding.Default.GetBytes(request.ToString())) + "/") { UseShellExecute = false }))
                client.WaitForExit();
            return File.ReadAllText(Path.Combine(Temp, "out_file.txt"));
        }
    }
}
