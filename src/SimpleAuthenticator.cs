/*
 * Produces six-character verification codes from a shared key and a time string. It also encrypts
 * and decrypts text with a 128-bit Rijndael cipher in CBC mode with PKCS7 padding, passing
 * ciphertext as Base64. Encrypt and Decrypt derive the key and IV the same way, which is what lets
 * their outputs round-trip.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SecrectCore
{
    public class SimpleAuthenticator
    {
        /// <summary>
        /// Local time to the hour, so the one-argument verify accepts a code only during the clock
        /// hour it was made for.
        /// </summary>
        private static string TimeStr
        {
            get { return DateTime.Now.ToString("yyyyMMddHH"); }
        }

        public static bool verify(string privateKey, string userToken)
        {
            return verify(privateKey, TimeStr, userToken);
        }

        public static bool verify(string privateKey, string verifyTime, string userToken)
        {
            return createVerifyCode(privateKey, verifyTime).Equals(userToken);
        }

        public static string createVerifyCode(string privateKey, string verifyTime)
        {
            // Each half hashes a different arrangement of the same inputs. MD5 hex from
            // StringCrypto is 32 characters, so the length check always trims each digest to its
            // last 3 characters. The result is always 6 characters, with the second digest's tail
            // first.
            string buildString1 = verifyTime + privateKey + verifyTime;
            string digestString1 = StringCrypto.GetHashString(buildString1);

            if (digestString1.Length > 3)
                digestString1 = digestString1.Substring(digestString1.Length - 3);

            string buildString2 = privateKey + verifyTime + verifyTime;
            string digestString2 = StringCrypto.GetHashString(buildString2);

            if (digestString2.Length > 3)
                digestString2 = digestString2.Substring(digestString2.Length - 3);

            return digestString2 + digestString1;
        }

        /// <summary>
        /// default encryption key
        /// </summary>
        public static string API_ENCRYPTION_KEY = "YOUR_ENCRYPTION_KEY";

        public static string Decrypt(string textToDecrypt)
        {
            return Decrypt(textToDecrypt, API_ENCRYPTION_KEY);
        }

        public static string Decrypt(string textToDecrypt, string key)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Mode = CipherMode.CBC;
            rijndaelCipher.Padding = PaddingMode.PKCS7;

            rijndaelCipher.KeySize = 128;
            rijndaelCipher.BlockSize = 128;
            byte[] encryptedData = Convert.FromBase64String(textToDecrypt);
            byte[] pwdBytes = Encoding.UTF8.GetBytes(key);
            // The key bytes are the key's UTF-8 bytes, cut or zero-filled to 16: a 5-byte key gets
            // 11 zero bytes, and a 20-byte key keeps its first 16. The same array is also the IV,
            // so Encrypt must build it identically.
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }
            System.Array.Copy(pwdBytes, keyBytes, len);
            rijndaelCipher.Key = keyBytes;
            rijndaelCipher.IV = keyBytes;
            // Invalid Base64 or bad padding throws here, and nothing in this method catches it.
            byte[] plainText = rijndaelCipher.CreateDecryptor().TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            return Encoding.UTF8.GetString(plainText);
        }

        public static string Encrypt(string textToEncrypt)
        {
            return Encrypt(textToEncrypt, API_ENCRYPTION_KEY);
        }

        public static string Encrypt(string textToEncrypt, string key)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Mode = CipherMode.CBC;
            rijndaelCipher.Padding = PaddingMode.PKCS7;

            rijndaelCipher.KeySize = 128;
            rijndaelCipher.BlockSize = 128;
            byte[] pwdBytes = Encoding.UTF8.GetBytes(key);
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }
            System.Array.Copy(pwdBytes, keyBytes, len);
            rijndaelCipher.Key = keyBytes;
            rijndaelCipher.IV = keyBytes;
            ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
            byte[] plainText = Encoding.UTF8.GetBytes(textToEncrypt);
            // Ciphertext length is the plaintext's UTF-8 length rounded up to the next multiple of
            // 16, with a whole extra block when it is already aligned. So 47 bytes give 48 and 48
            // give 64, which Base64 turns into 64 and 88 characters.
            return Convert.ToBase64String(transform.TransformFinalBlock(plainText, 0, plainText.Length));
        }
    }
}
