/*
 * Drives a certificate device through the shared RS_CertSafeClass instance. Every call to it
 * returns a JSON string that is parsed dynamically, and the call counts as successful only when
 * that string's code is "0000". Each public operation takes the same path: getContainerId picks a
 * container from the device's user list, IsLogin checks its status, Login is tried only when that
 * check fails, and then the certificate, encryption, decryption, signing or info call runs against
 * that container. Failures never throw to the caller; they return an empty string or false and
 * leave text in the ref msg parameter. Signing and verifying work on a file's MD5 digest string
 * rather than on the file bytes.
 */
using DALMELIO.Core.Util;
using Newtonsoft.Json;
using RS_CertSafeLib;
using System;

namespace DALMELIO.Extension.MidaDor.Util
{
    public static class CryptoHelper_FJCA
    {
        /// <summary>
        /// Key-usage values passed to RS_GetCertBase64String; getCert maps the keyUsage string onto
        /// one of these two.
        /// </summary>
        private static short CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE = 1;
        private static short CAPICOM_DATA_ENCIPHERMENT_KEY_USAGE = 2;

        /// <summary>
        /// One instance serves every method, so all calls in this class go to the same library
        /// object.
        /// </summary>
        public static RS_CertSafeClass rcSafeClass = new RS_CertSafeClass();

        /// <summary>
        /// 获取签名证书序列号
        /// </summary>
        /// <returns></returns>
        public static string GetKeySerial(string issuer, string keyUsage, ref string msg)
        {
            //获取操作员ID号

            string containerId = getContainerId(ref msg);
            // An empty container id means getContainerId already failed and filled msg, so nothing
            // else is tried.
            if (!string.IsNullOrEmpty(containerId))
            {
                //先判断是否登录
                if (IsLogin(containerId))
                {
                    var certBase64 = getCert(containerId, keyUsage, ref msg);
                    return GetCertInfo(certBase64, "2", ref msg);
                }
                else
                {
                    // Login is attempted only after IsLogin reports the container as not ready.
                    // IsLogin swallows its own errors, so any failure there also leads here.
                    if (Login(containerId, ref msg))
                    {
                        var certBase64 = getCert(containerId, keyUsage, ref msg);
                        return GetCertInfo(certBase64, "2", ref msg);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 已证书加密
        /// </summary>
        /// <param name="text"></param>
        /// <param name="issuer"></param>
        /// <param name="keyUsage"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static string EncryptDatabyCert(string text, string issuer, string keyUsage, ref string msg)
        {
            string containerId = getContainerId(ref msg);
            if (!string.IsNullOrEmpty(containerId))
            {
                if (IsLogin(containerId))
                {
                    //通过用户证书加密数据
                    var certBase64 = getCert(containerId, keyUsage, ref msg);
                    // Encryption uses the container's certificate as Base64 text rather than the
                    // container itself.
                    return EncryptData(text, certBase64, ref msg);
                }
                else
                {
                    if (Login(containerId, ref msg))
                    {
                        var certBase64 = getCert(containerId, keyUsage, ref msg);
                        return EncryptData(text, certBase64, ref msg);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 根据证书解密
        /// </summary>
        /// <param name="text"></param>
        /// <param name="issuer"></param>
        /// <param name="keyUsage"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static string DecryptDatabyCert(string text, string issuer, string keyUsage, ref string msg)
        {
            
            string containerId = getContainerId(ref msg);
            if (!string.IsNullOrEmpty(containerId))
            {
                if (IsLogin(containerId))
                {
                    // Decryption passes the container id instead of a certificate, so the library
                    // works with that container's key directly.
                    return DecryptData(text, containerId, ref msg);
                }
                else
                {
                    if (Login(containerId, ref msg))
                    {
                        return DecryptData(text, containerId, ref msg);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            else
                return string.Empty;
        }

        public static string GetUserCertificateB64Cer(string keyUsage, ref string msg)
        {
            // The inner helpers already catch their own exceptions; this outer handler turns
            // anything else into msg text and an empty string.
            try
            {
                string containerId = getContainerId(ref msg);
                if (!string.IsNullOrEmpty(containerId))
                {
                    if (IsLogin(containerId))
                    {
                        // Returns the Base64 certificate text itself. keyUsage picks the signing
                        // certificate only when it equals "CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE"
                        // exactly.
                        return getCert(containerId, keyUsage, ref msg);
                    }
                    else if (Login(containerId, ref msg))
                    {
                        return getCert(containerId, keyUsage, ref msg);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                    return string.Empty;
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 该接口已不存在：没有摘要和签名证书无法验签，一律不通过
        /// </summary>
        /// <param name="file"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool VerifySign(string file, string key)
        {
            return false;
        }

        /// <summary>
        /// 验证数据签名
        /// </summary>
        /// <param name="file"></param>
        /// <param name="hashcode"></param>
        /// <param name="key"></param>
        /// <param name="ZBRPublicKey"></param>
        /// <returns></returns>
        public static bool VerifySign(string file, string key, string hashcode, string ZBRPublicKey)
        {
            // Uses the same FileHelper call as SignFile, because the comparison below is exact
            // string equality and any difference in digest format would reject the file.
            var hash = FileHelper.GetMD5HashFromFile(file, false);
            //先验证hash
            if (!hash.Equals(hashcode))
            {
                return false;
            }
            // The arguments go to the private overload in the order certificate, original data,
            // signature. They are the signer's Base64 certificate, the digest string that was
            // signed, and key, which must be the signature returned by SignFile. With three
            // strings the call resolves to that private overload, not to the two-argument public
            // one.
            return VerifySign(ZBRPublicKey, hashcode, key);
        }

        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="file"></param>
        /// <param name="msg"></param>
        /// <param name="hashcode"></param>
        /// <param name="ZBRPublicKey">中标人公钥</param>
        /// <returns></returns>
        public static string SignFile(string file, ref string msg, ref string hashcode, ref string ZBRPublicKey)
        {
            // The digest is computed before the device is touched, so hashcode is set for the
            // caller even when signing later fails and returns an empty string.
            hashcode = FileHelper.GetMD5HashFromFile(file, false);
            string containerId = getContainerId(ref msg);
            if (!string.IsNullOrEmpty(containerId))
            {
                if (IsLogin(containerId))
                {
                    // ZBRPublicKey receives the whole Base64 signing certificate, which VerifySign
                    // later passes as the certificate to check against.
                    ZBRPublicKey = getCert(containerId, "CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE", ref msg);
                    // The signature is made over the digest string, not the file. The returned
                    // signature, hashcode and ZBRPublicKey are the three values the four-argument
                    // VerifySign needs.
                    return Sign(hashcode, containerId, ref msg);
                }
                else
                {
                    if (Login(containerId, ref msg))
                    {
                        ZBRPublicKey = getCert(containerId, "CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE", ref msg);
                        return Sign(hashcode, containerId, ref msg);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 获取CA名称
        /// </summary>
        /// <param name="issuer"></param>
        /// <param name="keyUsage"></param>
        /// <returns></returns>
        public static string GetCAName(string issuer, string keyUsage)
        {
            // Local message holder whose error text is dropped, so a caller sees failure only as
            // an empty return.
            string msg = "";
            var containerId = getContainerId(ref msg);
            if (!string.IsNullOrEmpty(containerId))
            {
                if (IsLogin(containerId))
                {
                    var certBase64 = getCert(containerId, keyUsage, ref msg);
                    // Same lookup as GetKeySerial but with info type "56".
                    return GetCertInfo(certBase64, "56", ref msg);
                }
                else
                {
                    if (Login(containerId, ref msg))
                    {
                        var certBase64 = getCert(containerId, keyUsage, ref msg);
                        return GetCertInfo(certBase64, "56", ref msg);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            else
                return string.Empty;
        }

        public static string GetCertExtensionByOid(ref string msg)
        {
            string containerId = getContainerId(ref msg);
            if (!string.IsNullOrEmpty(containerId))
            {
                if (IsLogin(containerId))
                {
                    // Reads device information of type "1" for the current container through
                    // RS_KeyGetDeviceInfo; no certificate is loaded first.
                    return GetDeviceInfo(containerId, "1", ref msg);
                }
                else
                {
                    if (Login(containerId, ref msg))
                    {
                        return GetDeviceInfo(containerId, "1", ref msg);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            else
                return string.Empty;
        }



        #region 内部实现
        private static string getCert(string containerId, string keyUsage, ref string msg)
        {
            try
            {
                // Starts at the signing value but is always overwritten below. Only the exact,
                // case-sensitive string "CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE" gives 1, and every
                // other string, such as "sign", gives 2. A null keyUsage throws on Equals and is
                // reported through the catch below.
                short rcKeyUsage = CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE;
                if (keyUsage.Equals("CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE"))
                {
                    rcKeyUsage = CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE;
                }
                else
                {
                    rcKeyUsage = CAPICOM_DATA_ENCIPHERMENT_KEY_USAGE;
                }
                // The reply is bound dynamically, so field names such as code and data.certBase64
                // are checked only at run time, and binding errors land in the catch below.
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_GetCertBase64String(containerId, rcKeyUsage));
                string code = result.code;
                if (code == "0000")
                {
                    return Convert.ToString(result.data.certBase64);
                }
                else
                {
                    // Any code other than "0000" is turned into a CodeEnum name for msg. A code
                    // that Enum.Parse cannot handle throws, and the catch then puts the parse
                    // exception's text in msg instead. Every helper below handles errors this way.
                    msg = "错误类型：" + ((CodeEnum)Enum.Parse(typeof(CodeEnum), code)).ToString();
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取证书指定信息
        /// </summary>
        /// <param name="certBase64">证书</param>
        /// <param name="type">类型 2=序列号 56=CA名称</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static string GetCertInfo(string certBase64, string type, ref string msg)
        {
            try
            {
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_GetCertInfo(certBase64, type));
                string code = result.code;
                if (code == "0000")
                {
                    return Convert.ToString(result.data.info);
                }
                else
                {
                    msg = "错误类型：" + ((CodeEnum)Enum.Parse(typeof(CodeEnum), code)).ToString();
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }


        /// <summary>
        /// 获取终端证书信息
        /// </summary>
        /// <param name="containerId"></param>
        /// <param name="type"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static string GetDeviceInfo(string containerId, string type, ref string msg)
        {
            try
            {
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_KeyGetDeviceInfo(containerId, type));
                string code = result.code;
                if (code == "0000")
                {
                    return Convert.ToString(result.data.info);
                }
                else
                {
                    msg = "错误类型：" + ((CodeEnum)Enum.Parse(typeof(CodeEnum), code)).ToString();
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }

        private static string DecryptData(string encRsKey, string containerId, ref string msg)
        {
            try
            {
                // Passes the ciphertext first and the container second, and returns the reply's
                // data.rsKey field as the decrypted text.
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_KeyDecryptData(encRsKey, containerId));
                string code = result.code;
                if (code == "0000")
                {
                    return Convert.ToString(result.data.rsKey);
                }
                else
                {
                    msg = "错误类型：" + ((CodeEnum)Enum.Parse(typeof(CodeEnum), code)).ToString();
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }

        private static string EncryptData(string text, string certBase64, ref string msg)
        {
            try
            {
                // Argument order is plain text, then certificate; the result is the reply's
                // data.encRsKey field, the text that DecryptData takes back.
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_KeyEncryptData(text, certBase64));
                string code = result.code;
                if (code == "0000")
                {
                    return Convert.ToString(result.data.encRsKey);
                }
                else
                {
                    msg = "错误类型：" + ((CodeEnum)Enum.Parse(typeof(CodeEnum), code)).ToString();
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 摘要签名
        /// </summary>
        /// <param name="hashcode"></param>
        /// <param name="containerId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static string Sign(string hashcode, string containerId, ref string msg)
        {
            try
            {
                // RS_KeySignByP1 signs the digest string with the container's key; the reply field
                // is read under the exact name data.signdMsg.
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_KeySignByP1(hashcode, containerId));
                string code = result.code;
                if (code == "0000")
                {
                    return Convert.ToString(result.data.signdMsg);
                }
                else
                {
                    msg = "错误类型：" + ((CodeEnum)Enum.Parse(typeof(CodeEnum), code)).ToString();
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike the other helpers, this one writes no message: any code other than "0000", or any
        /// exception, simply counts as a failed verification.
        /// </summary>
        private static bool VerifySign(string certBase64, string orgData, string signeddata)
        {
            try
            {
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_VerifySignByP1(certBase64, orgData, signeddata));
                string code = result.code;
                if (code == "0000")
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="containerId"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static bool Login(string containerId, ref string msg)
        {
            try
            {
                // A code other than "0000" is reported in msg, and every public method then
                // returns empty.
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_CertLogin(containerId, ""));
                string code = result.code;
                if (code == "0000")
                {
                    return true;
                }
                else
                {
                    msg = "错误类型：" + ((CodeEnum)Enum.Parse(typeof(CodeEnum), code)).ToString();
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 判断是否已登录
        /// </summary>
        /// <param name="containerId"></param>
        /// <returns></returns>
        private static bool IsLogin(string containerId)
        {
            try
            {
                // Any code other than "0000", or any exception, reads as not logged in and sends
                // the caller to Login; no message is written here.
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_KeyStatus(containerId));
                string code = result.code;
                if (code == "0000")
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 签名操作是获取操作员ID
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static string getContainerId(ref string msg)
        {
            try
            {
                dynamic result = JsonConvert.DeserializeObject(rcSafeClass.RS_GetUserList());
                string code = result.code;
                if (code == "0000")
                {
                    // The user list is one string with entries separated by "||". Each "||" is
                    // replaced by a single character so Split can cut on a char, and element [1],
                    // the second piece, becomes the container id. Example: "a||b||c" splits into
                    // a, b and c and returns b. A list with no "||" has only one piece, so
                    // indexing throws and the catch returns an empty string with the exception
                    // text in msg.
                    return Convert.ToString(result.data.userlist).Replace("||", "孫").Split('孫')[1];
                }
                else
                {
                    msg = "错误类型：" + ((CodeEnum)Enum.Parse(typeof(CodeEnum), code)).ToString();
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }

        #endregion
    }
}
