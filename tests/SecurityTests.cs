/*
 * Runs the security provider's step lists for each CA method against key files named by
 * environment variables, then checks decryption, signature verification and failure messages. Open
 * writes a minimal Data.xml with the chosen CA类型 into a new temporary folder, adds a 200000-byte
 * random bid.zip and points each key variable at the shared key directory. Steps write their
 * results into the 标书生成/接口信息 model, which CAInfo serializes into the XML that Decrypt and
 * VerifySign read back. Dispose restores the saved variables and deletes the folder after each
 * test, since xUnit builds a new instance for every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DALMELIO.Core;
using DALMELIO.Core.GEB7ServiceManager;
using DALMELIO.Core.Util;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor;
using DALMELIO.Extension.MidaDor.Command;
using DALMELIO.Extension.MidaDor.Util;
using Xunit;

namespace DALMELIO.Tests
{
    /// <summary>Security steps, decryption and signature checks per CA method, against the device stand-ins.</summary>
    [Collection("Sln")]
    public class SecurityTests : IDisposable
    {
        static readonly string[] Variables = { "DALMELIO_CERTSAFE_KEY", "DALMELIO_SQYTYCA_KEY", "DALMELIO_RH_KEY" };
        /// <summary>
        /// Created once for the whole class; because Open always uses the prefix "a", every test
        /// resolves to the same key file names, while other.json gives a different key.
        /// </summary>
        static readonly string Keys = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dalmelio-keys-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Order matters: 公钥加密 reads the 密钥 value written by 加密密钥, and the RC4 step encrypts
        /// bid.zip with that same key, so moving a step ahead of its source would break the chain.
        /// </summary>
        const string EncryptSteps = "<Step Type='CA厂商' Dest='CA厂商'/><Step Type='锁硬件序列号' Dest='锁号'/>"
            + "<Step Type='签名证书序列号' Dest='签名序列号'/><Step Type='加密证书序列号' Dest='加密序列号'/>"
            + "<Step Type='签名公钥' Dest='签名公钥'/><Step Type='加密公钥' Dest='加密公钥'/><Step Type='加密密钥' Dest='密钥'/>"
            + "<Step Type='公钥加密' Source='密钥' Dest='数字信封'/><Step Type='RC4加密' Source='bid.zip' Dest='bid.enc' Key='密钥'/>";
        const string SignSteps = "<Step Type='CA厂商' Dest='CA厂商'/><Step Type='公钥签名' Source='bid.zip' Dest='数字签名'/>";

        /// <summary>
        /// Captured when each test instance is built, so Dispose can put back whatever values the
        /// process had before the test.
        /// </summary>
        readonly string[] saved = Variables.Select(Environment.GetEnvironmentVariable).ToArray();
        string dir;
        DataModel model;

        /// <summary>
        /// The third value picks the attribute or element form of the CA info file, so both layouts
        /// are exercised across the methods.
        /// </summary>
        public static TheoryData<string, string, bool> CAs => new TheoryData<string, string, bool>
        {
            { "瑞证通", "瑞证通", false },
            { "手机移动证书", "手机移动证书", true },
            { "省企业统一CA", "省企业统一CA", false },
            { "便利签", "融合_FJREACH", true },
        };

        public void Dispose()
        {
            for (int i = 0; i < Variables.Length; i++) Environment.SetEnvironmentVariable(Variables[i], saved[i]);
            if (dir != null) Directory.Delete(dir, true);
        }

        void Open(string ca, string key = "a")
        {
            // Each variable gets its own file, for example the prefix "a" and DALMELIO_RH_KEY give
            // aDALMELIO_RH_KEY.json inside Keys.
            foreach (string v in Variables) Environment.SetEnvironmentVariable(v, Path.Combine(Keys, key + v + ".json"));
            dir = Path.Combine(Path.GetTempPath(), "dalmelio-sec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "GEFile"));
            File.WriteAllText(Path.Combine(dir, "GEFile", "Data.xml"), "<DALMELIO><投标基本信息><投标人基本信息 CA类型='" + ca
                + "' 便利签CA类型='瑞术CA'/></投标基本信息><标书生成><接口信息 CA签名密钥类型='CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE'"
                + " CA加密密钥类型='CAPICOM_DATA_ENCIPHERMENT_KEY_USAGE'/></标书生成></DALMELIO>");
            var bytes = new byte[200000];
            // The fixed seed 7 makes bid.zip the same bytes on every run.
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(dir, "bid.zip"), bytes);
            // The solution and its type are static; the model is created afterwards so it reads
            // this solution's data.
            SlnService.CurrentSln = new Sln(dir);
            SlnService.SlnType = SlnEnum.投标文件制作;
            model = new DataModel("标书生成/接口信息");
        }

        void Prepare(string ca, string vendor, string steps)
        {
            Open(ca);
            Assert.True(Run(steps, out string msg), msg);
            Assert.Equal(vendor, model.GetValue("CA厂商"));
        }

        /// <summary>Runs a steps list as the host does: one handler per step, stopping at the first failure.</summary>
        bool Run(string steps, out string msg)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Steps>" + steps + "</Steps>");
            msg = "";
            // Stops at the first step that fails, leaving msg with that step's message.
            foreach (XmlElement step in doc.DocumentElement.ChildNodes)
            {
                if (!new SecurityProvider().CreateHandler(step, model, dir).Execute(ref msg)) return false;
            }
            return true;
        }

        string CAInfo(bool attributes)
        {
            string V(string name) => model.GetValue(name);
            string common = "<CA厂商>" + V("CA厂商") + "</CA厂商><MD5>" + V("MD5") + "</MD5><签名证书内容>" + V("签名证书内容") + "</签名证书内容>";
            // With attributes the envelope and signature sit as attributes of 文件数字信息 under a CA信息
            // root; otherwise they are child elements under a CAInfo root.
            string xml = attributes
                ? "<CA信息>" + common + "<文件数字信息 数字信封='" + V("数字信封") + "' 数字签名='" + V("数字签名") + "'/></CA信息>"
                : "<CAInfo>" + common + "<文件数字信息><数字信封>" + V("数字信封") + "</数字信封><数字签名>" + V("数字签名") + "</数字签名></文件数字信息></CAInfo>";
            string file = Path.Combine(dir, "CAInfo.xml");
            File.WriteAllText(file, xml);
            return file;
        }

        string Decrypt(bool attributes, out bool ok)
        {
            string message = "", output = Path.Combine(dir, "out.zip");
            // Uses the provider's parameterless handler; the decrypted output always goes to
            // out.zip, which the failure tests expect not to exist.
            ok = new SecurityProvider().CreateHandler().Decrypt(Path.Combine(dir, "bid.enc"), output, CAInfo(attributes), ref message);
            return message;
        }

        [Theory, MemberData(nameof(CAs))]
        public void EncryptThenDecrypt(string ca, string vendor, bool attributes)
        {
            Prepare(ca, vendor, EncryptSteps);
            foreach (string name in new[] { "锁号", "签名序列号", "加密序列号", "签名公钥", "加密公钥", "数字信封" }) Assert.NotEmpty(model.GetValue(name));
            // Signing and encryption serials must differ, showing the two certificates are read
            // separately.
            Assert.NotEqual(model.GetValue("签名序列号"), model.GetValue("加密序列号"));
            byte[] plain = File.ReadAllBytes(Path.Combine(dir, "bid.zip"));
            Assert.NotEqual(plain, File.ReadAllBytes(Path.Combine(dir, "bid.enc")));

            string msg = Decrypt(attributes, out bool ok);
            Assert.True(ok, msg);
            Assert.Equal(plain, File.ReadAllBytes(Path.Combine(dir, "out.zip")));
        }

        [Theory, MemberData(nameof(CAs))]
        public void SignThenVerify(string ca, string vendor, bool attributes)
        {
            Prepare(ca, vendor, SignSteps);
            string file = Path.Combine(dir, "bid.zip"), caInfo = CAInfo(attributes);
            // The MD5 that the sign steps store must match FileHelper's hash of the same file.
            Assert.Equal(FileHelper.GetMD5HashFromFile(file, false), model.GetValue("MD5"));
            Assert.True(Verify(ca, file, caInfo));
            // Appending one byte must make verification fail with the same CA info.
            File.AppendAllText(file, "x");
            Assert.False(Verify(ca, file, caInfo));
        }

        /// <summary>The unified client signs no data (its certificate is the placeholder text): its files are checked by the
        /// stored MD5. 瑞证通 needs the MD5 and certificate.</summary>
        [Fact]
        public void VerifyWithoutADeviceSignatureChecksTheDigest()
        {
            Open("多CA客户端");
            model.SetValue("统一CA客户端CA厂商", "szonejjm");
            // The extra step stores the signing public key as 签名证书内容, which CAInfo then writes
            // into the file.
            Assert.True(Run(SignSteps + "<Step Type='签名公钥' Dest='签名证书内容'/>", out string msg), msg);
            string file = Path.Combine(dir, "bid.zip");
            Assert.True(Verify("多CA客户端", file, CAInfo(false)));
            File.AppendAllText(file, "x");
            Assert.False(Verify("多CA客户端", file, CAInfo(false)));

            // Switching the vendor to 瑞证通 and clearing the MD5 must make verification fail, since
            // that vendor needs both.
            model.SetValue("CA厂商", "瑞证通");
            model.SetValue("MD5", "");
            Assert.False(Verify("多CA客户端", file, CAInfo(true)));
        }

        /// <summary>Through the handler; its two-argument overload checks every certificate's signature with the 瑞证通
        /// control, which the 便利签 middleware's signatures don't fit.</summary>
        bool Verify(string ca, string file, string caInfo)
        {
            string msg = "";
            var handler = new SecurityHandler();
            bool verified = handler.VerifySign(file, caInfo, ref msg);
            // The non-short-circuit & always runs the second overload too; it is skipped entirely
            // for 省企业统一CA and 便利签.
            return ca == "省企业统一CA" || ca == "便利签" ? verified : verified & handler.VerifySign(file, model.GetValue("数字签名"));
        }

        [Theory, MemberData(nameof(CAs))]
        public void NoKey_FailsWithDeviceMessage(string ca, string vendor, bool attributes)
        {
            Prepare(ca, vendor, EncryptSteps);
            // Keys are removed only after a successful prepare, so signing fails with the
            // missing-medium code and decryption fails without writing out.zip.
            foreach (string v in Variables) Environment.SetEnvironmentVariable(v, null);

            Assert.False(Run(SignSteps, out string msg));
            Assert.Contains(CodeEnum.未检测到证书介质.ToString(), msg);
            msg = Decrypt(attributes, out bool ok);
            Assert.False(ok);
            Assert.Contains("证书解密失败", msg);
            Assert.False(File.Exists(Path.Combine(dir, "out.zip")));
        }

        [Fact]
        public void Decrypt_WithAnotherKey_Fails()
        {
            Prepare("瑞证通", "瑞证通", EncryptSteps);
            // Only the variable that 瑞证通 reads is pointed at a different key file, so decryption
            // must fail with the 解密失败 code.
            Environment.SetEnvironmentVariable("DALMELIO_CERTSAFE_KEY", Path.Combine(Keys, "other.json"));

            string msg = Decrypt(false, out bool ok);
            Assert.False(ok);
            Assert.Contains(CodeEnum.解密失败.ToString(), msg);
        }

        [Fact]
        public void RC4_MatchesKnownVector()
        {
            string src = Path.GetTempFileName(), dest = src + ".rc4";
            File.WriteAllText(src, "Plaintext");
            commonCryptoHelper.RC4EncryptFile(src, dest, "Key");
            // RC4 keeps the length of its input, so the 9 plaintext bytes give 18 hex digits once
            // BitConverter's dashes are removed.
            Assert.Equal("BBF316E8D940AF0AD3", BitConverter.ToString(File.ReadAllBytes(dest)).Replace("-", ""));
        }
    }
}
