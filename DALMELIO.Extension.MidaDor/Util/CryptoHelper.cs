/*
 * Drives an external CA client through a registered URL protocol. Each request is a JSON object
 * naming an operation, written as an in-param file under the DALMELIO folder in TEMP. A second
 * JSON object lists the in, out and out-param file paths; it is Base64-encoded into a URL, and
 * ShellExecute hands that URL to the program registered for the protocol. The method then polls
 * for the out files the client writes and reads results back from them. Because EncryptDatabyCert,
 * DecryptDatabyCert and GetCAName share the same fixed temp file names, they must not run at the
 * same time. The other methods either read a ca_info JSON file for the same keys or return the
 * fixed hint string.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using DALMELIO.Core.WinAPI;
using System.IO;
using System.Text;
using System.Threading;
using DALMELIO.Core;
using DALMELIO.Core.Controls.MessageBox;
using DALMELIO.Core.Util;

namespace DALMELIO.Extension.MidaDor.Util
{
    //福建通用加解密，提供加解密方法
    public static class CryptoHelper
    {
        /// <summary>
        /// Returned in place of a real value when the CA client supplies none, such as a key serial
        /// with no info file, a user certificate or a signature. Callers therefore get this fixed
        /// text rather than an empty string.
        /// </summary>
        public const string CMidaDorHintString = "福建省采用统一加解密后，不需要写入到接口的字符，统一传该文字";
        /// <summary>
        /// These three fields are only set by GetCAName, from the ca_agreement, no and orange_code
        /// keys of the client's reply. Until a call succeeds they keep their previous values.
        /// </summary>
        public static string 统一CA客户端CA厂商;
        public static string 统一CA客户端证书序列号;
        public static string 统一CA客户端社会信用代码;

        /// <summary>
        /// Runs once before the class is first used, so the three fields read as empty strings
        /// rather than null until GetCAName fills them.
        /// </summary>
        static CryptoHelper()
        {
            统一CA客户端CA厂商 = "";
            统一CA客户端证书序列号 = "";
            统一CA客户端社会信用代码 = "";
        }

        /// <summary>
        /// 获取私钥的序列号
        /// 指获取锁的序列号
        /// </summary>
        public static string GetKeySerial(string sCaInfoTxt,string issuer, string keyUsage, ref string msg)
        {
            // A missing info file is not treated as an error. The hint string comes back and msg
            // is left as the caller passed it.
            if (File.Exists(sCaInfoTxt))
            {
                var szCaInfo = ReadFile(sCaInfoTxt);
                try
                {
                    JObject json = JObject.Parse(szCaInfo);
                    // The serial comes from the "no" key. A missing key makes the indexer yield
                    // null, and ToString then throws; the catch turns this into an empty result
                    // with msg set.
                    return json["no"].ToString();
                }
                catch (Exception ex)
                {
                    msg = "Error: 解析Json失败！";
                    return string.Empty;
                }
            }
            else
            {
                return CMidaDorHintString;
            }
        }

        /// <summary>
        /// 使用证书加密数据
        /// </summary>
        public static string EncryptDatabyCert(string text, string issuer, string keyUsage, string sca_agreement, ref string msg)
        {
            // The out paths are declared outside the try so the finally block can delete the
            // out-param file on every exit, including the early returns.
            string sout_param_file = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "out_param_file.txt");
            string sout_file = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "out_file.txt");
            try
            {
                var url = string.Empty;

                // This object first holds only the operation and an empty recipient entry and is
                // written as the in-param file. It is then cleared and reused for the path list
                // that goes into the URL.
                JObject json_request = new JObject();
                json_request.RemoveAll();
                json_request.Add("operation", "envelope_file");
                json_request.Add("rcpt_erts", "");

                var sin_param_file = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "in_param_file.txt");
                if (!WriteFile(sin_param_file, json_request.ToString()))
                {
                    msg = "写入文件失败，请重新插入ca锁后尝试";
                    return "";
                }
                var sin_file = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "in_file.txt");
                if (!WriteFile(sin_file, text))
                {
                    msg = "写入文件失败，请重新插入ca锁后尝试";
                    return "";
                }
                json_request.RemoveAll();
                json_request.Add("in_param_file", sin_param_file);
                json_request.Add("in_file", sin_file);
                // Stale out files are deleted before the launch so the polling loops below only
                // see files written for this request.
                if (File.Exists(sout_file))
                    File.Delete(sout_file);
                json_request.Add("out_file", sout_file);
                if (File.Exists(sout_param_file))
                    File.Delete(sout_param_file);
                json_request.Add("out_param_file", sout_param_file);

                var sJson = json_request.ToString();
                byte[] Bytes = Encoding.Default.GetBytes(sJson);
                url = sca_agreement+"://" + Convert.ToBase64String(Bytes) + "/";
                GEB7Logger.Info(url);

                //启动统一CA客户端
                var hk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Registry32);
                var ext = hk.OpenSubKey(sca_agreement, false);
                if (ext != null)
                {
                    // The executable path comes from the "URL Protocol" value when that is
                    // non-empty. Otherwise it comes from the shell\open\command default value. For
                    // example, "C:\ca\client.exe" "%1" loses its quotes to become C:\ca\client.exe
                    // %1, then is cut at the last space to C:\ca\client.exe.
                    var fileName = ext.GetValue("URL Protocol").ToSafeString();
                    if (fileName.Equals(""))
                    {
                        fileName = ext.OpenSubKey("shell").OpenSubKey("open").OpenSubKey("command").GetValue("").ToSafeString();
                        fileName = fileName.Replace("\"", "");
                        fileName = fileName.Substring(0, fileName.LastIndexOf(" "));
                    }

                    GEB7Logger.Info("OpenExe:" + fileName);
                    Shell32.ShellExecute(IntPtr.Zero, "open", fileName, url, null, Shell32.ShowWindowCommands.Normal);
                }

                // Polls once a second for up to 100 seconds per file, out-param file first and
                // then the out file. In the worst case the calling thread blocks about 200 seconds
                // before the user is asked anything.
                for (int i = 0; !File.Exists(sout_param_file) && i < 100; i++)
                {
                    Thread.Sleep(1000);
                }
                for (int i = 0; !File.Exists(sout_file) && i < 100; i++)
                {
                    Thread.Sleep(1000);
                }

                string sErrmsg = "";
                bool b_Ret = true;

                // The code after this call reads sErrmsg and b_Ret, which only these callbacks
                // change. Confirming rechecks both out files, while declining marks the request as
                // cancelled.
                MessageInfo.Question("是否启动统一CA客户端，进行加密", () =>
                {
                    if (!File.Exists(sout_file))
                    {
                        sErrmsg = "未检测到加密文件，请重新插入ca锁后尝试";
                        b_Ret = false;
                    }
                    if (!File.Exists(sout_param_file))
                    {
                        sErrmsg = "未检测到加密文件，请重新插入ca锁后尝试";
                        b_Ret = false;
                    }
                }, () =>
                {
                    sErrmsg = "用户已取消文件加密";
                    b_Ret = false;
                });
                // msg is overwritten here in every case, so on success it becomes empty.
                msg = sErrmsg;

                if (b_Ret)
                {
                    // On success both outputs are copied into the current solution's word
                    // directory: the out-param file at its root and the encrypted data as
                    // EncryptData.txt under the 标书 folder. Existing copies are deleted first
                    // because File.Copy without overwrite throws when the target exists. Only the
                    // file name is returned, not the path or the ciphertext.
                    var file = Path.Combine(GEB7ServiceManager.SlnService.CurrentSln.WordDir, "out_param_file.txt");
                    if (File.Exists(file))
                        File.Delete(file);
                    File.Copy(sout_param_file, file);

                    file = Path.Combine(GEB7ServiceManager.SlnService.CurrentSln.WordDir, "标书", "EncryptData.txt");
                    if (File.Exists(file))
                        File.Delete(file);
                    File.Copy(sout_file, file);
                    return "EncryptData.txt";
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                // Any failure, including registry, IO or copy errors, sets msg and is then
                // rethrown as a new exception carrying only that message.
                msg = "Error: 加密失败！失败原因： " + ex.Message;
                throw new Exception(msg);
            }
            finally
            {
                // Only the out-param file in TEMP is removed on every exit; the out file stays
                // until the next request deletes it.
                if (File.Exists(sout_param_file))
                    File.Delete(sout_param_file);
            }
        }

        /// <summary>
        /// 使用证书解密数据
        /// </summary>
        public static string DecryptDatabyCert(string file, string issuer, string keyUsage, string sca_agreement, ref string msg)
        {
            // Follows the same write, launch and wait steps as EncryptDatabyCert. The differences
            // are that the operation is unenvelope_file and the caller's file is passed directly
            // as the in file.
            try
            {
                var url = string.Empty;
                JObject json_request = new JObject();
                json_request.RemoveAll();
                json_request.Add("operation", "unenvelope_file");
                json_request.Add("rcpt_erts", "");

                string sin_param_file = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "in_param_file.txt");
                if (!WriteFile(sin_param_file, json_request.ToString()))
                {
                    msg = "写入文件失败";
                    return "";
                }
                json_request.RemoveAll();
                json_request.Add("in_param_file", sin_param_file);
                json_request.Add("in_file", file);

                string sout_file = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "out_file.txt");
                if (File.Exists(sout_file))
                    File.Delete(sout_file);
                json_request.Add("out_file", sout_file);
                string sout_param_file = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "out_param_file.txt");
                if (File.Exists(sout_param_file))
                    File.Delete(sout_param_file);
                json_request.Add("out_param_file", sout_param_file);

                var sJson = json_request.ToString();
                byte[] Bytes = Encoding.Default.GetBytes(sJson);
                url = sca_agreement+"://" + Convert.ToBase64String(Bytes) + "/";
                GEB7Logger.Info(url);

                //启动解密程序
                var hk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Registry32);
                var ext = hk.OpenSubKey(sca_agreement, false);
                if (ext != null)
                {
                    var fileName = ext.GetValue("URL Protocol").ToSafeString();
                    if (fileName.Equals(""))
                    {
                        fileName = ext.OpenSubKey("shell").OpenSubKey("open").OpenSubKey("command").GetValue("").ToSafeString();
                        fileName = fileName.Replace("\"", "");
                        fileName = fileName.Substring(0, fileName.LastIndexOf(" "));
                    }

                    GEB7Logger.Info("OpenExe:" + fileName);
                    Shell32.ShellExecute(IntPtr.Zero, "open", fileName, url, null, Shell32.ShowWindowCommands.Normal);
                }

                bool b_Ret = true;
                // Unlike encryption, the question comes before waiting. Only the out-param file is
                // polled, for up to 100 seconds, and the out file is checked once afterwards.
                var _Result = MessageBox.Show("是否启动统一CA客户端，进行解密", "统一解密", MessageBoxButton.YesNo);
                if (_Result == MessageBoxResult.Yes)
                {
                    for (int i = 0; !File.Exists(sout_param_file) && i < 100; i++)
                    {
                        Thread.Sleep(1000);
                    }
                    if (!File.Exists(sout_file))
                    {
                        msg = "未检测到加密文件，请重新插入ca锁后尝试";
                        b_Ret = false;
                    }
                    if (!File.Exists(sout_param_file))
                    {
                        msg = "未检测到加密文件，请重新插入ca锁后尝试";
                        b_Ret = false;
                    }
                }
                else
                {
                    msg = "用户已取消";
                    b_Ret = false;
                }

                // The decrypted text is the out file read as UTF-8. It stays in TEMP until a later
                // request deletes it.
                if (b_Ret)
                    return ReadFile(sout_file);
                else
                    return "";
            }
            catch (Exception ex)
            {
                // Errors are reported through msg with an empty return, whereas EncryptDatabyCert
                // rethrows.
                msg = "异常：" + ex.Message;
                return "";
            }
            finally
            {
            }
        }

        /// <summary>
        /// 读取加密证书
        /// </summary>
        public static string GetUserCertificateB64Cer(string issuer, string keyUsage, ref string msg)
        {
            // Always returns the hint string; no certificate is read.
            return CMidaDorHintString;
        }

        /// <summary>
        /// 校验签名文件在本地是否存在
        /// 数据源只有签名文件，没有签名信息。
        /// 不校验数据和签名是否匹配，因为证书是唯一匹配的。
        /// </summary>
        public static bool VerifySign(string file, string key)
        {
            // Always reports success without reading the file.
            return true;
        }
        /// <summary>
        /// 校验签名文件在本地是否存在
        /// 数据源只有签名文件，没有签名信息。
        /// 不校验数据和签名是否匹配，因为证书是唯一匹配的。
        /// </summary>
        public static bool VerifySign(string file, string key, string hashcode, string ZBRPublicKey)
        {
            try
            {
                // Compares the MD5 string from FileHelper with hashcode as a plain string match;
                // this is the value SignFile hands back through its ref parameter. Any exception
                // from hashing counts as a failed check.
                var md5Base64 = FileHelper.GetMD5HashFromFile(file, false);
                if (!md5Base64.Equals(hashcode))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 对文件签名
        /// </summary>
        public static string SignFile(string file, string issuer, string keyUsage, ref string msg, ref string hashcode, ref string ZBRPublicKey)
        {
            // Signing here only records the file's MD5 in hashcode for the later VerifySign
            // comparison. The returned signature is the hint string, and msg and ZBRPublicKey are
            // left unchanged.
            hashcode = FileHelper.GetMD5HashFromFile(file, false);
            return CMidaDorHintString;
        }

        /// <summary>
        /// Deletes any existing file, then writes content with StreamWriter's default UTF-8
        /// encoding, which ReadFile expects. The finally block closes both streams even when Write
        /// throws, and such an exception propagates. The target folder must already exist, since
        /// FileStream does not create directories.
        /// </summary>
        private static bool WriteFile(string file, string content)
        {
            if (File.Exists(file))
                File.Delete(file);
            FileStream fs = new FileStream(file, FileMode.OpenOrCreate);
            StreamWriter sw = new StreamWriter(fs);
            try
            {
                sw.Write(content);
            }
            finally
            {
                sw.Close();
                fs.Close();
            }
            return true;
        }

        /// <summary>
        /// 获取cn数据
        /// </summary>
        public static string GetCAName(string issuer, string keyUsage)
        {
            try
            {
                var get_ca_info = string.Empty;

                // Sends get_ca_info with empty in and out files through a fixed protocol name
                // rather than a caller-supplied one. Only the out-param file is awaited, and for
                // 10 seconds instead of 100.
                JObject json_request = new JObject();
                json_request.RemoveAll();
                json_request.Add("operation", "get_ca_info");
                json_request.Add("rcpt_erts", "");
                var sin_param_file = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "in_param_file.txt");
                if (!WriteFile(sin_param_file, json_request.ToString()))
                    return "";

                json_request.RemoveAll();
                json_request.Add("in_param_file", sin_param_file);
                json_request.Add("in_file", "");
                json_request.Add("out_file", "");

                var sout_param_file = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "out_param_file.txt");
                if (File.Exists(sout_param_file))
                    File.Delete(sout_param_file);
                json_request.Add("out_param_file", sout_param_file);
                var sJson = json_request.ToString();
                GEB7Logger.Info(sJson);

                byte[] Bytes = Encoding.Default.GetBytes(sJson);
                get_ca_info = "FJGGFWSIGNUU://" + Convert.ToBase64String(Bytes) + "/";
                GEB7Logger.Info(get_ca_info);
                var hk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Registry32);
                var ext = hk.OpenSubKey("FJGGFWSIGNUU", false);
                if (ext != null)
                {
                    var fileName = ext.GetValue("URL Protocol").ToSafeString();
                    if (fileName.Equals(""))
                    {
                        fileName = ext.OpenSubKey("shell").OpenSubKey("open").OpenSubKey("command").GetValue("").ToSafeString();
                        fileName = fileName.Replace("\"", "");
                        fileName = fileName.Substring(0, fileName.LastIndexOf(" "));
                    }
                    Shell32.ShellExecute(IntPtr.Zero, "open", fileName, get_ca_info, null, Shell32.ShowWindowCommands.Normal);
                }

                for (int i = 0; !File.Exists(sout_param_file) && i < 10; i++)
                {
                    Thread.Sleep(1000);
                }

                string ret = "";
                // On confirmation, the reply's company key becomes the result and three more keys
                // fill the static fields. The out-param file is deleted only after every key has
                // parsed. A parse failure shows a message box and rethrows from the callback.
                // Declining leaves the result empty.
                MessageInfo.Question("是否启动统一CA客户端，并获取单位名称", () =>
                {
                    if (File.Exists(sout_param_file))
                    {
                        var szCaInfo = ReadFile(sout_param_file);
                        GEB7Logger.Info(szCaInfo);
                        try
                        {
                            JObject json = JObject.Parse(szCaInfo);
                            ret = json["company"].ToString();
                            统一CA客户端CA厂商 = json["ca_agreement"].ToString();
                            统一CA客户端社会信用代码 = json["orange_code"].ToString();
                            统一CA客户端证书序列号 = json["no"].ToString();
                            File.Delete(sout_param_file);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Json 解析失败");
                            throw;
                        }

                    }
                });

                return ret;
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Reads the file in one Read call sized to its length and decodes the bytes as UTF-8.
        /// File.OpenRead throws if the file does not exist.
        /// </summary>
        public static string ReadFile(string file)
        {
            FileStream aFile = File.OpenRead(file);
            byte[] buffer = new byte[aFile.Length];
            aFile.Read(buffer, 0, buffer.Length);
            aFile.Close();
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// 获取证书扩展项value值（社会信用代码）
        /// </summary>
        public static string GetCertExtensionByOid(string sCaInfoTxt,ref string msg)
        {
            // Returns the orange_code key of the info file. With no file it returns a single space
            // rather than an empty string or the hint string. Parse or missing-key errors give an
            // empty result with msg set.
            if (File.Exists(sCaInfoTxt))
            {
                var szCaInfo = ReadFile(sCaInfoTxt);
                GEB7Logger.Info(szCaInfo);
                try
                {
                    JObject json = JObject.Parse(szCaInfo);
                    return json["orange_code"].ToString();
                }
                catch (Exception ex)
                {
                    msg = "Error: 解析Json失败！";
                    return string.Empty;
                }
            }
            else
            {
                return " ";
            }
        }

        /// <summary>
        /// 通过 ca_info.txt文件获取 ca厂商
        /// </summary>
        public static string GetCaNameByCaInfoTxt(string sCaInfoTxt)
        {
            // There is no existence check, so a missing file makes ReadFile throw before the try
            // and the exception reaches the caller. Bad JSON or a missing ca_agreement key returns
            // an empty string instead.
            var szCaInfo = ReadFile(sCaInfoTxt);
            GEB7Logger.Info(szCaInfo);
            try
            {
                JObject json = JObject.Parse(szCaInfo);
                return json["ca_agreement"].ToString();
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }
    }
}
