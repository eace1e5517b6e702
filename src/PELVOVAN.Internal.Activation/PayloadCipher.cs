/// <summary>
/// Overwrites inputBytes in place and returns the same array. keyBytes must hold at least three
/// bytes.
/// </summary>
internal static class PayloadCipher
{
    #region Encoding
    /// <summary>
    /// Encodes the given byte array using the given key.
    /// </summary>
    /// <param name="keyBytes">
    /// Unique key.
    /// </param>
    /// <param name="inputBytes">
    /// Input data.
    /// </param>
    /// <returns>
    /// Encoded data.
    /// </returns>
    public static byte[] ApplyKeystream(byte[] keyBytes, byte[] inputBytes)
    {
        byte lastEncodedByte = keyBytes[1];
        int inputBytesLength = inputBytes.Length;

        // Example: a length of 5 and keyBytes[1] of 16 give (16) ^ (23) = 7.
        byte currentVector = (byte)((inputBytesLength + 11) ^ (lastEncodedByte + 7));
        uint key = ((uint)(keyBytes[0] | (keyBytes[2] << 8))) + (uint)(currentVector << 3);
        ushort cipher = 0;

        for (int i = 0; i < inputBytesLength; i++)
        {
            if ((i & 1) == 0)
            {
                // Each 32-bit LCG step wraps modulo 2^32 and supplies 16 bits, used low byte first
                // across two input bytes.
                key = 214013 * key + 2531011;
                cipher = (ushort)(key >> 16);
            }
            byte t = (byte)cipher;
            cipher >>= 8;

            byte d = inputBytes[i];
            inputBytes[i] = (byte)(d ^ lastEncodedByte ^ (currentVector + 3) ^ t);

            currentVector = d;
        }

        return inputBytes;
    }
    #endregion
}
