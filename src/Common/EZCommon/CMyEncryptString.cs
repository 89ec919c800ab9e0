/*
 * Static string helpers: AES encryption of a value under a text key, returned as Base64, and thin
 * wrappers over WebUtility URL and HTML encoding.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace EZCommon
{
    public static class CMyEncryptString
    {
        public static string Encrypt(string sKey, string sValue)
        {
            using (Aes oAes = Aes.Create())
            {
                // Both key and IV come from the key text: SHA-256 gives a 32-byte key (AES-256)
                // and MD5 a 16-byte IV. Equal key and value therefore always give equal output.
                oAes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(sKey));
                oAes.IV = MD5.HashData(Encoding.UTF8.GetBytes(sKey));
                byte[] aValue = Encoding.UTF8.GetBytes(sValue);
                // EncryptCbc pads with PKCS7 by default.
                return Convert.ToBase64String(oAes.EncryptCbc(aValue, oAes.IV));
            }
        }

        public static string UrlEncode(string sValue)
        {
            return WebUtility.UrlEncode(sValue);
        }

        public static string HtmlEncode(string sValue)
        {
            return WebUtility.HtmlEncode(sValue);
        }
    }
}
