namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;

    /// <summary>
    /// The kinds of commands a mapped property takes part in (see <see cref="DbIgnoreAttribute"/>).
    /// </summary>
    [Flags]
    internal enum DatabaseOperations
    {
        None = 0,
        Select = 0x01,
        Insert = 0x02,
        Update = 0x04,
        All = Select | Insert | Update
    }
}
