/*
 * Talks to a local CA service whose WebSocket address is held in the static locate field.
 * InitServer picks that address from a code, and every other method passes it to the DLL calls for
 * exporting certificates, encrypting, decrypting, signing and verifying. Each call returns a bool
 * success flag and writes its output into a StringBuilder buffer. Signing and verifying work on
 * the MD5 string FileHelper computes for a file rather than on the file's bytes. Most methods
 * report failure through msg with an empty result, while the three-parameter VerifySign, SignFile
 * and GetCAName throw instead.
 */
using System;
using System.Text;

namespace DALMELIO.Extension.MidaDor.Util
{
    public static class CryptoHelper_MidaDorRH
    {
        /// <summary>
        /// This address is used until InitServer runs. InitServer never restores it, because its
        /// fallback is port 33000 rather than this one.
        /// </summary>
        public static string locate = "ws://localhost:8089/";

        #region 建站连接

        /// <summary>
        /// Maps three recognized codes to their own localhost ports. Any other code, null included,
        /// falls to default and gets the same port as the first case.
        /// </summary>
        public static void InitServer(string code)
        {
            switch (code)
            {
                case "SOZONE":
                    locate = "ws://127.0.0.1:33000/";
                    break;
                case "KINSEC":
                    locate = "ws://127.0.0.1:33002/";
                    break;
                case "FJREACH":
                    locate = "ws://127.0.0.1:33004/";
                    break;
                default:
                    locate = "ws://127.0.0.1:33000/";
                    break;
            }
        }

        #endregion 建站连接

        /// <summary>
        /// 获取证书序列号 certType=="Encrypt"表示加密证书，否则为签名证书
        /// </summary>
        public static string GetKeySerial(string certType, ref string msg)
        {
            try
            {
                msg = "";
                bool retFlag = false;
                // The exported certificate Base64 is written into this buffer, whose initial
                // capacity is 1024. On failure its contents are echoed into msg.
                StringBuilder certRetBase64Str = new StringBuilder(1024);//获取返回的证书base64
                // The comparison is case-sensitive, so only "Encrypt" selects the exchange
                // certificate; any other value, null included, exports the user certificate.
                if (certType == "Encrypt")
                {
                    retFlag = DLL.ExportExChangeUserCert(locate, certRetBase64Str);
                }
                else
                {
                    retFlag = DLL.ExportUserCert(locate, certRetBase64Str);
                }
                if (retFlag)
                {                    
                    //获取证书
                    StringBuilder certInfo = new StringBuilder();
                    // Requests info type 2, the same type GetCertExtensionByOid asks for. A false
                    // flag returns empty without setting msg.
                    bool flag2 = DLL.GetCertInfoByType(certRetBase64Str.ToString(), 2, certInfo);//获取证书序列号
                    if (flag2)
                    {
                        return certInfo.ToString();
                    }
                    return string.Empty;
                }
                msg = "CA获取证书失败：地址：" + locate+ ",结果："+certRetBase64Str.ToString();
                return string.Empty;
            }
            catch (Exception ex)
            {
                msg = "获取证书序列号！"+ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 加密文档数据
        /// </summary>
        public static string EncryptDatabyCert(string text, ref string msg)
        {
            try
            {
                msg = "";
                // The plaintext goes in through a StringBuilder and the ciphertext comes back in a
                // 1024-capacity buffer. A false flag returns empty while msg stays cleared, so
                // only exceptions fill msg.
                StringBuilder encrptContent = new StringBuilder(text);//原始拼接字符串

                StringBuilder encrptRetMsg = new StringBuilder(1024);//加密的返回值

                bool encrptRetFlag = DLL.EncryptData(locate, encrptContent, encrptRetMsg);//加密原始字符串
                if (encrptRetFlag)
                {
                    return encrptRetMsg.ToString();//加密成功后的密文
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                msg ="加密失败！"+ ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 使用证书解密数据
        /// </summary>
        public static string DecryptDatabyCert(string text, ref string msg)
        {
            try
            {
                msg = "";
                // Mirrors EncryptDatabyCert: a false flag yields an empty result with msg empty,
                // and only exceptions set msg.
                StringBuilder decrptRetMsg = new StringBuilder(1024);//解密的返回值
                StringBuilder encrptRetMsg = new StringBuilder(text);//密文

                bool decrptRetFlag = DLL.DecryptData(locate, decrptRetMsg, encrptRetMsg);//解密密文
                if (decrptRetFlag)
                {
                    return decrptRetMsg.ToString();//解密后的原文
                }
                return string.Empty;
            }
            catch(Exception ex)
            {
                msg = "解密失败！"+ ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取证书base64 certType=="Encrypt"表示加密证书，否则为签名证书
        /// </summary>
        public static string GetUserCertificateB64Cer(string certType, ref string msg)
        {
            try
            {
                // Uses the same export step as GetKeySerial but returns the Base64 certificate
                // itself. msg is not cleared first, so on success it keeps whatever the caller
                // passed.
                bool retFlag = false;
                StringBuilder certRetBase64Str = new StringBuilder(1024);//获取返回的证书base64
                if (certType == "Encrypt")
                {
                    retFlag = DLL.ExportExChangeUserCert(locate, certRetBase64Str);
                }
                else
                {
                    retFlag = DLL.ExportUserCert(locate, certRetBase64Str);
                }
                if (retFlag)
                {
                    return certRetBase64Str.ToString();
                }
                msg = "CA获取证书失败：地址：" + locate+ ",结果："+ certRetBase64Str.ToString();
                return string.Empty;
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }

        #region 验签、签名

        /// <summary>
        /// 校验文件哈希的签名
        /// </summary>
        public static bool VerifySign(string file, string key)
        {
            // Asks the service to check key as a signature over the file's MD5 string. With no
            // catch here, any exception reaches the caller.
            string md5Base64 = DALMELIO.Core.Util.FileHelper.GetMD5HashFromFile(file,false);              
            StringBuilder plaintext = new StringBuilder(md5Base64);
            StringBuilder signedData = new StringBuilder(key);
            bool verificationFlag = DLL.VerifySignedData(locate, plaintext, signedData);
            if (verificationFlag)//验签
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        //ZBRPublicKey  暂无格式要求   一般客户自定义  
        public static bool VerifySign(string file,string sign, string ZBRPublicKey)
        {
            try
            {
                // Uses the same check as the two-parameter overload, but any exception is replaced
                // by one with a fixed message, dropping the original detail.
                var md5Base64 = DALMELIO.Core.Util.FileHelper.GetMD5HashFromFile(file,false);

                StringBuilder plaintext = new StringBuilder(md5Base64);//文件哈希
                StringBuilder signedData = new StringBuilder(sign);//签名信息
                bool verificationFlag = DLL.VerifySignedData(locate, plaintext, signedData);
                if (verificationFlag)//验签
                {
                    return true;
                    
                }
                return false;
            }
            catch(Exception ex)
            {
                throw new Exception("数据验签失败！");
            }
        }

        /// <summary>
        /// 对文件签名
        /// </summary>
        public static string SignFile(string file, ref string msg, ref string hashcode, ref string ZBRPublicKey)
        {
            try
            {
                // The signing certificate is exported only to hand it back in ZBRPublicKey.
                // getCert reports failure solely through msg, so an empty msg is read as success.
                // A caller that passes a non-empty msg therefore gets ZBRPublicKey cleared even
                // when the export worked. Signing continues either way.
                var _ZBRPublicKey = getCert("Sign", ref msg);
                if (msg == "")
                {
                    ZBRPublicKey = _ZBRPublicKey;  //签名查看证书
                }
                else
                {
                    ZBRPublicKey = "";
                }
                // hashcode returns the MD5 string that was signed, so it can be stored alongside
                // the signature.
                hashcode = DALMELIO.Core.Util.FileHelper.GetMD5HashFromFile(file,false);

                StringBuilder plaintext = new StringBuilder(hashcode);

                StringBuilder signRetMsg = new StringBuilder(1024);
                // A false flag returns an empty signature without setting msg or throwing.
                bool flagStr = DLL.SignData(locate, plaintext, signRetMsg);
                if (flagStr)
                {
                    return signRetMsg.ToString();
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Every exception becomes one with a fixed prefix followed by the original
                // message.
                throw new Exception("签名验证失败！失败原因：请插入有效的CA锁，并确保CA锁在有效期内！" + ex.Message);
            }
        }

        #endregion 验签、签名

        #region 获取私钥信息

        /// <summary>
        /// 获取CA厂商
        /// </summary>
        public static string GetCAName()
        {
            try
            {
                // Reads info type 23 from the exported user certificate. An export failure throws,
                // and the catch replaces that and every other exception with one generic message,
                // so the address and result text never reach the caller. A false info flag returns
                // empty instead.
                StringBuilder certRetBase64Str = new StringBuilder(1024);//获取返回的证书base64               
                bool retFlag = DLL.ExportUserCert(locate, certRetBase64Str);
                if (retFlag)
                {
                    //获取证书
                    StringBuilder certInfo = new StringBuilder();

                    bool flag2 = DLL.GetCertInfoByType(certRetBase64Str.ToString(), 23, certInfo);//获取设备供应商
                    if (flag2)
                    {
                        return certInfo.ToString();
                    }
                    return string.Empty;
                }
                throw new Exception("CA获取证书失败：地址：" + locate+ ",结果："+ certRetBase64Str.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception("读取使用者信息出现异常，请检查锁是否插好！");
            }
        }

        /// <summary>
        /// 获取证书扩展项value值
        /// </summary>
        public static string GetCertExtensionByOid(ref string msg)
        {
            try
            {
                msg = "";
                // Uses the same steps as GetKeySerial, but always with the user certificate and
                // info type 2. Failures go through msg with an empty result.
                StringBuilder certRetBase64Str = new StringBuilder(1024);//获取返回的证书base64                
                bool retFlag = DLL.ExportUserCert(locate, certRetBase64Str);
                if (retFlag)
                {
                    //获取证书
                    StringBuilder certInfo = new StringBuilder();

                    bool flag2 = DLL.GetCertInfoByType(certRetBase64Str.ToString(), 2, certInfo);

                    if (flag2)
                    {
                        return certInfo.ToString();
                    }
                    return string.Empty;
                }
                msg= "CA获取证书失败：地址：" + locate+ ",结果："+ certRetBase64Str.ToString();
                return string.Empty;
            }
            catch (Exception ex)
            {
                msg= "获取CA锁（硬件序列号）失败！失败原因：请插入有效的CA锁，并确保CA锁在有效期内！" + ex.Message;
                return string.Empty;
            }
        }

        #endregion 获取私钥信息

        #region 私有方法

        /// <summary>
        /// Turns a false export flag into an exception, which its own catch converts into msg text.
        /// Callers therefore get either the Base64 certificate with msg untouched, or an empty
        /// string with msg set.
        /// </summary>
        private static string getCert(string certType, ref string msg)
        {
            try
            {                
                bool retFlag = false;
                StringBuilder certRetBase64Str = new StringBuilder(1024);//获取返回的证书base64
                if (certType == "Encrypt")
                {
                    retFlag = DLL.ExportExChangeUserCert(locate, certRetBase64Str);
                }
                else
                {
                    retFlag = DLL.ExportUserCert(locate, certRetBase64Str);
                }
                if (retFlag)
                {
                    return certRetBase64Str.ToString();
                }
                throw new Exception("CA获取证书失败：地址：" + locate + ",结果："+ certRetBase64Str.ToString());
            }
            catch (Exception ex)
            {
                msg = "错误类型：" + ex.Message;
                return string.Empty;
            }
        }

        #endregion 私有方法
    }

}
