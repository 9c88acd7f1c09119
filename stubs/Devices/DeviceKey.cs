// Shared part of the CA device stand-ins: the simulated key medium and its crypto. A key counts as inserted
// while its environment variable names a key file; a named file that does not exist yet is issued (created) on
// first use. Key file (JSON): vendor, holder, creditCode, device serial, and for each usage (sign, enc) a
// certificate serial and an RSA key (XML). Certificates are Base64 of a JSON {serial, subject, issuer, usage, key}.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CAClient")]

namespace Devices
{
    internal enum Code
    {
        成功 = 0,
        未检测到证书介质 = 1001,
        证书未登录 = 1002,
        容器不存在 = 1003,
        参数错误 = 1004,
        验证签名失败 = 1005,
        解密失败 = 1006,
        介质密钥文件无效 = 1007,
        中间件未响应 = 1008
    }

    internal class DeviceException : Exception
    {
        public readonly Code Code;
        public DeviceException(Code code) : base(code.ToString()) { Code = code; }
    }

    internal class Certificate
    {
        public string serial, subject, issuer, usage, key;
    }

    internal class DeviceKey
    {
        public class Pair { public string serial, key; }

        public string vendor, holder, creditCode, device;
        public Pair sign, enc;

        public static DeviceKey Open(string variable, string vendor, string holder = null)
        {
            string file = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(file)) throw new DeviceException(Code.未检测到证书介质);
            if (!File.Exists(file))
            {
                var issued = new DeviceKey { vendor = vendor, holder = holder ?? "某某建设有限公司（张三）", creditCode = "9135" + Serial(7), device = Serial(8), sign = NewPair(), enc = NewPair() };
                File.WriteAllText(file, JsonConvert.SerializeObject(issued, Formatting.Indented));
            }
            DeviceKey key;
            try { key = JsonConvert.DeserializeObject<DeviceKey>(File.ReadAllText(file)); }
            catch (Exception) { throw new DeviceException(Code.介质密钥文件无效); }
            if (key?.sign?.key == null || key.enc?.key == null) throw new DeviceException(Code.介质密钥文件无效);
            // A medium of another vendor is not seen by this vendor's software.
            if (key.vendor != vendor) throw new DeviceException(Code.未检测到证书介质);
            return key;
        }

        public string Cert(bool encipherment)
        {
            Pair p = encipherment ? enc : sign;
            using (var rsa = Rsa(p.key))
            {
                var c = new Certificate { serial = p.serial, subject = holder, issuer = vendor, usage = encipherment ? "enc" : "sign", key = rsa.ToXmlString(false) };
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(c)));
            }
        }

        public static Certificate ReadCert(string cert)
        {
            try { return JsonConvert.DeserializeObject<Certificate>(Encoding.UTF8.GetString(Convert.FromBase64String(cert))) ?? throw new FormatException(); }
            catch (Exception) { throw new DeviceException(Code.参数错误); }
        }

        public string Sign(string data)
        {
            using (var rsa = Rsa(sign.key)) return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        public static bool Verify(string cert, string data, string signature)
        {
            try
            {
                using (var rsa = Rsa(ReadCert(cert).key))
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (Exception) { return false; }
        }

        /// <summary>Digital envelope to the certificate: RSA-OAEP(AES key) | IV | AES-CBC(text), Base64.</summary>
        public static string Seal(string text, string cert)
        {
            using (var rsa = Rsa(ReadCert(cert).key))
            using (var aes = Aes.Create())
            using (var ms = new MemoryStream())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text ?? throw new DeviceException(Code.参数错误));
                byte[] wrapped = rsa.Encrypt(aes.Key, true);
                ms.Write(wrapped, 0, wrapped.Length);
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (var enc = aes.CreateEncryptor()) { byte[] c = enc.TransformFinalBlock(plain, 0, plain.Length); ms.Write(c, 0, c.Length); }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public string Unseal(string envelope)
        {
            try
            {
                using (var rsa = Rsa(enc.key))
                using (var aes = Aes.Create())
                {
                    byte[] all = Convert.FromBase64String(envelope);
                    int n = rsa.KeySize / 8;
                    byte[] wrapped = new byte[n], iv = new byte[16];
                    Array.Copy(all, wrapped, n);
                    Array.Copy(all, n, iv, 0, 16);
                    aes.Key = rsa.Decrypt(wrapped, true);
                    aes.IV = iv;
                    using (var dec = aes.CreateDecryptor()) return Encoding.UTF8.GetString(dec.TransformFinalBlock(all, n + 16, all.Length - n - 16));
                }
            }
            catch (Exception) { throw new DeviceException(Code.解密失败); }
        }

        private static RSACryptoServiceProvider Rsa(string xml)
        {
            var rsa = new RSACryptoServiceProvider { PersistKeyInCsp = false };
            rsa.FromXmlString(xml);
            return rsa;
        }

        private static Pair NewPair()
        {
            using (var rsa = new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false })
                return new Pair { serial = Serial(8), key = rsa.ToXmlString(true) };
        }

        private static string Serial(int bytes)
        {
            byte[] b = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return BitConverter.ToString(b).Replace("-", "");
        }
    }
}
