using System;
using System.Security.Cryptography;
using System.Text;

namespace Renberen.Encryptor
{
    /// <summary>
    /// Encrypts text for the server with its RSA public key (AppSettings.Hash, .NET XML form).
    /// </summary>
    public static class EncryptorRSA
    {
        /// <summary>
        /// PKCS#1 v1.5 over the UTF-8 input, returned as base64url without padding so it can go
        /// into a query string. Returns "" on any failure. The key text fixes the key size, and
        /// the server decrypts every call the same way, so the last two parameters change nothing.
        /// </summary>
        public static string encrypter(string input, string cypherKey, int keySize = 1024, bool multisourceSupport = false)
        {
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.FromXmlString(cypherKey);
                    byte[] encrypted = rsa.Encrypt(Encoding.UTF8.GetBytes(input), RSAEncryptionPadding.Pkcs1);
                    return Convert.ToBase64String(encrypted).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
