/*
 * Turns a string into Base64 text and back with AES under one fixed key: Encrypt puts a fresh
 * random IV ahead of the ciphertext, and Decrypt splits that prefix off before decrypting the
 * rest, so each only reads the other's output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DatabaseReport
{
    /// <summary>
    /// Encrypts the stored user name and password: AES with a key derived from the program's own
    /// pass phrase and a random IV per value, written as Base64 (IV first).
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// Derived once with PBKDF2 at 1000 iterations and shared by every call, so the same inputs
        /// give the same key in every run and text encrypted in one run decrypts in another.
        /// </summary>
        private static readonly byte[] Key = new Rfc2898DeriveBytes("DatabaseReport.pro",
            Encoding.ASCII.GetBytes("DBReport"), 1000).GetBytes(32);

        public static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    // The IV is written first so Decrypt can take it back from the first
                    // block-size bytes.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    // Read only after the CryptoStream's using block ends, because disposing it
                    // writes the final padded block into output.
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                // BlockSize is in bits, so AES's 128 gives a 16-byte IV.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
