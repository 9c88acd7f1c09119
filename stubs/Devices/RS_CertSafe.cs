// Stand-in for the RS_CertSafe certificate COM control (the 瑞证通 key, also serving the phone certificate) and its
// ActiveX host AxRS_CertSafe (a plain WinForms Control here). Answers are JSON {"code":"0000","data":{…}}; other
// codes are the device's error codes. The key is inserted while DALMELIO_CERTSAFE_KEY names its key file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Devices;
using Newtonsoft.Json;

namespace RS_CertSafeLib
{
    public class RS_CertSafeClass
    {
        private const string Variable = "DALMELIO_CERTSAFE_KEY", Vendor = "CERTSAFE";
        private readonly HashSet<string> logged = new HashSet<string>();
        private readonly Dictionary<string, string> config = new Dictionary<string, string>();

        public string RS_ConfigParameters(string name, string value) => Run(() =>
        {
            if ((name != "authCode" && name != "rsigncloud") || string.IsNullOrEmpty(value)) throw new DeviceException(Code.参数错误);
            config[name] = value;
            return null;
        });

        /// <summary>userlist: "holder||containerId".</summary>
        public string RS_GetUserList() => Run(() =>
        {
            DeviceKey k = DeviceKey.Open(Variable, Vendor);
            return new { userlist = k.holder + "||" + Container(k) };
        });

        public string RS_KeyStatus(string containerId) => Run(() =>
        {
            LoggedIn(containerId);
            return null;
        });

        /// <summary>
        /// The password is never checked here: any value logs a container in as long as it matches
        /// the inserted key, unlike a real certificate key, whose login verifies the PIN.
        /// </summary>
        public string RS_CertLogin(string containerId, string password) => Run(() =>
        {
            Find(containerId);
            logged.Add(containerId);
            return null;
        });

        public string RS_GetCertBase64String(string containerId, short keyUsage) => Run(() =>
            keyUsage == 1 || keyUsage == 2 ? new { certBase64 = LoggedIn(containerId).Cert(keyUsage == 2) } : throw new DeviceException(Code.参数错误));

        /// <summary>type 2 = certificate serial, 56 = holder.</summary>
        public string RS_GetCertInfo(string certBase64, string type) => Run(() =>
        {
            Certificate c = DeviceKey.ReadCert(certBase64);
            return new { info = type == "2" ? c.serial : type == "56" ? c.subject : throw new DeviceException(Code.参数错误) };
        });

        /// <summary>type 1 = device (hardware) serial.</summary>
        public string RS_KeyGetDeviceInfo(string containerId, string type) => Run(() =>
            type == "1" ? new { info = LoggedIn(containerId).device } : throw new DeviceException(Code.参数错误));

        public string RS_KeyEncryptData(string text, string certBase64) => Run(() => new { encRsKey = DeviceKey.Seal(text, certBase64) });

        public string RS_KeyDecryptData(string encRsKey, string containerId) => Run(() => new { rsKey = LoggedIn(containerId).Unseal(encRsKey) });

        public string RS_KeySignByP1(string data, string containerId) => Run(() => new { signdMsg = LoggedIn(containerId).Sign(data) });

        public string RS_VerifySignByP1(string certBase64, string orgData, string signedData) => Run(() =>
            DeviceKey.Verify(certBase64, orgData, signedData) ? null : throw new DeviceException(Code.验证签名失败));

        private DeviceKey Find(string containerId)
        {
            DeviceKey k = DeviceKey.Open(Variable, Vendor);
            return containerId == Container(k) ? k : throw new DeviceException(Code.容器不存在);
        }

        private DeviceKey LoggedIn(string containerId)
        {
            DeviceKey k = Find(containerId);
            return logged.Contains(containerId) ? k : throw new DeviceException(Code.证书未登录);
        }

        private static string Container(DeviceKey k) => "RS-" + k.device;

        private static string Run(Func<object> op)
        {
            try
            {
                return JsonConvert.SerializeObject(new { code = "0000", data = op() ?? new { } });
            }
            catch (DeviceException e)
            {
                return JsonConvert.SerializeObject(new { code = ((int)e.Code).ToString("D4"), msg = e.Message });
            }
        }
    }
}

namespace AxRS_CertSafeLib
{
    /// <summary>
    /// BeginInit and EndInit do nothing here, and OcxState is only stored and never read, whereas a
    /// WinForms AxHost uses that state to create and restore its ActiveX control.
    /// </summary>
    public class AxRS_CertSafe : Control, ISupportInitialize
    {
        private readonly RS_CertSafeLib.RS_CertSafeClass ocx = new RS_CertSafeLib.RS_CertSafeClass();

        public AxHost.State OcxState { get; set; }

        public string RS_ConfigParameters(string name, string value) => ocx.RS_ConfigParameters(name, value);

        public void BeginInit() { }

        public void EndInit() { }
    }
}
