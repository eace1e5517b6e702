/*
 * Bit flags held in a control sequence's flag byte; EndOfStream is bit 0.
 */
using System;

namespace PELVOVAN.Common 
{
    [Flags]
    public enum AudioStreamFlags
    {
        None = 0,
        EndOfStream = 1
    }
}
