using System;

namespace DALMELIO.Extension.MidaDor.Util
{
    /// <summary>
    /// 省企业统一CA：与便利签同一中间件接口，使用默认连接地址
    /// </summary>
    public static class CryptoHelper_MidaDorSQYTYCA
    {
        private const string Locate = "ws://localhost:8089/";

        public static string GetKeySerial(string certType, ref string msg)
        {
            CryptoHelper_MidaDorRH.locate = Locate;
            return CryptoHelper_MidaDorRH.GetKeySerial(certType, ref msg);
        }

        public static string GetUserCertificateB64Cer(string certType, ref string msg)
        {
            CryptoHelper_MidaDorRH.locate = Locate;
            return CryptoHelper_MidaDorRH.GetUserCertificateB64Cer(certType, ref msg);
        }

        public static string GetCertExtensionByOid(ref string msg)
        {
            CryptoHelper_MidaDorRH.locate = Locate;
            return CryptoHelper_MidaDorRH.GetCertExtensionByOid(ref msg);
        }

        public static string GetCAName()
        {
            try
            {
                CryptoHelper_MidaDorRH.locate = Locate;
                return CryptoHelper_MidaDorRH.GetCAName();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string EncryptDatabyCert(string text, ref string msg)
        {
            CryptoHelper_MidaDorRH.locate = Locate;
            return CryptoHelper_MidaDorRH.EncryptDatabyCert(text, ref msg);
        }

        public static string DecryptDatabyCert(string text, ref string msg)
        {
            CryptoHelper_MidaDorRH.locate = Locate;
            return CryptoHelper_MidaDorRH.DecryptDatabyCert(text, ref msg);
        }

        public static string SignFile(string file, ref string msg, ref string hashcode, ref string ZBRPublicKey)
        {
            CryptoHelper_MidaDorRH.locate = Locate;
            return CryptoHelper_MidaDorRH.SignFile(file, ref msg, ref hashcode, ref ZBRPublicKey);
        }

        /// <summary>
        /// 校验文件签名，失败原因写入msg
        /// </summary>
        public static bool VerifySign(string file, string sign, ref string msg)
        {
            try
            {
                CryptoHelper_MidaDorRH.locate = Locate;
                if (CryptoHelper_MidaDorRH.VerifySign(file, sign))
                {
                    return true;
                }
                msg = "文件签名校验失败！";
                return false;
            }
            catch (Exception ex)
            {
                msg = "文件签名校验失败！" + ex.Message;
                return false;
            }
        }
    }
}
