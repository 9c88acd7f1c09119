namespace DALMELIO.Extension.MidaDor.Util
{
    /// <summary>
    /// 手机移动证书：由同一证书控件提供，keyUsage "1"=签名证书，"2"=加密证书
    /// </summary>
    public static class CryptoHelper_Telphone
    {
        private static string Usage(string keyUsage)
        {
            return keyUsage == "1" ? "CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE" : "CAPICOM_DATA_ENCIPHERMENT_KEY_USAGE";
        }

        public static string GetKeySerial(string keyUsage)
        {
            string msg = "";
            return CryptoHelper_FJCA.GetKeySerial(null, Usage(keyUsage), ref msg);
        }

        public static string GetUserCertificateB64Cer(string keyUsage)
        {
            string msg = "";
            return CryptoHelper_FJCA.GetUserCertificateB64Cer(Usage(keyUsage), ref msg);
        }

        public static string GetCertExtensionByOid(ref string msg)
        {
            return CryptoHelper_FJCA.GetCertExtensionByOid(ref msg);
        }

        public static string GetCAName()
        {
            return CryptoHelper_FJCA.GetCAName(null, Usage("1"));
        }

        public static string EncryptDatabyCert(string text, ref string msg)
        {
            return CryptoHelper_FJCA.EncryptDatabyCert(text, null, Usage("2"), ref msg);
        }

        public static string DecryptDatabyCert(string text, string issuer, string keyUsage, ref string msg)
        {
            return CryptoHelper_FJCA.DecryptDatabyCert(text, issuer, keyUsage, ref msg);
        }

        public static string SignFile(string file, ref string msg, ref string hashcode, ref string ZBRPublicKey)
        {
            return CryptoHelper_FJCA.SignFile(file, ref msg, ref hashcode, ref ZBRPublicKey);
        }

        public static bool VerifySign(string file, string key)
        {
            return CryptoHelper_FJCA.VerifySign(file, key);
        }

        public static bool VerifySign(string file, string key, string hashcode, string ZBRPublicKey)
        {
            return CryptoHelper_FJCA.VerifySign(file, key, hashcode, ZBRPublicKey);
        }
    }
}
