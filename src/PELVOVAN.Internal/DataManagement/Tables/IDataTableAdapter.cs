namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using PELVOVAN.Internal.DataManagement.Collections;
    using PELVOVAN.Internal.DataManagement.Core;

    /// <summary>
    /// A table adapter of Guid-identified objects (the older generation, see DataTableAdapter{TWrapper}).
    /// </summary>
    internal interface IDataTableAdapter
    {
        UniqueObject GetObject(Guid id);

        IUniqueObjectCollection GetObjects();
    }

    /// <summary>
    /// A table adapter of objects identified by IdType (see DataTableAdapter{TWrapper, IdType}).
    /// </summary>
    internal interface IDataTableAdapter<TWrapper, IdType> where TWrapper : UniqueObject<IdType>
    {
        UniqueObject<IdType> GetObject(IdType id);

        IUniqueObjectCollection<TWrapper, IdType> GetObjects();
    }
}
