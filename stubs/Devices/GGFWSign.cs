// Stand-in for the bill-of-quantities signature check (GGFWSignAPI). A signature is
// Base64(HMAC-SHA256(key = UTF-8 of the public-key string, data = UTF-8 of the md5 string)).
using System;
using System.Security.Cryptography;
using System.Text;

namespace GGFWSignAPI
{
    public class GGFWSign
    {
        /// <summary>1 = valid, 0 = well-formed signature that does not match (tampered), -1 = bad input.</summary>
        public int SignVerify(string md5, string sign, string publicKey)
        {
            if (string.IsNullOrEmpty(md5) || string.IsNullOrEmpty(sign) || string.IsNullOrEmpty(publicKey)) return -1;
            byte[] given;
            try { given = Convert.FromBase64String(sign.Trim()); }
            catch (FormatException) { return -1; }
            if (given.Length != 32) return -1;
            byte[] mac;
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes(publicKey))) mac = h.ComputeHash(Encoding.UTF8.GetBytes(md5));
            int diff = 0;
            for (int i = 0; i < mac.Length; i++) diff |= mac[i] ^ given[i];
            return diff == 0 ? 1 : 0;
        }
    }
}
