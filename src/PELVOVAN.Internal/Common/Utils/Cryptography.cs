namespace PELVOVAN.Internal.Common.Utils
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Provides functionality to encrypt and decrypt string using a key string.
    /// </summary>
    /// <remarks>
    /// The code is based on the following sources:
    /// 1. To be able to create the string encryption:
    ///		http://www.obviex.com/samples/Encryption.aspx
    /// 2. To ensure boundaries using random numbers before (and after) the cipher:
    ///		http://security.stackexchange.com/questions/17044/when-using-aes-what-is-the-best-way-to-ensure-the-cipher-begins-on-a-block-bound
    /// </remarks>
    internal static class Cryptography
    {
        /// <summary>
        /// Gets the Encoding instance to use for string conversion.
        /// </summary>
        /// <returns>An <see cref="Encoding"/> instance.</returns>
        private static Encoding GetEncoding()
        {
            return Encoding.Unicode;
        }

        /// <summary>
        /// Performs a bitwise XOR operation on the given arrays.
        /// </summary>
        /// <param name="arrays">Input arrays.</param>
        /// <returns>The result array after the bitwise XOR operation.</returns>
        /// <exception cref="ArgumentNullException">Any array in the parameter list is null.</exception>
        public static byte[] BitwiseXor(params byte[][] arrays)
        {
            var minLength = int.MaxValue;
            foreach (var array in arrays)
            {
                if (array == null)
                {
                    throw new ArgumentNullException();
                }

                minLength = Math.Min(minLength, array.Length);
            }

            var xored = new byte[minLength];

            for (var i = 0; i < minLength; i++)
            {
                foreach (var array in arrays)
                {
                    xored[i] ^= array[i];
                }
            }

            return xored;
        }

        /// <summary>
        /// Concatenates the given arrays to a single instance of array.
        /// </summary>
        /// <param name="arrays">An array composite.</param>
        /// <returns>The concatenated array.</returns>
        public static byte[] ConcatArrays(params byte[][] arrays)
        {
            var arrayLength = arrays.Sum(a => a.Length);
            var result = new byte[arrayLength];

            var copyCounter = 0;
            foreach (var array in arrays)
            {
                array.CopyTo(result, copyCounter);
                copyCounter += array.Length;
            }

            return result;
        }

        /// <summary>
        /// Gets a hex string from a byte array.
        /// </summary>
        /// <param name="array">The byte array of which the hex string should be retrieved.</param>
        /// <returns>A string representing the binary data in hex.</returns>
        public static string GetHexString(byte[] array)
        {
            var hexString = BitConverter.ToString(array);

            return hexString.Replace("-", string.Empty);
        }

        /// <summary>
        /// Converts hex string into a byte array.
        /// </summary>
        /// <param name="hexString">The string to be converted.</param>
        /// <returns>A byte array containing the binary values.</returns>
        public static byte[] ParseHexString(string hexString)
        {
            var byteCount = hexString.Length >> 1; // A double the length of the byte count.
            var array = new byte[byteCount];
            for (var i = 0; i < byteCount; i++)
            {
                array[i] = byte.Parse(hexString.Substring(i << 1, 2), NumberStyles.HexNumber);
            }

            return array;
        }

        /// <summary>
        /// Encrypts a string using a key string.
        /// </summary>
        /// <param name="input">String to be encrypted.</param>
        /// <param name="key">A key used to encrypt the string.</param>
        /// <returns>Encrypted string.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Cannot fix.")]
        public static string EncryptString(string input, string key)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input), Resources.CommonResources.EncryptedStringCannotBeNull);
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key), Resources.CommonResources.StringEncryptionKeyIsNull);
            }

            var inputStringAsBytes = CreateArrayOfInput(input, 0, 0);
            byte[] encryptedBytes;
            using (var symmetricKey = CreateSymmetricEncryptionAlgorithm())
            {
                symmetricKey.SetKey(key);
                using (var cryptoTransform = symmetricKey.CreateEncryptor())
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(inputStringAsBytes, 0, inputStringAsBytes.Length);
                            cryptoStream.FlushFinalBlock();
                        }

                        encryptedBytes = memoryStream.ToArray();
                    }
                }
            }

            var encryptedTextHex = GetHexString(encryptedBytes);
            var wholeArray = ConcatArrays(inputStringAsBytes, encryptedBytes);
            var checksumHex = GetHexString(ComputeHash(wholeArray));
            var encryptedString = checksumHex + '-' + encryptedTextHex;

            return encryptedString;
        }

        /// <summary>
        /// Decrypts an encryption string into original string.
        /// </summary>
        /// <param name="encryptedText">Encrypted string.</param>
        /// <param name="key">A key used to encrypt the string.</param>
        /// <returns>Decrypted string.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Cannot fix.")]
        public static string DecryptString(string encryptedText, string key)
        {
            if (encryptedText == null)
            {
                throw new ArgumentNullException(nameof(encryptedText), Resources.CommonResources.EncryptedStringCannotBeNull);
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key), Resources.CommonResources.StringEncryptionKeyIsNull);
            }

            var split = encryptedText.Split(new[] { '-' });
            if (split.Length != 2)
            {
                throw new ArgumentException(Resources.CommonResources.StringEncryptionInvalidFormat, nameof(encryptedText));
            }

            byte[] tmpEncrypted;

            try
            {
                tmpEncrypted = ConvertHexStringToByteArray(split[1]);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(Resources.CommonResources.StringEncryptionInvalidFormat, nameof(encryptedText), ex);
            }

            try
            {
                var checkSumHex = split[0];
                using (var symmetricKey = CreateSymmetricEncryptionAlgorithm())
                 {
                     symmetricKey.SetKey(key);
                     using (var cryptoTransform = symmetricKey.CreateDecryptor())
                     {
                         using (var memoryStream = new MemoryStream())
                         {
                             using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                             {
                                 cryptoStream.Write(tmpEncrypted, 0, tmpEncrypted.Length);
                                 cryptoStream.FlushFinalBlock();
                             }

                             var plainTextBytes = memoryStream.ToArray();

                             var whole = ConcatArrays(plainTextBytes, tmpEncrypted);
                             var resCheckSum = GetHexString(ComputeHash(whole));
                             var passCheckSum = string.Equals(checkSumHex, resCheckSum, StringComparison.OrdinalIgnoreCase);

                             if (!passCheckSum)
                             {
                                 return null;
                             }

                             return CreateStringFromArray(plainTextBytes);
                         }
                     }
                 }
             }
             catch
             {
                 return null;
             }
         }

        /// <summary>
        /// Gets the checksum or hash of the given byte array.
        /// </summary>
        /// <param name="buffer">Input byte array.</param>
        /// <returns>The hash of the given byte array.</returns>
        public static byte[] ComputeHash(byte[] buffer)
        {
            using (var algorithm = CreateHashAlgorithm())
            {
                return algorithm.ComputeHash(buffer);
            }
        }

        /// <summary>
        /// Gets the checksum or hash of the given string.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <returns>The hash of the given string.</returns>
        public static byte[] ComputeHash(string input)
        {
            return ComputeHash(GetEncoding().GetBytes(input));
        }

        /// <summary>
        /// Gets the checksum or hash of the given stream.
        /// </summary>
        /// <param name="input">Input <see cref="Stream"/>.</param>
        /// <returns>The hash of the given <see cref="Stream"/>.</returns>
        public static byte[] ComputeHash(Stream input)
        {
            using (var algorithm = CreateHashAlgorithm())
            {
                return algorithm.ComputeHash(input);
            }
        }

        /// <summary>
        /// Gets the checksum or hash of the given file.
        /// </summary>
        /// <param name="file">Input file.</param>
        /// <returns>The hash of the given file.</returns>
        public static string ComputeHash(FileInfo file)
        {
            using (FileStream fs = file.OpenRead())
            {
                return GetHexString(ComputeHash(fs));
            }
        }

        /// <summary>
        /// Gets a little-endian DWORD out of the given byte array.
        /// </summary>
        /// <param name="array">Byte array to be converted into DWORD.</param>
        /// <returns>A 32 bit unsigned int converted from the given byte array.</returns>
        private static int ConvertArrayToInt(byte[] array)
        {
            var result = 0;
            for (var i = 0; i < 4; i++)
            {
                if (i >= array.Length)
                {
                    return result;
                }

                result += array[i] << (i << 3); // Equivalent to shifting by (i*8).
            }

            return result;
        }

        /// <summary>
        /// Converts a 32 bit unsigned int into a byte array.
        /// </summary>
        /// <param name="number">Integer to be converted.</param>
        /// <returns>Converted byte array.</returns>
        private static byte[] ConvertIntToArray(int number)
        {
            var numberAsByteArray = new byte[4];

            for (var i = 0; i < numberAsByteArray.Length; i++)
            {
                numberAsByteArray[i] = (byte)(number & 0xFF);
                number >>= 8;
            }

            return numberAsByteArray;
        }

        /// <summary>
        /// Converts hex string to a byte array.
        /// </summary>
        /// <param name="hexString">Hex input string.</param>
        /// <returns>Converted byte array.</returns>
        private static byte[] ConvertHexStringToByteArray(string hexString)
        {
            var byteCount = hexString.Length >> 1; // A double the length of the byte count.
            var array = new byte[byteCount];
            for (var i = 0; i < byteCount; i++)
            {
                var c = hexString.Substring(i << 1, 2);
                array[i] = byte.Parse(c, NumberStyles.HexNumber);
            }

            return array;
        }

        /// <summary>
        /// Creates an array of the given string prepended with the length of the given string. If really needed, it can also get random numbers in the end.
        /// </summary>
        /// <param name="inputString">String to be encrypted.</param>
        /// <param name="length">Total length of the array to be created.</param>
        /// <param name="maxRandomNumberLength">Maximum limit for the length of the array containing random numbers. The actual length of the random bytes will be between 4 and the value of the variable.</param>
        /// <returns>Complete array containing the string and a checksum and some possible random numbers.</returns>
        private static byte[] CreateArrayOfInput(string inputString, int length, int maxRandomNumberLength)
        {
            var inputStringAsBytes = GetEncoding().GetBytes(inputString);
            var inputStringLength = ConvertIntToArray(inputStringAsBytes.Length);
            maxRandomNumberLength = Math.Max(inputStringLength.Length, maxRandomNumberLength);
            var totalByteLength = Math.Max(length, inputStringLength.Length + inputStringAsBytes.Length + maxRandomNumberLength);
            var resultArr = new byte[totalByteLength];

            using (RandomNumberGenerator rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(resultArr);
            }

            inputStringAsBytes.CopyTo(resultArr, inputStringLength.Length);
            inputStringLength.CopyTo(resultArr, 0);

            var jj = resultArr.Length - 1;
            for (var i = 0; i < inputStringLength.Length; i++)
            {
                resultArr[i] = (byte)(inputStringLength[i] ^ resultArr[jj]);
                jj--;
            }

            return resultArr;
        }

        /// <summary>
        /// Creates a string out of an array of bytes.
        /// </summary>
        /// <param name="inputBytes">Array of bytes containing the input string.</param>
        /// <returns>String generated out of the array of bytes.</returns>
        private static string CreateStringFromArray(byte[] inputBytes)
        {
            var stringLength = new byte[4];

            var jj = inputBytes.Length - 1;

            for (var i = 0; i < stringLength.Length; i++)
            {
                stringLength[i] = (byte)(inputBytes[i] ^ inputBytes[jj]);
                jj--;
            }

            var computedStringLength = ConvertArrayToInt(stringLength);
            var retval = GetEncoding().GetString(inputBytes, stringLength.Length, computedStringLength);

            return retval;
        }

        /// <summary>
        /// Sets the key of the given symmetric algorith instance using a password string.
        /// </summary>
        /// <param name="symmetricKey">The symmetric encryption algorithm instance, the key of which has to be set.</param>
        /// <param name="password">Password to be used.</param>
        private static void SetKey(this SymmetricAlgorithm symmetricKey, string password)
        {
            var saltValueBytes = Encoding.ASCII.GetBytes(password.Length.ToString());
            using (var derivedPassword = new PasswordDeriveBytes(password, saltValueBytes))
            {
                var keySize = symmetricKey.LegalKeySizes[0].MaxSize;
                var keyBytes = keySize >> 3;
                symmetricKey.KeySize = keySize;
                symmetricKey.Key = derivedPassword.GetBytes(keyBytes);

                var blockSize = symmetricKey.LegalBlockSizes[0].MaxSize;
                var initVectorBytes = blockSize >> 3;
                symmetricKey.BlockSize = blockSize;
                symmetricKey.IV = derivedPassword.GetBytes(initVectorBytes);
            }
        }

        /// <summary>
        /// Creates symmetric encryption algorithm instance.
        /// </summary>
        /// <returns>An instance of <see cref="SymmetricAlgorithm"/> used for string encryption and decryption.</returns>
        private static SymmetricAlgorithm CreateSymmetricEncryptionAlgorithm()
        {
            return new AesManaged();
        }

        /// <summary>
        /// Creates a hashing algorithm instance.
        /// </summary>
        /// <returns>An instance of <see cref="HashAlgorithm"/> used for string encryption and decryption.</returns>
        private static HashAlgorithm CreateHashAlgorithm()
        {
            return MD5.Create();
        }
    }
}
