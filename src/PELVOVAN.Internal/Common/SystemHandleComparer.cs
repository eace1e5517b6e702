using System.Collections.Generic;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Two handle entries are the same handle when owner process and handle value match.
    /// </summary>
    internal sealed class SystemHandleComparer : IEqualityComparer<SystemHandleEntry>
    {
        public bool Equals(SystemHandleEntry x, SystemHandleEntry y)
        {
            return x.OwnerPid == y.OwnerPid && x.HandleValue == y.HandleValue;
        }

        public int GetHashCode(SystemHandleEntry obj)
        {
            return (int)obj.OwnerPid * obj.HandleValue;
        }
    }
}
