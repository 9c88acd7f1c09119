/*
 * Declares the native entry points of GSClient0.dll for certificate loading, certificate info,
 * enveloped encryption and decryption, digest and P7 signing, and verification, plus the two enums
 * those calls take. Nothing here wraps the calls: each returns an int status the caller must
 * check, GS_GetLastError is available for more detail, and all marshalling follows the default
 * DllImport rules.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace DALMELIO.Extension.MidaDor.Util
{
    /// <summary>
    /// Holds only extern declarations and enums, so a missing or mismatched DLL shows up as an
    /// exception at the first call, not when the class loads.
    /// </summary>
    public static class CryptoHelper_JZTCA
    {
        /// <summary>
        /// With no CharSet given, string parameters marshal as ANSI, and ref string passes the
        /// address of a string pointer. StringBuilder arguments are output buffers whose capacity
        /// the caller must set before the call, and ref byte passes the first element of a byte
        /// buffer.
        /// </summary>
        [DllImport("GSClient0.dll")]
        public static extern int GS_Init(string StatusString, int ParaNums, ref string ParaValue1, ref string ParaValue2);

        //加载证书
        [DllImport("GSClient0.dll")]
        public static extern int GS_LoadCert(ref string EncCertPath, ref string SigCertPath, ref string ValidEnCertNo, ref string ValidSigCertNo, ref string PinCode);

        //获取证书信息
        [DllImport("GSClient0.dll")]
        public static extern int GS_GetCertInfo(int Flag, int CertItem, ref int CertInfoLen, StringBuilder CertInfo);

        //数据加密
        [DllImport("GSClient0.dll")]
        public static extern int GS_EncryptData(ref byte Cert, int CertLen, ref string SignData, int DataLen, StringBuilder EnvelopedData);

        //摘要签名
        [DllImport("GSClient0.dll")]
        public static extern int GS_SignDigest(ref string DigestValue, stDigestAlgType DigestAlgorithm, StringBuilder Signature);

        //验证签名
        [DllImport("GSClient0.dll")]
        public static extern int GS_VerifySignature(int SignType, ref string SignContent, int SignContentLen, stDigestAlgType outDigestAlgorithm, ref byte outSignCert, ref int outCertLen);

        //获取摘要算法
        [DllImport("GSClient0.dll")]
        public static extern int GS_GetDigestAlgorithmType(int SignType, ref string SignContent, int SignContentLen, ref stDigestAlgType DigestAlgorithm);

        //数据解密
        [DllImport("GSClient0.dll")]
        public static extern int GS_DecryptData(int DecryptType, ref string EnvelopedData, StringBuilder SignData, ref int DataLen);

        //获取服务器证书
        [DllImport("GSClient0.dll")]
        public static extern int GS_GetServerCert(ref byte ServerAddress, int SrvType, ref string CertPath, ref byte SrvCert, ref int CertLen);

        //数据P7签名
        [DllImport("GSClient0.dll")]
        public static extern int GS_SignP7(int ContentType, ref string InData, int InLen, stSignPackageType SignPackageType, int AttachFlag, StringBuilder OutSignData);

        //验证P7签名
        [DllImport("GSClient0.dll")]
        public static extern int GS_VerifySignatureP7(ref string SignData, int SignDataLen, int AttachFlag, ref string orData);

        //RSA10摘要签名
        [DllImport("GSClient0.dll")]
        public static extern int GS_RSA_10SignDigest(ref string DigestValue, int SignType, StringBuilder Signature);

        //RSA10验证签名
        [DllImport("GSClient0.dll")]
        public static extern int GS_RSA_10VerifySignature(int SignType, ref string SignContent, int SignContentLen, stDigestAlgType outDigestAlgorithm, ref byte outSignCert, ref int outCertLen);

        [DllImport("GSClient0.dll")]
        public static extern int GS_GetLastError();

        /// <summary>
        /// Values reach the native side as plain ints, so they must match what GSClient0.dll
        /// expects and must not be renumbered.
        /// </summary>
        public enum stDigestAlgType  //摘要签名与摘要验证的相关协议
	    {
		    DA_SHA1		= 1,
		    DA_MD5		= 3,
		    DA_SM3		= 4,
	    };

	    /// <summary>
	    /// Passed to GS_SignP7 as an int, so the same fixed-value rule applies.
	    /// </summary>
	    public enum stSignPackageType        //数据签名协议
	    {
		    SPT_RSA		= 1,    //RSA数据签名
		    SPT_DSA		= 2,    //DSA数据签名
		    SPT_SM2		= 4,    //SM2数据签名
	    };
    }
}
