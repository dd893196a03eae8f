/*
 * Turns text into Base64 AES ciphertext and back, with key and IV derived by Rfc2898DeriveBytes
 * from one constant passphrase. Because both methods derive the same key and IV, text from Encrypt
 * in any run can be read by Decrypt. AppConfig uses this pair for App.config.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace uninstStay
{
    public static class EncryptionHelperBase
    {

        /// <summary>
        /// Changing this passphrase makes every previously encrypted App.config unreadable.
        /// </summary>
        private static readonly string EncryptionKey = "YOUR_ENCRYPTION_KEY";

        public static string Encrypt(string plainText)
        {
            byte[] dataToEncrypt = Encoding.UTF8.GetBytes(plainText);
            using (Aes aesAlg = Aes.Create())
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                // Successive GetBytes calls continue one output stream: the first 32 bytes become
                // the key and the next 16 the IV. Decrypt must keep this order.
                aesAlg.Key = key.GetBytes(32); // 32 bytes for AES-256
                aesAlg.IV = key.GetBytes(16);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(dataToEncrypt, 0, dataToEncrypt.Length);
                        // Closing writes the final padded block; 5 input bytes become one 16-byte
                        // block, whose Base64 is 24 characters. ToArray still works on the closed
                        // MemoryStream.
                        csEncrypt.Close();
                    }
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }

        public static string Decrypt(string encryptedText)
        {
            // Non-Base64 input throws FormatException here; a wrong key or damaged data typically
            // throws CryptographicException when the stream closes.
            byte[] dataToDecrypt = Convert.FromBase64String(encryptedText);
            using (Aes aesAlg = Aes.Create())
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                aesAlg.Key = key.GetBytes(32);
                aesAlg.IV = key.GetBytes(16);

                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(dataToDecrypt, 0, dataToDecrypt.Length);
                        csDecrypt.Close();
                    }
                    return Encoding.UTF8.GetString(msDecrypt.ToArray());
                }
            }
        }
    }
}
