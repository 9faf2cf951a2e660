/*
 * Encrypts and decrypts strings with AES, deriving both key and IV from a password and salt
 * through Rfc2898DeriveBytes, and carries the ciphertext as Base64. Both methods derive the key
 * and IV in the same order, so text encrypted with one password and salt decrypts with that same
 * pair. A null or empty argument throws, while any failure during the crypto work returns null
 * instead of an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AsteriskCallManagerPluginAPI
{
    public class Cryptography
    {
        /// <summary>
        /// Default salt that both methods use when the caller passes null; changing it means
        /// earlier ciphertext no longer decrypts with the default.
        /// </summary>
        public static readonly byte[] Salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER_CHANGE_ME");

        /// <summary>
        /// Encrypts a string using AES.
        /// </summary>
        /// <param name="plainText">Plain text.</param>
        /// <param name="privateKey">Private key.</param>
        /// <param name="salt">Salt.</param>
        public static string EncryptStringAes(string plainText, string privateKey, byte[] salt = null)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentNullException("plainText");
            }

            if (string.IsNullOrEmpty(privateKey))
            {
                throw new ArgumentNullException("privateKey");
            }

            if (salt == null)
                salt = Salt;

            RijndaelManaged aesAlg = null;
            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(privateKey, salt);

                aesAlg = new RijndaelManaged { BlockSize = 128 };
                // Key and IV are read one after the other from a single derivation stream: with
                // RijndaelManaged's default 256-bit key size that is 32 key bytes, then 16 IV
                // bytes. Decryption must read them in this same order to get the same pair.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                var msEncrypt = new MemoryStream();
                // Disposing the writer closes the CryptoStream, which writes the final padded
                // block; the array is read only after that, and MemoryStream.ToArray still works
                // once the stream is closed.
                using (var csEncrypt = new StreamWriter(new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV), CryptoStreamMode.Write)))
                {
                    csEncrypt.Write(plainText);
                }

                return Convert.ToBase64String(msEncrypt.ToArray());
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (aesAlg != null)
                {
                    aesAlg.Clear();
                }
            }
        }

        /// <summary>
        /// Decrypts a String using AES.
        /// </summary>
        /// <param name="cipherText">Cipher text.</param>
        /// <param name="privateKey">Private key.</param>
        /// <param name="salt">Salt.</param>
        public static string DecryptStringAes(string cipherText, string privateKey, byte[] salt = null)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentNullException("cipherText");
            }

            if (string.IsNullOrEmpty(privateKey))
            {
                throw new ArgumentNullException("privateKey");
            }

            if (salt == null)
                salt = Salt;

            RijndaelManaged aesAlg = null;
            MemoryStream mem = null;
            CryptoStream cStream = null;
            StreamReader sReader = null;
            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(privateKey, salt);

                aesAlg = new RijndaelManaged { BlockSize = 128 };
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                mem = new MemoryStream(Convert.FromBase64String(cipherText));
                cStream = new CryptoStream(mem, aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV), CryptoStreamMode.Read);
                sReader = new StreamReader(cStream);
                return sReader.ReadToEnd();
            }
            catch (Exception)
            {
                // Malformed Base64, or a wrong password that fails the padding check, ends here as
                // null, so callers must test for null.
                return null;
            }
            finally
            {
                if (sReader != null)
                    sReader.Dispose();
                else if (cStream != null)
                    cStream.Dispose();
                else if (mem != null)
                    mem.Dispose();

                if (aesAlg != null)
                    aesAlg.Clear();
            }
        }
    }
}
