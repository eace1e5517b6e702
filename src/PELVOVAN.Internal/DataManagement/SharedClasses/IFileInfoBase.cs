namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// What identifies the content of a stored file: its size and hash.
    /// </summary>
    internal interface IFileInfoBase
    {
        long Size { get; }

        byte[] Hash { get; }

        string HashString { get; }

        bool ContentEquals(IFileInfoBase other);
    }
}
