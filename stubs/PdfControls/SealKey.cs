// Part of the stand-in for the signature add-in: the seal key, reached through the key library
// (the RS_CertSafe control) as the add-in does when SignByCalibrary is "1".
using System;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using RS_CertSafeLib;

namespace PdfControls
{
    internal class SealKey
    {
        readonly RS_CertSafeClass safe;
        readonly string container;
        public string Holder { get; }
        public string Serial { get; }

        SealKey(RS_CertSafeClass safe, string holder, string container)
        {
            this.safe = safe;
            this.container = container;
            Holder = holder;
            Data(safe.RS_CertLogin(container, ""));
            var cert = (string)Data(safe.RS_GetCertBase64String(container, 1))["certBase64"];
            Serial = (string)Data(safe.RS_GetCertInfo(cert, "2"))["info"];
        }

        /// <summary>Holder and container of the key the library sees; null when none.</summary>
        public static string[] User(RS_CertSafeClass safe)
        {
            var answer = JObject.Parse(safe.RS_GetUserList());
            return (string)answer["code"] == "0000" ? ((string)answer["data"]["userlist"]).Split(new[] { "||" }, StringSplitOptions.None) : null;
        }

        /// <summary>The inserted key, logged in; null when the library sees no key.</summary>
        public static SealKey Inserted()
        {
            var safe = new RS_CertSafeClass();
            var user = User(safe);
            return user == null ? null : new SealKey(safe, user[0], user[1]);
        }

        /// <summary>The key's signature over the SHA-256 of the data.</summary>
        public string Sign(byte[] data)
        {
            using (var sha = SHA256.Create())
            {
                var hash = string.Concat(sha.ComputeHash(data).Select(b => b.ToString("X2")));
                return (string)Data(safe.RS_KeySignByP1(hash, container))["signdMsg"];
            }
        }

        static JToken Data(string answer)
        {
            var json = JObject.Parse(answer);
            if ((string)json["code"] != "0000") throw new InvalidOperationException("签章介质错误 " + json["code"] + " " + json["msg"]);
            return json["data"];
        }
    }
}
