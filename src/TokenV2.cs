/*
 * Holds a token as one string of dot-padded fixed-width fields: app code 0–10, user ID 10–30, date
 * 30–40, magic string 40–60, device UUID 60–110 and hash 110–180. All getters and setters go
 * through getPart and setPart. sign writes a value derived from the current content into the hash
 * field. export encrypts the whole string with a key tied to the local date, and decrypt reverses
 * it, giving null on failure.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SecrectCore
{
    /// <summary>
    /// Token V2
    /// </summary>
    public class TokenV2
    {
        /// <summary>
        /// Clear content
        /// </summary>
        private void clear()
        {
            content = "";
        }

        /// <summary>
        /// Get content of token v2
        /// </summary>
        /// <returns></returns>
        public string getContent()
        {
            return content;
        }

        /// <summary>
        /// the content of token after de-crypted from string.
        /// deCrypted(encryptedContent) = content.
        /// </summary>
        private string content = "";

        /// <summary>
        /// Create new instance of TokenV2.
        /// </summary>
        public TokenV2()
        {
            content = "";
        }

        public TokenV2(string content)
        {
            this.content = content;
        }

        /// <summary>
        /// Generate random magic string.
        /// </summary>
        /// <returns></returns>
        public string randomMagicString()
        {
            // Each 4-byte half is reduced mod 100000000 and offset by 1000000000, giving
            // 1000000000 to 1099999999. Both numbers always have 10 digits, so the 20-digit result
            // exactly fills the magic field.
            byte[] randomBytes = new byte[8];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
            }

            long left = 1000000000 + (BitConverter.ToUInt32(randomBytes, 0) % 100000000);
            long right = 1000000000 + (BitConverter.ToUInt32(randomBytes, 4) % 100000000);
            
            string value = left.ToString() + right.ToString();
            setMagicString(value);

            return value;
        }

        public void setAppCode(string appcode)
        {
            this.setPart(0, 10, appcode);
        }

        public void setUserID(string userID)
        {
            this.setPart(10, 20, userID);
        }

        public void setYYYYMMDD(string yyyymmdd)
        {
            this.setPart(30, 10, yyyymmdd);
        }

        public void setMagicString(string value)
        {
            this.setPart(40, 20, value == null ? "" : value);
        }

        public void setDeviceUUID(string deviceUUID)
        {
            this.setPart(60, 50, deviceUUID);
        }

        public void setHash(string hash)
        {
            this.setPart(110, 70, hash);
        }

        public string getAppCode()
        {
            return this.getPart(0, 10);
        }

        public string getUserID()
        {
            return this.getPart(10, 20);
        }

        public string getYYYYMMDD()
        {
            return this.getPart(30, 10);
        }

        public string getMagicString()
        {
            return this.getPart(40, 20);
        }

        public string getDeviceUUID()
        {
            return this.getPart(60, 50);
        }

        public string getHash()
        {
            return this.getPart(110, 70);
        }

        public static TokenV2 decrypt(string encryptedToken, string key)
        {
            try
            {
                // The date is appended before Decrypt trims the key to 16 UTF-8 bytes, so only as
                // many date digits count as fit: an 8-byte key uses all eight, and a 12-byte key
                // only the year. Any exception from Decrypt yields null.
                return new TokenV2(SimpleAuthenticator.Decrypt(encryptedToken, key + DateTime.Now.ToString("yyyyMMdd")));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string sign(string key)
        {
            // The hash covers the content as it stands, including whatever the hash field already
            // holds. Substring needs at least 70 Base64 characters, so the content must be at
            // least 48 UTF-8 bytes or this throws.
            String hashValue = SimpleAuthenticator.Encrypt(content, key).Substring(0, 70);
            setHash(hashValue);

            return hashValue;
        }

        public string export(string exportKey)
        {
            // Uses the same date-suffixed key as decrypt, so a token decrypts only while the part
            // of the date that fits in the 16-byte key is unchanged.
            return SimpleAuthenticator.Encrypt(content, exportKey + DateTime.Now.ToString("yyyyMMdd"));
        }

        /// <summary>
        /// Overwrite from [startIndex] to [startIndex+length] with value. If [value] is null, it will be filled with '.'
        /// If current token is not long enough, it can be auto extended with '.'
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <param name="value"></param>
        private void setPart(int startIndex, int length, string value)
        {
            // Values are padded but never cut, so one longer than length pushes every later field
            // right by the excess. For example, on empty content setMagicString("12") first pads
            // the content to 40 dots, then writes "12" plus 18 dots, giving 60 characters.
            string valueHandled = extend(value, length);
            string preContent = "";
            string postContent = "";

            if (content.Length >= startIndex)
            {
                preContent = content.Substring(0, startIndex);

                if (startIndex + length < content.Length)
                    postContent = content.Substring(startIndex + length);
            }
            else
            {
                preContent = extend(content, startIndex);
            }

            content = preContent + valueHandled + postContent;
        }

        /// <summary>
        /// Get value from token string from [startIndex] to [startIndex+length]
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private string getPart(int startIndex, int length)
        {
            // Throws if the content is shorter than startIndex + length, so getHash needs all 180
            // characters. Trailing dots are trimmed: "ab........" becomes "ab" and an all-dot
            // field becomes "". A value that itself ends in dots loses them.
            string value = content.Substring(startIndex, length);

            int lastIndex = value.Length - 1;

            while (lastIndex > 0)
            {
                if (value[lastIndex] == '.')
                    --lastIndex;
                else break;
            }

            if (lastIndex == 0 && value[0] == '.') return "";

            return value.Substring(0, lastIndex + 1);
        }

        /// <summary>
        /// Pads with dots up to length; text that is already long enough is returned unchanged, and
        /// null counts as empty.
        /// </summary>
        private string extend(string text, int length)
        {
            string firstPart = text ?? "";

            while (firstPart.Length < length)
                firstPart = firstPart + ".";

            return firstPart;
        }
    }
}
