/*
 * Treats two handle entries as equal when both owner process id and handle value match. The hash
 * multiplies those same fields, so equal entries hash alike.
 */
using System.Collections.Generic;
using PELVOVAN.Internal.Common;

sealed class SystemHandleEntryComparer : IEqualityComparer<SystemHandleEntry>
{
    #region IEqualityComparer<SystemHandleEntry> Members

    public bool Equals(SystemHandleEntry x, SystemHandleEntry y)
    {
        if (x.OwnerPid == y.OwnerPid && x.HandleValue == y.HandleValue)
        {
            return true;
        }
        return false;
    }

    public int GetHashCode(SystemHandleEntry obj)
    {
        return (int)obj.OwnerPid * obj.HandleValue;
    }

    #endregion
}
