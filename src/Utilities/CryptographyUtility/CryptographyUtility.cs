/*
 * Encrypts and decrypts strings with AES in CBC mode. Output is Base64 text holding a 16-byte IV
 * followed by the ciphertext.
 */
using System.Security.Cryptography;
using System.Text;

namespace Utilities.CryptographyUtility
{
    public class CryptographyUtility : ICryptographyUtility
    {
        /// <summary>
        /// SHA-256 of the fixed string yields exactly 32 bytes, which selects AES-256, and every
        /// instance shares the same key.
        /// </summary>
        private static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes("Cuentas_por_pagar.SAINT.Connection"));

        public string Encrypt(string plainText)
        {
            using Aes aes = Aes.Create();
            aes.Key = _key;
            // Aes.Create supplies a fresh random IV, so encrypting the same text twice gives
            // different output.
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        public string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using Aes aes = Aes.Create();
            aes.Key = _key;
            // The first 16 bytes are the IV written by Encrypt, and the rest is the ciphertext.
            // Input not produced by Encrypt can throw.
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }
}
