/*
 * Declares two string-to-string methods, one encrypting and one decrypting text.
 */
namespace Utilities.CryptographyUtility
{
    public interface ICryptographyUtility
    {
        string Encrypt(string plainText);
        string Decrypt(string cipherText);
    }
}
