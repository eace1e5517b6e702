using System;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Delegate for binding satellite interfaces to the main interface in the backend
    /// </summary>
    /// <typeparam name="T">The type of the parameter to be bound</typeparam>
    /// <param name="o">The optional parameter to be bound</param>
    /// <param name="name">The name of the property to bind the instance to</param>
    /// <param name="type">The type of the parameter to be bound</param>
    public delegate void InternalBindUIDelegate<T>(Type type, string name, ref T o);
}
