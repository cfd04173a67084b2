/*
 * Encrypts the connection parameters that DAL stores, with AES under a 32-byte key kept in
 * ConnectionParams.key in the server's data folder, protected by DPAPI for the machine. The key is
 * made on first use and read from its file on each use, so a key imported while the server runs
 * takes effect at once. ExportKey and ImportKey move the key between machines as a text file
 * holding it in base64.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RentaZo.CP.Server.Security
{
    public static class DataProtection
    {
        private const int keySize = 32;
        private static readonly string keyFilePath = Path.Combine(AppConfig.DataDir, "ConnectionParams.key");
        private static readonly object sync = new object();

        /// <summary>
        /// Base64 of a random IV followed by the cipher text of plain's UTF-8 bytes.
        /// </summary>
        public static string Encrypt(string plain)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = getKey();
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] data = Encoding.UTF8.GetBytes(plain);
                    return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
                }
            }
        }

        public static string Decrypt(string cipher)
        {
            byte[] data = Convert.FromBase64String(cipher);
            using (Aes aes = Aes.Create())
            {
                aes.Key = getKey();
                aes.IV = data.Take(aes.BlockSize / 8).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, aes.IV.Length, data.Length - aes.IV.Length));
                }
            }
        }

        /// <summary>
        /// A server without a key file has saved no parameters yet, so it has no key to export.
        /// </summary>
        public static void ExportKey(string filePath)
        {
            if (!File.Exists(keyFilePath))
                throw new InvalidOperationException("This server has no encryption key yet, as no connection parameters have been saved.");
            File.WriteAllText(filePath, Convert.ToBase64String(getKey()));
        }

        /// <summary>
        /// Replaces the key with the one in filePath. Parameters stored under the old key can no
        /// longer be read.
        /// </summary>
        public static void ImportKey(string filePath)
        {
            byte[] key;
            try
            {
                key = Convert.FromBase64String(File.ReadAllText(filePath).Trim());
            }
            catch (Exception e)
            {
                throw new InvalidDataException(string.Format("The key file '{0}' could not be read: {1}", filePath, e.Message), e);
            }
            if (key.Length != keySize)
                throw new InvalidDataException(string.Format("The file '{0}' holds no {1}-byte key.", filePath, keySize));
            lock (sync)
            {
                writeKey(key);
            }
        }

        private static byte[] getKey()
        {
            lock (sync)
            {
                if (File.Exists(keyFilePath))
                    return ProtectedData.Unprotect(File.ReadAllBytes(keyFilePath), null, DataProtectionScope.LocalMachine);

                byte[] key = new byte[keySize];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(key);
                }
                writeKey(key);
                return key;
            }
        }

        private static void writeKey(byte[] key)
        {
            Directory.CreateDirectory(AppConfig.DataDir);
            File.WriteAllBytes(keyFilePath, ProtectedData.Protect(key, null, DataProtectionScope.LocalMachine));
        }
    }
}
