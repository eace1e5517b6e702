using System;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// An object whose id is a Guid made when the object is stored.
    /// </summary>
    [Serializable]
    public abstract class UniqueObjectWithGuid : UniqueObject<Guid>
    {
        internal bool HasIdentifier
        {
            get { return Id != Guid.Empty; }
        }

        internal override void PrepareForInsert()
        {
            base.PrepareForInsert();
            if (Id == Guid.Empty)
            {
                Id = Guid.NewGuid();
            }
        }

        internal override void Reset()
        {
            base.Reset();
            Id = Guid.Empty;
        }
    }
}
