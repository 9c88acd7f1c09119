using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DALMELIO.Extension.MidaDor.Util
{
    public static class commonCryptoHelper
    {
        /// <summary>
        /// CA控件授权码
        /// </summary>
        public const string CAUTHCODE = "YOUR_CA_AUTH_CODE";

        /// <summary>
        /// 云签名服务地址
        /// </summary>
        public const string CPostServerURL = "YOUR_CLOUD_SIGN_URL";

        /// <summary>
        /// 生成随机加密密钥
        /// </summary>
        public static string GenRand(ref string msg)
        {
            try
            {
                byte[] buf = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(buf);
                }
                return BitConverter.ToString(buf).Replace("-", "");
            }
            catch (Exception ex)
            {
                msg = "生成加密密钥失败！" + ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// RC4加密文件
        /// </summary>
        public static void RC4EncryptFile(string src, string dest, string key)
        {
            RC4File(src, dest, key);
        }

        /// <summary>
        /// RC4解密文件
        /// </summary>
        public static void RC4DecryptFile(string src, string dest, string key)
        {
            RC4File(src, dest, key);
        }

        private static void RC4File(string src, string dest, string key)
        {
            byte[] k = Encoding.UTF8.GetBytes(key ?? string.Empty);
            if (k.Length == 0)
            {
                throw new ArgumentException("RC4密钥为空！");
            }
            byte[] s = new byte[256];
            for (int n = 0; n < 256; n++)
            {
                s[n] = (byte)n;
            }
            for (int n = 0, m = 0; n < 256; n++)
            {
                m = (m + s[n] + k[n % k.Length]) & 255;
                byte t = s[n]; s[n] = s[m]; s[m] = t;
            }
            int i = 0, j = 0;
            byte[] buf = new byte[65536];
            using (FileStream input = File.OpenRead(src))
            using (FileStream output = File.Create(dest))
            {
                int read;
                while ((read = input.Read(buf, 0, buf.Length)) > 0)
                {
                    for (int n = 0; n < read; n++)
                    {
                        i = (i + 1) & 255;
                        j = (j + s[i]) & 255;
                        byte t = s[i]; s[i] = s[j]; s[j] = t;
                        buf[n] ^= s[(s[i] + s[j]) & 255];
                    }
                    output.Write(buf, 0, read);
                }
            }
        }
    }
}
