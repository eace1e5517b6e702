using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// The checksums of the tool: the MD5 hash of a file as hex text, as PELVOVAN.Internal's
/// Cryptography computes it.
/// </summary>
internal static class CryptoUtil
{
    public static string ComputeFileHash(FileInfo file)
    {
        using (FileStream stream = file.OpenRead())
        using (HashAlgorithm algorithm = MD5.Create())
        {
            return ToHex(algorithm.ComputeHash(stream));
        }
    }

    public static string ToHex(byte[] value)
    {
        return BitConverter.ToString(value).Replace("-", string.Empty);
    }
}
