/*
 * Runs the SecurityHandler's 公钥加密 step against the client registered for a protocol. Open copies
 * the sample solution, sets the CA type, points DALMELIO_UCA_KEY at key.json and queues console
 * answers. Run builds the Item config that the handler reads. One test checks the written envelope
 * and the client's out parameters, then unwraps the envelope back to the key. The other test
 * declines the question and expects a cancel.
 */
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

        /// <summary>
        /// The answers string is the standard input for the encryption question: "y\n" goes ahead
        /// and "n\n" cancels.
        /// </summary>
        static DataModel Open(string answers)
        {
            TestSln.Open();
            Directory.CreateDirectory(Temp);
            new DataModel("投标基本信息/投标人基本信息").SetValue("CA类型", "多CA客户端");
            Environment.SetEnvironmentVariable("DALMELIO_UCA_KEY", Path.Combine(SlnService.CurrentSln.WordDir, "key.json"));
            Console.SetIn(new StringReader(answers));
            return new DataModel("标书生成/接口信息");
        }

        static bool Run(DataModel model, string step, ref string msg)
        {
            // Source names the model field that holds the key, and Dest names the field that gets
            // the result file name; for step 公钥加密 that field is 公钥加密结果.
            var config = new XmlDocument().CreateElement("Item");
            foreach (var (name, value) in new[] { ("Type", step), ("Source", "加密密钥"), ("Dest", step + "结果") })
                config.SetAttribute(name, value);
            return new SecurityHandler(config, model, SlnService.CurrentSln.WordDir).Execute(ref msg);
        }

        // The vendor step (CA厂商 → CryptoHelper.GetCAName, the client's get_ca_info) is followed through the code
        // only: its answer handler names WPF's MessageBox, which Mono can't load.
        [Fact]
        public void EnvelopeOfTheKeyThroughTheStoredVendorsClient()
        {
            var model = Open("y\n");
            model.SetValue("统一CA客户端CA厂商", "szonejjm");
            model.SetValue("加密密钥", "RC4-密钥-0123");
            string msg = "";
            Assert.True(Run(model, "公钥加密", ref msg), msg);
            Assert.Equal("EncryptData.txt", model.GetValue("公钥加密结果"));
            string envelope = Path.Combine(SlnService.CurrentSln.WordDir, "标书", "EncryptData.txt");
            // The envelope must not contain the plain key text.
            Assert.DoesNotContain("RC4", File.ReadAllText(envelope));
            var info = JObject.Parse(File.ReadAllText(Path.Combine(SlnService.CurrentSln.WordDir, "out_param_file.txt")));
            Assert.Equal("szonejjm", (string)info["ca_agreement"]);

            // What Decrypt asks of the client (it is not run here: it waits on WPF's MessageBox).
            Assert.Equal("RC4-密钥-0123", Unenvelope("szonejjm", envelope));
        }

        [Fact]
        public void DecliningTheEncryptionQuestionCancels()
        {
            var model = Open("n\n");
            model.SetValue("加密密钥", "abc");
            string msg = "";
            Assert.False(Run(model, "公钥加密", ref msg));
            Assert.Equal("用户已取消文件加密", msg);
        }

        static string Unenvelope(string protocol, string file)
        {
            File.WriteAllText(Path.Combine(Temp, "in_param_file.txt"), "{\"operation\":\"unenvelope_file\"}");
            var request = new JObject { ["in_param_file"] = Path.Combine(Temp, "in_param_file.txt"), ["in_file"] = file, ["out_file"] = Path.Combine(Temp, "out_file.txt"), ["out_param_file"] = Path.Combine(Temp, "out_param_file.txt") };
            // The client is the executable quoted first in the protocol's registered open command.
            string command = (string)Registry.ClassesRoot.OpenSubKey(protocol + @"\shell\open\command").GetValue("");
            using (var client = Process.Start(new ProcessStartInfo(command.Split('"')[1], protocol + "://" + Convert.ToBase64String(Encoding.Default.GetBytes(request.ToString())) + "/") { UseShellExecute = false }))
                client.WaitForExit();
            return File.ReadAllText(Path.Combine(Temp, "out_file.txt"));
        }
    }
}
