// Stand-in for the unified CA client program (多CA客户端) that the plug-in starts through a URL protocol
// "<protocol>://<base64 json>/": get_ca_info, envelope_file, unenvelope_file and the PDF seal request, done
// with real crypto on a simulated certificate. The key counts as inserted only while DALMELIO_UCA_KEY names
// its key file (created on first use); without it the client writes nothing and exits with an error.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CAClient
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                var request = Decode(args.Length > 0 ? args[0] : "");
                var key = CertKey.Open();
                if (request["in_param_file"] != null)
                {
                    var op = (string)JObject.Parse(File.ReadAllText((string)request["in_param_file"]))["operation"];
                    if (op == "envelope_file")
                        Write((string)request["out_file"], Encoding.UTF8.GetBytes(key.Envelope(File.ReadAllBytes((string)request["in_file"]))));
                    else if (op == "unenvelope_file")
                        Write((string)request["out_file"], key.Unenvelope(File.ReadAllText((string)request["in_file"])));
                    else if (op != "get_ca_info")
                        throw new NotSupportedException("不支持的操作：" + op);
                    var info = key.Info();
                    info["operation"] = op;
                    Write((string)request["out_param_file"], Encoding.UTF8.GetBytes(info.ToString()));
                    Console.WriteLine(op + " 完成");
                }
                else if (request["url"] != null)
                {
                    Seal(request, key);
                }
                else
                {
                    throw new ArgumentException("无法识别的请求");
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("统一CA客户端：" + ex.Message);
                return 1;
            }
        }

        private static JObject Decode(string url)
        {
            var i = url.IndexOf("://", StringComparison.Ordinal);
            if (i <= 0) throw new ArgumentException("请求地址无效：" + url);
            var payload = url.Substring(i + 3);
            // The trailing "/" some callers add is not part of the Base64 text (whose length is a multiple of 4).
            if (payload.Length % 4 != 0 && payload.EndsWith("/")) payload = payload.Substring(0, payload.Length - 1);
            return JObject.Parse(Encoding.Default.GetString(Convert.FromBase64String(payload)));
        }

        // Appends an incremental update to the PDF: a seal object holding the holder, serial and an RSA-SHA256
        // signature over the original bytes, and a new Info dictionary pointing at it; then writes <guid>.txt.
        private static void Seal(JObject request, CertKey key)
        {
            var src = (string)request["url"];
            var pdf = File.ReadAllBytes(src);
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(pdf);
            var prev = LastGroup(text, @"startxref\s+(\d+)");
            var size = LastGroup(text, @"/Size\s+(\d+)");
            var root = LastGroup(text, @"/Root\s+(\d+\s+\d+\s+R)");
            if (!text.StartsWith("%PDF-") || prev == null || size == null || root == null)
                throw new InvalidDataException("不是有效的PDF文件：" + src);
            var n = int.Parse(size);
            var date = DateTime.Now.ToString("'D:'yyyyMMddHHmmss");
            var sb = new StringBuilder(pdf[pdf.Length - 1] == '\n' ? "" : "\n");
            var seal = pdf.Length + sb.Length;
            sb.Append($"{n} 0 obj\n<< /Type /Seal /Name <{Hex(Encoding.BigEndianUnicode.GetPreamble())}{Hex(Encoding.BigEndianUnicode.GetBytes(key.Company))}> /SerialNumber ({key.No}) /M ({date}) /ByteRange [0 {pdf.Length}] /Contents <{Hex(key.Sign(pdf))}> >>\nendobj\n");
            var info = pdf.Length + sb.Length;
            sb.Append($"{n + 1} 0 obj\n<< /ModDate ({date}) /Seal {n} 0 R >>\nendobj\n");
            var xref = pdf.Length + sb.Length;
            sb.Append($"xref\n{n} 2\n{seal:D10} 00000 n\r\n{info:D10} 00000 n\r\ntrailer\n<< /Size {n + 2} /Root {root} /Info {n + 1} 0 R /Prev {prev} >>\nstartxref\n{xref}\n%%EOF\n");

            var folder = (string)request["upload_url"];
            if (string.IsNullOrEmpty(folder)) folder = Path.GetDirectoryName(src);
            var update = Encoding.ASCII.GetBytes(sb.ToString());
            var sealedPdf = new byte[pdf.Length + update.Length];
            pdf.CopyTo(sealedPdf, 0);
            update.CopyTo(sealedPdf, pdf.Length);
            Write(Path.Combine(folder, Path.GetFileName(src)), sealedPdf);
            var result = new JObject { ["code"] = "0", ["msg"] = "签章成功", ["file"] = Path.Combine(folder, Path.GetFileName(src)), ["no"] = key.No };
            Write(Path.Combine(folder, Path.GetFileNameWithoutExtension(src) + ".txt"), Encoding.UTF8.GetBytes(result.ToString()));
            Console.WriteLine("签章完成：" + src);
        }

        private static string LastGroup(string text, string pattern)
        {
            var m = Regex.Matches(text, pattern);
            return m.Count == 0 ? null : m[m.Count - 1].Groups[1].Value;
        }

        internal static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");

        // The caller polls for the file, so it appears only once complete.
        private static void Write(string file, byte[] content)
        {
            File.WriteAllBytes(file + ".part", content);
            if (File.Exists(file)) File.Delete(file);
            File.Move(file + ".part", file);
        }
    }

    // The simulated certificate on the key: holder, vendor protocol, credit code, serial and an RSA key pair.
    internal sealed class CertKey
    {
        private const string Variable = "DALMELIO_UCA_KEY";
        private readonly JObject data;
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

        private CertKey(JObject data)
        {
            this.data = data;
            rsa.FromXmlString((string)data["key"]);
        }

        public string Company => (string)data["company"];
        public string No => (string)data["no"];

        public static CertKey Open()
        {
            var file = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(file)) throw new InvalidOperationException("未检测到CA锁，请插入后重试（" + Variable + " 未设置）");
            if (!File.Exists(file)) Create(file);
            return new CertKey(JObject.Parse(File.ReadAllText(file)));
        }

        private static void Create(string file)
        {
            // 1024 bits: Mono takes seconds to make a 2048-bit key, longer than the plug-in waits for get_ca_info.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                byte[] hash;
                using (var sha = SHA1.Create()) hash = sha.ComputeHash(rsa.ExportParameters(false).Modulus);
                var data = new JObject
                {
                    ["company"] = Environment.GetEnvironmentVariable("DALMELIO_UCA_HOLDER") ?? "福州模拟建设投标有限公司",
                    ["ca_agreement"] = Environment.GetEnvironmentVariable("DALMELIO_UCA_VENDOR") ?? "szonejjm",
                    ["orange_code"] = CreditCode(hash),
                    ["no"] = Program.Hex(hash).Substring(0, 16),
                    ["key"] = rsa.ToXmlString(true)
                };
                File.WriteAllText(file, data.ToString());
            }
        }

        // A unified social credit code (GB 32100) for an enterprise in Fuzhou, its organisation code
        // (GB 11714) taken from the key's hash, with both check characters.
        private static string CreditCode(byte[] hash)
        {
            const string chars = "0123456789ABCDEFGHJKLMNPQRTUWXY";
            int[] orgWeights = { 3, 7, 9, 10, 5, 8, 4, 2 };
            var org = new StringBuilder();
            var sum = 0;
            for (var i = 0; i < 8; i++)
            {
                org.Append((char)('0' + hash[i] % 10));
                sum += hash[i] % 10 * orgWeights[i];
            }
            var c9 = 11 - sum % 11;
            org.Append(c9 == 10 ? 'X' : c9 == 11 ? '0' : (char)('0' + c9));
            var code = "91350100" + org;
            sum = 0;
            for (int i = 0, w = 1; i < 17; i++, w = w * 3 % 31)
                sum += chars.IndexOf(code[i]) * w;
            return code + chars[(31 - sum % 31) % 31];
        }

        public JObject Info() => new JObject
        {
            ["company"] = Company,
            ["ca_agreement"] = data["ca_agreement"],
            ["orange_code"] = data["orange_code"],
            ["no"] = No
        };

        public byte[] Sign(byte[] content) => rsa.SignData(content, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

        // Digital envelope: a fresh AES-256 key encrypts the content and is itself encrypted to the certificate (RSA-OAEP).
        public string Envelope(byte[] plain)
        {
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.GenerateKey();
                aes.GenerateIV();
                using (var enc = aes.CreateEncryptor())
                    return new JObject
                    {
                        ["no"] = No,
                        ["alg"] = "RSA-OAEP/AES-256-CBC",
                        ["key"] = Convert.ToBase64String(rsa.Encrypt(aes.Key, true)),
                        ["iv"] = Convert.ToBase64String(aes.IV),
                        ["data"] = Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length))
                    }.ToString(Formatting.None);
            }
        }

        public byte[] Unenvelope(string envelope)
        {
            var env = JObject.Parse(envelope);
            if ((string)env["no"] != No) throw new CryptographicException("数字信封不属于当前证书（" + env["no"] + "）");
            using (var aes = Aes.Create())
            {
                aes.Key = rsa.Decrypt(Convert.FromBase64String((string)env["key"]), true);
                aes.IV = Convert.FromBase64String((string)env["iv"]);
                var data = Convert.FromBase64String((string)env["data"]);
                using (var dec = aes.CreateDecryptor()) return dec.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
