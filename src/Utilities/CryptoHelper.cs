/*
 * Wraps .NET symmetric ciphers for one-shot block operations. The DES methods take and return hex
 * strings: each input goes through Helper.HexStringToByteArray, the whole buffer is transformed in
 * one TransformFinalBlock call in ECB mode, and the result is rendered as uppercase hex. The AES
 * methods do the same with Rijndael and zero padding, one overload on hex strings and two on byte
 * arrays. A new provider is built on every call, so nothing is shared between calls.
 */
using System.Security.Cryptography;

namespace Utilities
{
    public static class CryptoHelper
    {
        # region Public static methods
        /// <summary>
        /// With PaddingMode.None the plaintext must be a whole number of 8-byte DES blocks (16, 32,
        /// ... hex characters), and the key must decode to 8 bytes; otherwise the provider throws.
        /// Invalid hex makes the helper return null, and the call then throws.
        /// </summary>
        public static string DESEncrypt(string plaintext, string key, string iv)
        {
            string encrypted = null;
            byte[] keyArray = Helper.HexStringToByteArray(key);
            byte[] plaintextArray = Helper.HexStringToByteArray(plaintext);
            byte[] ivArray = Helper.HexStringToByteArray(iv);

            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            desProvider.Key = keyArray;
            desProvider.IV = ivArray;
            desProvider.Mode = CipherMode.ECB;
            desProvider.Padding = PaddingMode.None;

            ICryptoTransform desEncryptor = desProvider.CreateEncryptor();
            // BitConverter.ToString yields "AB-CD-..."; removing the dashes gives the compact
            // "ABCD..." form that HexStringToByteArray reads back.
            encrypted = System.BitConverter.ToString(desEncryptor.TransformFinalBlock(plaintextArray, 0, plaintextArray.Length));
            encrypted = encrypted.Replace("-", "");

            return encrypted;
        }

        public static string DESDecrypt(string encrypted, string key, string iv)
        {
            string plaintext = string.Empty;
            byte[] keyArray = Helper.HexStringToByteArray(key);
            byte[] encryptedArray = Helper.HexStringToByteArray(encrypted);
            byte[] ivArray = Helper.HexStringToByteArray(iv);

            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            desProvider.Key = keyArray;
            desProvider.IV = ivArray;
            desProvider.Mode = CipherMode.ECB;
            desProvider.Padding = PaddingMode.None;
            ICryptoTransform desDecryptor = desProvider.CreateDecryptor();
            // The recovered plaintext comes back as hex, not text, in the same form DESEncrypt
            // takes as input.
            plaintext = System.BitConverter.ToString(desDecryptor.TransformFinalBlock(encryptedArray, 0, encryptedArray.Length));
            plaintext = plaintext.Replace("-", "");

            return plaintext;
        }

        public static string AESEncrypt(string plaintext, string key)
        {
            string encrypted = null;
            byte[] keyArray = Helper.HexStringToByteArray(key);
            byte[] plaintextArray = Helper.HexStringToByteArray(plaintext);

            RijndaelManaged aesProvider = new RijndaelManaged();
            aesProvider.Key = keyArray;
            aesProvider.Mode = CipherMode.ECB;
            // Zeros padding fills the last 16-byte block with 0x00, so 20 bytes of plaintext
            // produce 32 bytes of ciphertext. The key must decode to 16, 24 or 32 bytes.
            aesProvider.Padding = PaddingMode.Zeros;
            ICryptoTransform aesEncrypt = aesProvider.CreateEncryptor();
            encrypted = System.BitConverter.ToString(aesEncrypt.TransformFinalBlock(plaintextArray, 0, plaintextArray.Length));
            encrypted = encrypted.Replace("-", "");

            return encrypted;
        }

        public static byte[] AESEncrypt(byte[] plaintextArray, byte[] keyArray)
        {
            RijndaelManaged aesProvider = new RijndaelManaged();
            aesProvider.Key = keyArray;
            aesProvider.Mode = CipherMode.ECB;
            aesProvider.Padding = PaddingMode.Zeros;
            ICryptoTransform aesEncrypt = aesProvider.CreateEncryptor();

            return aesEncrypt.TransformFinalBlock(plaintextArray, 0, plaintextArray.Length);
        }

        public static byte[] AESDecrypt(byte[] encryptedArray, byte[] keyArray)
        {
            RijndaelManaged aesProvider = new RijndaelManaged();
            aesProvider.Key = keyArray;
            aesProvider.Mode = CipherMode.ECB;
            aesProvider.Padding = PaddingMode.Zeros;
            ICryptoTransform aesDecryptor = aesProvider.CreateDecryptor();

            // Decrypting with Zeros padding strips nothing, so the result is a multiple of 16
            // bytes with any padding zeros still at its end; the caller must know the original
            // length.
            return aesDecryptor.TransformFinalBlock(encryptedArray, 0, encryptedArray.Length);
        }

        public static byte[] GetRandomBytes(int length)
        {
            byte[] randomBytes = new byte[length];
            using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
            {
                // Fills the buffer from the cryptographic random number generator; a length of 0
                // gives an empty array.
                random.GetBytes(randomBytes);
            }
            return randomBytes;
        }
        #endregion
    }
}
