/*
 * Maps numeric object type codes to names; 7 and 11 are skipped, and 21 to 24 have only
 * placeholder names.
 */
using System;

namespace PELVOVAN.Internal.Common
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms724836.aspx

    internal enum SystemHandleType : int
    {
        /// <summary>
        /// Zero is the default for any enum variable, so an unset type reads as Unknown.
        /// </summary>
        Unknown = 0,
        Type = 1,
        Directory = 2,
        SymbolicLink = 3,
        Token = 4,
        Process = 5,
        Thread = 6,
        Event = 8,
        EventPair = 9,
        Mutant = 10,
        Semaphore = 12,
        Timer = 13,
        Profile = 14,
        WindowStation = 15,
        Desktop = 16,
        Section = 17,
        Key = 18,
        Port = 19,
        WaitablePort = 20,
        Unknown21 = 21,
        Unknown22 = 22,
        Unknown23 = 23,
        Unknown24 = 24,
        IOCompletion = 25,
        /// <summary>
        /// Values above 26 have no name and print as plain numbers.
        /// </summary>
        File = 26
    }
}
