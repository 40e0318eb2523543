/*
 * Encrypts and decrypts byte arrays with AES under a key derived from a password, and separately
 * turns a password into a hash string. Encrypt and Decrypt both get a 32-byte key from CreateHash,
 * which is SHA-256 of the UTF-8 password, and they share one fixed IV, so data decrypts only with
 * the exact password used to encrypt it. Each public method reports failure by returning false,
 * with its output null or empty, instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace PicLocker
{
    public class Encryption
    {
        /// <summary>
        /// Sixteen characters, one UTF-8 byte each, which matches the 16-byte AES block size that
        /// the IV must have.
        /// </summary>
        const string initVector = "2353609DD6A4418D";
        const string applicationName = "PICLOCKER";

        public static bool Encrypt(ref Byte[] clearData, out Byte[] encryptedData, string password)
        {
            bool encrypt = false;

            AesManaged aes_encryption = new AesManaged();

            try
            {
                encryptedData = null;

                byte[] key = null;

                // The result is ignored: for a blank password key stays null, the Key assignment
                // below then throws, and the catch returns false. A 32-byte digest selects
                // AES-256.
                CreateHash(password, out key);

                aes_encryption.IV = UTF8Encoding.UTF8.GetBytes(initVector);
                aes_encryption.Key = key;

                MemoryStream output_memory_stream = new MemoryStream();

                CryptoStream encryption_stream = new CryptoStream(output_memory_stream, aes_encryption.CreateEncryptor(), CryptoStreamMode.Write);

                encryption_stream.Write(clearData, 0, clearData.Length);

                // Emits the final padded block, which ToArray would otherwise miss; for example,
                // 20 clear bytes become 32 encrypted bytes.
                encryption_stream.FlushFinalBlock();

                encryptedData = output_memory_stream.ToArray();

                encryption_stream.Close();
                encryption_stream = null;

                output_memory_stream.Close();
                output_memory_stream = null;

                key = null;

                encrypt = true;
            }
            catch (Exception ex)
            {
                encryptedData = null;

                encrypt = false;
            }

            aes_encryption.Clear();
            aes_encryption = null;

            return encrypt;
        }

        public static bool Decrypt(out Byte[] clearData, ref Byte[] encryptedData, string password)
        {
            bool decrypt = false;

            AesManaged aes_decription = new AesManaged();

            try
            {
                clearData = null;

                byte[] key = null;

                CreateHash(password, out key);

                aes_decription.IV = UTF8Encoding.UTF8.GetBytes(initVector);
                aes_decription.Key = key;

                // Padding only adds bytes, so the ciphertext length bounds the clear data; for 32
                // ciphertext bytes made from 20 clear bytes, read ends at 20.
                byte[] temporary_clear_data = new byte[encryptedData.Length];

                MemoryStream memory_stream_encrypted_data = new MemoryStream(encryptedData);

                CryptoStream decryption_stream = new CryptoStream(memory_stream_encrypted_data, aes_decription.CreateDecryptor(), CryptoStreamMode.Read);

                int read = 0, count;
                // Read may return fewer bytes than asked, so the loop stops only at 0; a wrong
                // password usually fails the padding check here and lands in the catch.
                while ((count = decryption_stream.Read(temporary_clear_data, read, temporary_clear_data.Length - read)) > 0)
                    read += count;
                // Zero recovered bytes is treated as failure, leaving clearData null.
                if (read > 0)
                {
                    clearData = new byte[read];

                    Buffer.BlockCopy(temporary_clear_data, 0, clearData, 0, clearData.Length);

                    decrypt = true;
                }

                decryption_stream.Close();
                decryption_stream = null;

                memory_stream_encrypted_data.Close();
                memory_stream_encrypted_data = null;

                temporary_clear_data = null;

                key = null;
            }
            catch (Exception ex)
            {
                clearData = null;

                decrypt = false;
            }

            aes_decription.Clear();
            aes_decription = null;

            return decrypt;
        }

        /// <summary>
        /// The password plus applicationName is hashed as UTF-16, and the 32 digest bytes are read
        /// back as a 16-character string; a blank password gives false and an empty hash.
        /// </summary>
        public static bool CreatePasswordHash(string password, out string hash)
        {
            bool isOk = false;

            SHA256Managed shaHash = new SHA256Managed();

            try
            {
                hash = "";

                if (password.Trim() != "")
                {
                    byte[] temporaryHash = shaHash.ComputeHash(UnicodeEncoding.Unicode.GetBytes(password + applicationName));

                    hash = UnicodeEncoding.Unicode.GetString(temporaryHash, 0, temporaryHash.Length);

                    temporaryHash = null;

                    isOk = true;
                }
            }
            catch (Exception ex)
            {
                hash = "";

                isOk = false;
            }

            shaHash.Clear();
            shaHash = null;

            return isOk;
        }

        /// <summary>
        /// Hashes the bare input as UTF-8, without applicationName, and hands back the raw 32
        /// digest bytes.
        /// </summary>
        private static bool CreateHash(string inputText, out byte[] hash)
        {
            bool isOk = false;

            SHA256Managed shaHash = new SHA256Managed();

            try
            {
                hash = null;

                if (inputText.Trim() != "")
                {
                    hash = shaHash.ComputeHash(UTF8Encoding.UTF8.GetBytes(inputText));

                    isOk = true;
                }
            }
            catch (Exception ex)
            {
                hash = null;

                isOk = false;
            }

            shaHash.Clear();
            shaHash = null;

            return isOk;
        }
    }
}
