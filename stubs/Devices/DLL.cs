// Stand-in for the certificate middleware API (DLL) of the 便利签 vendors and of the provincial unified CA. Each
// vendor's middleware answers at its own locate: ws://127.0.0.1:33000/ SOZONE, :33002/ KINSEC, :33004/ FJREACH (key
// file named by DALMELIO_RH_KEY, its vendor fixed when issued), ws://localhost:8089/ the provincial CA (key file
// named by DALMELIO_SQYTYCA_KEY). Calls return true/false with the result, or the error, in the StringBuilder.
// Signed data is "<signing certificate>.<signature>".
using System;
using System.Collections.Generic;
using System.Text;
using Devices;

public static class DLL
{
    private static readonly Dictionary<int, string> vendors = new Dictionary<int, string>
    {
        [8089] = "SQYTYCA", [33000] = "SOZONE", [33002] = "KINSEC", [33004] = "FJREACH"
    };

    public static bool ExportUserCert(string locate, StringBuilder cert) => Run(cert, () => Key(locate).Cert(false));

    public static bool ExportExChangeUserCert(string locate, StringBuilder cert) => Run(cert, () => Key(locate).Cert(true));

    /// <summary>type 2 = certificate serial, 23 = holder.</summary>
    public static bool GetCertInfoByType(string cert, int type, StringBuilder info) => Run(info, () =>
    {
        Certificate c = DeviceKey.ReadCert(cert);
        return type == 2 ? c.serial : type == 23 ? c.subject : throw new DeviceException(Code.参数错误);
    });

    public static bool EncryptData(string locate, StringBuilder content, StringBuilder ret) =>
        Run(ret, () => DeviceKey.Seal(content.ToString(), Key(locate).Cert(true)));

    public static bool DecryptData(string locate, StringBuilder ret, StringBuilder envelope) =>
        Run(ret, () => Key(locate).Unseal(envelope.ToString()));

    public static bool SignData(string locate, StringBuilder data, StringBuilder ret) => Run(ret, () =>
    {
        DeviceKey k = Key(locate);
        return k.Cert(false) + "." + k.Sign(data.ToString());
    });

    /// <summary>Checks the signature with the certificate it carries, which this vendor must have issued.</summary>
    public static bool VerifySignedData(string locate, StringBuilder data, StringBuilder signed) => Run(null, () =>
    {
        string vendor = Vendor(locate);
        string[] parts = signed.ToString().Split('.');
        if (parts.Length != 2 || DeviceKey.ReadCert(parts[0]).issuer != vendor || !DeviceKey.Verify(parts[0], data.ToString(), parts[1]))
        {
            throw new DeviceException(Code.验证签名失败);
        }
        return null;
    });

    private static string Vendor(string locate) =>
        Uri.TryCreate(locate, UriKind.Absolute, out Uri uri) && vendors.TryGetValue(uri.Port, out string v) ? v : throw new DeviceException(Code.中间件未响应);

    private static DeviceKey Key(string locate)
    {
        string vendor = Vendor(locate);
        return DeviceKey.Open(vendor == "SQYTYCA" ? "DALMELIO_SQYTYCA_KEY" : "DALMELIO_RH_KEY", vendor);
    }

    private static bool Run(StringBuilder ret, Func<string> op)
    {
        try
        {
            string r = op();
            if (r != null) ret.Clear().Append(r);
            return true;
        }
        catch (DeviceException e)
        {
            ret?.Clear().Append(e.Message);
            return false;
        }
    }
}
