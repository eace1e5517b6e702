using System;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// How recognized text joins its neighbours: the engine's display attribute bits, read from the
    /// result XML as a hexadecimal byte.
    /// </summary>
    [Flags]
    public enum DisplayAttributes : byte
    {
        ZeroTrailingSpaces = 0x00,
        OneTrailingSpace = 0x02,
        TwoTrailingSpaces = 0x04,
        ConsumeLeadingSpaces = 0x08
    }
}
