/*
 * Serializable exception with no members of its own, so it uses only the default constructor.
 */
using System;

namespace PELVOVAN.Common
{
    [Serializable]
    public class PelvovanDeviceNotFoundException : Exception
    {
    }
}
