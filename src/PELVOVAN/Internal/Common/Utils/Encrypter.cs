using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// Symmetric stream encryption for the frontend-remote messages. Both ends derive the same key
    /// from the password of a PasswordType; each encrypted stream starts with its own random IV.
    /// </summary>
    internal static class Encrypter
    {
        /// <summary>
        /// The parties that share a key.
        /// </summary>
        public enum PasswordType
        {
            BrivarelHub
        }

        private const int KeySize = 32;

        private const int Iterations = 1000;

        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("PELVOVAN.FrontendRemote");

        /// <summary>
        /// The key of the given party: derived from its password, the same on every machine.
        /// </summary>
        public static byte[] GetKeyBytes(PasswordType passwordType)
        {
            using (var derivedBytes = new Rfc2898DeriveBytes(GetPassword(passwordType), Salt, Iterations))
            {
                return derivedBytes.GetBytes(KeySize);
            }
        }

        /// <summary>
        /// Writes the IV, then the encrypted content of input, to output.
        /// </summary>
        public static void Encrypt<T>(Stream input, Stream output, byte[] key) where T : SymmetricAlgorithm, new()
        {
            using (var algorithm = new T())
            {
                algorithm.Key = key;
                algorithm.GenerateIV();
                output.Write(algorithm.IV, 0, algorithm.IV.Length);
                using (var encryptor = algorithm.CreateEncryptor())
                {
                    var cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
                    input.CopyTo(cryptoStream);
                    cryptoStream.FlushFinalBlock();
                }
            }
        }

        /// <summary>
        /// Reads the IV from the start of input, then decrypts the rest of it to output.
        /// </summary>
        public static void Decrypt<T>(Stream input, Stream output, byte[] key) where T : SymmetricAlgorithm, new()
        {
            using (var algorithm = new T())
            {
                algorithm.Key = key;
                var iv = new byte[algorithm.BlockSize / 8];
                if (input.Read(iv, 0, iv.Length) != iv.Length)
                {
                    throw new CryptographicException("The encrypted data is too short.");
                }

                algorithm.IV = iv;
                using (var decryptor = algorithm.CreateDecryptor())
                {
                    var cryptoStream = new CryptoStream(input, decryptor, CryptoStreamMode.Read);
                    cryptoStream.CopyTo(output);
                }
            }
        }

        private static string GetPassword(PasswordType passwordType)
        {
            switch (passwordType)
            {
                case PasswordType.BrivarelHub:
                    return "BrivarelHub";
                default:
                    throw new ArgumentOutOfRangeException(nameof(passwordType));
            }
        }
    }
}
