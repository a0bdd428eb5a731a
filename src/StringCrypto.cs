/*
 * Hashes a string's UTF-8 bytes with MD5, and GetHashString renders the 16-byte digest as 32
 * uppercase hex characters, two per byte.
 */
using System.Text;
using System.Security.Cryptography;

namespace SecrectCore
{
    public class StringCrypto
    {
        public static byte[] GetHash(string inputString)
        {
            HashAlgorithm algorithm = MD5.Create();

            return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        public static string GetHashString(string inputString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }
    }
}
