// Stand-in for the unified CA client program (多CA客户端) that the plug-in starts through a URL protocol
// "<protocol>://<base64 json>/": get_ca_info, envelope_file, unenvelope_file and the PDF seal request, done
// with the device stand-ins' simulated key (Devices.DeviceKey) and PDF seal (PdfControls.PdfFile). The key
// counts as inserted only while DALMELIO_UCA_KEY names its key file (issued on first use, for the vendor
// DALMELIO_UCA_VENDOR and holder DALMELIO_UCA_HOLDER); without it the client writes nothing and exits with an error.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Devices;
using Newtonsoft.Json.Linq;
using PdfControls;

namespace CAClient
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                var request = Decode(args.Length > 0 ? args[0] : "");
                var key = DeviceKey.Open("DALMELIO_UCA_KEY", Environment.GetEnvironmentVariable("DALMELIO_UCA_VENDOR") ?? "szonejjm",
                    Environment.GetEnvironmentVariable("DALMELIO_UCA_HOLDER") ?? "福州模拟建设投标有限公司");
                if (request["in_param_file"] != null)
                {
                    var op = (string)JObject.Parse(File.ReadAllText((string)request["in_param_file"]))["operation"];
                    // The envelope carries the file's bytes (Base64) to the encipherment certificate; another key can't open it.
                    if (op == "envelope_file")
                        Write((string)request["out_file"], Encoding.ASCII.GetBytes(DeviceKey.Seal(Convert.ToBase64String(File.ReadAllBytes((string)request["in_file"])), key.Cert(true))));
                    else if (op == "unenvelope_file")
                        Write((string)request["out_file"], Convert.FromBase64String(key.Unseal(File.ReadAllText((string)request["in_file"]))));
                    else if (op != "get_ca_info")
                        throw new NotSupportedException("不支持的操作：" + op);
                    var info = new JObject { ["company"] = key.holder, ["ca_agreement"] = key.vendor, ["orange_code"] = key.creditCode, ["no"] = key.sign.serial, ["operation"] = op };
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

        // Seals the first page with the signing certificate (signature over the SHA-256 of the file), writes the
        // sealed copy into upload_url (default: beside it) and then <name>.txt.
        private static void Seal(JObject request, DeviceKey key)
        {
            var src = (string)request["url"];
            var pdf = new PdfFile(src);
            using (var sha = SHA256.Create())
                pdf.AddSeal(0, key.holder, key.sign.serial, key.Sign(string.Concat(sha.ComputeHash(pdf.Bytes).Select(b => b.ToString("X2")))));
            var folder = (string)request["upload_url"];
            if (string.IsNullOrEmpty(folder)) folder = Path.GetDirectoryName(src);
            Write(Path.Combine(folder, Path.GetFileName(src)), pdf.Bytes);
            var result = new JObject { ["code"] = "0", ["msg"] = "签章成功", ["file"] = Path.Combine(folder, Path.GetFileName(src)), ["no"] = key.sign.serial };
            Write(Path.Combine(folder, Path.GetFileNameWithoutExtension(src) + ".txt"), Encoding.UTF8.GetBytes(result.ToString()));
            Console.WriteLine("签章完成：" + src);
        }

        // The caller polls for the file, so it appears only once complete.
        private static void Write(string file, byte[] content)
        {
            File.WriteAllBytes(file + ".part", content);
            if (File.Exists(file)) File.Delete(file);
            File.Move(file + ".part", file);
        }
    }
}
