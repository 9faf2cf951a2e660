using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AsteriskCallManagerPluginAPI
{
   public class Cryptography
    {
        /// <summary>
        /// Encrypt and decrypt must use this same IV; it is not stored with the cipher text.
        /// </summary>
        private static byte[] IV = Encoding.UTF8.GetBytes("IV_PLACEHOLDER16");


        /// <summary>
        /// Used whenever no salt is passed; both sides must use the same salt, or the key will
        /// differ.
        /// </summary>
        public static readonly byte[] Salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
        public static string EncryptStringAes(string plainText, string privateKey, byte[] salt = null)
        {
            string outStr;                       // Encrypted string to return
            AesManaged aesAlg = null;              // AesManaged object used to encrypt the data.

            // The same password and salt always derive the same key bytes.
            var p = new Rfc2898DeriveBytes(privateKey, salt ?? Salt); //Password and Salt


            try
            {
                // Create a AesManaged object
                aesAlg = new AesManaged();
                // For AES both lists have one entry: block size 128 bits, maximum key size 256
                // bits, so 32 key bytes are taken.
                aesAlg.BlockSize = aesAlg.LegalBlockSizes[0].MaxSize;
                aesAlg.KeySize = aesAlg.LegalKeySizes[0].MaxSize;

                // generate the key from the shared secret and the salt
                var key = p.GetBytes(aesAlg.KeySize / 8);

                aesAlg.Key = key;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the writer flushes it and closes the CryptoStream, which
                        // writes the final padded block before ToArray reads the buffer.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // The output is Base64 of whole 16-byte blocks, e.g. 20 bytes of UTF-8 pad
                        // to 32 bytes and give 44 characters.
                        outStr = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
            }
            finally
            {
                // Clear the AesManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;

        }


        /// <summary>
        /// Non-Base64 input throws FormatException; a wrong key or salt usually throws on the
        /// padding. AppSetting catches both.
        /// </summary>
        public static string DecryptStringAes(string cipherText, string privateKey, byte[] salt = null)
        {
            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an AesManaged object
            // with the specified key and IV.
            using (AesManaged aesAlg = new AesManaged())
            {

                var p = new Rfc2898DeriveBytes(privateKey, salt ?? Salt); //Password and Salt
                // The length comes from the default KeySize of 256 bits, which equals the size set
                // below, so both sides derive 32 bytes.
                var key = p.GetBytes(aesAlg.KeySize / 8);

                aesAlg.BlockSize = aesAlg.LegalBlockSizes[0].MaxSize;
                aesAlg.KeySize = aesAlg.LegalKeySizes[0].MaxSize;
                aesAlg.Key = key;
                aesAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
                return plaintext;
            }
        }
    }
}
