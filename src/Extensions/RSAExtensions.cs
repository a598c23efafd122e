/*
 * Adds a string extension that turns Base64 RSA ciphertext into UTF-8 text using a PEM private
 * key.
 */
using System.Security.Cryptography;
using System.Text;

namespace TelteLin.Extensions
{
    public static class RSAExtensions
    {
        /// <summary>
        /// RSA私钥解密(Base64密文，PKCS#1填充)，无法解密时返回空字符串
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="privateKey">PEM格式私钥</param>
        /// <returns></returns>
        public static string DecryptWithRSA(this string cipherText, string privateKey)
        {
            // Bad Base64, a malformed or wrong key, and a padding mismatch all end in the catch.
            // Callers therefore see the same empty string for failure as for an empty plaintext.
            try
            {
                using var rsa = RSA.Create();
                rsa.ImportFromPem(privateKey);
                var plain = rsa.Decrypt(Convert.FromBase64String(cipherText), RSAEncryptionPadding.Pkcs1);
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
