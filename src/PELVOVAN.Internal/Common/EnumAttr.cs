using System;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Attribute that can be applied to enumeration fields.
    /// </summary>
    /// 
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    internal class EnumAttr : Attribute
    {
    }
}
