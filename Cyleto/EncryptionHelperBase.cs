/*
 * Turns text into Base64 AES ciphertext and back, deriving both key and IV from one fixed
 * passphrase with Rfc2898DeriveBytes, so the same input always gives the same output. Decrypt
 * repeats the same derivation, which is what lets it reverse Encrypt. Both methods return their
 * input unchanged when anything throws, so the result alone does not show whether the text was
 * transformed.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Cyleto
{
    public static class EncryptionHelperBase
    {
        private static readonly string EncryptionKey = "YOUR_ENCRYPTION_KEY_HERE";

        public static string Encrypt(string plainText)
        {
            Aes aes = null;
            MemoryStream ms = null;
            CryptoStream cs = null;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText);

                aes = Aes.Create();
                using Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                // The first 32 derived bytes become the 256-bit key and the next 16 the IV;
                // Decrypt reads them in the same order, so both sides get the same pair.
                aes.Key = pdb.GetBytes(32);
                aes.IV = pdb.GetBytes(16);

                ms = new MemoryStream();
                cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write);
                cs.Write(data, 0, data.Length);
                // Closing the CryptoStream writes the final padded block into ms, so ms must not
                // be read before this.
                cs.Close();

                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception)
            {
                // Return original if encryption fails
                return plainText;
            }
            finally
            {
                try { if (cs != null) { cs?.Clear(); cs?.Dispose(); } } catch { }
                try { if (ms != null) ms?.Dispose(); } catch { }
                try { if (aes != null) { aes?.Clear(); aes?.Dispose(); } } catch { }
            }
        }

        public static string Decrypt(string encryptedText)
        {
            Aes aes = null;
            MemoryStream ms = null;
            CryptoStream cs = null;
            try
            {
                // Null or blank input returns null instead of being echoed back as other failures
                // are.
                if (string.IsNullOrWhiteSpace(encryptedText))
                    return null;

                // Text that is not valid Base64 throws here, and the catch then returns it
                // unchanged.
                byte[] encrypted = Convert.FromBase64String(encryptedText);

                aes = Aes.Create();
                using Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                aes.Key = pdb.GetBytes(32);
                aes.IV = pdb.GetBytes(16);

                ms = new MemoryStream();
                cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(encrypted, 0, encrypted.Length);
                cs.Close();

                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch
            {
                // Return original if decryption fails
                return encryptedText;
            }
            finally
            {
                try { if (cs != null) { cs?.Close(); cs?.Dispose(); } } catch { }
                try { if (ms != null) { ms?.Close(); ms?.Dispose(); } } catch { }
                try { if (aes != null) aes?.Dispose(); } catch { }
            }
        }
    }
}
