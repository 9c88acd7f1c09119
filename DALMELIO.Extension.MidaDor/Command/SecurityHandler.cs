/*
 * Runs the certificate operations that a configuration step asks for, and decrypts and checks
 * signed files, routing each call to one of several certificate helper classes. Execute reads
 * CryptoType, Source and Dest from the XML config passed to the constructor. It then picks a
 * branch on CryptoType and, inside it, a helper chosen by the static SelectCA.CAType, and writes
 * the result into Model under Dest. Decrypt and the two VerifySign overloads need no instance
 * state: they pick the helper from the CA厂商 value stored in a CAInfo XML file. GetCAName picks the
 * helper from SelectCA.SelectCAType() and records that choice in CATypeClass.
 */
using DALMELIO.Core;
using DALMELIO.Core.Security;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor.Util;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Windows;

namespace DALMELIO.Extension.MidaDor.Command
{
    /// <summary>
    /// Implements ISecurityHandler; only Execute reads the instance properties, so an instance from
    /// the parameterless constructor can still decrypt, verify and name the CA.
    /// </summary>
    public class SecurityHandler : ISecurityHandler
    {
        /// <summary>
        /// Vendor labels that Execute writes under the CA厂商 branch and that Decrypt and VerifySign
        /// later compare against the CA厂商 node of CAInfo.xml, so the two sides must keep matching.
        /// </summary>
        private static readonly string FJCA = "瑞证通";
        private static readonly string TELPHONECA = "手机移动证书";

        /// <summary>
        /// Chooses the branch in Execute by exact, case-sensitive string comparison; a value
        /// matching no branch does nothing and Execute still returns true.
        /// </summary>
        public string CryptoType { get; set; }
        public BaseDataModel Model { get; set; }

        /// <summary>
        /// Source and Dest are file names joined to WorkDir for the file operations, but model
        /// field names for the value operations; the SQLite branch passes both unchanged.
        /// </summary>
        public string WorkDir { get; set; }
        public string Dest { get; set; }
        public string Source { get; set; }
        public XmlNode Config { get; set; }

        /// <summary>
        /// The config node must be an XmlElement, otherwise the cast yields null and the first
        /// GetAttribute throws; absent attributes read as empty strings.
        /// </summary>
        public SecurityHandler(XmlNode config, BaseDataModel model, string dir)
        {
            this.Config = config;
            this.Model = model;
            this.WorkDir = dir;
            this.Source = (config as XmlElement).GetAttribute("Source");
            this.Dest = (config as XmlElement).GetAttribute("Dest");
            this.CryptoType = (config as XmlElement).GetAttribute("Type");
        }
        /// <summary>
        /// Leaves every property null, so Execute cannot be called on this instance until Model and
        /// CryptoType are assigned.
        /// </summary>
        public SecurityHandler()
        {
        }
        /// <summary>
        /// Returns true on success and false on an empty result or any exception; helpers report
        /// details through msg, and on an exception msg is overwritten with the step text and the
        /// exception message.
        /// </summary>
        public bool Execute(ref string msg)
        {

            // Holds the operation being run so that the catch block can name it in msg.
            string step = string.Empty;

            try
            {
                step = "获取 " + CryptoType;
                // The issuer is read once up front and used only by the 多CA客户端 branches and the
                // FJCA default branches.
                string caIssuer = Model.GetValue("CA颁发者").ToSafeString();
                string caInfoFile = Path.Combine(GEB7ServiceManager.SlnService.CurrentSln.WordDir, "CaInfo.txt");
                if (CryptoType.Equals("锁硬件序列号"))
                {
                    string hardwareSerial = "";
                    // Every branch repeats this same five-way dispatch; the final else covers any
                    // CA type not listed, so a new CAType value falls through to CryptoHelper_FJCA
                    // unless a branch is added to each block.
                    if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
                    {
                        hardwareSerial = Model.GetValue("统一CA客户端社会信用代码").ToSafeString();
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
                    {
                        hardwareSerial = CryptoHelper_MidaDorSQYTYCA.GetCertExtensionByOid(ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
                    {
                        hardwareSerial = CryptoHelper_Telphone.GetCertExtensionByOid(ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.便利签)
                    {
                        // Each 便利签 call is preceded by InitServer with the current CA_Code, so the
                        // helper is set up again every time rather than relying on an earlier
                        // call.
                        CryptoHelper_MidaDorRH.InitServer(SelectCA.CA_Code);
                        hardwareSerial = CryptoHelper_MidaDorRH.GetCertExtensionByOid(ref msg);
                    }
                    else
                    {
                        hardwareSerial = CryptoHelper_FJCA.GetCertExtensionByOid(ref msg);
                    }

                    // Unlike the other branches, the serial is stored even when it is empty, and
                    // the method goes on to return true.
                    Model.SetValue(Dest, hardwareSerial, false);
                }
                else if (CryptoType.Equals("加密证书序列号"))
                {
                    string encryptSerial = "";
                    if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
                    {
                        encryptSerial = Model.GetValue("统一CA客户端证书序列号").ToSafeString();
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
                    {
                        encryptSerial = CryptoHelper_MidaDorSQYTYCA.GetKeySerial("Encrypt", ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
                    {
                        // The mobile certificate helper selects keys by "2" for encryption and "1"
                        // for signing, where the other helpers take "Encrypt" and "Sign".
                        encryptSerial = CryptoHelper_Telphone.GetKeySerial("2");
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.便利签)
                    {
                        CryptoHelper_MidaDorRH.InitServer(SelectCA.CA_Code);
                        encryptSerial = CryptoHelper_MidaDorRH.GetKeySerial("Encrypt", ref msg);
                    }
                    else
                    {
                        // The default helper also needs the issuer and the key type stored in the
                        // model under CA加密密钥类型.
                        encryptSerial = CryptoHelper_FJCA.GetKeySerial(caIssuer, Model.GetValue("CA加密密钥类型").ToSafeString(), ref msg);
                    }

                    // An empty serial leaves Dest unchanged and fails the step, and msg carries
                    // whatever the helper reported.
                    if (encryptSerial.Equals(string.Empty))
                    {
                        return false;
                    }
                    Model.SetValue(Dest, encryptSerial, false);
                }
                else if (CryptoType.Equals("签名证书序列号"))
                {
                    string signSerial = "";
                    if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
                    {
                        signSerial = Model.GetValue("统一CA客户端证书序列号").ToSafeString();
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
                    {

                        signSerial = CryptoHelper_MidaDorSQYTYCA.GetKeySerial("Sign", ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
                    {

                        signSerial = CryptoHelper_Telphone.GetKeySerial("1");
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.便利签)
                    {
                        CryptoHelper_MidaDorRH.InitServer(SelectCA.CA_Code);
                        signSerial = CryptoHelper_MidaDorRH.GetKeySerial("Sign", ref msg);
                    }
                    else
                    {

                        signSerial = CryptoHelper_FJCA.GetKeySerial(caIssuer, Model.GetValue("CA签名密钥类型").ToSafeString(), ref msg);
                    }

                    if (signSerial.Equals(string.Empty))
                    {
                        return false;
                    }
                    Model.SetValue(Dest, signSerial, false);
                }
                else if (CryptoType.Equals("签名公钥"))
                {
                    string signPublicKey = "";
                    if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
                    {
                        // 多CA客户端 reads serials and the credit code from model fields, but the
                        // public keys come from CryptoHelper using the issuer and key type.
                        signPublicKey = CryptoHelper.GetUserCertificateB64Cer(caIssuer, Model.GetValue("CA签名密钥类型").ToSafeString(), ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
                    {
                        signPublicKey = CryptoHelper_MidaDorSQYTYCA.GetUserCertificateB64Cer("Sign", ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
                    {
                        signPublicKey = CryptoHelper_Telphone.GetUserCertificateB64Cer("1");
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.便利签)
                    {
                        CryptoHelper_MidaDorRH.InitServer(SelectCA.CA_Code);
                        signPublicKey = CryptoHelper_MidaDorRH.GetUserCertificateB64Cer("Sign", ref msg);
                    }
                    else
                    {
                        signPublicKey = CryptoHelper_FJCA.GetUserCertificateB64Cer(Model.GetValue("CA签名密钥类型").ToSafeString(), ref msg);
                    }

                    if (signPublicKey.Equals(string.Empty))
                    {
                        return false;
                    }
                    Model.SetValue(Dest, signPublicKey, false);
                }
                else if (CryptoType.Equals("加密公钥"))
                {
                    string key = "";
                    if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
                    {
                        key = CryptoHelper.GetUserCertificateB64Cer(caIssuer, Model.GetValue("CA加密密钥类型").ToSafeString(), ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
                    {
                        key = CryptoHelper_MidaDorSQYTYCA.GetUserCertificateB64Cer("Encrypt", ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
                    {
                        key = CryptoHelper_Telphone.GetUserCertificateB64Cer("2");
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.便利签)
                    {
                        CryptoHelper_MidaDorRH.InitServer(SelectCA.CA_Code);
                        key = CryptoHelper_MidaDorRH.GetUserCertificateB64Cer("Encrypt", ref msg);
                    }
                    else
                    {
                        key = CryptoHelper_FJCA.GetUserCertificateB64Cer(Model.GetValue("CA加密密钥类型").ToSafeString(), ref msg);
                    }

                    if (key.Equals(string.Empty))
                    {
                        return false;
                    }

                    Model.SetValue(Dest, key, false);
                }
                else if (CryptoType.Equals("加密密钥"))
                {
                    // Generates a random value through commonCryptoHelper and stores it as the
                    // key; it does not depend on the CA type.
                    string data = commonCryptoHelper.GenRand(ref msg);
                    if (data.Equals(string.Empty))
                    {
                        return false;
                    }
                    Model.SetValue(Dest, data, false);
                }
                else if (CryptoType.Equals("公钥签名"))
                {
                    string md5 = string.Empty;
                    string _cert = string.Empty;
                    string sign = string.Empty;

                    if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
                    {
                        // Every SignFile variant signs the file WorkDir/Source and also returns
                        // the file digest and the signing certificate through md5 and _cert.
                        sign = CryptoHelper.SignFile(Path.Combine(WorkDir, Source), caIssuer, Model.GetValue("CA签名密钥类型").ToSafeString(), ref msg, ref md5, ref _cert);


                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
                    {
                        sign = CryptoHelper_MidaDorSQYTYCA.SignFile(Path.Combine(WorkDir, Source), ref msg, ref md5, ref _cert);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
                    {
                        sign = CryptoHelper_Telphone.SignFile(Path.Combine(WorkDir, Source), ref msg, ref md5, ref _cert);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.便利签)
                    {
                        CryptoHelper_MidaDorRH.InitServer(SelectCA.CA_Code);
                        sign = CryptoHelper_MidaDorRH.SignFile(Path.Combine(WorkDir, Source), ref msg, ref md5, ref _cert);
                    }
                    else
                    {
                        sign = CryptoHelper_FJCA.SignFile(Path.Combine(WorkDir, Source), ref msg, ref md5, ref _cert);
                    }


                    if (sign.Equals(string.Empty))
                    {
                        return false;
                    }

                    // The digest and certificate go into fixed model fields MD5 and 签名证书内容, the
                    // same names VerifySign later reads as nodes of CAInfo.xml.
                    Model.SetValue(Dest, sign, false);
                    Model.SetValue("MD5", md5, false);
                    Model.SetValue("签名证书内容", _cert, false);
                }
                else if (CryptoType.Equals("公钥加密"))
                {
                    int times = ((Config as XmlElement).GetAttribute("Times")).ToSafeInt(0);
                    string data = Model.GetValue(Source).ToSafeString();
                    string client_vendor = Model.GetValue("统一CA客户端CA厂商").ToSafeString();
                    // An empty vendor, or the one literal vendor name tested here, is replaced
                    // with the fixed vendor code that Decrypt also falls back to; only the 多CA客户端
                    // branch uses it.
                    if (string.IsNullOrEmpty(client_vendor) || client_vendor.Equals("福建CA"))
                    {
                        client_vendor = "FJGGFWSIGNUU";
                    }

                    if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
                    {
                        // Source names a model field here, not a file; the plaintext read from it
                        // is replaced by the helper's ciphertext before it is written to Dest.
                        data = CryptoHelper.EncryptDatabyCert(data, caIssuer, Model.GetValue("CA加密密钥类型").ToSafeString(), client_vendor, ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
                    {
                        data = CryptoHelper_MidaDorSQYTYCA.EncryptDatabyCert(data, ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
                    {
                        data = CryptoHelper_Telphone.EncryptDatabyCert(data, ref msg);
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.便利签)
                    {
                        CryptoHelper_MidaDorRH.InitServer(SelectCA.CA_Code);
                        data = CryptoHelper_MidaDorRH.EncryptDatabyCert(data, ref msg);
                    }
                    else
                    {
                        data = CryptoHelper_FJCA.EncryptDatabyCert(data, caIssuer, Model.GetValue("CA加密密钥类型").ToSafeString(), ref msg);
                    }


                    if (data.Equals(string.Empty))
                    {
                        return false;
                    }

                    Model.SetValue(Dest, data, false);
                }
                else if (CryptoType.Equals("RC4加密"))
                {
                    // The Key attribute names a model field, so the RC4 key is that field's
                    // current value, for example one stored earlier by an 加密密钥 step.
                    string keyTo = (Config as XmlElement).GetAttribute("Key");

                    // Encrypts WorkDir/Source into WorkDir/Dest; no result is checked, so only an
                    // exception makes this step fail.
                    commonCryptoHelper.RC4EncryptFile(
                        Path.Combine(WorkDir, Source),
                        Path.Combine(WorkDir, Dest),
                        Model.GetValue(keyTo).ToSafeString());
                }
                else if (CryptoType.Equals("SQLite"))
                {
                    // Returns true whatever the helper puts in msg.
                    MidaDorSQLiteHelper.CreateSQLiteDataBase(Dest, Source, ref msg);

                    return true;
                }
                else if (CryptoType.Equals("CA厂商"))
                {
                    string vendor = "";
                    if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
                    {
                        vendor = Model.GetValue("统一CA客户端CA厂商").ToSafeString();
                        // When the model has no vendor yet but CryptoHelper.GetCAName finds a
                        // certificate, the vendor is taken from CryptoHelper.统一CA客户端CA厂商, read
                        // after that call.
                        if (vendor.IsNullOrEmpty() && !CryptoHelper.GetCAName(caIssuer, Model.GetValue("CA加密密钥类型").ToSafeString()).IsNullOrEmpty())
                        {
                            // The credit code and serial are copied into a new DataModel for
                            // 标书生成/接口信息, not into Model.
                            DataModel dm = new DataModel("标书生成/接口信息");
                            dm.SetValue("统一CA客户端证书序列号", CryptoHelper.统一CA客户端证书序列号, false);
                            dm.SetValue("统一CA客户端社会信用代码", CryptoHelper.统一CA客户端社会信用代码, false);
                            vendor = CryptoHelper.统一CA客户端CA厂商;
                        }
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
                    {
                        vendor = SelectCA.CA方式类型.省企业统一CA.ToString();
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
                    {
                        vendor = TELPHONECA;
                    }
                    else if (SelectCA.CAType == SelectCA.CA方式类型.便利签)
                    {
                        // Encodes the CA code into the vendor label; with CA_Code "X1" the stored
                        // value is "融合_X1", which Decrypt and VerifySign turn back into "X1"
                        // before calling InitServer.
                        vendor = "融合_" + SelectCA.CA_Code;
                    }
                    else
                    {
                        vendor = FJCA;
                    }
                    // Only the 多CA客户端 path can produce an empty vendor here, since every other
                    // branch assigns a fixed or prefixed label.
                    if (vendor.Equals(string.Empty))
                    {
                        return false;
                    }

                    Model.SetValue(Dest, vendor, false);
                }
                // Reached only after a branch that did not return early; step is not read again
                // after this assignment.
                step = "end 锁硬件序列号";

                return true;
            }
            catch (Exception ex)
            {
                // The message joins the step and the exception text, for example "获取 公钥签名"
                // followed by the helper's error.
                msg = "Error: 加密失败！失败原因：" + step + " " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Recovers the RC4 password from the digital envelope in caInfoXMLFile using the
        /// certificate helper chosen by the file's CA厂商 value, then decrypts inEncFile into
        /// outZipFile with that password.
        /// </summary>
        public bool Decrypt(string inEncFile, string outZipFile, string caInfoXMLFile, ref string message)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities; the load sits
            // outside the try, so an unreadable file throws to the caller.
            doc.XmlResolver = null;
            doc.Load(caInfoXMLFile);
            try
            {
                string inlinePassword = string.Empty;
                string issuer = "FJCA";
                string keyUsage = "CAPICOM_DATA_ENCIPHERMENT_KEY_USAGE";
                string envelope = string.Empty;
                // Two layouts are accepted: CAInfo with a 数字信封 child element, or CA信息 with a 数字信封
                // attribute; if neither CAInfo/文件数字信息/数字信封 nor the CA信息/文件数字信息 node exists, the
                // attribute lookup throws and the catch reports it.
                if (doc.SelectSingleNode("CAInfo/文件数字信息/数字信封") != null)
                {
                    envelope = doc.SelectSingleNode("CAInfo/文件数字信息/数字信封").InnerText;
                }
                else if (doc.SelectSingleNode("CA信息/文件数字信息").Attributes["数字信封"] != null)
                {
                    envelope = doc.SelectSingleNode("CA信息/文件数字信息").Attributes["数字信封"].Value;
                }

                string _vendor = string.Empty;
                if (doc.SelectSingleNode("CAInfo/CA厂商") != null)
                {
                    _vendor = doc.SelectSingleNode("CAInfo/CA厂商").InnerText;
                }
                else if (doc.SelectSingleNode("CA信息/CA厂商") != null)
                {
                    _vendor = doc.SelectSingleNode("CA信息/CA厂商").InnerText;
                }
                // A missing envelope fails before any helper is called; a missing vendor does not,
                // it falls to the default branch.
                if (string.IsNullOrEmpty(envelope))
                {
                    message = "数字签名获取失败！";
                    return false;
                }

                //防止在client和sln在加密和解密不会自适应
                string _encryptFile = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO", "EncryptData.txt");
                // EncryptData.txt beside the CAInfo file, if present, is copied over the one in
                // TEMP\DALMELIO, so the default branch reads the copy that travels with the file;
                // with no source copy, any file already in TEMP is used.
                string _sourceEncryptFile = Path.Combine(Path.GetDirectoryName(caInfoXMLFile), "EncryptData.txt");
                if (File.Exists(_sourceEncryptFile))
                {
                    File.Copy(_sourceEncryptFile, _encryptFile, true);
                }
                // The vendor fjreachjjm goes to the FJCA helper only when no EncryptData.txt is
                // available; with that file present it falls to the default branch and decrypts
                // from the file.
                if (_vendor.Equals(FJCA) || (_vendor.Equals("fjreachjjm") && !File.Exists(_encryptFile)))
                {
                    inlinePassword = CryptoHelper_FJCA.DecryptDatabyCert(envelope, issuer, keyUsage, ref message);


                    if (inlinePassword == "")
                    {
                        message = "证书解密失败！" + Environment.NewLine + "请确认使用锁和密码是否正确。" + Environment.NewLine + message;
                        return false;
                    }
                }
                else if (_vendor == SelectCA.CA方式类型.省企业统一CA.ToString())
                {
                    inlinePassword = CryptoHelper_MidaDorSQYTYCA.DecryptDatabyCert(envelope, ref message);
                    if (inlinePassword == "")
                    {
                        message = "证书解密失败！" + Environment.NewLine + "请确认。" + Environment.NewLine + message;
                        return false;
                    }
                }
                else if (_vendor.Contains("融合_"))
                {
                    // Removes every 融合_ from the vendor to recover the CA code passed to
                    // InitServer.
                    CryptoHelper_MidaDorRH.InitServer(_vendor.Replace("融合_", ""));
                    inlinePassword = CryptoHelper_MidaDorRH.DecryptDatabyCert(envelope, ref message);
                    if (inlinePassword == "")
                    {
                        message = "证书解密失败！" + Environment.NewLine + "请确认。" + Environment.NewLine + message;
                        return false;
                    }
                }
                else if (_vendor == TELPHONECA)
                {

                    inlinePassword = CryptoHelper_Telphone.DecryptDatabyCert(envelope, issuer, keyUsage, ref message);
                    if (inlinePassword == "")
                    {
                        message = "证书解密失败！" + Environment.NewLine + "请确认。" + Environment.NewLine + message;
                        return false;
                    }
                }
                else
                {

                    // The fallback vendor code matches the one Execute uses for encryption when no
                    // vendor is known.
                    if (string.IsNullOrEmpty(_vendor))
                    {
                        _vendor = "FJGGFWSIGNUU";
                    }

                    // Unlike the other branches, this one passes the EncryptData.txt path rather
                    // than the envelope text to the helper.
                    inlinePassword = CryptoHelper.DecryptDatabyCert(
                        _encryptFile, issuer, keyUsage, _vendor, ref message);
                    if (inlinePassword == "")
                    {
                        message = "证书解密失败！" + Environment.NewLine + "请确认使用锁和密码是否正确。" + Environment.NewLine + message;
                        return false;
                    }
                }

                // Runs only after one of the branches returned a non-empty password.
                commonCryptoHelper.RC4DecryptFile(inEncFile, outZipFile, inlinePassword);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed RC4 decryption or a missing XML node, is
                // reported as a failure to unlock the file.
                message = string.Format("解锁文件失败，请检查是否插入锁或者插入的锁是否正确或者手机扫码是否正确！{0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks SelectCA which CA type to use, stores that choice and the RH CA name in CATypeClass
        /// for later use, then reads the name from the matching helper; a type matching no branch
        /// gives an empty name.
        /// </summary>
        public string GetCAName(string issuer, string keyUsage)
        {
            string caName = string.Empty;
            SelectCA.CA方式类型 caType = SelectCA.SelectCAType();
            CATypeClass.选择的CA方式 = caType;
            CATypeClass.RHCA_Name = SelectCA.RhCA_Name;
            if (caType == SelectCA.CA方式类型.多CA客户端)
            {
                caName = CryptoHelper.GetCAName(issuer, keyUsage);
            }
            else if (caType == SelectCA.CA方式类型.省企业统一CA)
            {
                caName = CryptoHelper_MidaDorSQYTYCA.GetCAName();
            }
            else if (caType == SelectCA.CA方式类型.手机移动证书)
            {
                caName = CryptoHelper_Telphone.GetCAName();
            }
            else if (caType == SelectCA.CA方式类型.瑞证通)
            {
                caName = CryptoHelper_FJCA.GetCAName(issuer, keyUsage);
            }
            else if (caType == SelectCA.CA方式类型.便利签)
            {
                CryptoHelper_MidaDorRH.InitServer(SelectCA.CA_Code);
                caName = CryptoHelper_MidaDorRH.GetCAName();
            }

            // Drops a trailing full-width parenthetical: "ABC（X）" becomes "ABC", and with
            // "A（B）（C）" only the last one goes, leaving "A（B）"; a name not ending in "）" is kept
            // as it is.
            if (caName.Contains("（") && caName.Substring(caName.Length - 1, 1) == "）")
            {
                caName = caName.Substring(0, caName.LastIndexOf("（"));
            }
            return caName;
        }

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string GetCertExtensionByOid()
        {
            return string.Empty;
        }

        /// <summary>
        /// Checks the signature key against file using the CAInfo.xml in the same folder; returns
        /// false if that file is absent, and an exception while loading or verifying reaches the
        /// caller.
        /// </summary>
        public bool VerifySign(string file, string key)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string caInfoFile = System.IO.Path.GetDirectoryName(file) + "\\CAInfo.xml";
            if (!File.Exists(caInfoFile))
            {
                return false;
            }
            doc.Load(caInfoFile);


            string md5 = string.Empty;
            string signCert = string.Empty;
            if (doc.SelectSingleNode("CAInfo/MD5") != null)
            {
                md5 = doc.SelectSingleNode("CAInfo/MD5").InnerText;
            }
            else if (doc.SelectSingleNode("CA信息/MD5") != null)
            {
                md5 = doc.SelectSingleNode("CA信息/MD5").InnerText;
            }

            if (doc.SelectSingleNode("CAInfo/签名证书内容") != null)
            {
                signCert = doc.SelectSingleNode("CAInfo/签名证书内容").InnerText;
            }
            else if (doc.SelectSingleNode("CA信息/签名证书内容") != null)
            {
                signCert = doc.SelectSingleNode("CA信息/签名证书内容").InnerText;
            }

            string _vendor = string.Empty;
            if (doc.SelectSingleNode("CAInfo/CA厂商") != null)
            {
                _vendor = doc.SelectSingleNode("CAInfo/CA厂商").InnerText;
            }
            else if (doc.SelectSingleNode("CA信息/CA厂商") != null)
            {
                _vendor = doc.SelectSingleNode("CA信息/CA厂商").InnerText;
            }

            // The FJCA helper is used whenever the vendor is FJCA or the certificate text differs
            // from CryptoHelper.CMidaDorHintString, and an empty certificate also differs, so the
            // later branches are reached only when the certificate equals that string.
            if (_vendor.Equals(FJCA) || !signCert.Equals(CryptoHelper.CMidaDorHintString))
            {
                // The digest and certificate are passed only when both were found; otherwise the
                // two-argument check is used.
                if (!md5.Equals(string.Empty) && !signCert.Equals(string.Empty))
                {
                    return CryptoHelper_FJCA.VerifySign(file, key, md5, signCert);
                }

                return CryptoHelper_FJCA.VerifySign(file, key);
            }
            else if (_vendor == SelectCA.CA方式类型.省企业统一CA.ToString())
            {
                var message = "";
                return CryptoHelper_MidaDorSQYTYCA.VerifySign(file, key, ref message);
            }
            else if (_vendor.Contains("融合_"))
            {
                CryptoHelper_MidaDorRH.InitServer(_vendor.Replace("融合_", ""));
                return CryptoHelper_MidaDorRH.VerifySign(file, key);
            }
            else if (_vendor.Equals(TELPHONECA))
            {
                return CryptoHelper_Telphone.VerifySign(file, key);
            }

            // Reached when the certificate text equals CryptoHelper.CMidaDorHintString and the
            // vendor matches no other branch.
            return CryptoHelper.VerifySign(file, key, md5, signCert);
        }

        /// <summary>
        /// Reads the signature, digest, certificate and vendor from caInfoXMLFile and asks the
        /// vendor's helper to verify verifyFile; every failure, including an exception, returns
        /// false with a message.
        /// </summary>
        public bool VerifySign(string verifyFile, string caInfoXMLFile, ref string message)
        {
            try
            {
                // Missing files throw so that the catch reports them through message like any
                // other failure.
                if (!File.Exists(verifyFile) || !File.Exists(caInfoXMLFile))
                {
                    throw new ArgumentException();
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(caInfoXMLFile);

                string sign = string.Empty;
                string md5 = string.Empty;
                string signCert = string.Empty;

                // As in Decrypt, the signature is a 数字签名 child element under CAInfo or an
                // attribute under CA信息; with neither node present the attribute lookup throws and
                // the check fails.
                if (doc.SelectSingleNode("CAInfo/文件数字信息/数字签名") != null)
                {
                    sign = doc.SelectSingleNode("CAInfo/文件数字信息/数字签名").InnerText;
                }
                else if (doc.SelectSingleNode("CA信息/文件数字信息").Attributes["数字签名"] != null)
                {
                    sign = doc.SelectSingleNode("CA信息/文件数字信息").Attributes["数字签名"].Value;
                }


                if (doc.SelectSingleNode("CAInfo/MD5") != null)
                {
                    md5 = doc.SelectSingleNode("CAInfo/MD5").InnerText;
                }
                else if (doc.SelectSingleNode("CA信息/MD5") != null)
                {
                    md5 = doc.SelectSingleNode("CA信息/MD5").InnerText;
                }

                if (doc.SelectSingleNode("CAInfo/签名证书内容") != null)
                {
                    signCert = doc.SelectSingleNode("CAInfo/签名证书内容").InnerText;
                }
                else if (doc.SelectSingleNode("CA信息/签名证书内容") != null)
                {
                    signCert = doc.SelectSingleNode("CA信息/签名证书内容").InnerText;
                }

                string _vendor = string.Empty;
                if (doc.SelectSingleNode("CAInfo/CA厂商") != null)
                {
                    _vendor = doc.SelectSingleNode("CAInfo/CA厂商").InnerText;
                }
                else if (doc.SelectSingleNode("CA信息/CA厂商") != null)
                {
                    _vendor = doc.SelectSingleNode("CA信息/CA厂商").InnerText;
                }

                // Here only an exact FJCA vendor selects the FJCA helper, unlike the two-argument
                // VerifySign, which also looks at the certificate text.
                if (_vendor.Equals(FJCA))
                {
                    if (!md5.Equals(string.Empty) && !signCert.Equals(string.Empty))
                    {
                        return CryptoHelper_FJCA.VerifySign(verifyFile, sign, md5, signCert);
                    }

                    return CryptoHelper_FJCA.VerifySign(verifyFile, sign);
                }
                else if (_vendor.Equals(TELPHONECA))
                {
                    // The mobile certificate helper gets the digest and certificate only when both
                    // are non-empty, as in the FJCA branch.
                    if (!md5.Equals(string.Empty) && !signCert.Equals(string.Empty))
                    {
                        return CryptoHelper_Telphone.VerifySign(verifyFile, sign, md5, signCert);
                    }

                    return CryptoHelper_Telphone.VerifySign(verifyFile, sign);
                }
                else if (_vendor == SelectCA.CA方式类型.省企业统一CA.ToString())
                {
                    return CryptoHelper_MidaDorSQYTYCA.VerifySign(verifyFile, sign, ref message);
                }
                else if (_vendor.Contains("融合_"))
                {
                    CryptoHelper_MidaDorRH.InitServer(_vendor.Replace("融合_", ""));
                    return CryptoHelper_MidaDorRH.VerifySign(verifyFile, sign);
                }
                // Any other vendor, including an empty one, is verified by CryptoHelper with
                // whatever digest and certificate were found, possibly empty.
                return CryptoHelper.VerifySign(verifyFile, sign, md5, signCert);
            }
            catch (Exception ex)
            {
                // The exception text is appended; for a missing file it is the default
                // ArgumentException message.
                message = "文件签名校验失败：" + ex.Message;
                return false;
            }
        }
    }
}
