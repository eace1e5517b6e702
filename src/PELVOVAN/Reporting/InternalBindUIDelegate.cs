namespace PELVOVAN.Reporting
{
    using System;

    /// <summary>
    /// Passed to UI element objects as the binding mechanism we use, so that they can avoid type-unsafe attributes.
    /// </summary>
    public delegate void InternalBindUIDelegate(Type type, string name, ref object o);
}
