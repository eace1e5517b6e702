namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Member values must equal the numeric native error codes the embedded database reports, so
    /// existing values must not be renumbered; matching compares the reported number against these
    /// members.
    /// </summary>
    internal enum SqlCeErrorCode
    {
        /// <summary>
        /// Invalid path.
        /// </summary>
        SSCE_M_INVALIDPATH = 25009,

        /// <summary>
        /// Invalid file name.
        /// </summary>
        SSCE_M_INVALIDFILENAME = 25010,

        /// <summary>
        /// Invalid database.
        /// </summary>
        SSCE_M_INVALIDDATABASE = 25011,

        /// <summary>
        /// Database corrupted. Use repair API to recover
        /// </summary>
        SSCE_M_DATABASECORRUPTED = 25017,

        /// <summary>
        /// Invalid password.
        /// </summary>
        SSCE_M_INVALIDPASSWORD = 25028,

        /// <summary>
        /// File not found.
        /// </summary>
        SSCE_M_FILENOTFOUND = 25046,

        /// <summary>
        /// Generic Disk IO error.
        /// </summary>
        SSCE_M_DISKIO = 25051,

        /// <summary>
        /// File already exisits.
        /// </summary>
        SSCE_M_FILEALREADYEXISTS = 25114
    }
}
