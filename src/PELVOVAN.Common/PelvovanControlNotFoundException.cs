/*
 * Serializable exception that passes its message text to the base Exception.
 */
using System;

namespace PELVOVAN.Common
{
    [Serializable]
    public class PelvovanControlNotFoundException : Exception
    {
        public PelvovanControlNotFoundException(string text): base(text){}
    }
}
